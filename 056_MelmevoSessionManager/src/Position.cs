/*
 * Holds a position as optional geodetic and local tangent plane points plus an optional heading,
 * all fixed once constructed.
 */
using Melmevo.Geodetics;


namespace Melmevo.SessionManager
{
    public struct Position
    {
        public Position(Geodetic? latlong, LocalTangentPlane? xypoint, double? heading = null)
        {
            LatLong = latlong;
            XYPoint = xypoint;
            Heading = heading;
        }

        public LocalTangentPlane? XYPoint { get; }

        public Geodetic? LatLong { get; }

        public double? Heading { get; }
    }
}
