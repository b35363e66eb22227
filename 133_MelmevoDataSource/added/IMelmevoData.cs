namespace Melmevo.DataSource
{
    /// <summary>
    /// A value of a channel (time, speed, ...) that knows how to show itself in the user's units,
    /// and gives the plain number it holds.
    /// </summary>
    public interface IMelmevoData
    {
        double ToDouble(System.IFormatProvider provider);
    }
}
