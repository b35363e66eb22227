namespace Melmevo.Core
{
    /// <summary>
    /// Rounding of values shown to the user, and angles in degrees turned to radians.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// The value rounded to the given number of decimals, halves away from zero (as <see cref="Maths.Round"/>).
        /// </summary>
        public static double Round(this double value, int decimals) => Maths.Round(value, decimals);

        /// <summary>The angle in degrees in radians (as <see cref="Maths.DegreeToRadian"/>).</summary>
        public static double DegreeToRadian(this double degrees) => Maths.DegreeToRadian(degrees);
    }
}
