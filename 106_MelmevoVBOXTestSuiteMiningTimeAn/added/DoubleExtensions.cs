using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    /// <summary>
    /// The comparison of <see cref="Melmevo.Core.Maths"/> called on the value, as the service's
    /// files call it.
    /// </summary>
    internal static class DoubleExtensions
    {
        /// <summary>The value compared with another, equal within <paramref name="epsilon"/>.</summary>
        public static ValueIs Compare(this double value, double compareTo, double epsilon) => Core.Maths.Compare(value, compareTo, epsilon);
    }
}
