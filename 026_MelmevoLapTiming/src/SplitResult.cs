/*
 * Stores a split point, two distances and the values passed through params in readonly fields.
 * Calling it with no extra arguments stores an empty array, not null.
 */
using Melmevo.DataSource;

namespace Melmevo.LapTiming
{
    public class SplitResult
    {
        public SplitResult(SplitPoint split, double distanceFromSplit, double oldDistanceFromSplit, params double[] interpolatedValues)
        {
            this.Split = split;
            this.DistanceFromSplit = distanceFromSplit;
            this.OldDistanceFromSplit = oldDistanceFromSplit;
            this.InterpolatedValues = interpolatedValues;
        }

        public readonly SplitPoint Split;
        public readonly double[] InterpolatedValues;
        public readonly double DistanceFromSplit;
        public readonly double OldDistanceFromSplit;
    }
}
