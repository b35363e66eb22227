using System.Collections.Generic;

namespace Melmevo.Core.Filters
{
    /// <summary>
    /// Moving average of a stream of samples over the last <c>level</c> values (fewer at the start);
    /// a level of 1 passes samples through.
    /// </summary>
    public class WindowsmoothFilter : IRealTimeSmoother
    {
        private readonly int level;
        private readonly Queue<double> window = new Queue<double>();
        private double sum;

        public WindowsmoothFilter(int level)
        {
            this.level = level < 1 ? 1 : level;
        }

        /// <summary>Smooths the next sample.</summary>
        public double GetNextValue(double value)
        {
            window.Enqueue(value);
            sum += value;
            if (window.Count > level)
            {
                sum -= window.Dequeue();
            }
            return sum / window.Count;
        }

        /// <summary>Smooths the next sample of a channel that may be missing from a record; a missing sample gives none and leaves the window as it is.</summary>
        public double? GetNextValue(double? value)
        {
            return value.HasValue ? GetNextValue(value.Value) : (double?)null;
        }
    }
}
