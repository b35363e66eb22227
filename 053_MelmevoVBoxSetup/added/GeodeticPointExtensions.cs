using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Conversions of the unit's stored positions.
    /// </summary>
    public static class GeodeticPointExtensions
    {
        /// <summary>
        /// The stored point (latitude and longitude in radians, altitude in metres) as a position
        /// in degrees.
        /// </summary>
        public static Geodetic ToGeodetic(this GEODETICpoint_t point)
        {
            return new Geodetic(Melmevo.Core.Maths.RadianToDegree((double)point.LatRad), Melmevo.Core.Maths.RadianToDegree((double)point.LngRad), (double)point.Alt);
        }
    }
}
