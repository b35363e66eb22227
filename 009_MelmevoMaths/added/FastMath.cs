using System;

namespace Melmevo.Maths
{
    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static partial class FastMath
    {
        /// <summary>
        /// Relative tolerance used by <see cref="AlmostEquals(double, double)"/>.
        /// </summary>
        private const double RelativeTolerance = 1e-10;

        /// <summary>
        /// True when the two values are equal within a small relative tolerance (absolute near zero).
        /// </summary>
        public static bool AlmostEquals(double a, double b)
        {
            if (a == b)
            {
                return true;
            }

            double scale = Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
            return Math.Abs(a - b) <= RelativeTolerance * scale;
        }

        /// <summary>
        /// Wraps an angle in radians into the range [-pi, pi).
        /// </summary>
        public static double NormalizeRadiansPi(this double radians)
        {
            double twoPi = 2.0 * Math.PI;
            double wrapped = (radians + Math.PI) % twoPi;
            if (wrapped < 0)
            {
                wrapped += twoPi;
            }

            return wrapped - Math.PI;
        }

        /// <summary>
        /// Raises a value to a non-negative integer power by repeated squaring.
        /// </summary>
        public static double IntPow(double value, int exponent)
        {
            double result = 1.0;
            while (exponent > 0)
            {
                if ((exponent & 1) != 0)
                {
                    result *= value;
                }

                value *= value;
                exponent >>= 1;
            }

            return result;
        }

        /// <summary>
        /// True when the two decimals are equal within the same relative tolerance as the double form.
        /// </summary>
        public static bool AlmostEquals(decimal a, decimal b) => AlmostEquals((double)a, (double)b);

        /// <summary>
        /// The smallest whole number not below the value; a value within rounding error of a whole number gives
        /// that number. Saturates at the int range.
        /// </summary>
        public static int SafeCeilingToInt(this double value)
        {
            double rounded = Math.Round(value);
            return ClampToInt(AlmostEquals(value, rounded) ? rounded : Math.Ceiling(value));
        }

        /// <summary>
        /// The smallest whole number not below the value, saturating at the int range.
        /// </summary>
        public static int SafeCeilingToInt(this decimal value)
            => value >= int.MaxValue ? int.MaxValue : value <= int.MinValue ? int.MinValue : (int)decimal.Ceiling(value);

        /// <summary>
        /// The largest whole number not above the value; a value within rounding error of a whole number gives
        /// that number. Saturates at the int range.
        /// </summary>
        public static int SafeFloorToInt(this double value)
        {
            double rounded = Math.Round(value);
            return ClampToInt(AlmostEquals(value, rounded) ? rounded : Math.Floor(value));
        }

        /// <summary>
        /// The largest whole number not above the value, saturating at the int range.
        /// </summary>
        public static int SafeFloorToInt(this decimal value)
            => value >= int.MaxValue ? int.MaxValue : value <= int.MinValue ? int.MinValue : (int)decimal.Floor(value);

        /// <summary>
        /// The largest whole number not above the value.
        /// </summary>
        public static int FloorToInt(double value) => (int)Math.Floor(value);

        /// <summary>The largest whole number not greater than the value.</summary>
        public static double Floor(double value) => Math.Floor(value);

        /// <summary>Whether the value is a number and not infinite.</summary>
        public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        /// <summary>
        /// value + offset, saturating at 0 and uint.MaxValue instead of wrapping.
        /// </summary>
        public static uint SafeAdd(uint value, int offset)
        {
            long sum = (long)value + offset;
            return sum < 0 ? 0u : sum > uint.MaxValue ? uint.MaxValue : (uint)sum;
        }

        /// <summary>
        /// The lowest common multiple of two positive numbers.
        /// </summary>
        public static int LowestCommonMultiple(int a, int b)
        {
            int x = a, y = b;
            while (y != 0)
            {
                (x, y) = (y, x % y);
            }

            return a / x * b;
        }

        /// <summary>
        /// A power gain in decibels as a linear power ratio (10^(dB/10)).
        /// </summary>
        public static double GainToLevel(double decibels) => Math.Pow(10.0, decibels / 10.0);

        private static int ClampToInt(double value)
            => double.IsNaN(value) ? 0 : value >= int.MaxValue ? int.MaxValue : value <= int.MinValue ? int.MinValue : (int)value;
    }
}
