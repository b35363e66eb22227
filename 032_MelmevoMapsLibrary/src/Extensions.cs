using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Melmevo.MapsLibrary
{
    /// <summary>
    /// Extension methods of Maps Library.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Converts to double.
        /// </summary>
        /// <param name="value">Input value.</param>
        /// <returns>Returns double value if applicable otherwise returns 0.</returns>
        public static double ToDouble(this string value)
        {
            // TryParse leaves result at 0 on failure, so null, empty, malformed or out-of-range
            // text returns 0 instead of throwing. Invariant culture makes "." the decimal point
            // whatever the thread culture.
            double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out double result);
            return result;
        }

        /// <summary>
        /// Converts to int.
        /// </summary>
        /// <param name="value">Input value.</param>
        /// <returns>Returns int value if applicable otherwise returns 0.</returns>
        public static int ToInt(this string value)
        {
            // NumberStyles.Number allows a decimal point, so "3.0" gives 3, but "3.5" and
            // overflowing values give 0.
            int.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out int result);
            return result;
        }

        /// <summary>
        /// Converts a collection of markers to collection of waypoints(markers).
        /// </summary>
        /// <param name="markers">Input markers.</param>
        /// <returns>Returns collection waypoints (markers).</returns>
        public static List<Marker> Waypoints(this List<Marker> markers)
        {
            // Returns the same list instance, so changes through either reference show in both.
            return markers;
        }

        /// <summary>
        /// Converts collection of markers to collection of geodetic.
        /// </summary>
        /// <param name="markers">Input markers.</param>
        /// <returns>Returns collection of geodetics.</returns>
        public static List<Geodetic> ToGeodetic(this List<Marker> markers)
        {
            // Keeps marker order. A null list throws ArgumentNullException from Select.
            return new List<Geodetic>(markers.Select(m => m.Location));
        }

        /// <summary>
        /// Converts to KML coordinates.
        /// </summary>
        /// <param name="position">Position in <see cref="Geodetic"/> format.</param>
        /// <param name="omitElevation"><see langword="true"/> to omit the elevation for KML else <see langword="false"/>.</param>
        /// <returns>Returns the position as KML coordinates.</returns>
        public static string ToKMLCoordinates(this Geodetic position,bool omitElevation = false)
        {
            // KML puts longitude first, then latitude, e.g. "8.5,47.25,410". With omitElevation
            // the third field is written as 0, so every tuple still has three values.
            return position.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture) + ","
                + position.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture) + ","
                + $"{(!omitElevation? (object)position.Altitude.ToString(CultureInfo.InvariantCulture):0)}";
        }
        
        /// <summary>
        /// Converts the radian to degrees.
        /// </summary>
        /// <param name="radians">Input radians value.</param>
        /// <returns>Returns the value of an angle in degrees SI units (°).</returns>
        /// <remarks>It is used by the extension methods added to structs that contain angle measurements in degrees SI units (°).</remarks>
        public static double RadiansToDegrees(this double radians)
        {
            // Rounding to 10 decimals trims binary error in the last digits. This caps precision
            // at 1e-10 degrees.
            return Math.Round((radians * 180.0) / Math.PI, 10);//To remove float precision error.
        }

        /// <summary>
        /// Converts the degrees to radian.
        /// </summary>
        /// <param name="degrees">Input degrees value.</param>
        /// <returns>Returns the value of an angle in radians SI units (rad).</returns>
        /// <remarks>It is used by the extension methods added to structs that contain angle measurements in degrees SI units (°).</remarks>
        public static double DegreesToRadians(this double degrees)
        {
            // Not rounded, so 180 gives exactly Math.PI and converting back relies on the rounding
            // in RadiansToDegrees.
            return (degrees * Math.PI) / 180.0;
        }
    }
}
