using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    internal static class EnumerableExtensions
    {
        /// <summary>True when the sequence is there and holds at least one element.</summary>
        internal static bool IsNotNullAndHasElements<T>(this IEnumerable<T> source) => source != null && source.Any();
    }
}
