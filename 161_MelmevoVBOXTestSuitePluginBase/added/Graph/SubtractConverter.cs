using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// The first value less all the others (a legend's left edge: its position less its own width).
    /// A value that is no number counts as 0.
    /// </summary>
    public class SubtractConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return 0d;
            }

            double ToDouble(object value) => value is IConvertible c && !(value is string) ? c.ToDouble(CultureInfo.InvariantCulture) : 0d;
            return ToDouble(values[0]) - values.Skip(1).Sum(ToDouble);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
