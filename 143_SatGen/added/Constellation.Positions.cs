using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    public abstract partial class Constellation
    {
        /// <summary>
        /// The elevation (radians, zero or below) of the horizon seen from a height above the ellipsoid: the
        /// line from the point that grazes the earth (a sphere of the datum's semi-major axis).
        /// </summary>
        public double GetTrueHorizon(ref double altitude)
        {
            if (altitude <= 0)
            {
                return 0;
            }

            double radius = ConstellationDatum.Ellipsoid().SemiMajorAxis;
            return -Math.Acos(radius / (radius + altitude));
        }

        /// <summary>
        /// The satellites of the almanac with their look angles and distances from the receiver at the time
        /// of the pvt; the offset (s, none when null) shifts the time the satellites are taken at.
        /// </summary>
        public IReadOnlyList<SatellitePosition> ComputeSatellitesPosition(ref Pvt pvt, ref Geodetic location, ref double? offset)
        {
            if (Almanac == null)
            {
                return Array.Empty<SatellitePosition>();
            }

            double dt = offset ?? 0;
            var result = new List<SatellitePosition>();
            foreach (Satellite satellite in Almanac.GetSatellites())
            {
                Ecef satelliteEcef = satellite.GetPosition(in pvt.Time, in dt);
                LocalTangentPlane ned = satelliteEcef.ToNed(location, pvt.Ecef);
                double horizontal = ned.Magnitude2D();
                double azimuth = Math.Atan2(ned.East, ned.North);
                if (azimuth < 0)
                {
                    azimuth += 2 * Math.PI;
                }

                double elevation = Math.Atan2(-ned.Down, horizontal);
                double distance = satelliteEcef.DistanceFrom(pvt.Ecef);
                result.Add(new SatellitePosition(satellite, new SatelliteRange(azimuth, elevation, distance)));
            }

            return result;
        }
    }
}
