/*
 * Builds the tool tip explaining why send-over-serial is disabled, using the same check as
 * SendOverSerialEnabledConverter. It lists up to two reasons: the serial limit being reached and
 * the channel not being logged. If the option is enabled, the inputs have the wrong types, or it
 * is disabled for some other reason, nothing is appended and null is returned.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class SendOverSerialTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var sb = new StringBuilder();

            if (values[0] is ModuleSetup ms && ms.Module is IVBoxApi api && values[1] is VBoxApiChannelBase channel && values[2] is RecordId id && values[3] is int sendOverSerialCountField)
            {
                if (!SendOverSerialEnabledConverter.IsSendOverSerialEnabled(api.Modules, id, channel, sendOverSerialCountField >= api.MaximumNumberOfChannelsThatCanBeSentOverSerial))
                {
                    if (sendOverSerialCountField >= api.MaximumNumberOfChannelsThatCanBeSentOverSerial)
                    {
                        sb.AppendLine(Properties.Resources.SendOverSerialLimitReached);
                    }

                    if (!channel.IsBeingLogged)
                    {
                        sb.AppendLine(Properties.Resources.ChannelMustBeEnabledInOrderToBeSentOverSerial);
                    }
                }
            }

            // The heading is added only in front of a non-empty reason list. Each reason already
            // ends with the newline from AppendLine.
            return sb.Length == 0 ? null : string.Format("{0}{1}{2}", Properties.Resources.SendOverSerialDisabledDueToTheFollowing, Environment.NewLine, sb);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
