using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>The comparison of <see cref="Melmevo.Core.Maths"/> written on the value, as these files call it.</summary>
    internal static class DoubleCompareExtensions
    {
        /// <summary>The value compared with another, equal within the tolerance.</summary>
        public static ValueIs Compare(this double value, double compareTo, double tolerance) => Core.Maths.Compare(value, compareTo, tolerance);
    }
}
