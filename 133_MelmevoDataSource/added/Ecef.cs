namespace Melmevo.DataSource
{
    /// <summary>
    /// An earth-centred, earth-fixed position in metres, the older form of
    /// <see cref="Melmevo.Geodetics.Ecef"/>, to which it converts.
    /// </summary>
    public struct Ecef
    {
        public Ecef(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        /// <summary>
        /// The given point as north/east/down metres from this one.
        /// </summary>
        public LocalTangentPlane ToNed(Ecef point) => (LocalTangentPlane)((Geodetics.Ecef)point).ToNed((Geodetics.Ecef)this);

        public static explicit operator Geodetics.Ecef(Ecef value) => new Geodetics.Ecef(value.X, value.Y, value.Z);

        // Implicit, so that the newer form that Geodetic.ToEcef gives is held where the older is kept.
        public static implicit operator Ecef(Geodetics.Ecef value) => new Ecef(value.X, value.Y, value.Z);
    }
}
