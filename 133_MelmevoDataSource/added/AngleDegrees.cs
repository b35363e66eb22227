namespace Melmevo.DataSource
{
    /// <summary>
    /// Helpers for angles in degrees, such as headings.
    /// </summary>
    public static class AngleDegrees
    {
        /// <summary>
        /// Brings an angle into the compass range [0, 360).
        /// </summary>
        public static double ToCompass(double degrees)
        {
            var result = degrees % 360.0;
            return result < 0 ? result + 360.0 : result;
        }

        /// <summary>
        /// Gives the signed shortest turn from <paramref name="to"/> to <paramref name="from"/>,
        /// in the range (-180, 180], e.g. 10 and 350 differ by 20.
        /// </summary>
        public static double DifferenceBetween(double from, double to)
        {
            var difference = ToCompass(from - to);
            return difference > 180.0 ? difference - 360.0 : difference;
        }
    }
}
