/*
 * Gives the visibility of a send-over-serial element from two bool bindings. It is collapsed when
 * sending over serial is not shown, visible when the default CAN earliest-time flag is true, and
 * hidden while keeping its space otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class ShowSendOverSerialConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other number of values, an unset binding, or a value that is not a bool
            // collapses the element.
            if (values.Length == 2
                && values[0] != DependencyProperty.UnsetValue
                && values[1] != DependencyProperty.UnsetValue
                && values[0] is bool showSendOverSerial
                && values[1] is bool defaultCanEarliestTime)
            {
                if (!showSendOverSerial)
                    return Visibility.Collapsed;
                
                // Hidden here keeps the element's layout space, so the columns stay aligned when
                // the CAN flag is false.
                return defaultCanEarliestTime ? Visibility.Visible : Visibility.Hidden;
            }
            
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
