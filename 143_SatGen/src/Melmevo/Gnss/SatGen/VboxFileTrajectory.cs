/*
 * Builds a fixed-rate trajectory of position-velocity samples, either from a VBOX recording or
 * from a list of samples passed in. The file constructor loads the session and drops the records
 * before the first whole-second UTC fix with a nonzero position. It converts each remaining fix to
 * ECEF and derives velocities from Akima splines of the X, Y and Z coordinates, limited through
 * Trajectory.ClampVelocity. Optional start and end delays reserve extra slots, which are filled
 * from the first or last pair of recorded samples. Both constructors set SampleRate before
 * stepping any sample times, and both finish by setting Interval from the first and last sample
 * times.
 */
using System.Diagnostics.CodeAnalysis;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Geodetics.MathsHelper;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.SessionManager.Interfaces;
using Ecef = Melmevo.Geodetics.Ecef;

namespace Melmevo.Gnss.SatGen;

public sealed class VboxFileTrajectory : FixedLengthTrajectory
{
    /// <summary>
    /// Creates a new instance of the <see cref="VboxFileTrajectory"/> class from the positions and speeds recorded in a VBOX file.
    /// Optional start delay and end delay extends the trajectory for the specified timespan specified at start and end respectively.
    /// </summary>
    /// <param name="startTime">The start time.</param>
    /// <param name="vboxFileName">The VBOX file to read.</param>
    /// <param name="gravitationalModel">The gravitational model to use for gravity calculation.</param>
    /// <param name="startDelay">The start delay. Optional argument, zero by default.</param>
    /// <param name="endDelay">The end delay. Optional argument, zero by default.</param>
    public VboxFileTrajectory(in GnssTime startTime, string vboxFileName, GravitationalModel gravitationalModel,
        in TimeSpan startDelay = default, in TimeSpan endDelay = default)
    {
        // The asynchronous load is blocked on through Task.Run and Result, so the constructor
        // stays synchronous; a failed load surfaces here as an exception thrown by Result.
        SessionBase sessionBase = Task.Run(() =>
                                              new FileLoadService().OpenFileSessionAsync(
                                                    null, vboxFileName, null, null, false)).Result;

        var vbs = sessionBase.GetAllRecords(VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude).ToArray();

        #region

        // fullSeconds ends as the count of leading records skipped before the first record whose
        // UTC time has no fractional part and whose latitude or longitude is nonzero; if no record
        // qualifies it equals vbs.Length and offset becomes zero.
        int fullSeconds = 0;

        for (; fullSeconds < vbs.Length; ++fullSeconds)
        {
            ChannelsRecord cr = vbs[fullSeconds];

            double utc = cr.GetUtcTime();
            double sec = utc - Math.Floor(utc);
            double lat0 = cr.GetChannelValue(VBoxChannel.Latitude).GetValueOrDefault();
            double lon0 = cr.GetChannelValue(VBoxChannel.Longitude).GetValueOrDefault();

            if (sec == 0.0 && (lat0 != 0.0 || lon0 != 0.0))
            {
                break;
            }
        }

        int offset = vbs.Length - fullSeconds;

        #endregion

        // With too few points, ErrorMessage is set and the constructor returns without assigning
        // Samples or Interval.
        if (offset < MinInputPoints)
        {
            ErrorMessage = $"VBOX file should have at least {MinInputPoints} position points.";
            return;
        }

        int sampleRate = (int)Math.Round(sessionBase.LogRate);
        // When the logged rate is not positive, the rate comes from the spacing of the first two
        // elapsed-time keys, provided there are more than ten; a step of 0.1 gives 10 samples per
        // second.
        if (sampleRate <= 0 && sessionBase.UTCTimeByElapsedTime.Count > 10)
        {
            double step0 = (double)sessionBase.UTCTimeByElapsedTime.ElementAt(1).Key - (double)sessionBase.UTCTimeByElapsedTime.ElementAt(0).Key;
            sampleRate = (int)(1 / step0);
        }

        SampleRate = sampleRate;
        
        int numberOfPoints = offset;

        //Adjust number of points should take into account startDelay and endDelay

        int numberOfPointsWithStartDelay = 0;
        int numberOfPointsWithEndDelay = 0;

        if (startDelay > TimeSpan.Zero)
        {
            // The delay becomes a rounded count of sample slots, which are added to the total and
            // placed before the recorded fixes.
            numberOfPointsWithStartDelay = (int)Math.Round(startDelay.TotalSeconds / this.SampleSpan.Seconds);
            numberOfPoints += numberOfPointsWithStartDelay;
        }
        // startIndex is where the last recorded fix lands in Samples once the start-delay slots
        // come first; 3 delay slots and 50 fixes give 52.
        int startIndex = numberOfPointsWithStartDelay + offset - 1;

        if (endDelay > TimeSpan.Zero)
        {
            numberOfPointsWithEndDelay = (int)Math.Round(endDelay.TotalSeconds / this.SampleSpan.Seconds);
            numberOfPoints += numberOfPointsWithEndDelay;
        }
        int startIndex2 = 0;


        Span<Ecef> positions = GC.AllocateUninitializedArray<Ecef>(offset);
        Span<double> speeds = GC.AllocateUninitializedArray<double>(offset);
        
        // fullSeconds is reused as a countdown that skips the same leading records found above, so
        // positions and speeds receive exactly offset entries in file order.
        for (int i = 0; i < vbs.Length; ++i)
        {
            ChannelsRecord cr = vbs[i];

            if (fullSeconds > 0)
            {
                fullSeconds--;
                continue;
            }

            // Latitude and longitude are scaled by GeoConstants.DPS before the ECEF conversion,
            // and speed by GeoConstants.KPHTMS; a missing channel value becomes zero.
            double latitude = cr.GetChannelValue(VBoxChannel.Latitude).GetValueOrDefault() * GeoConstants.DPS;
            double longitude = cr.GetChannelValue(VBoxChannel.Longitude).GetValueOrDefault() * GeoConstants.DPS;
            double height = cr.GetChannelValue(VBoxChannel.Height).GetValueOrDefault();
            
            positions[startIndex2] = Ecef.FromCoordinates(latitude,
                                                         longitude,
                                                         height,
                                                         0.0, gravitationalModel);
            double speed = cr.GetChannelValue(VBoxChannel.Speed).GetValueOrDefault();

            speeds[startIndex2] = speed * GeoConstants.KPHTMS;

            startIndex2++;
        }
        #region Interpolation

        var time = GC.AllocateUninitializedArray<double>(offset);

        var dimx = GC.AllocateUninitializedArray<double>(offset);
        var dimy = GC.AllocateUninitializedArray<double>(offset);
        var dimz = GC.AllocateUninitializedArray<double>(offset);

        for (int i = 0; i < positions.Length; i++)
        {
            // Spline abscissae are seconds from the first recorded fix, so each spline derivative
            // is the change of that coordinate per second.
            time[i] = (double)(i * SampleSpanSeconds);
            
            Vector3D val = positions[i].Position;
            
            dimx[i] = val.X;
            dimy[i] = val.Y;
            dimz[i] = val.Z;
        }
        
        var _interpolatorX = new AkimaSpline(time, dimx, true);
        var _interpolatorY = new AkimaSpline(time, dimy, true);
        var _interpolatorZ = new AkimaSpline(time, dimz, true);

        GnssTime timeCounter = startTime;
        if (numberOfPointsWithStartDelay > 0)
        {
            timeCounter += new GnssTimeSpan(startDelay);
        }
        
        var lastIndex = offset - 1;
        Samples = GC.AllocateUninitializedArray<Pvt>(numberOfPoints);

        Vector3D previousVelocity = default;
        for (int i = 0; i < positions.Length; ++i)
        {
            Ecef e = positions[i];
            // Only fixes before the last get spline velocities, each clamped against the speed
            // channel and the previous clamped velocity; the last fix keeps its converted Ecef
            // until it is replaced after the loop.
            if (i < lastIndex)
            {
                double t = time[i];

                double x = _interpolatorX.Differentiate(t);
                double y = _interpolatorY.Differentiate(t);
                double z = _interpolatorZ.Differentiate(t);

                Vector3D velocity = new Vector3D(x, y, z);

                double speedValue = speeds[i];
                velocity = Trajectory.ClampVelocity(velocity, previousVelocity, e, speedValue, false);
                previousVelocity = velocity;
                
                e = new Ecef(e.Position, velocity);
            }

            // Recorded fixes go after the start-delay slots, and their times step one SampleSpan
            // at a time from startTime plus the start delay.
            Samples[numberOfPointsWithStartDelay + i] = new(timeCounter, e);
            timeCounter += this.SampleSpan;
        }

        Pvt pvt = Samples[startIndex];
        Vector3D p0 = pvt.Ecef.Position;
        Vector3D p1 = Samples[startIndex - 1].Ecef.Position;
        // The last recorded fix gets a backward-difference velocity, computed as its position
        // change from the previous sample multiplied by the samples per second.
        Vector3D velocity2 = SampleRate * (p0 - p1);

        Samples[startIndex] = new Pvt(pvt.Time, 
                                    new Ecef(p0, velocity2));

        //NB: Linear interpolation on start position
        if (numberOfPointsWithStartDelay > 0)
        {
            Pvt previous = Samples[numberOfPointsWithStartDelay];
            Pvt current = Samples[numberOfPointsWithStartDelay + 1];

            // Delay slots are filled backward from the first two recorded samples, using negative
            // step offsets; with three slots, index 2 gets -1 and index 0 gets -3.
            for (int i = numberOfPointsWithStartDelay - 1; i >= 0; --i)
            {
                Samples[i] = InterpolateSample(previous, current, i - numberOfPointsWithStartDelay);
            }
        }

        //NB: Linear interpolation on end position
        if (numberOfPointsWithEndDelay > 0)
        {
            Pvt previous = Samples[startIndex - 1];
            Pvt current = Samples[startIndex];
            
            // End slots use positive offsets 1, 2 and onward, counted from the last recorded pair.
            for (int i = startIndex + 1; i < numberOfPoints; ++i)
            {
                Samples[i] = InterpolateSample(previous, current, i - startIndex);
            }
        }

        #endregion

        Interval = new Range<GnssTime, GnssTimeSpan>(Samples[0].Time, Samples[^1].Time);
    }

    /// <summary>
    /// Keeps each given sample's Ecef but gives it a new time, stepping one SampleSpan at a time
    /// from startTime, so the samples' own times are dropped; samples must be nonempty for Interval
    /// to be set.
    /// </summary>
    public VboxFileTrajectory(in GnssTime startTime,
                              int sampleRate,
                              IReadOnlyList<Pvt> samples)
    {
        SampleRate = sampleRate;

        GnssTime startTime1 = startTime;

        Samples = GC.AllocateUninitializedArray<Pvt>(samples.Count);
        for (int i = 0; i < samples.Count; ++i)
        {
            this.Samples[i] = new(startTime1, samples[i].Ecef);
            startTime1 += this.SampleSpan;
        }

        Interval = new Range<GnssTime, GnssTimeSpan>(Samples[0].Time, Samples[^1].Time);
    }
}
