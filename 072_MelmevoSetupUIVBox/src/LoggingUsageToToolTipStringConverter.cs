/*
 * Builds a tooltip for an input that is not always on. It lists which features currently use that
 * input: sending over serial, a log condition and CAN pass-through. The tooltip text comes from a
 * localised format chosen by how many features apply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.VBox.Setup;
using Melmevo.SetupUI.VBox.Properties;

namespace Melmevo.SetupUI.VBox
{
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    internal class LoggingUsageToToolTipStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns no tooltip for a null values array or one with fewer than four entries, and
            // for entries that fail these type checks; DependencyProperty.UnsetValue entries pass
            // the checks.
            if (values == null || values.Length < 4 || (!(values[0] is bool) && (values[1] != DependencyProperty.UnsetValue) || (!(values[1] is bool) && (values[1] != DependencyProperty.UnsetValue) || (!(values[2] is AdvancedLoggingUsage) && (values[2] != DependencyProperty.UnsetValue) || (!(values[3] is CanPassThroughUsage) && (values[3] != DependencyProperty.UnsetValue))))))
            {
                return null;
            }

            // A missing or non-bool first value counts as always on, so no tooltip is shown.
            var alwaysOnInput0 = (values[0] as bool?) ?? true;
            if (alwaysOnInput0)
            {
                return null;
            }

            // An unset serial flag counts as not sending.
            var sendOverSerial = (values[1] as bool?) ?? false;
            // An unset usage reads as None, which counts as not in use.
            var logCondition = ((values[2] as AdvancedLoggingUsage?) ?? AdvancedLoggingUsage.None) != AdvancedLoggingUsage.None;
            var canPassThrough = ((values[3] as CanPassThroughUsage?) ?? CanPassThroughUsage.None) != CanPassThroughUsage.None;

            // Items are added in a fixed order (serial, log condition, CAN pass-through) and are
            // passed to the format as arguments in that order.
            var items = new List<string>(3);
            if (sendOverSerial)
            {
                items.Add(Resources.LoggingSentOverSerialToolTipItem);
            }

            if (logCondition)
            {
                items.Add(Resources.LoggingLogConditionToolTipItem);
            }

            if (canPassThrough)
            {
                items.Add(Resources.LoggingCanPassThroughToolTipItem);
            }

            string format;
            // For example, serial and CAN pass-through give two items, so the two-item format is
            // used. If nothing uses the input, there is no tooltip.
            switch (items.Count)
            {
                case 0:
                    return null;
                case 1:
                    format = Resources.LoggingToolTipFormatOneItem;
                    break;
                case 2:
                    format = Resources.LoggingToolTipFormatTwoItems;
                    break;
                case 3:
                    format = Resources.LoggingToolTipFormatThreeItems;
                    break;
                default:
                    return null;
            }

            return string.Format(culture, format, items.ToArray());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
