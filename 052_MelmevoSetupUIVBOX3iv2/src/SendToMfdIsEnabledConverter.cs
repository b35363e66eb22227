/*
 * Decides whether a channel pair's Send-to-MFD option can be switched, for a four-value binding.
 * SendToMfdToolTipConverter also calls IsSendToMfdEnabled to explain a false result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.VBox.Setup;
namespace Melmevo.SetupUI.VBOX3iv2
{
    class SendToMfdIsEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// A pair not yet being sent can be enabled only when its module was found, the total
        /// number of pairs already sent across all modules is below the limit, and the pair is
        /// configured. For example, a limit of 4 with 4 pairs sent gives false. A pair already
        /// being sent is always enabled when channels are always logged. Otherwise it is enabled
        /// only when neither channel has advanced logging, CAN pass-through or output usage.
        /// </summary>
        internal static bool IsSendToMfdEnabled(VBoxApiChannelPair pair, IList<IVBoxApiModule> modules, int maximumNumberOfChannelPairsThatCanBeSentToDsp03
            , bool channelsAreAlwaysLogged, bool notFound)
        {
            if (!pair.IsBeingSentOverCan)
            {
                if (notFound) return false;
                // A module with null PairedChannels counts as zero sent pairs.
                if (modules.Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan ? 1 : 0) ?? 0) >= maximumNumberOfChannelPairsThatCanBeSentToDsp03) return false;
                return pair.IsConfiguredOk;
            }
            else
            {
                if (channelsAreAlwaysLogged) return true;
                if (HasOtherUsage(pair.Channel1) || HasOtherUsage(pair.Channel2)) return false;
                return true;
            }
        }
        /// <summary>
        /// A null channel counts as having no other usage.
        /// </summary>
        internal static bool HasOtherUsage(VBoxApiChannelBase channel) => channel != null && (channel.AdvancedLoggingUsage != AdvancedLoggingUsage.None || channel.CanPassThroughUsage != CanPassThroughUsage.None || channel.OutputConfigureUsage != OutputConfigureUsage.None);
        /// <summary>
        /// values needs at least four entries, and the result is false when any of them has the
        /// wrong type. values[1] is only type-checked; the send state is read from the pair itself.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is ModuleSetup moduleSetup && moduleSetup.Module is IVBoxApi module
                && values[1] is bool isBeingSentOverCan && values[2] is VBoxApiChannelPair pair && values[3] is VBoxApiModuleBase channelModule)
            {
                return IsSendToMfdEnabled(pair, module.Modules, module.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, channelModule.ChannelsAreAlwaysLogged, channelModule.NotFound);
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
