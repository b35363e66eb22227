using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ObraLix.Views
{
    /// <summary>
    /// Converter to allow binding the Visibility of a UI object to the null or empty state of the bound data.
    /// </summary>
    internal class StringIsNullOrEmptyToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Implements a one way Convert operation from a string into Visible or Collapsed for UI controls
        /// </summary>
        /// <param name="value"> String to be tested for null or empty </param>
        /// <param name="targetType"> Visibilty </param>
        /// <param name="parameter"> "Invert" to invert the result </param>
        /// <param name="culture"> Unused </param>
        /// <returns>Visibility of the object set as visible or collapsed </returns>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // An unset binding value counts as empty. Any non-string value makes the cast throw.
            bool visibility = value != DependencyProperty.UnsetValue && !string.IsNullOrEmpty((string)value);

            // Invert visibility when required.
            if ((string)parameter == "Invert")
                visibility = !visibility;
            // Collapsed rather than Hidden, so an empty string also frees the layout space.
            return visibility ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Object to convert back to as the conversion is one way the ConvertBack cannot be called
        /// </summary>
        /// <param name="value">no value used.</param>
        /// <param name="targetType"> no value used.</param>
        /// <param name="parameter">no value used.</param>
        /// <param name="culture">no value used.</param>
        /// <returns>no value returned.</returns>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The binding is one way only. Two-way use throws.
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
