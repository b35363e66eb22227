/*
 * Provides vector arithmetic on local tangent plane points and converts between the data-source
 * Geodetic and LocalTangentPlane types and their Geodetics library counterparts. A sample's
 * position is read from its latitude, longitude and height channels. The Ecef conversions always
 * fix the WGS84 datum and the EGM96 geoid, so every caller shares one height reference.
 */
namespace Melmevo.Libraries.Adas
{
    using System;

    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using Melmevo.Libraries.Adas.Extensions;

    using FromDataSource = Melmevo.DataSource;
    using ToGeodetics = Melmevo.Geodetics;

    public static class GeodeticExtentions
    {
        /// <summary>
        /// Horizontal distance only, ignoring Down: points (N 3, E 4, D 10) and (0, 0, 0) give 5.
        /// </summary>
        public static double Distance2DFrom(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            double east = pt.East - otherpt.East;
            double north = pt.North - otherpt.North;

            return Math.Sqrt(east * east + north * north);
        }

        /// <summary>
        /// Full 3D Euclidean distance: the same two points give sqrt(9 + 16 + 100), about 11.18.
        /// </summary>
        public static double DistanceFrom(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            double east = pt.East - otherpt.East;
            double north = pt.North - otherpt.North;
            double down = pt.Down - otherpt.Down;

            return Math.Sqrt(east * east + north * north + down * down);
        }

        public static LocalTangentPlane Subtract(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            // Component-wise difference. The constructor takes North, East, Down in that order, so
            // the arguments must keep matching it.
            return new LocalTangentPlane(pt.North - otherpt.North, pt.East - otherpt.East, pt.Down - otherpt.Down);
        }

        /// <summary>
        /// Returns null when the latitude or longitude channel is absent. A missing height channel
        /// gives an altitude of 0.
        /// </summary>
        public static Geodetic? GetLocationGeodetic(this Sample sample)
        {
            var lat = sample.StandardChannels.Channels.Find(c => c.StandardChannel == FromDataSource.VBoxChannel.Latitude);
            var lon = sample.StandardChannels.Channels.Find(c => c.StandardChannel == FromDataSource.VBoxChannel.Longitude);
            var alt = sample.StandardChannels.Channels.Find(c => c.StandardChannel == FromDataSource.VBoxChannel.Height);

            if (lat == null || lon == null)
            {
                return null;
            }

            // Channel values are divided by 60 before being used as degrees, the same scaling the
            // signpost conversion uses.
            return Geodetic.FromDegrees(lat.Value / 60.0, lon.Value / 60, alt?.Value ?? 0);
        }

        public static LocalTangentPlane Add(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            return new LocalTangentPlane(pt.North + otherpt.North, pt.East + otherpt.East, pt.Down + otherpt.Down);
        }

        public static Geodetic? ToNewGeodetic(this FromDataSource.Geodetic pt)
        {
            // A null data-source point maps to a null result rather than throwing.
            return pt == null ? (Geodetic?)null : new Geodetic(pt.Latitude, pt.Longitude, pt.Altitude);
        }

        public static Ecef ToEcefEGM96(this Geodetic pt)
        {
            return pt.ToEcef(Datum.WGS84, Geoid.EGM96);
        }

        public static Ecef ToEcefEGM96(this LocalTangentPlane pt, Geodetic reference)
        {
            // The reference is a by-value copy here, so passing it by ref cannot change the
            // caller's variable.
            return pt.ToEcef(ref reference, Datum.WGS84, Geoid.EGM96);
        }

        public static Geodetic ToGeodeticEGM96(this Ecef pt)
        {
            return pt.ToGeodetic(Datum.WGS84, Geoid.EGM96);
        }

        public static LocalTangentPlane ToNewLocalTangentPlane(this FromDataSource.LocalTangentPlane pt)
        {
            return new LocalTangentPlane(pt.North, pt.East, pt.Down);
        }

        public static FromDataSource.Geodetic ToOldGeodetic(this ToGeodetics.Geodetic pt)
        {
            return new FromDataSource.Geodetic(pt.Latitude, pt.Longitude, pt.Altitude);
        }

        public static FromDataSource.Geodetic ToOldGeodetic(this Geodetic? pt)
        {
            // An empty nullable maps to a null data-source Geodetic.
            return pt != null ? new FromDataSource.Geodetic(pt.Value.Latitude, pt.Value.Longitude, pt.Value.Altitude) : null;
        }

        public static FromDataSource.LocalTangentPlane ToOldLocalTangentPlane(this ToGeodetics.LocalTangentPlane pt)
        {
            return new FromDataSource.LocalTangentPlane(pt.North, pt.East, pt.Down);
        }
    }
}
