/*
 * Builds a fixed-rate trajectory from a recorded NMEA file. It validates the file's sample period,
 * drops leading samples, converts each remaining fix to ECEF and fits Akima splines to each axis
 * over sample time. Spline derivatives supply velocities for every file sample but the last,
 * passed through ClampVelocity when the file carries a nonzero speed, while the last sample uses a
 * finite difference. Optional start and end delays are filled with samples from InterpolateSample,
 * built from the first or last pair. A second constructor re-times an existing sample list at a
 * given rate.
 */
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using System;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Trajectory for an RLGPS file text file trajectory.
/// </summary>
public sealed class NmeaFileTrajectory : FixedLengthTrajectory
{
    /// <summary>
    /// Create a <see cref="NmeaFileTrajectory"/> from an NMEA file
    /// </summary>
    /// <param name="startTime">Start time of the trajectory</param>
    /// <param name="nmeaFileName">Nmea file to be read in.</param>
    /// <param name="gravitationalModel">Gravitational Model</param>
    /// <param name="options">Nmea Trajectory Options</param>
    /// <param name="startDelay">Time delay at the beginning of the scenario.</param>
    /// <param name="endDelay">Time delay at the end of the scenario.</param>
    public NmeaFileTrajectory(in GnssTime startTime, string nmeaFileName, GravitationalModel gravitationalModel, NmeaTrajectoryOptions options = NmeaTrajectoryOptions.None, in TimeSpan startDelay = default, in TimeSpan endDelay = default)
    {
        var nmeaFile = new Libraries.Nmea.NmeaFile(nmeaFileName, (Libraries.Nmea.NmeaFileOptions)IntConstants.ewj(37));
        double samplePeriod = nmeaFile.SamplePeriod;
        // Periods that are not finite, are zero, or are longer than one second are rejected. Each
        // failure here sets ErrorMessage and returns without filling Samples.
        if (!FastMath.IsFinite(samplePeriod) || samplePeriod == 0.0 || samplePeriod > 1.0)
        {
            ErrorMessage = StringTable.exa("", 58130);
            return;
        }

        // The period must be the reciprocal of a whole rate. For example, 0.1 s rounds to 10 Hz
        // and passes, while 0.3 s rounds to 3 Hz, whose period of 0.333 s does not match 0.3 s, so
        // it fails.
        int sampleRate = (int)Math.Round(1.0 / samplePeriod);
        if (sampleRate == 0 || !FastMath.AlmostEquals(samplePeriod, 1.0 / sampleRate))
        {
            ErrorMessage = StringTable.exa("", 58130);
            return;
        }

        SampleRate = sampleRate;
        // Rejects the rate when the property does not keep the value exactly as assigned.
        if (SampleRate != sampleRate)
        {
            ErrorMessage = StringTable.exa("", 58130);
            return;
        }

        // Counts leading samples up to the first one that falls on a whole second with a nonzero
        // latitude or longitude. If none qualifies, every sample is skipped and sampleCount
        // becomes zero.
        int skipCount = 0;
        foreach (Libraries.Nmea.GpsSample sample in nmeaFile.Samples)
        {
            if (sample.Time.Milliseconds == 0 &&
                (sample.Latitude.DecimalDegrees != 0.0 || sample.Longitude.DecimalDegrees != 0.0))
            {
                break;
            }
            skipCount++;
        }

        int sampleCount = nmeaFile.Length - skipCount;
        int minimumSampleCount = IntConstants.ewj(19);
        if (sampleCount < minimumSampleCount)
        {
            ErrorMessage = $"{StringTable.exa("", 59172)}{minimumSampleCount}{StringTable.exa("", 59521)}";
            return;
        }

        int totalCount = sampleCount;
        int startPadding = 0;
        int endPadding = 0;
        if (startDelay > TimeSpan.Zero)
        {
            // Delays become whole samples through Math.Round, which rounds halves to even, so 2.5
            // s at one sample per second pads two samples.
            startPadding = (int)Math.Round(startDelay.TotalSeconds / SampleSpan.Seconds);
            totalCount += startPadding;
        }
        // lastIndex is the position in Samples of the final file sample, counted after any start
        // padding.
        int lastIndex = startPadding + sampleCount - 1;
        if (endDelay > TimeSpan.Zero)
        {
            endPadding = (int)Math.Round(endDelay.TotalSeconds / SampleSpan.Seconds);
            totalCount += endPadding;
        }

        int positionIndex = 0;
        // Positions are stored per kept sample, then split into per-axis arrays that feed the
        // splines.
        Ecef[] positions = GC.AllocateUninitializedArray<Ecef>(sampleCount);
        double[] speeds = null;
        bool useSpeed = options.HasFlag(NmeaTrajectoryOptions.UseSpeed);
        foreach (Libraries.Nmea.GpsSample sample in nmeaFile.Samples)
        {
            if (skipCount > 0)
            {
                skipCount--;
                continue;
            }

            positions[positionIndex] = Ecef.FromCoordinates(sample.Latitude.DecimalDegrees, sample.Longitude.DecimalDegrees, sample.Height, sample.GeoidHeight, gravitationalModel);
            if (useSpeed)
            {
                // A nonzero Speed is preferred over Knots, and each is scaled by its own constant.
                double speed = sample.Speed != 0.0 ? sample.Speed * IntConstants.ewm(347) : sample.Knots * IntConstants.ewm(346);
                // The speeds array is created only at the first nonzero speed, so earlier entries
                // stay zero. A file whose speeds are all zero leaves speeds null, which turns off
                // clamping below.
                if (speed != 0.0 && speeds == null)
                {
                    speeds = new double[sampleCount];
                }
                if (speeds != null)
                {
                    speeds[positionIndex] = speed;
                }
            }
            positionIndex++;
        }

        double[] times = GC.AllocateUninitializedArray<double>(sampleCount);
        double[] xValues = GC.AllocateUninitializedArray<double>(sampleCount);
        double[] yValues = GC.AllocateUninitializedArray<double>(sampleCount);
        double[] zValues = GC.AllocateUninitializedArray<double>(sampleCount);
        for (int index = 0; index < positions.Length; index++)
        {
            // Spline abscissas are seconds since the first kept sample, not the file's timestamps.
            times[index] = (double)(index * SampleSpanSeconds);
            Vector3D position = positions[index].Position;
            xValues[index] = position.X;
            yValues[index] = position.Y;
            zValues[index] = position.Z;
        }

        var xSpline = new AkimaSpline(times, xValues, true);
        var ySpline = new AkimaSpline(times, yValues, true);
        var zSpline = new AkimaSpline(times, zValues, true);

        GnssTime time = startTime;
        if (startPadding > 0)
        {
            time = GnssTime.Add(time, new GnssTimeSpan(startDelay));
        }

        int lastPositionIndex = sampleCount - 1;
        // Samples holds the padding plus the file samples, with the file samples placed at
        // startPadding + index.
        Samples = GC.AllocateUninitializedArray<Pvt>(totalCount);
        Vector3D previousVelocity = default;
        for (int index = 0; index < positions.Length; index++)
        {
            Ecef ecef = positions[index];
            // The last file sample is skipped here because its velocity is set from a backward
            // difference below.
            if (index < lastPositionIndex)
            {
                double t = times[index];
                var velocity = new Vector3D(xSpline.Differentiate(t), ySpline.Differentiate(t), zSpline.Differentiate(t));
                if (speeds != null)
                {
                    // Each clamp receives the previously clamped velocity, so every step depends
                    // on the one before it.
                    velocity = ClampVelocity(velocity, in previousVelocity, in ecef, speeds[index], true);
                    previousVelocity = velocity;
                }
                ecef = new Ecef(in ecef.Position, in velocity);
            }
            Samples[startPadding + index] = new Pvt(in time, in ecef);
            // Output times advance by SampleSpan from startTime plus startDelay, independent of
            // the file's timestamps.
            time += SampleSpan;
        }

        Pvt lastSample = Samples[lastIndex];
        Vector3D lastPosition = lastSample.Ecef.Position;
        Vector3D previousPosition = Samples[lastIndex - 1].Ecef.Position;
        // Uses a backward difference: at 10 Hz, a 0.5 m step between the last two positions gives
        // 5 m/s along that step.
        Vector3D lastVelocity = SampleRate * (lastPosition - previousPosition);
        var lastEcef = new Ecef(in lastPosition, in lastVelocity);
        Samples[lastIndex] = new Pvt(in lastSample.Time, in lastEcef);

        if (startPadding > 0)
        {
            Pvt first = Samples[startPadding];
            Pvt second = Samples[startPadding + 1];
            for (int index = startPadding - 1; index >= 0; index--)
            {
                // Offsets are negative and count back from the first file sample, for example -1
                // for the slot just before it.
                Samples[index] = InterpolateSample(in first, in second, index - startPadding);
            }
        }

        if (endPadding > 0)
        {
            Pvt beforeLast = Samples[lastIndex - 1];
            Pvt last = Samples[lastIndex];
            for (int index = lastIndex + 1; index < totalCount; index++)
            {
                // Offsets count forward from the last file sample, starting at 1.
                Samples[index] = InterpolateSample(in beforeLast, in last, index - lastIndex);
            }
        }

        Interval = new Range<GnssTime, GnssTimeSpan>(Samples[0].Time, Samples[^1].Time);
    }

    /// <summary>
    /// Create a <see cref="NmeaFileTrajectory"/> using a previously calculated set of Positions
    /// </summary>
    public NmeaFileTrajectory(in GnssTime startTime, int sampleRate, System.Collections.Generic.IReadOnlyList<Pvt> samples)
    {
        // Times in the given list are discarded, and the i-th sample is placed at startTime plus i
        // sample spans. An empty list fails when Samples[0] is read.
        SampleRate = sampleRate;
        var tm = startTime;
        Samples = GC.AllocateUninitializedArray<Pvt>(samples.Count);
        for (int i = 0; i < samples.Count; i++)
        {
            Pvt sample = samples[i];
            Samples[i] = new Pvt(in tm, in sample.Ecef);
            tm += SampleSpan;
        }
        Interval = new Range<GnssTime, GnssTimeSpan>(Samples[0].Time, Samples[^1].Time);
    }
}
