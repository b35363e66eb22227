namespace Melmevo.Geodetics
{
    /// <summary>
    /// The reference ellipsoid of each datum.
    /// </summary>
    public static class DatumExtensions
    {
        /// <summary>Semi-major axis [m] and flattening of the datum's ellipsoid.</summary>
        public static (double SemiMajorAxis, double Flattening) Ellipsoid(this Datum datum)
        {
            switch (datum)
            {
                case Datum.PZ90: return (6378136.0, 1 / 298.25784);
                case Datum.GTRF:
                case Datum.CGCS2000: return (6378137.0, 1 / 298.257222101);
                default: return (Geodetic.SemiMajorAxis, Geodetic.Flattening);
            }
        }

        extension(Datum datum)
        {
            /// <summary>The semi-major axis [m] of the datum's ellipsoid.</summary>
            public double SemiMajorAxis => datum.Ellipsoid().SemiMajorAxis;

            /// <summary>The Earth's rotation rate [rad/s] that the constellation's interface specification gives.</summary>
            public double AngularVelocity => datum switch
            {
                Datum.PZ90 or Datum.CGCS2000 => 7.292115e-5,
                _ => 7.2921151467e-5,
            };

            /// <summary>The Earth's gravitational constant GM [m^3/s^2] that the constellation's interface specification gives.</summary>
            public double GM => datum switch
            {
                Datum.PZ90 => 3.9860044e14,
                Datum.GTRF or Datum.CGCS2000 => 3.986004418e14,
                _ => 3.986005e14,
            };

            /// <summary>The value of pi that the constellation's interface specification fixes for its message scale factors.</summary>
            public double PI => datum == Datum.PZ90 ? System.Math.PI : 3.1415926535898;
        }
    }
}
