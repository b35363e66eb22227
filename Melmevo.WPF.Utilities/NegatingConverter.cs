using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Turns a bool round, both ways; a value that is not a bool passes unchanged.
    /// </summary>
    public class NegatingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag ? !flag : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
