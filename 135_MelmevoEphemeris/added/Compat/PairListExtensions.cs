using System.Collections.Generic;

namespace Melmevo.Ephemeris
{
    /// <summary>
    /// Build compatibility for net48, whose Dictionary has no constructor taking key/value pairs:
    /// a pair sequence listed in this namespace becomes a dictionary, which that constructor overload takes.
    /// </summary>
    internal static class PairListExtensions
    {
        public static Dictionary<TKey, TValue> ToList<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            foreach (var pair in pairs)
            {
                dictionary.Add(pair.Key, pair.Value);
            }

            return dictionary;
        }
    }
}
