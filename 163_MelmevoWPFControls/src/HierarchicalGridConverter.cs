/*
 * Converts between Visibility and bool for data binding: any Visibility other than Collapsed reads
 * as true, and null or a non-Visibility value as false. Back, only true gives Visible; false or
 * any non-bool value gives Collapsed.
 */
using System;
using System.Windows;

namespace Melmevo.WPF.Controls
{
    public class HierarchicalGridConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isVisible = false;

            if (value != null && value is Visibility)
            {
                // Hidden also counts as visible here, so Hidden converts to true and a round trip
                // returns Visible.
                isVisible = (Visibility)value != Visibility.Collapsed;
            }

            return isVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility vis = Visibility.Collapsed;

            if ((value is bool) && ((bool)value))
            {
                vis = Visibility.Visible;
            }

            return vis;
        }
    }
}
