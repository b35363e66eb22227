namespace Melmevo.DataSource
{
    /// <summary>
    /// A position on the WGS84 ellipsoid (latitude and longitude in radians, altitude in metres), the
    /// older form of <see cref="Melmevo.Geodetics.Geodetic"/>, to which it converts.
    /// </summary>
    public class Geodetic
    {
        public Geodetic(double latitude, double longitude, double altitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Altitude = altitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public double Altitude { get; }

        public static Geodetic FromDegrees(double latitude, double longitude, double altitude) => (Geodetic)Geodetics.Geodetic.FromDegrees(latitude, longitude, altitude);

        /// <summary>
        /// The position in the newer form, which a caller may hold as the older <see cref="Ecef"/>; its
        /// ToNed of an older reference gives this position seen from that reference, in the older LocalTangentPlane.
        /// </summary>
        public Geodetics.Ecef ToEcef() => ((Geodetics.Geodetic)this).ToEcef();

        /// <summary>The position in the older <see cref="Ecef"/> form, whose ToNed gives its argument seen from it.</summary>
        public Ecef ToEcef2() => this.ToEcef();

        // Implicit, so that a caller holding the older form hands it where the newer is taken (the
        // lane origin that 071's VBC export saves).
        public static implicit operator Geodetics.Geodetic(Geodetic value) => new Geodetics.Geodetic(value.Latitude, value.Longitude, value.Altitude);

        public static explicit operator Geodetic(Geodetics.Geodetic value) => new Geodetic(value.Latitude, value.Longitude, value.Altitude);

        public override string ToString() => ((Geodetics.Geodetic)this).ToString();
    }
}
