using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Chains converters: each converts the previous one's result, in order (back in reverse).
    /// In a multi-binding the first converter is a multi-value one that combines the bound values.
    /// </summary>
    public class ValueConverterGroup : IValueConverter, IMultiValueConverter
    {
        public List<object> Converters { get; } = new List<object>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Chain(Converters, value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Enumerable.Reverse(Converters).Cast<IValueConverter>().Aggregate(value, (current, converter) => converter.ConvertBack(current, targetType, parameter, culture));
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object combined = ((IMultiValueConverter)Converters[0]).Convert(values, targetType, parameter, culture);
            return Chain(Converters.Skip(1), combined, targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static object Chain(IEnumerable<object> converters, object value, Type targetType, object parameter, CultureInfo culture)
        {
            return converters.Cast<IValueConverter>().Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }
    }
}
