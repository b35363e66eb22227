// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Extensions).
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items to the collection in their order.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
