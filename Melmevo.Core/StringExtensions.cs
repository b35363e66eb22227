namespace Melmevo.Core
{
    /// <summary>
    /// Text helpers for labels and fixed-length names.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The text with its first letter in upper case (the rest as it is).
        /// </summary>
        public static string FirstLetterToUpperCase(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// The text cut to at most the given number of characters.
        /// </summary>
        public static string TrimToLength(this string text, int length)
        {
            return text != null && text.Length > length ? text.Substring(0, length) : text;
        }
    }
}
