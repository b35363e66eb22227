/*
 * Computes the pixel width of a row of eight bits and nine separators from two bound doubles, bit
 * width first and separator width second. If either value is missing or is not a double, it falls
 * back to widths 3 and 1, which gives 33.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.WPF.Controls.CAN
{
    // Formula: 8 * width of the bit + 9 * width of the separator
    internal class BitAndSeparatorWidthConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double width, separatorWidth;

            // A null or short array, or a first value that is not a boxed double, returns the
            // default.
            if (values == null || values.Length < 2 || !((values[0]) is double))
            {
                return 8 * 3.0 + 9 * 1.0; // Defaults: bit width = 3, separator width = 1
            }

            width = (double)values[0];

            if (!((values[1]) is double))
            {
                return 8 * 3.0 + 9 * 1.0; // Defaults: bit width = 3, separator width = 1
            }

            separatorWidth = (double)values[1];

            // For example, bit width 4 and separator width 2 give 8 * 4 + 9 * 2 = 50.
            return 8 * width + 9 * separatorWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
