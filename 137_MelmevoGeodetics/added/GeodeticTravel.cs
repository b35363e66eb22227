using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// Travel over the earth from a <see cref="Geodetic"/> position (over the surface or along a straight line),
    /// the distances and bearings between positions taken by reference, the geocentric radius and the NMEA GGA
    /// sentence of a position, as the kinematic route sections call them.
    /// </summary>
    public static class GeodeticTravel
    {
        /// <summary>Great circle distance [m] to the other position.</summary>
        public static double SurfaceDistance(this Geodetic position, in Geodetic other) => position.SurfaceDistance(other, out _, out _);

        /// <summary>Great circle distance [m] to the other position, with the initial bearing [rad] towards it.</summary>
        public static double SurfaceDistance(this Geodetic position, in Geodetic other, ref double bearing) => position.SurfaceDistance(other, out bearing, out _);

        /// <summary>Great circle distance [m] to the other position, with the initial and final bearings [rad].</summary>
        public static double SurfaceDistance(this Geodetic position, in Geodetic other, ref double bearing, ref double finalBearing) => position.SurfaceDistance(other, out bearing, out finalBearing);

        /// <summary>
        /// The distance [m] from the centre of the WGS84 ellipsoid to its surface at the position's latitude.
        /// </summary>
        public static double GetGeocentricRadius(this Geodetic position)
        {
            double a = Geodetic.SemiMajorAxis;
            double b = a * (1 - Geodetic.Flattening);
            double cos = Math.Cos(position.Latitude), sin = Math.Sin(position.Latitude);
            double a2cos = a * a * cos, b2sin = b * b * sin, acos = a * cos, bsin = b * sin;
            return Math.Sqrt(((a2cos * a2cos) + (b2sin * b2sin)) / ((acos * acos) + (bsin * bsin)));
        }

        /// <summary>
        /// The position reached by travelling a distance [m] over the surface (on the great circle of the same
        /// sphere as <see cref="Geodetic.SurfaceDistance(Geodetic, out double, out double)"/>) from an initial
        /// bearing [rad]; the altitude stays the same.
        /// </summary>
        public static Geodetic SurfaceTravel(this Geodetic position, double bearing, double distance) => position.SurfaceTravel(bearing, distance, out _);

        /// <summary>
        /// The position reached by travelling a distance [m] over the surface from an initial bearing [rad], with
        /// the bearing [rad, 0..2pi] of travel on arrival; the altitude stays the same.
        /// </summary>
        public static Geodetic SurfaceTravel(this Geodetic position, double bearing, double distance, out double finalBearing)
        {
            double angle = distance / Geodetic.MeanEarthRadius;
            double sinLat = Math.Sin(position.Latitude), cosLat = Math.Cos(position.Latitude);
            double sinAngle = Math.Sin(angle), cosAngle = Math.Cos(angle);

            double latitude = Math.Asin((sinLat * cosAngle) + (cosLat * sinAngle * Math.Cos(bearing)));
            double longitude = position.Longitude + Math.Atan2(Math.Sin(bearing) * sinAngle * cosLat, cosAngle - (sinLat * Math.Sin(latitude)));
            longitude = ((longitude + (3 * Math.PI)) % (2 * Math.PI)) - Math.PI;

            var destination = new Geodetic(latitude, longitude, position.Altitude);
            destination.SurfaceDistance(position, out double backBearing, out _);
            finalBearing = (backBearing + Math.PI) % (2 * Math.PI);
            return destination;
        }

        /// <summary>
        /// The position reached by travelling a distance [m] in a straight line along the local horizontal plane
        /// from a heading [rad], on the WGS84 ellipsoid.
        /// </summary>
        public static Geodetic VectorTravel(this Geodetic position, double heading, double distance)
        {
            var reference = position;
            var referenceEcef = position.ToEcef();
            var offset = new LocalTangentPlane(distance * Math.Cos(heading), distance * Math.Sin(heading));
            return offset.ToEcef(ref reference, ref referenceEcef).ToGeodetic();
        }
    }
}
