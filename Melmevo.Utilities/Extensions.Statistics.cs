using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Statistics over a sequence of doubles.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// Middle value of the sorted values, or the mean of the two middle ones for an even count;
        /// NaN for an empty sequence.
        /// </summary>
        public static double Median(this IEnumerable<double> source)
        {
            var sorted = source.OrderBy(v => v).ToList();
            if (sorted.Count == 0) return double.NaN;
            int mid = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2.0;
        }

        /// <summary>
        /// Population standard deviation (divides by the count); 0 for fewer than two values.
        /// </summary>
        public static double StdDev(this IEnumerable<double> source)
        {
            var values = source.ToList();
            if (values.Count < 2) return 0;
            double mean = values.Average();
            return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / values.Count);
        }

        /// <summary>
        /// Harmonic mean: the count divided by the sum of the reciprocals (suits averaging rates such
        /// as speeds over equal distances); NaN for an empty sequence.
        /// </summary>
        public static double HarmonicAverage(this IEnumerable<double> source)
        {
            var values = source.ToList();
            return values.Count == 0 ? double.NaN : values.Count / values.Sum(v => 1d / v);
        }
    }
}
