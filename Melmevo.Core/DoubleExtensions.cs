namespace Melmevo.Core
{
    /// <summary>
    /// Rounding of values shown to the user.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// The value rounded to the given number of decimals, halves away from zero (as <see cref="Maths.Round"/>).
        /// </summary>
        public static double Round(this double value, int decimals) => Maths.Round(value, decimals);
    }
}
