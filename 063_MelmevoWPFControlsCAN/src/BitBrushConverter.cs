/*
 * Chooses the fill brush for one bit rectangle from the signal value, the reserved mask, four
 * brushes and the enabled flag. The parameter selects the bit as a one-bit mask: BitBox gives each
 * bit its own converter with parameter 1 << index, so bit 0 uses 0x01 and bit 7 uses 0x80. When
 * enabled, a set bit that is also reserved shows the error brush. When disabled, any bit that is
 * set or reserved turns dark and every other bit uses the control brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.WPF.Controls.CAN
{
    // values[0]    = current value of the CAN-bus signal (byte)
    // values[1]    = current value of the reserved bit (byte)
    // values[2]    = active bit brush (Brush)
    // values[3]    = inactive bit brush (Brush)
    // values[4]    = reserved bit brush (Brush)
    // values[5]    = error bit brush (Brush)
    // values[6]    = IsEnabled (bool)
    // parameter(1) = the bit this value converter converts (byte)
    internal class BitBrushConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            byte value, reservedValue, bitselector;
            bool isEnabled;

            // A missing or wrongly typed value, reserved mask, enabled flag or parameter yields
            // the control brush; the brush entries are not type-checked here.
            if (values == null || values.Length < 7 || !((values[0]) is byte) || !((values[1]) is byte) || !((values[6]) is bool) || !((parameter) is byte))
            {
                return SystemColors.ControlBrush;
            }

            bitselector = (byte)parameter;
            value = (byte)values[0];
            reservedValue = (byte)values[1];
            isEnabled = (bool)values[6];

            // Example: value 0x05 with selector 0x04 counts as set, and if the reserved mask also
            // has 0x04 and the control is enabled, the error brush is returned.
            if ((value & bitselector) != 0)
            {
                if (isEnabled)
                {
                    if ((reservedValue & bitselector) != 0)
                    {
                        return values[5];
                    }

                    return values[2] as Brush;
                }
                else
                {
                    return SystemColors.ControlDarkBrush;
                }
            }
            else
            {
                // A clear bit that is reserved shows the reserved brush, so reserved bits stay
                // visible while their value is zero.
                if ((reservedValue & bitselector) != 0)
                {
                    if (isEnabled)
                    {
                        return values[4] as Brush;
                    }
                    else
                    {
                        return SystemColors.ControlDarkBrush;
                    }
                }
                else
                {
                    if (isEnabled)
                    {
                        return values[3] as Brush;
                    }
                    else
                    {
                        return SystemColors.ControlBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Conversion back is not performed, and the method returns null for any input.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
