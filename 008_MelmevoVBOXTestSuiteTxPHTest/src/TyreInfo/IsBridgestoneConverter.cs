using System.Windows;
using System.Windows.Data;

namespace Melmevo.VBOXTestSuite.TxPHTest.TyreInfo
{
    /// <summary>
    /// Represents a converter that converts a string into a visibility type.
    /// </summary>
    class IsBridgestoneConverter : IValueConverter
    {
        /// <summary>   
        /// Method to convert the string to an visibility type.
        /// </summary>
        /// <param name="value">
        /// The value that is produced by the binding target.
        /// </param>
        /// <param name="targetType">
        /// The type to convert to.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// Returns the visibility type of the input value passed in.
        /// </returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Matches "Bridgestone" with case ignored. Null or any value that is not a string is
            // collapsed.
            return string.Equals(value as string, "Bridgestone", System.StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new System.NotSupportedException();
        }
    }
}
