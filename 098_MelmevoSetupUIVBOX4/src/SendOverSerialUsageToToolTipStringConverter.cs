/*
 * Picks the tooltip for a send-over-serial or send-over-CAN option from bindings [isLogging,
 * isSentOverSerialChecked]. Logging gives no tooltip; otherwise a checked serial option gets the
 * sent-by-default text, and the rest get the disabled-because-not-logging text, in its CAN form
 * when the parameter is exactly "SendOverCan".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.SetupUI.VBOX4.Properties;

namespace Melmevo.SetupUI.VBOX4
{
    class SendOverSerialUsageToToolTipStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue is allowed so unresolved bindings use defaults; other wrong types give
            // null.
            if (values == null || values.Length < 2 ||
                (!(values[0] is bool) && values[0] != DependencyProperty.UnsetValue)
                || (!(values[1] is bool) && values[1] != DependencyProperty.UnsetValue))
            {
                return null;
            }
            // An unresolved logging value counts as logging and hides the tooltip.
            var isLogging = values[0] is bool ? (bool)values[0] : true;
            var isSentOverSerialChecked = values[1] is bool ? (bool)values[1] : false;
            if (isLogging)
            {
                return null;
            }
            else if (isSentOverSerialChecked)
            {
                return Resources.SendOverSerialSentByDefaultToolTip;
            }
            else if (parameter is string sentOverType && string.Equals(sentOverType, "SendOverCan"))
            {
                return Resources.SendOverCanDisabledBecauseOfNotLoggingToolTip;
            }
            else
            {
                return Resources.SendOverSerialDisabledBecauseOfNotLoggingToolTip;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
