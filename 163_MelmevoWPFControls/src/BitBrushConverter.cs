/*
 * Chooses the fill of one bit cell from the byte, two brushes and an enabled flag, testing the
 * byte against the mask passed as the parameter; input of the wrong shape yields ControlBrush.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    internal class BitBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 4 || !(values[0] is byte) || !(values[3] is bool) || !(parameter is byte))
            {
                return SystemColors.ControlBrush;
            }

            byte byteValue = (byte)(values[0]);
            bool isEnabled = (bool)values[3];

            // Any non-zero AND means the bit is set; for example, 0x0A & 0x08 = 0x08.
            if ((byteValue & (byte)parameter) > 0)
            {
                return isEnabled ? values[1] as Brush : SystemColors.ControlDarkBrush;
            }

            return isEnabled ? values[2] as Brush : SystemColors.ControlBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
