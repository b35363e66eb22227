using System;

namespace Melmevo.Core
{
    /// <summary>
    /// Number helpers shared by the suite.
    /// </summary>
    public static class Maths
    {
        /// <summary>
        /// Compares two values, taking them as equal when they differ by no more than the tolerance.
        /// </summary>
        public static ValueIs Compare(double value, double compareTo, double tolerance = 1e-11)
        {
            if (Math.Abs(value - compareTo) <= tolerance)
            {
                return ValueIs.Equal;
            }
            return value < compareTo ? ValueIs.Less : ValueIs.Greater;
        }

        /// <summary>
        /// The value with its bytes in reverse order (0x1234 gives 0x3412).
        /// </summary>
        public static short ByteSwap(short value) => (short)ByteSwap((ushort)value);

        public static ushort ByteSwap(ushort value) => (ushort)((value << 8) | (value >> 8));

        public static int ByteSwap(int value) => (int)ByteSwap((uint)value);

        public static uint ByteSwap(uint value) =>
            (value << 24) | ((value & 0xFF00) << 8) | ((value >> 8) & 0xFF00) | (value >> 24);
    }
}
