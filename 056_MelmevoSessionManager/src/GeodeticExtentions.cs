/*
 * Vector helpers for local tangent plane points, plus conversions between geodetic, ECEF and local
 * frames that fix the WGS84 datum and EGM96 geoid so callers never pass them.
 */
using Melmevo.Geodetics;
using System;

namespace Melmevo.SessionManager
{
    using Datum=Melmevo.Geodetics.Datum;
    internal static class GeodeticExtentions
    {
        /// <summary>
        /// Horizontal distance only, ignoring Down; points 3 apart in East and 4 apart in North
        /// give 5.
        /// </summary>
        internal static double Distance2DFrom(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            var vector1 = pt.East - otherpt.East;
            var vector2 = pt.North - otherpt.North;
            return Math.Sqrt(vector1 * vector1 + vector2 * vector2);
        }

        internal static double DistanceFrom(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            var vector1 = pt.East - otherpt.East;
            var vector2 = pt.North - otherpt.North;
            var vector3 = pt.Down - otherpt.Down;
            return System.Math.Sqrt(vector1 * vector1 + vector2 * vector2 + vector3 * vector3);
        }

        /// <summary>
        /// Component-wise difference pt minus otherpt; the constructor takes North, East, Down in
        /// that order.
        /// </summary>
        internal static LocalTangentPlane Subtract(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            return new LocalTangentPlane(pt.North - otherpt.North, pt.East - otherpt.East, pt.Down - otherpt.Down);
        }

        internal static LocalTangentPlane Add(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            return new LocalTangentPlane(pt.North + otherpt.North, pt.East + otherpt.East, pt.Down + otherpt.Down);
        }

        internal static Ecef ToEcefEGM96(this Geodetic pt)
        {
            return pt.ToEcef(Datum.WGS84, Geoid.EGM96);
        }

        /// <summary>
        /// reference is a by-value parameter, so passing it by ref to ToEcef cannot change the
        /// caller's Geodetic.
        /// </summary>
        internal static Ecef ToEcefEGM96(this LocalTangentPlane pt, Geodetic reference)
        {
            return pt.ToEcef(ref reference, Datum.WGS84, Geoid.EGM96);
        }

        internal static Geodetic ToGeodeticEGM96(this Ecef pt)
        {
            return pt.ToGeodetic(Datum.WGS84, Geoid.EGM96);
        }

        /// <summary>
        /// Copies the three components from the DataSource LocalTangentPlane into a Geodetics
        /// LocalTangentPlane.
        /// </summary>
        internal static LocalTangentPlane ToNewLocalTangentPlane(this DataSource.LocalTangentPlane pt)
        {
            return new Geodetics.LocalTangentPlane(pt.North, pt.East, pt.Down);
        }

    }
}
