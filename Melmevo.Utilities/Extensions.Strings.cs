using System;
using System.Collections.Generic;

namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>
        /// Splits the text at each separator in one pass, like string.Split with a single character.
        /// </summary>
        public static string[] FastSplit(this string text, char separator, StringSplitOptions options = StringSplitOptions.None)
        {
            var parts = new List<string>();
            var start = 0;
            for (var i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == separator)
                {
                    if (i > start || options != StringSplitOptions.RemoveEmptyEntries)
                        parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            return parts.ToArray();
        }
    }
}
