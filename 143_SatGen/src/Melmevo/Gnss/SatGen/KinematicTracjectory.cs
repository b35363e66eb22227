/*
 * Precomputes every position-velocity sample up front by evaluating a Route at regular steps from
 * its start, fitting Akima splines through the ECEF X, Y and Z coordinates against time, and
 * taking the spline derivatives as velocities. The last sample's velocity comes instead from a
 * backward difference with the sample before it, and the filled samples set the interval.
 */
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Kinematics;
using Melmevo.Maths;

using System.Runtime.CompilerServices;


namespace Melmevo.Gnss.SatGen;

public sealed class KinematicTracjectory : FixedLengthTrajectory
{
    private readonly Route route;


    public KinematicTracjectory(in GnssTime startTime, Route route, int sampleRate = 0)
    {
        this.route = route;
        if (sampleRate == 0) // Default
        {
            sampleRate = route.Dynamics.RecommendedSampleRate;
        }

        SampleRate = sampleRate;

        // The base setter may not keep the requested rate, so a mismatch is treated as unsupported
        // and the constructor stops before building any samples.
        if (SampleRate != sampleRate)
        {
            ErrorMessage = "Unsupported sample rate";
            return;
        }

        // The count rounds up, so a 2.5 s route at 10 Hz gives 25 samples.
        int samplesRequired = (((Section)route).Time * SampleRate).SafeCeilingToInt();

        Samples = new Pvt[samplesRequired];

        Ecef[] locations = new Ecef[samplesRequired];

        double[] times = new double[samplesRequired];
        double[] xs = new double[samplesRequired];
        double[] ys = new double[samplesRequired];
        double[] zs = new double[samplesRequired];

        for (int i = 0; i < samplesRequired; i++)
        {
            // Times run from zero along the route, not from startTime, because both the route and
            // the splines are evaluated in route-relative seconds.
            double time = (double)(i * SampleSpanSeconds);

            times[i] = time;
            var locationAtTime = ((Section)route).LocationAtTime(time);
            Ecef location = locationAtTime.ToEcef();
            locations[i] = location;

            var point = location.Position;

            xs[i] = point.X;
            ys[i] = point.Y;
            zs[i] = point.Z;
        }

        var xSpline = new AkimaSpline(times, xs, true);
        var ySpline = new AkimaSpline(times, ys, true);
        var zSpline = new AkimaSpline(times, zs, true);

        // Create stable Pvt stuff.
        var sampleTime = startTime;
        int lastIndex = samplesRequired - 1;
        for (int j = 0; j < samplesRequired; j++)
        {
            Ecef ecef = locations[j];
            // The final sample skips spline differentiation and gets its velocity after the loop.
            if (j < lastIndex)
            {
                double t = times[j];

                double vx = xSpline.Differentiate(t);

                double vy = ySpline.Differentiate(t);
                double vz = zSpline.Differentiate(t);
                Vector3D velocity = new(vx, vy, vz);

                ecef = new(ecef.Position, velocity);
            }
            Samples[j] = new(sampleTime, ecef);

            sampleTime += SampleSpan;
        }


        // Adjust the final sample to more accurately represent terminal velocity.
        Pvt coords = Samples[^1];
        var finalPosition = coords.Ecef.Position;
        // Reading the second-to-last sample needs at least two samples.
        var oldPosition = Samples[^2].Ecef.Position;
        // The position change over one sample span, multiplied by the rate, gives a per-second
        // velocity.
        var finalVelocity = SampleRate * (finalPosition - oldPosition);

        Samples[^1] = new(coords.Time, new Ecef(finalPosition, finalVelocity));

        Interval = new Range<GnssTime, GnssTimeSpan>(Samples[0].Time, Samples[^1].Time);
    }


    public Route Route
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => route;
    }
}
