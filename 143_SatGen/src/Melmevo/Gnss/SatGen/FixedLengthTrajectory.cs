using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using System;
using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// This is specifically a trajectory that has a fixed length in time. So its interval is known
    /// as soon as it's constructed, it contains a regular array of samples, and the whole object
    /// doesn't support dynamically updating at runtime.
    /// 
    /// This trajectory subclass is used for statically generated trajectories (like ECEF and GPX),
    /// as opposed to dynamically generated trajectories, like live inputs.
    /// </summary>
    public abstract class FixedLengthTrajectory : Trajectory
    {
        protected Pvt[] Samples { get; init; }

        /// <inheritdoc/>
        public override IReadOnlyList<Pvt> GetSamples(in Range<GnssTime, GnssTimeSpan> interval)
        {
            if (Samples is null)
            { return null; }
            // Get the index of the earliest sample to include
            int minIndex = FastMath.SafeCeilingToInt((interval.Start - Interval.Start).SecondsDecimal * (decimal)SampleRate);
            // Get the index of the last sample to include
            int maxIndex = FastMath.SafeFloorToInt((interval.End - Interval.Start).SecondsDecimal * (decimal)SampleRate);
            // Cap the index at the last sample.
            int effectiveMaxIndex = maxIndex >= Samples.Length ? Samples.Length - 1 : maxIndex;
            var result = new Pvt[maxIndex - minIndex + 1];
            int resultIndex, trajIndex;
            if (minIndex < 0)
            {
                trajIndex = 0;
                resultIndex = -minIndex;
            }
            else
            {
                trajIndex = minIndex;
                resultIndex = 0;
            }

            for (int i = trajIndex; i <= effectiveMaxIndex; ++i)
            {
                result[resultIndex++] = Samples[i];
            }

            // If they're negative, extrapolate backwards from the first two samples, counting back to
            // the start of the interval
            if (minIndex < 0)
            {
                Pvt firstSample = Samples[0];
                Pvt secondSample = Samples[1];
                int lastNegativeIndex, sampleOffset;
                // If the interval's maxIndex is also negative, the whole result lies before the
                // trajectory, so the offsets count back from maxIndex
                if (maxIndex >= 0)
                {
                    lastNegativeIndex = -minIndex - 1;
                    sampleOffset = -1;
                }
                else
                {
                    lastNegativeIndex = -minIndex + maxIndex;
                    sampleOffset = maxIndex;
                }
                for (int i = lastNegativeIndex; i >= 0; --i)
                {
                    result[i] = InterpolateSample(
                        in firstSample,
                        in secondSample,
                        sampleOffset--
                        );
                }
            }
            // Samples requested past the trajectory
            if (maxIndex > effectiveMaxIndex)
            {
                // Get both the endpoints used to generate the buffer samples
                Pvt firstBufferAnchor = effectiveMaxIndex <= 0 ? Samples[^1] : Samples[^2];
                Pvt secondBufferAnchor = Samples[^1];
               // If all the samples requested are also past the trajectory, buffer samples start at
               // the beginning of the result, offset from the end of the trajectory.
               // Otherwise they start right after the last sample of the trajectory.
                int startOfSamples, endOfSamples, startOfBuffer;
                if (minIndex > effectiveMaxIndex)
                {
                    startOfSamples = 0;
                    endOfSamples = maxIndex - minIndex;
                    startOfBuffer = minIndex - effectiveMaxIndex;
                }
                else
                {
                    startOfSamples = effectiveMaxIndex - minIndex + 1;
                    endOfSamples = maxIndex - minIndex;
                    startOfBuffer = 1;
                }
                for (int i = startOfSamples; i <= endOfSamples; ++i)
                {
                    result[i] = InterpolateSample(
                        in firstBufferAnchor,
                        in secondBufferAnchor,
                        startOfBuffer++
                        );
                }
            }
            return result;
        }
    }
}
