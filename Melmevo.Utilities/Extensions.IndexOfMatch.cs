using System;
using System.Collections.Generic;

namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>
        /// The position of the first element that matches <paramref name="predicate"/>; -1 when there is none.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T element in source)
            {
                if (predicate(element))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
