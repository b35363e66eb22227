/*
 * Maps a bool to Visible or Hidden, so false keeps the element's layout space. Any value that is
 * not a bool shows as Visible, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal class BoolToVisibleOrHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool param)
            {
                return param ? Visibility.Visible : Visibility.Hidden;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
