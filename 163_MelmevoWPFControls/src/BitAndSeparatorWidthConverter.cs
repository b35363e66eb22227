/*
 * Adds up a width for eight bits and nine separators from two bound doubles, for use in a
 * MultiBinding.
 */
using System;
using System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    class BitAndSeparatorWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed int fails the double check, so both values must arrive as doubles.
            if (values == null || values.Length < 2 || !(values[0] is double) || !(values[1] is double))
            {
                return 33.0;
            }

            double bitWidth = (double)values[0];
            double separatorWidth = (double)values[1];

            // Example: bitWidth 10 and separatorWidth 2 give 80 + 18 = 98.
            return 8 * bitWidth + 9 * separatorWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
