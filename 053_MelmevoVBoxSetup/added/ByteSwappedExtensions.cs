using Melmevo.Core;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Comparisons of the unit's stored values and of settings, equal within a tolerance.
    /// </summary>
    public static class ByteSwappedExtensions
    {
        /// <summary>
        /// How the stored value compares with another, equal within epsilon.
        /// </summary>
        public static ValueIs Compare(this ByteSwapped.Double value, double compareTo, double epsilon) =>
            Melmevo.Core.Maths.Compare(value, compareTo, epsilon);

        /// <summary>
        /// How a value compares with another, equal within epsilon.
        /// </summary>
        public static ValueIs Compare(this double value, double compareTo, double epsilon) =>
            Melmevo.Core.Maths.Compare(value, compareTo, epsilon);
    }
}
