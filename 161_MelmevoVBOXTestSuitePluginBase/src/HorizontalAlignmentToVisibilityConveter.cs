using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// This maps only HorizontalAlignment.Stretch to Visible. Left, Center, Right, null and any
    /// non-alignment value all give Collapsed, which takes no layout space.
    /// </summary>
    public class HorizontalAlignmentToVisibilityConveter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converter for Horizontal Alignment to Visibility
        /// </summary>
        /// <param name="value">The input value</param>
        /// <param name="targetType">The type of the target of the conversion</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="culture">The culture</param>
        /// <returns>The Visibility</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed HorizontalAlignment passes this test, and null does not.
            if (value is HorizontalAlignment)
            {
                if ((HorizontalAlignment)value == HorizontalAlignment.Stretch)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Doesn't Covert Back
        /// </summary>
        /// <param name="value">The input value</param>
        /// <param name="targetType">The type of the target of the conversion</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="culture">The culture</param>
        /// <returns>Never returns</returns>
        /// <exception>Not Supported Exception</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bind with this converter one-way only. A TwoWay binding would throw here when the
            // target writes back.
            throw new NotSupportedException();
        }

        #endregion
    }
}
