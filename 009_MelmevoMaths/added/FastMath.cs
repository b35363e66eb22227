using System;

namespace Melmevo.Maths
{
    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static class FastMath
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
        public static double NormalizeRadiansPi(double radians)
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
    }
}
