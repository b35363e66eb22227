/*
 * Turns bound channel state into display text for the setup UI.
 * LoggingUsageToToolTipStringConverter explains why a disabled control is disabled. It collects up
 * to three reasons in a fixed order and picks a format string by how many reasons it found.
 * GpsInfosToStringConverter joins groups of GPS info lines into one multi-line string. When there
 * is more than one group, it puts the matching engine number above each group, pairing engines
 * with groups by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.VBox.Setup;
using Melmevo.SetupUI.VBOX3i.Properties;

namespace Melmevo.SetupUI.VBOX3i
{
    internal class LoggingUsageToToolTipStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Check if the logging usage is disabled when the source isn't active
            if (values == null || values.Length < 4 ||
                (!(values[0] is bool) && values[1] != DependencyProperty.UnsetValue) ||
                (!(values[1] is bool) && values[1] != DependencyProperty.UnsetValue) ||
                (!(values[2] is AdvancedLoggingUsage) && values[2] != DependencyProperty.UnsetValue) ||
                (!(values[3] is CanPassThroughUsage) && values[3] != DependencyProperty.UnsetValue))
            {
                // A null or short array, or a value of an unexpected type, gives null, so no
                // tooltip override is applied.
                return null;
            }

            // Don't want to show an overriden tooltip if not disabled
            if (!(values[0] is bool isControlEnabled) || isControlEnabled)
            {
                // Only a disabled control gets a reason tooltip. A missing or non-bool enabled
                // flag also gives null.
                return null;
            }

            bool isSending = values[1] is bool flag && flag;
            // An enum counts as in use when its integer value is non-zero. UnsetValue or a zero
            // value means not in use.
            bool isLogging = (values[2] is AdvancedLoggingUsage ? (int)(AdvancedLoggingUsage)values[2] : 0) != 0;
            bool isPassingThrough = (values[3] is CanPassThroughUsage ? (int)(CanPassThroughUsage)values[3] : 0) != 0;

            // The order in which items are added fixes the placeholders. For example, sending plus
            // pass-through gives {0} as the serial item and {1} as the pass-through item.
            var items = new List<string>(3);
            if (isSending)
            {
                items.Add(Resources.LoggingSentOverSerialToolTipItem);
            }

            if (isLogging)
            {
                items.Add(Resources.LoggingLogConditionToolTipItem);
            }

            if (isPassingThrough)
            {
                items.Add(Resources.LoggingCanPassThroughToolTipItem);
            }

            string formatStr;
            switch (items.Count)
            {
                case 1:
                    formatStr = Resources.LoggingToolTipFormatOneItem;
                    break;
                case 2:
                    formatStr = Resources.LoggingToolTipFormatTwoItems;
                    break;
                case 3:
                    formatStr = Resources.LoggingToolTipFormatThreeItems;
                    break;
                default:
                    // With no reasons there is nothing to explain, so no tooltip is shown.
                    return null;
            }

            return String.Format(culture, formatStr, items.ToArray());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class GpsInfosToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Check the values are appropriate
            if (values == null || values.Length < 2 || !(values[1] is IEnumerable))
            {
                // A null or short array, or a second value that is not a collection, shows as
                // empty text.
                return String.Empty;
            }

            // Get a list of GPS engine numbers against the infos
            var engines = values[0] as IEnumerable<GpsEngineNumber>;
            // Elements that are not string sequences are dropped. The engines value may be null.
            var infos = System.Linq.Enumerable.OfType<IEnumerable<string>>(values[1] as IEnumerable);

            var builder = new StringBuilder();

            // If there is only one info, don't show the info GPS engine number 
            // (which will always be MainLogging)
            if (System.Linq.Enumerable.Count(infos) == 1)
            {
                AddLines(builder, System.Linq.Enumerable.First(infos));
            }
            else
            {
                // With zero groups the loop does not run, and the result is an empty string.
                for (int i = 0; i < infos.OfType<IEnumerable>().Count(); i++)
                {
                    // A blank line separates groups.
                    if (i > 0)
                    {
                        builder.AppendLine();
                    }

                    // A group gets a header only when an engine exists at the same index. For
                    // example, engines [A, B] with three groups gives headers A and B, and the
                    // third group has none.
                    if (engines != null && engines.Count() > i)
                    {
                        string engineNumberString = GlobalisedEnumConverter.ConvertToString(engines.ElementAt(i));
                        builder.AppendLine(engineNumberString);
                    }

                    AddLines(builder, infos.ElementAt(i));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Every line, including the last one, ends with a newline.
        /// </summary>
        private void AddLines(StringBuilder builder, IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                builder.AppendLine(line);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is one-way only.
            throw new NotImplementedException();
        }
    }
}
