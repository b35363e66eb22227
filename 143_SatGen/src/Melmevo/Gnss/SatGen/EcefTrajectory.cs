using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using System;
using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A generator for static ECEF trajectory files
    /// </summary>
    public class EcefTrajectory : FixedLengthTrajectory
    {
        /// <summary>
        /// Constructs a static trajectory from some collection of ECEF values and a start time.
        /// </summary>
        /// <param name="startTime">The GpsTime of the first sample.</param>
        /// <param name="sampleRate">The output sample rate of the trajectory.</param>
        /// <param name="ecefs">The collection of ECEF values to use to generate the trajectory.</param>
        /// <param name="isVelocityPresent">True if the velocity values for the ECEF are already known.</param>
        public EcefTrajectory(in GnssTime startTime, in int sampleRate, IReadOnlyList<Ecef> ecefs, in bool isVelocityPresent = false)
        {
            SampleRate = sampleRate;
            if (SampleRate != sampleRate)
            {
                ErrorMessage = SamplingRateErrorMessage;
                return;
            }
            int sampleCount = ecefs.Count;
            Samples = GC.AllocateUninitializedArray<Pvt>(sampleCount);
            if (isVelocityPresent)
            {
                // Velocity already computed - copy them over
                int i = 0;
                GnssTime time = startTime;
                foreach (Ecef e in ecefs)
                {
                    Ecef eco = e;
                    Samples[i] = new(ref time, ref eco);
                    time += SampleSpan;
                    i++;
                }
            }
            else
            {
                // Need to generate the velocity by differentiating the position
                double[] positionTimes = GC.AllocateUninitializedArray<double>(sampleCount);
                double[] xPos = GC.AllocateUninitializedArray<double>(sampleCount);
                double[] yPos = GC.AllocateUninitializedArray<double>(sampleCount);
                double[] zPos = GC.AllocateUninitializedArray<double>(sampleCount);
                // Explicit two-step calculation required to force cast the time to double before
                // summing, or this exceed the bounds of the initial number's accuracy, since
                // subseconds are considered notationally separate from seconds in .NET.
                for (int i = 0; i < ecefs.Count; ++i)
                {
                    // Use centerpoints of samples as "times", so differentiation will be exact with
                    // the spline assumptions, and then integration won't need a stupid coefficient
                    // on every summation.
                    positionTimes[i] = (double)((decimal)i * SampleSpanSeconds);
                    Vector3D pos3 = ecefs[i].Position;
                    xPos[i] = pos3.X;
                    yPos[i] = pos3.Y;
                    zPos[i] = pos3.Z;
                }
                AkimaSpline xSpline = new(positionTimes, xPos, true);
                AkimaSpline ySpline = new(positionTimes, yPos, true);
                AkimaSpline zSpline = new(positionTimes, zPos, true);
                GnssTime eTime = startTime;
                int lastIndex = sampleCount - 1;
                for (int i = 0; i < ecefs.Count; ++i)
                {
                    Ecef u = ecefs[i];
                    // Only interpolate the non-final samples. The final sample is interpolated from
                    // the position instead to simulate a holder solution
                    if (i < lastIndex)
                    {
                        // Technically, the centerpoints are offset from the endpoints by half a
                        // sample, but since this is used to get the velocity, it doesn't matter.
                        double sampleTime = positionTimes[i];
                        double xVel = xSpline.Differentiate(sampleTime);
                        double yVel = ySpline.Differentiate(sampleTime);
                        double zVel = zSpline.Differentiate(sampleTime);
                        Vector3D vel3 = new(xVel, yVel, zVel);
                        u = new(in u.Position, in vel3);
                    }
                    Samples[i] = new(ref eTime, ref u);
                    eTime += SampleSpan;
                }
                // Take the last position value and derive its velocity from the one before it to
                // make it so it can be assumed that the trajectory will be in the specified sate at
                // that point.
                Pvt lastSample = Samples[^1];
                Vector3D lastPosition = lastSample.Ecef.Position;
                Vector3D secondLastPosition = Samples[^2].Ecef.Position;
                Vector3D lastVelocity = (double)SampleRate * (lastPosition - secondLastPosition);
                Samples[^1] = new(in lastSample.Time, new Ecef(in lastPosition, in lastVelocity));
            }
            // Cache the full interval of the static trajectory, since it doesn't change dynamically
            // as they are generated (unlike the UDP trajectory)
            Interval = new(Samples[0].Time, Samples[^1].Time);
        }
    }
}
