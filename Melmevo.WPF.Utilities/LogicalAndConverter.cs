using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// True when every bound value is true (a value that is not a bool counts as false).
    /// </summary>
    public class LogicalAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(value => value is bool flag && flag);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
