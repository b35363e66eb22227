namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Text case helpers for the messages the module pages build.
    /// </summary>
    internal static class StringCaseExtensions
    {
        /// <summary>
        /// The text with its first letter in upper case; empty or null text is returned as it is.
        /// </summary>
        public static string FirstLetterToUpperCase(this string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
    }
}
