using System.Linq;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Whether a unit's byte (its sub type, say) is one of the values given as numbers.
    /// </summary>
    internal static class ByteExtensions
    {
        internal static bool In(this byte value, params int[] values) => values.Contains(value);
    }
}
