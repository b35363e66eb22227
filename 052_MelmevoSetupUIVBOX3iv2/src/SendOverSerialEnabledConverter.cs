/*
 * Decides whether a channel's send-over-serial option can be changed. The static check is also
 * called by SendOverSerialTipConverter, so the tip and the enabled state agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class SendOverSerialEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// Checks run in order and the first that applies decides. Always-sent channels are locked,
        /// and a channel already being sent stays enabled even at the limit. The limit then blocks
        /// all others except LogStatus and LogConfig, and any module for this id that was not found
        /// blocks the rest.
        /// </summary>
        internal static bool IsSendOverSerialEnabled(IList<IVBoxApiModule> modules, RecordId id, VBoxApiChannelBase channel, bool sendOverSerialLimitReached)
        {
            if (VBoxApiChannelBase.AlwaysSendOverSerial(id, channel.Index))
            {
                return false;
            }

            if (channel.IsBeingSentOverSerial)
            {
                return true;
            }

            if ((id != RecordId.LogStatus && id != RecordId.LogConfig) && sendOverSerialLimitReached)
            {
                return false;
            }

            foreach (var module in modules.Where(m => m.VbbId == id))
            {
                if (module.NotFound)
                {
                    return false;
                }
            }

            // LogConfig channels only need to be visible in the UI; all others must be logged and
            // configured.
            return id == RecordId.LogConfig ? !VBoxApiChannelBase.HideFromUi(id, channel.Index) : channel.IsBeingLogged && channel.IsConfiguredOk;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is ModuleSetup ms && ms.Module is IVBoxApi api && values[1] is VBoxApiChannelBase channel && values[2] is RecordId id && values[3] is int sendOverSerialCountField)
            {
                // The limit counts as reached when the count equals the maximum, so with a maximum
                // of 10 a count of 10 blocks new channels.
                return IsSendOverSerialEnabled(api.Modules, id, channel, sendOverSerialCountField >= api.MaximumNumberOfChannelsThatCanBeSentOverSerial);
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
