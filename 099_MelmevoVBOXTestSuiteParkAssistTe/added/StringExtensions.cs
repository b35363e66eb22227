namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    /// <summary>Reading the number at the end of a lane id ("Lane 2" gives 2).</summary>
    internal static class StringExtensions
    {
        /// <summary>The whole number the text ends with; null when it ends with no digit.</summary>
        public static int? ToInt32Suffix(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            int start = text.Length;
            while (start > 0 && char.IsDigit(text[start - 1]))
            {
                start--;
            }

            return start < text.Length && int.TryParse(text.Substring(start), out int value) ? value : (int?)null;
        }
    }
}
