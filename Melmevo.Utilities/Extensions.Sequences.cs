using System;
using System.Collections.Generic;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Sequence extension methods.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// Runs the action on each element in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// The position of the first element equal to <paramref name="item"/>; -1 when there is none.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            int index = 0;
            foreach (T element in source)
            {
                if (EqualityComparer<T>.Default.Equals(element, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Projects each element with the one before it: n elements give n - 1 results.
        /// </summary>
        public static IEnumerable<TResult> SelectPair<T, TResult>(this IEnumerable<T> source, Func<T, T, TResult> selector)
        {
            using (IEnumerator<T> e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                {
                    yield break;
                }

                T previous = e.Current;
                while (e.MoveNext())
                {
                    T current = e.Current;
                    yield return selector(previous, current);
                    previous = current;
                }
            }
        }
    }
}
