/*
 * Builds the tooltip explaining why a channel that is not logged is still used, from bindings
 * [isLogging, sentOverSerial, AdvancedLoggingUsage, CanPassThroughUsage]. Null means no tooltip:
 * when logging, on bad input, or when nothing uses the channel. Each usage found adds a reason
 * string, and the count picks the format that joins them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    class LoggingUsageToToolTipStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // DependencyProperty.UnsetValue is accepted in every slot so unresolved bindings fall
            // back to the defaults below; any other wrong type gives null.
            if (values == null || values.Length < 4 ||
                (!(values[0] is bool) && values[0] != System.Windows.DependencyProperty.UnsetValue)
                    || (!(values[1] is bool) && values[1] != System.Windows.DependencyProperty.UnsetValue)
                    || (!(values[2] is AdvancedLoggingUsage) && values[2] != System.Windows.DependencyProperty.UnsetValue)
                    || (!(values[3] is CanPassThroughUsage) && values[3] != System.Windows.DependencyProperty.UnsetValue))
            {
                return null;
            }

            // An unresolved logging value counts as logging, which suppresses the tooltip.
            var isLogging = values[0] is bool ? (bool)values[0] : true;

            if (isLogging)
            {
                return null;
            }

            var sentOverSerial = values[1] is bool ? (bool)values[1] : false;
            var logConditionUsage = values[2] is AdvancedLoggingUsage ? (AdvancedLoggingUsage)values[2] : default(AdvancedLoggingUsage);
            // Any value other than the enum default counts as a usage; the CAN pass-through check
            // below works the same way.
            var hasLogCondition = logConditionUsage != default(AdvancedLoggingUsage);
            var canPassThroughUsage = values[3] is CanPassThroughUsage ? (CanPassThroughUsage)values[3] : default(CanPassThroughUsage);
            var hasCanPassThrough = canPassThroughUsage != default(CanPassThroughUsage);

            // Sized for the three possible reasons.
            var reasonList = new List<string>(3);

            if (sentOverSerial)
                reasonList.Add(Resources.LoggingSentOverSerialToolTipItem);

            if (hasLogCondition)
                reasonList.Add(Resources.LoggingLogConditionToolTipItem);

            if (hasCanPassThrough)
                reasonList.Add(Resources.LoggingCanPassThroughToolTipItem);

            string resourceString;

            // Example: sent over serial plus CAN pass-through gives two reasons, so the two-item
            // format receives them in the order serial, then CAN.
            switch (reasonList.Count)
            {
                case 0:
                    return null;
                case 1:
                    resourceString = Resources.LoggingToolTipFormatOneItem;
                    break;
                case 2:
                    resourceString = Resources.LoggingToolTipFormatTwoItems;
                    break;
                case 3:
                    resourceString = Resources.LoggingToolTipFormatThreeItems;
                    break;
                default:
                    return null;
            }

            // The reasons become the format arguments, formatted with the binding's culture.
            return string.Format(culture, resourceString, reasonList.ToArray());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
