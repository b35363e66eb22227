namespace Melmevo.Core.Filters
{
    /// <summary>
    /// Smoothed moving average of a stream of samples over <c>level</c> samples: each result is
    /// the previous one moved by 1/level of the way to the new sample; the first sample is passed
    /// through. A level of 1 passes samples through.
    /// </summary>
    public class SmoothedMovingAverage : IRealTimeSmoother
    {
        private readonly int level;
        private double? previous;

        public SmoothedMovingAverage(int level)
        {
            this.level = level < 1 ? 1 : level;
        }

        /// <summary>Smooths the next sample.</summary>
        public double GetNextValue(double value)
        {
            previous = previous.HasValue ? ((previous.Value * (level - 1)) + value) / level : value;
            return previous.Value;
        }
    }
}
