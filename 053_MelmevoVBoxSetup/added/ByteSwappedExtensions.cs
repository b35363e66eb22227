using Melmevo.Core;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Comparisons of the unit's byte-swapped stored values.
    /// </summary>
    public static class ByteSwappedExtensions
    {
        /// <summary>
        /// How the stored value compares with another, equal within epsilon.
        /// </summary>
        public static ValueIs Compare(this ByteSwapped.Double value, double compareTo, double epsilon) =>
            Maths.Compare(value, compareTo, epsilon);
    }
}
