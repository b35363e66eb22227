/*
 * Returns the bound brush while the bound enabled flag is true and the parameter brush otherwise.
 * It falls back to ControlBrush when the inputs are not a Brush and a bool, or when the parameter
 * is not a Brush.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    internal class EnabledBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 2 || !(values[0] is Brush) || !(values[1] is bool))
            {
                return SystemColors.ControlBrush;
            }

            // values[1] is the IsEnabled binding.
            if ((bool)values[1])
            {
                return (Brush)(values[0]);
            }
            else if (parameter is Brush)
            {
                return (Brush)parameter;
            }

            return SystemColors.ControlBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
