using System.Collections.Generic;
using System.Linq;
using System;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// An Extended class featuring useful functions for finding items in a dictionary that is an entirely valid Dictionary
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// A function to check if a dictionary contains a key but with the string comparison to be ignoring case
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="dictionary">The dictionary this is being extended for</param>
        /// <param name="key">The key to check for inside the dictionary (case insensitively)</param>
        /// <returns>True if the dictionary contains the key, compared ignoring case when the key is a string</returns>
        public static bool ContainsKeyIgnoreCase<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            // For string keys this scans every key, so it takes linear time rather than a hash
            // lookup. Keys of any other type use the dictionary's own comparer.
            return (key as string != null) ?
               dictionary.Keys.OfType<string>().Any(k => string.Equals(k, key as string, StringComparison.InvariantCultureIgnoreCase)) :
               dictionary.ContainsKey(key);
        }
    }
}
