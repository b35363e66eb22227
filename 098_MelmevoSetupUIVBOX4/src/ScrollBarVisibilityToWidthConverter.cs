/*
 * Maps a vertical scrollbar's Visibility to a width: the system scrollbar width when visible, zero
 * otherwise. A parameter of true inverts this, giving the width when the bar is hidden or
 * collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    class ScrollBarVisibilityToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed bool triggers the inversion; a string such as "True" from XAML takes
            // the normal mapping.
            if (parameter is bool isLeftMargin && isLeftMargin)
            {
                // The cast throws if the bound value is not a Visibility.
                switch ((Visibility)value)
                {
                    case Visibility.Visible:
                        return 0;
                    default:
                        return SystemParameters.VerticalScrollBarWidth;
                }
            }

            switch ((Visibility)value)
            {
                case Visibility.Visible:
                    return SystemParameters.VerticalScrollBarWidth;
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
