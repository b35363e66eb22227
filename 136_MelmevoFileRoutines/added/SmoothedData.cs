using System.Collections.Generic;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Moving-average filter of one channel: each value returned is the mean of the last smoothBy
    /// values given (fewer at the start). A smoothBy of 0 or 1 returns each value unchanged.
    /// </summary>
    public class SmoothedData
    {
        private readonly int window;
        private readonly Queue<double> values = new Queue<double>();
        private double sum;

        public SmoothedData(ushort smoothBy)
        {
            window = smoothBy < 1 ? 1 : smoothBy;
        }

        public double GetSmoothedValue(double value)
        {
            values.Enqueue(value);
            sum += value;
            if (values.Count > window) sum -= values.Dequeue();
            return sum / values.Count;
        }

        public void Reset()
        {
            values.Clear();
            sum = 0;
        }
    }
}
