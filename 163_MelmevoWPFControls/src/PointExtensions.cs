namespace Melmevo.WPF.Controls
{
    using Maths = Melmevo.Maths;
    using System;
    using System.Windows;

    using Melmevo.Core;
    using Melmevo.Geodetics;

    /// <summary>
    /// A set of extension methods for working with Point, LocalTangentPlane and Geodetic
    /// </summary>
    internal static class PointExtensions
    {
        /// <summary>
        /// Gets the Id of an object (either the ExternalID, or the Instance Id)
        /// </summary>
        /// <param name="mapObject">The object</param>
        /// <returns>The Id of the object</returns>
        internal static string GetExternalOrInstanceId(this IMapObject mapObject)
        {
            // An ExternalID equal to Guid.Empty counts as unset, and the instance Id is used
            // instead.
            var uninitialized = Guid.Empty;
            var idToUse = uninitialized.Equals(mapObject.ExternalID) ? mapObject.Id : mapObject.ExternalID;
            return idToUse.ToString();
        }

        /// <summary>
        /// Converts from a Melmevo Maths Point to a WPF Point
        /// </summary>
        /// <param name="point">The Melmevo Maths Point</param>
        /// <returns>The WPF Point</returns>
        public static Point ToWindowsPoint(this Maths.Point point)
        {
            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// Converts a WPF point to a Melmevo Maths Point 
        /// </summary>
        /// <param name="point">The WPF Point</param>
        /// <returns>The Melmevo Maths Point</returns>
        public static Maths.Point ToMelmevoPoint(this Point point)
        {
            return new Maths.Point(point.X, point.Y);
        }

        /// <summary>
        /// Calculate the distance to another <see cref="LocalTangentPlane"/>.
        /// Note:  This only measures the east and north, not down
        /// </summary>
        /// <param name="pt">The first point</param>
        /// <param name="otherpt">The second point to measure from</param>
        /// <returns>The distance between two points</returns>
        public static double Distance2DFrom(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            // Down is left out, so two points that differ only in height give 0.
            var eastDiff = pt.East - otherpt.East;
            var northDiff = pt.North - otherpt.North;

            return Math.Sqrt((eastDiff * eastDiff) + (northDiff * northDiff));
        }

        /// <summary>
        /// Calculate the distance between this point and another point
        /// </summary>
        /// <param name="pt">The first point</param>
        /// <param name="otherpt">The second point to measure from</param>
        /// <returns>The distance between two points</returns>
        public static double DistanceFrom(this Point pt, Point otherpt)
        {
            var ptdiff = new Point(pt.X - otherpt.X, pt.Y - otherpt.Y);

            return Math.Sqrt((ptdiff.X * ptdiff.X) + (ptdiff.Y * ptdiff.Y));
        }

        /// <summary>
        /// Adds two <see cref="LocalTangentPlane"/> together
        /// </summary>
        /// <param name="pt">The first LocalTangentPlane</param>
        /// <param name="otherpt">The second LocalTangentPlane</param>
        /// <returns>The sum of the two tangent planes</returns>
        public static LocalTangentPlane Add(this LocalTangentPlane pt, LocalTangentPlane otherpt)
        {
            // The sum is taken component by component, so the result is only meaningful when both
            // offsets share the same reference origin.
            return new LocalTangentPlane(pt.North + otherpt.North, pt.East + otherpt.East, pt.Down + otherpt.Down);
        }

        /// <summary>
        /// Converts a DataSource->Geodetic to a Geodetics.Geodetic
        /// </summary>
        /// <param name="pt">The DataSource->Geodetic</param>
        /// <returns>The Geodetics.Geodetic</returns>
        public static Geodetics.Geodetic ToNewGeodetic(this DataSource.Geodetic pt)
        {
            return new Geodetics.Geodetic(pt.Latitude, pt.Longitude, pt.Altitude);
        }

        /// <summary>
        /// Converts a DataSource->LocalTangentPlane to a Geodetics.LocalTangentPlane
        /// </summary>
        /// <param name="pt">The DataSource->LocalTangentPlane</param>
        /// <returns>The Geodetics.LocalTangentPlane</returns>
        public static Geodetics.LocalTangentPlane ToNewLocalTangentPlane(this DataSource.LocalTangentPlane pt)
        {
            return new Geodetics.LocalTangentPlane(pt.North, pt.East, pt.Down);
        }

        /// <summary>
        /// Converts a Geodetic to Ecef using the WGS84 Datum and EGM96 Geoid 
        /// </summary>
        /// <param name="pt">The Geodetic to convert</param>
        /// <returns>The Ecef</returns>
        public static Geodetics.Ecef ToEcefEGM96(this Geodetics.Geodetic pt)
        {
            return pt.ToEcef(Datum.WGS84, Geoid.EGM96);
        }

        /// <summary>
        /// Converts a <see cref="LocalTangentPlane" /> to Ecef using the WGS84 Datum and EGM96 Geoid 
        /// </summary>
        /// <param name="pt">The LocalTangentPlane to convert</param>
        /// <param name="reference">The reference Geodetic to use during the conversion</param>
        /// <returns>The Ecef</returns>
        public static Geodetics.Ecef ToEcefEGM96(this Geodetics.LocalTangentPlane pt, Geodetics.Geodetic reference)
        {
            // The reference is passed by ref, but it is this method's own copy, so the caller's
            // value is untouched.
            return pt.ToEcef(ref reference, Datum.WGS84, Geoid.EGM96);
        }

        /// <summary>
        /// Converts a ECEF to Geodetic using the WGS84 Datum and EGM96 Geoid 
        /// </summary>
        /// <param name="pt">The Ecef to convert</param>
        /// <returns>The Geodetic</returns>
        public static Geodetics.Geodetic ToGeodeticEGM96(this Geodetics.Ecef pt)
        {
            return pt.ToGeodetic(Datum.WGS84, Geoid.EGM96);
        }

        /// <summary>
        /// Gets the grid unit (2, 2.5, 5 or 10 times a power of ten) nearest to the given number
        /// </summary>
        /// <param name="interval">The number</param>
        /// <returns>The nearest grid unit, or NaN if none is found</returns>
        internal static double GetNearestGridUnit(this double interval)
        {
            // NaN stays here when no power of ten from 10^-10 to 10^10 is greater than interval. This
            // covers interval at or above 10^10, and interval that is NaN.
            double exponent = double.NaN;

            // get the exponential multiple that the diff will fit into.
            // we add 1 so that the list we create for our grid divisor 
            // can never have a number which equals or exceeds the diff
            // there must always be at least one grid line.
            for (int n = -10; n <= 10; n++)
            {
                // The first power above interval sets the exponent one step lower. For interval = 7, 10^1 is
                // the first, so expNum = 1. For interval = 0.3 it is 10^0, so expNum = 0.1. Zero or a
                // negative interval stops at n = -10, which gives 10^-11.
                if (Math.Pow(10, n) > interval)
                {
                    exponent = n - 1;
                    break;
                }
            }

            if (!double.IsNaN(exponent))
            {
                double expNum = Math.Pow(10, exponent);
                // These candidates are 2, 2.5, 5 and 10 times expNum. For interval = 7 they are 2, 2.5,
                // 5 and 10, with distances 5, 4.5, 2 and 3, so 5 is chosen. For interval = 0.3 they are
                // 0.2, 0.25, 0.5 and 1, so 0.25 is chosen.
                double first = expNum * 2, second = expNum * 2.5, third = expNum * 5, fourth = expNum * 10;

                // The different multiples of the exponent we check. 
                var firstDiff = Math.Abs(first - interval);
                var secondDiff = Math.Abs(second - interval);
                var thirdDiff = Math.Abs(third - interval);
                var fourthDiff = Math.Abs(fourth - interval);

                // Strict comparisons mean a tie goes to the larger candidate. For interval = 7.5, 5 and
                // 10 are equally near, so 10 is returned.
                if (firstDiff < secondDiff && firstDiff < thirdDiff && firstDiff < fourthDiff)
                {
                    return first;
                }

                if (secondDiff < thirdDiff && secondDiff < fourthDiff)
                {
                    return second;
                }

                if (thirdDiff < fourthDiff)
                {
                    return third;
                }

                // This is reached when 10 × expNum is nearest, or when it ties with a smaller
                // candidate.
                return fourth;
            }

            return double.NaN;
        }
    }
}
