using System.Collections.Generic;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Smooths a stream of values with a moving average over the last smoothBy values.
    /// </summary>
    public class SmoothedData
    {
        private readonly int smoothBy;
        private readonly Queue<double> values = new Queue<double>();
        private double sum;

        public SmoothedData(int smoothBy)
        {
            this.smoothBy = smoothBy < 1 ? 1 : smoothBy;
        }

        /// <summary>
        /// Adds the value and returns the average of the values in the window.
        /// </summary>
        public double GetSmoothedValue(double value)
        {
            values.Enqueue(value);
            sum += value;
            if (values.Count > smoothBy)
            {
                sum -= values.Dequeue();
            }
            return sum / values.Count;
        }
    }
}
