namespace Melmevo.DataSource
{
    /// <summary>
    /// A value of a channel (time, speed, ...) that knows how to show itself in the user's units.
    /// </summary>
    public interface IMelmevoData
    {
        /// <summary>The value as a number (in the unit it is stored in).</summary>
        double ToDouble(System.IFormatProvider provider);
    }
}
