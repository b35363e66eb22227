using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// The number helpers of <see cref="Melmevo.Core.Maths"/> under the name these files call them by:
    /// from this namespace "Maths" would otherwise find the namespace Melmevo.Maths (part 009).
    /// </summary>
    internal static class Maths
    {
        public static ValueIs Compare(double value, double compareTo, double tolerance = 1e-11) => Core.Maths.Compare(value, compareTo, tolerance);
    }
}
