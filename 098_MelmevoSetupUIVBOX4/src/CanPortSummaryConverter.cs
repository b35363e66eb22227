/*
 * Builds the text shown for a CAN port from the settings object in values[0]; any other value
 * yields null. A bool parameter of true selects the port summary. For FD port types this is the
 * bus name plus baud rate and termination, or the bus name and Disabled when bus logging is off.
 * For other types it is baud rate, output rate and termination. Any other parameter, including a
 * string, selects the FD logging summary, which is empty for non-FD ports. Each Get*Text helper
 * gives one "Label : value" line, and the lines are joined with Environment.NewLine.
 */
using System;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Returns a string containing information about the CanPort supplied as the first value.
    /// </summary>
    class CanPortSummaryConverter : IMultiValueConverter
    {
        /// <summary>
        /// The casts rely on FD port types being CanFdPort objects and all other types being
        /// CanPort objects; any other ICanPortSettings implementation throws InvalidCastException
        /// here.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            values[0] is ICanPortSettings port
            ? parameter is bool isSingleLine && isSingleLine
                  ? IsCanFdConverter.IsCanFd(port.PortType)
                        ? BuildFdPortSummary((CanFdPort)port)
                        : BuildBasicSummary((CanPort)port)
                  : IsCanFdConverter.IsCanFd(port.PortType)
                        ? BuildFdLoggingSummary((CanFdPort)port)
                        : ""
            : null;

        /// <summary>
        /// Example: three lines, giving baud rate, output rate and termination in that order.
        /// </summary>
        internal static string BuildBasicSummary(CanPort port) => GetBaudRateText(port)
                                                                      + Environment.NewLine
                                                                      + GetOutputRateText(port)
                                                                      + Environment.NewLine
                                                                      + GetTerminationText(port);

        internal static string BuildFdPortSummary(CanFdPort port) => port.IsBusLoggingEnabled
                                                ? GetBusNameText(port)
                                                  + Environment.NewLine
                                                  + GetBaudRateText(port)
                                                  + Environment.NewLine
                                                  + GetTerminationText(port)
                                                : GetBusNameText(port)
                                                  + Environment.NewLine
                                                  + Resources.Disabled;

        /// <summary>
        /// Returns an empty string, not null, when bus logging is off, so the bound text goes
        /// blank.
        /// </summary>
        internal static string BuildFdLoggingSummary(CanFdPort port) => port.IsBusLoggingEnabled
                                                ? GetCanFdText(port)
                                                  + Environment.NewLine
                                                  + GetDataRateText(port)
                                                : "";

        /// <summary>
        /// Reads the same IsBusLoggingEnabled flag that picks the branches of the two FD summaries
        /// above.
        /// </summary>
        internal static string GetFullBusLoggingText(CanFdPort port) => Resources.FullBusLogging
                                                          + " : "
                                                          + (port.IsBusLoggingEnabled
                                                                ? Resources.Enabled
                                                                : Resources.Disabled);

        internal static string GetBusNameText(CanFdPort port) => Resources.BusName + " : " + port.BusName;

        internal static string GetBaudRateText(ICanPortSettings port) => Resources.BaudRate + " : " + port.BaudRateAsString;

        internal static string GetCanFdText(CanFdPort port) => "CAN FD : " + (port.IsCanFdEnabled ? Resources.Enabled : Resources.Disabled);

        internal static string GetDataRateText(CanFdPort port) => Resources.DataRate + ": " + port.DataRate.LocalisedString(false);

        internal static string GetTerminationText(ICanPortSettings port) => Resources.Termination
                                                                          + " : "
                                                                          + (port.IsTerminationEnabled
                                                                                 ? Resources.Enabled
                                                                                 : Resources.Disabled);

        /// <summary>
        /// Called by BuildBasicSummary for non-FD ports, where the rate comes from UpdateRateHz
        /// rather than DataRate.
        /// </summary>
        internal static string GetOutputRateText(CanPort port) => Resources.OutputRate + " : " + port.UpdateRateHz.LocalisedString(false);

        /// <summary>
        /// One-way only: summary text cannot be turned back into port settings.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
