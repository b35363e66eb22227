using System.Collections;
using System.Collections.Generic;

namespace Melmevo.Utilities
{
    /// <summary>
    /// A read-only list of exactly one item.
    /// </summary>
    public sealed class SingleItemCollection<T> : IReadOnlyList<T>
    {
        private readonly T item;

        public SingleItemCollection(T item)
        {
            this.item = item;
        }

        public int Count => 1;

        public T this[int index] => index == 0 ? item : throw new System.ArgumentOutOfRangeException(nameof(index));

        public IEnumerator<T> GetEnumerator()
        {
            yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
