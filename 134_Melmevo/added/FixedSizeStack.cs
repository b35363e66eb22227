using System;
using System.Collections;
using System.Collections.Generic;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// A stack that holds at most Capacity items: pushing onto a full stack drops the oldest item. Index 0 and
    /// enumeration start at the newest item (as Stack&lt;T&gt;); ReverseElementAt counts from the oldest.
    /// </summary>
    public class FixedSizeStack<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int newest = -1;
        private int count;

        public FixedSizeStack(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }

            items = new T[capacity];
        }

        /// <summary>The most items the stack holds.</summary>
        public int Capacity => items.Length;

        /// <summary>The number of items held.</summary>
        public int Count => count;

        /// <summary>Puts the item on top, dropping the oldest item if the stack is full.</summary>
        public void Push(T item)
        {
            newest = (newest + 1) % items.Length;
            items[newest] = item;
            if (count < items.Length)
            {
                count++;
            }
        }

        /// <summary>Puts the item on top; an equal item already held is taken out first, so each is held once.</summary>
        public void PushDistinct(T item)
        {
            var others = new List<T>(count);
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = count - 1; i >= 0; i--)
            {
                T held = ElementAt(i);
                if (!comparer.Equals(held, item))
                {
                    others.Add(held);
                }
            }

            Clear();
            foreach (T held in others)
            {
                Push(held);
            }

            Push(item);
        }

        /// <summary>The newest item.</summary>
        public T Peek()
        {
            if (count == 0)
            {
                throw new InvalidOperationException("The stack is empty.");
            }

            return items[newest];
        }

        /// <summary>The item at the index counted from the newest (0).</summary>
        public T ElementAt(int index) => items[Slot(index)];

        /// <summary>The item at the index counted from the oldest (0).</summary>
        public T ReverseElementAt(int index) => ElementAt(count - 1 - index);

        /// <summary>Replaces the item at the index counted from the newest (0).</summary>
        public void ReplaceAt(int index, T item) => items[Slot(index)] = item;

        /// <summary>Removes every item.</summary>
        public void Clear()
        {
            Array.Clear(items, 0, items.Length);
            newest = -1;
            count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < count; i++)
            {
                yield return ElementAt(i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private int Slot(int index)
        {
            if (index < 0 || index >= count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return ((newest - index) % items.Length + items.Length) % items.Length;
        }
    }
}
