/*
 * Value converter for bindings that adds a double converter parameter to a double source value,
 * e.g. 10.0 with parameter 5.0 gives 15.0; any other value passes through unchanged, and
 * converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VBOXTestSuite.RibbonSupport
{
    public class AddValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double && parameter is double)
            {
                return (double)value + (double)parameter;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
