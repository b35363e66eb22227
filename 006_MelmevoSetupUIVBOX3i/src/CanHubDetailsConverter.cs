/*
 * A one-way WPF converter that turns a CAN hub detail into a labelled display string, picking the
 * format from the converter parameter string.
 */
using Melmevo.Utilities.Win;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3i
{
    public class CanHubDetailsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var details = parameter as string;
            switch (details)
            {
                case "SerialNumber":
                    var canHubSerialNumber = value as int?;
                    // A null serial number still yields the label and separator, followed by an
                    // empty string.
                    return SetupUI.VBOX3i.Properties.Resources.SerialNumber + ": " + (canHubSerialNumber == null ? string.Empty : canHubSerialNumber.ToString());
                case "FirmwareVersion":
                    // Any value that is not a boxed double, such as null or an int, is shown as
                    // 0.00.
                    var canHubFirmwareVersion = value is Double ? (double)value : 0.00;
                    return SetupUI.VBOX3i.Properties.Resources.FirmwareVersion + ": " + canHubFirmwareVersion.ToString("0.00");
                default:
                    // Any other parameter passes the value through only when it is already a
                    // string; otherwise the result is null.
                    return value as string;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
