using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    /// <summary>
    /// The number helpers of <see cref="Melmevo.Core.Maths"/> under the names these files call them by:
    /// from this namespace "Maths" would otherwise find the namespace Melmevo.Maths (part 009).
    /// </summary>
    internal static class Maths
    {
        public static ValueIs Compare(double value, double compareTo, double tolerance = 1e-11) => Core.Maths.Compare(value, compareTo, tolerance);

        /// <summary>The value compared with another, equal within 1e-11.</summary>
        public static ValueIs Compare(this double value, double compareTo) => Core.Maths.Compare(value, compareTo);
    }
}
