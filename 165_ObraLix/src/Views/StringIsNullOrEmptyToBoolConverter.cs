using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ObraLix.Views
{
    /// <summary>
    /// Converter to allow binding a boolean property of a UI object to the null or empty state of the bound data.
    /// </summary>
    internal class StringIsNullOrEmptyToBoolConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // An unset value counts as empty, so this gives false (or true when inverted) until
            // the binding resolves.
            bool boolVal = value != DependencyProperty.UnsetValue && !string.IsNullOrEmpty((string)value);

            // The parameter is compared case-sensitively with "Invert".
            if ((string)parameter == "Invert")
                boolVal = !boolVal;
            return boolVal;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
