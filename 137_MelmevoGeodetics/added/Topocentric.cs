namespace Melmevo.Geodetics
{
    /// <summary>
    /// A direction seen from a point on the Earth. Elevation is the angle above the horizon in radians;
    /// Zenith is straight up.
    /// </summary>
    public readonly struct Topocentric
    {
        public Topocentric(double elevation)
        {
            Elevation = elevation;
        }

        /// <summary>Straight up: elevation π/2.</summary>
        public static readonly Topocentric Zenith = new Topocentric(System.Math.PI / 2);

        /// <summary>The angle above the horizon in radians.</summary>
        public double Elevation { get; }
    }
}
