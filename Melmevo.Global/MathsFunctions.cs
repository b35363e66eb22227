using System;

namespace Melmevo.Global
{
    /// <summary>
    /// Number helpers of the file readers.
    /// </summary>
    public static class MathsFunctions
    {
        /// <summary>
        /// Compares two values, taking them as equal when they differ by no more than the tolerance.
        /// </summary>
        public static ValueIs Compare(double value, double compareTo, double tolerance = 1e-11)
        {
            if (Math.Abs(value - compareTo) <= tolerance)
            {
                return ValueIs.EqualTo;
            }
            return value < compareTo ? ValueIs.LessThan : ValueIs.GreaterThan;
        }
    }
}
