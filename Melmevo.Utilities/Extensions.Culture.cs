using System.Globalization;

namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>
        /// Rewrites text typed in the current culture (e.g. an expression) in the default form: the
        /// culture's decimal separator becomes '.' and then its list separator becomes ','. Text of a
        /// culture that already uses '.' is returned unchanged.
        /// </summary>
        public static string GetTextAsDefaultCulture(this string text)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
            if (text == null || decimalSeparator == ".")
            {
                return text;
            }

            return text.Replace(decimalSeparator, ".").Replace(culture.TextInfo.ListSeparator, ",");
        }
    }
}
