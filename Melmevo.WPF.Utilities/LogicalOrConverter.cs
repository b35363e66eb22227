using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>True when any of the bound values is true.</summary>
    public class LogicalOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.Any(v => v is bool flag && flag);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
