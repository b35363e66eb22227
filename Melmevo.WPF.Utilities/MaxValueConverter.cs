using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// The largest of the bound values as a double (values that are not numbers count as 0); the
    /// setup UIs' channel usage table colours itself by its busiest usage with it.
    /// </summary>
    public class MaxValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values == null || values.Length == 0 ? 0.0 : values.Max(v => BindingHelper.ConvertToDouble(v).GetValueOrDefault());

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
