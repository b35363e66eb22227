namespace Melmevo.WPF.Controls
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Returns the first letter of the given string uppercase.
    /// </summary>
    internal class UpperFirstConverter : IValueConverter
    {
        /// <summary>
        /// Gets the a string representing the given string with the first letter uppercase rest lowercase.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type of the conversion.</param>
        /// <param name="parameter">The parameter of the converter.</param>
        /// <param name="culture">The culture information for the conversion.</param>
        /// <returns>A string representing the given string with the first letter uppercase rest lowercase.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string test = value as string;
            // Null, non-string, empty and whitespace-only input all give an empty string.
            if (!string.IsNullOrWhiteSpace(test))
            {
                // Only the first character of the whole string is raised and the rest lowered,
                // using the current culture rather than the culture parameter: "ENGLISH" gives
                // "English", and "português (brasil)" gives "Português (brasil)".
                return char.ToUpper(test[0]) + (test.Length > 1 ? test.Substring(1).ToLower() : string.Empty);
            }

            return string.Empty;
        }

        /// <summary>
        /// One way converter, not implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>NotImplementedException</returns>
        /// <exception cref="System.NotImplementedException">Not implemented.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One way only; writing back throws.
            throw new NotImplementedException();
        }
    }
}
