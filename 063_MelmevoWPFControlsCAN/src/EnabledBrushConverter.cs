/*
 * Returns the bound brush while the element is enabled and otherwise the brush passed as the
 * converter parameter. It falls back to the control brush when inputs are missing or mistyped.
 * BitBox uses it for separators, with the gray text brush as the parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.WPF.Controls.CAN
{
    // values[0]    = current brush (Brush)
    // values[1]    = IsEnabled (Boolean)
    // parameter(1) = the brush used when the element is not enabled (Brush), for example SystemColors.GrayTextBrush
    internal class EnabledBrushConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || !(values[0] is Brush) || !(values[1] is Boolean))
            {
                return SystemColors.ControlBrush;
            }

            if ((bool)values[1])
            {
                return values[0] as Brush;
            }

            // A parameter that is not a brush, including null, leads to the control brush rather
            // than the bound brush.
            if (parameter is Brush)
            {
                return parameter as Brush;
            }

            return SystemColors.ControlBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
