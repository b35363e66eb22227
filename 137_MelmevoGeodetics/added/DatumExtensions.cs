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
    }
}
