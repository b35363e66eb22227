using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// True when the bound value equals the converter parameter (e.g. a plug-in's layout context
    /// and the context a tab stands for), false otherwise.
    /// </summary>
    public class CompareObjectsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool equal && equal ? parameter : Binding.DoNothing;
        }
    }
}
