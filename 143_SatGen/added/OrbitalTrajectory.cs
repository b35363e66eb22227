using Melmevo.DataTypes;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The trajectory of a receiver in orbit: a circular orbit given by its angular rate and inclination, or
    /// an orbit given by Keplerian elements. Positions are propagated by Kepler's equation (two bodies, no
    /// perturbations) and turned into the earth-fixed frame; the node's longitude moves west with the earth's
    /// rotation. One sample a second.
    /// </summary>
    public sealed class OrbitalTrajectory : FixedLengthTrajectory
    {
        /// <summary>The earth's gravitational constant GM (m^3/s^2, WGS84).</summary>
        private const double EarthGM = 3.986004418e14;

        /// <summary>The earth's rotation rate (rad/s, WGS84).</summary>
        private const double EarthRotationRate = 7.2921151467e-5;

        private readonly GnssTime epoch;
        private readonly double eccentricity;
        private readonly double semiMajorAxis;
        private readonly double inclination;
        private readonly double nodeLongitude;
        private readonly double argumentOfPerigee;
        private readonly double meanAnomaly;
        private readonly double meanMotion;

        /// <summary>
        /// A circular orbit of the angular rate (rad/s; the radius follows from Kepler's third law) and
        /// inclination (rad), crossing the equator northwards at longitude 0 at the interval's start.
        /// </summary>
        public OrbitalTrajectory(Range<GnssTime, GnssTimeSpan> interval, double orbitalRotationalRate, double inclination)
        {
            Interval = interval;
            SampleRate = 1;
            epoch = interval.Start;
            meanMotion = orbitalRotationalRate;
            semiMajorAxis = Math.Pow(EarthGM / (orbitalRotationalRate * orbitalRotationalRate), 1.0 / 3.0);
            this.inclination = inclination;
        }

        /// <summary>
        /// The orbit of the elements: semi-major axis in kilometres, angles in radians, the node's longitude
        /// earth-fixed at the epoch.
        /// </summary>
        public OrbitalTrajectory(Range<GnssTime, GnssTimeSpan> interval, KeplerianElements elements)
        {
            Interval = interval;
            SampleRate = 1;
            epoch = elements.Epoch;
            eccentricity = elements.Eccentricity;
            semiMajorAxis = elements.SemiMajorAxis * 1000;
            inclination = elements.Inclination;
            nodeLongitude = elements.LongitudeOfAscendingNode;
            argumentOfPerigee = elements.ArgumentOfPerigee;
            meanAnomaly = elements.MeanAnomaly;
            meanMotion = Math.Sqrt(EarthGM / (semiMajorAxis * semiMajorAxis * semiMajorAxis));
        }

        /// <inheritdoc/>
        public override IReadOnlyList<Pvt> GetSamples(in Range<GnssTime, GnssTimeSpan> interval)
        {
            var result = new List<Pvt>();
            GnssTime first = interval.Start > Interval.Start ? interval.Start : Interval.Start;
            GnssTime end = interval.End < Interval.End ? interval.End : Interval.End;

            // Samples on the trajectory's grid: from the first at or after the start, before the end.
            double offset = Math.Ceiling((first - Interval.Start) / SampleSpan);
            for (GnssTime time = Interval.Start + SampleSpan * offset; time < end; time += SampleSpan)
            {
                Ecef ecef = PositionAt(time);
                result.Add(new Pvt(in time, in ecef));
            }

            return result;
        }

        /// <summary>The earth-fixed position and velocity at a time.</summary>
        private Ecef PositionAt(GnssTime time)
        {
            double t = (time - epoch).Seconds;
            Vector3D position = Position(t);
            // The velocity by a central difference of a millisecond either side.
            const double h = 1e-3;
            Vector3D velocity = (Position(t + h) - Position(t - h)) * (1 / (2 * h));
            return new Ecef(in position, in velocity);
        }

        private Vector3D Position(double t)
        {
            double m = meanAnomaly + meanMotion * t;
            double e = eccentricity;

            // Kepler's equation by Newton's method.
            double eccentricAnomaly = m;
            for (int i = 0; i < 30; i++)
            {
                double step = (eccentricAnomaly - e * Math.Sin(eccentricAnomaly) - m) / (1 - e * Math.Cos(eccentricAnomaly));
                eccentricAnomaly -= step;
                if (Math.Abs(step) < 1e-12)
                {
                    break;
                }
            }

            double trueAnomaly = Math.Atan2(Math.Sqrt(1 - e * e) * Math.Sin(eccentricAnomaly), Math.Cos(eccentricAnomaly) - e);
            double radius = semiMajorAxis * (1 - e * Math.Cos(eccentricAnomaly));
            double u = argumentOfPerigee + trueAnomaly;

            // The node's earth-fixed longitude drifts west as the earth turns.
            double node = nodeLongitude - EarthRotationRate * t;
            double cosU = Math.Cos(u), sinU = Math.Sin(u);
            double cosNode = Math.Cos(node), sinNode = Math.Sin(node);
            double cosI = Math.Cos(inclination), sinI = Math.Sin(inclination);

            return new Vector3D(
                radius * (cosNode * cosU - sinNode * sinU * cosI),
                radius * (sinNode * cosU + cosNode * sinU * cosI),
                radius * (sinU * sinI));
        }
    }
}
