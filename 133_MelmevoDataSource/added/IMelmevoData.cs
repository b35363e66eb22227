namespace Melmevo.DataSource
{
    /// <summary>
    /// A value of a channel (time, speed, ...) that knows how to show itself in the user's units.
    /// </summary>
    public interface IMelmevoData
    {
    }
}
