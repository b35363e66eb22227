using System;
using System.Collections.Generic;

namespace Melmevo.Core
{
    /// <summary>
    /// Number helpers shared by the suite.
    /// </summary>
    public static partial class Maths
    {
        /// <summary>
        /// Compares two values, taking them as equal when they differ by no more than epsilon.
        /// </summary>
        public static ValueIs Compare(double value, double compareTo, double epsilon = 1e-11)
        {
            if (Math.Abs(value - compareTo) <= epsilon)
            {
                return ValueIs.Equal;
            }
            return value < compareTo ? ValueIs.Less : ValueIs.Greater;
        }

        /// <summary>
        /// Rounds to the number of decimal places, halves away from zero (2.5 gives 3).
        /// </summary>
        public static double Round(double value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);

        public static double DegreeToRadian(double degrees) => degrees * Math.PI / 180.0;

        public static double RadianToDegree(double radians) => radians * 180.0 / Math.PI;

        /// <summary>
        /// Minutes of arc (as the units log latitude and longitude) to radians.
        /// </summary>
        public static double MinutesToRadians(double minutes) => DegreeToRadian(minutes / 60.0);

        public static double RadiansToMinutes(double radians) => RadianToDegree(radians) * 60.0;

        /// <summary>
        /// The Y value at <paramref name="x"/> on the straight line through (x1, y1) and (x2, y2).
        /// </summary>
        public static double FindExactValue(double x2, double x1, double x, double y2, double y1) =>
            y1 + (y2 - y1) * (x - x1) / (x2 - x1);

        /// <summary>
        /// Bearing in degrees (0 to 360, clockwise from north) from the first east/north point to the second.
        /// </summary>
        public static double CalculateAngle(double east1, double north1, double east2, double north2)
        {
            double angle = RadianToDegree(Math.Atan2(east2 - east1, north2 - north1));
            return angle < 0 ? angle + 360 : angle;
        }

        /// <summary>
        /// Moving average over the values up to <paramref name="window"/> places either side of each one
        /// (fewer at the ends of the list).
        /// </summary>
        public static List<double> WindowSmooth(List<double> data, int window)
        {
            var result = new List<double>(data.Count);
            for (int i = 0; i < data.Count; i++)
            {
                int first = Math.Max(0, i - window), last = Math.Min(data.Count - 1, i + window);
                double sum = 0;
                for (int j = first; j <= last; j++)
                {
                    sum += data[j];
                }
                result.Add(sum / (last - first + 1));
            }
            return result;
        }

        /// <summary>
        /// The value with its bytes in reverse order (0x1234 gives 0x3412).
        /// </summary>
        public static short ByteSwap(this short value) => (short)ByteSwap((ushort)value);

        public static ushort ByteSwap(this ushort value) => (ushort)((value << 8) | (value >> 8));

        public static int ByteSwap(this int value) => (int)ByteSwap((uint)value);

        public static uint ByteSwap(this uint value) =>
            (value << 24) | ((value & 0xFF00) << 8) | ((value >> 8) & 0xFF00) | (value >> 24);

        public static long ByteSwap(this long value) => (long)ByteSwap((ulong)value);

        public static ulong ByteSwap(this ulong value) => ((ulong)ByteSwap((uint)value) << 32) | ByteSwap((uint)(value >> 32));

        public static float ByteSwap(this float value)
        {
            var bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return BitConverter.ToSingle(bytes, 0);
        }

        public static double ByteSwap(this double value) => BitConverter.Int64BitsToDouble(ByteSwap(BitConverter.DoubleToInt64Bits(value)));
    }
}
