using Melmevo.Geodetics;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The ADAS points as local tangent plane offsets: the settings hold a point's north in yLat,
    /// its east in xLng and its down offset in zUp (as the settings pages write them).
    /// </summary>
    public static class AdasPointExtensions
    {
        public static LocalTangentPlane ToLocalTangentPlane(this ENUpoint_t point) =>
            new LocalTangentPlane(point.yLat, point.xLng, point.zUp);

        /// <summary>The offset from the reference as an earth-centred position.</summary>
        public static Ecef ToEcef(this LocalTangentPlane point, ref Geodetic reference) => point.ToEcef(reference);
    }
}
