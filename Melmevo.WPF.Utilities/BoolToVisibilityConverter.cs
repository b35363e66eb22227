using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// True gives Visible; false gives the Visibility passed as parameter (Collapsed without one).
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Visible : parameter is Visibility hidden ? hidden : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
