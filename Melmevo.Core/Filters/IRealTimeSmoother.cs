namespace Melmevo.Core.Filters
{
    /// <summary>
    /// A filter that smooths a stream of samples one at a time, as they arrive.
    /// </summary>
    public interface IRealTimeSmoother
    {
        /// <summary>Smooths the next sample.</summary>
        double GetNextValue(double value);
    }
}
