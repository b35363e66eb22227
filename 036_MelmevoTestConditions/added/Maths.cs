using Melmevo.Core;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// The number helpers of <see cref="Melmevo.Core.Maths"/> under the name these files call them by:
    /// from this namespace "Maths" would otherwise find the namespace Melmevo.Maths (part 009).
    /// </summary>
    internal static class Maths
    {
        public static ValueIs Compare(double value, double compareTo, double tolerance = 1e-11) => Core.Maths.Compare(value, compareTo, tolerance);

        public static double FindExactValue(double x2, double x1, double x, double y2, double y1) => Core.Maths.FindExactValue(x2, x1, x, y2, y1);

        public static double DegreeToRadian(double degrees) => Core.Maths.DegreeToRadian(degrees);
    }
}
