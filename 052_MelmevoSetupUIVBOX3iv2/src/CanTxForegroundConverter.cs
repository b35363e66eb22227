/*
 * Multi-value converter that picks a text brush. values[0] is an availability flag and values[1]
 * is a packet type string, and only an available entry whose packet type differs from
 * VBoxCan.Unused gets the system window text brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class CanTxForegroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Indexes 0 and 1 are read directly, so the binding must supply at least two values.
            if (values[0] is bool isAvailable && isAvailable)
            {
                if (values[1] is string packetType && !string.Equals(packetType, VBoxCan.Unused))
                {
                    return SystemColors.WindowTextBrush;
                }
            }

            // An unavailable entry, an unused packet type or a non-string packet type all fall
            // back to gray.
            return Brushes.Gray;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
