using Melmevo.Geodetics;
using Melmevo.VBox.Setup;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// The ADAS points of a unit's EEPROM (053's point structures) as the geodetic and local points
    /// that the sessions draw.
    /// </summary>
    internal static class EepromPointExtension
    {
        /// <summary>
        /// The point in radians and metres.
        /// </summary>
        internal static Geodetic ToGeodetic(this GEODETICpoint_t point) => new Geodetic(point.LatRad, point.LngRad, point.Alt);

        /// <summary>
        /// The point (east, north, up in centimetres) in metres north, east and down.
        /// </summary>
        internal static LocalTangentPlane ToLocalTangentPlane(this ENUpoint_t point) => new LocalTangentPlane(point.yLat / 100.0, point.xLng / 100.0, -point.zUp / 100.0);
    }
}
