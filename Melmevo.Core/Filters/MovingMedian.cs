using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Core.Filters
{
    /// <summary>
    /// Moving median of a stream of samples over the last <c>level</c> values (fewer at the
    /// start); of an even count, the mean of the two middle values.
    /// </summary>
    public class MovingMedian : IRealTimeSmoother
    {
        private readonly int level;
        private readonly Queue<double> window = new Queue<double>();

        public MovingMedian(int level)
        {
            this.level = level < 1 ? 1 : level;
        }

        /// <summary>Smooths the next sample.</summary>
        public double GetNextValue(double value)
        {
            window.Enqueue(value);
            if (window.Count > level)
            {
                window.Dequeue();
            }
            double[] sorted = window.OrderBy(v => v).ToArray();
            int middle = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }
    }
}
