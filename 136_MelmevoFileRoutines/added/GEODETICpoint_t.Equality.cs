namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Two stored points are the same when latitude, longitude and altitude all match; the
    /// modules compare the local datum with its earlier value and with <see cref="PointNotSet"/>.
    /// </summary>
    public partial struct GEODETICpoint_t
    {
        public static bool operator ==(GEODETICpoint_t a, GEODETICpoint_t b) =>
            (double)a.LatRad == (double)b.LatRad && (double)a.LngRad == (double)b.LngRad && (double)a.Alt == (double)b.Alt;

        public static bool operator !=(GEODETICpoint_t a, GEODETICpoint_t b) => !(a == b);

        public override bool Equals(object obj) => obj is GEODETICpoint_t other && this == other;

        public override int GetHashCode() => ((double)LatRad).GetHashCode() ^ ((double)LngRad).GetHashCode() ^ ((double)Alt).GetHashCode();
    }
}
