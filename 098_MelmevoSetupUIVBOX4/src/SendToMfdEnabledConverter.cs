/*
 * Decides whether the send-to-MFD switch for a channel or a channel pair is enabled. Convert
 * expects, in order: CAN bus enabled, the view model as IVBoxApi, the owning module, the count of
 * channels being sent, and the channel or pair. It returns false when CAN is off or any input has
 * the wrong type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class SendToMfdEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is bool CANBusEnabled && CANBusEnabled &&
               values[1] is ViewModel viewModel && viewModel is IVBoxApi api &&
               values[2] is VBoxApiModuleBase module &&
               values[3] is int numberOfChannelsBeingSentToMfd)
            {
                // Pairs are checked against the pair maximum, while single channels are checked
                // against twice that, counted in channels.
                if (values[4] is VBoxApiChannelPair pair)
                {
                    return IsChannelPairSendToMfdEnabled(pair, api.Modules, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, numberOfChannelsBeingSentToMfd, module.ChannelsAreAlwaysLogged, module.NotFound);
                }
                else if (values[4] is VBoxApiChannelBase channel)
                {
                    return IsChannelSendToMfdEnabled(channel, api.Modules, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03 * 2, numberOfChannelsBeingSentToMfd, module.ChannelsAreAlwaysLogged, module.NotFound);
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        internal static bool IsChannelSendToMfdEnabled(VBoxApiChannelBase channel, IList<IVBoxApiModule> modules, int maximumNumberOfChannelPairsThatCanBeSentToDsp03, int numberOfChannelsBeingSentToMfd, bool channelsAreAlwaysLogged, bool notFound)
        {
            // A channel not yet sent is disabled when its module is not found or the limit is
            // reached, and is otherwise enabled only if it is configured correctly. A channel
            // already sent stays enabled for modules whose channels are always logged, and
            // otherwise only while no other feature uses it.
            if (!channel.IsBeingSentOverCan)
            {
                if (notFound)
                    return false;

                if (!(numberOfChannelsBeingSentToMfd < maximumNumberOfChannelPairsThatCanBeSentToDsp03))
                    return false;

                return channel.IsConfiguredOk;
            }
            else
            {
                if (channelsAreAlwaysLogged)
                    return true;

                if (ChannelInUse(channel))
                    return false;

                return true;
            }
        }


        internal static bool IsChannelPairSendToMfdEnabled(VBoxApiChannelPair pair, IList<IVBoxApiModule> modules, int maximumNumberOfChannelPairsThatCanBeSentToDsp03, int numberOfChannelsBeingSentToMfd, bool channelsAreAlwaysLogged, bool notFound)
        {
            if (!pair.IsBeingSentOverCan)
            {
                if (notFound)
                    return false;

                // This ignores the passed count and re-sums the pairs across all modules using
                // CountChannelPairsSentToMfd.
                if (!(modules.Sum(m => CountChannelPairsSentToMfd(m)) < maximumNumberOfChannelPairsThatCanBeSentToDsp03))
                    return false;

                return pair.IsConfiguredOk;
            }
            else
            {
                if (channelsAreAlwaysLogged)
                    return true;

                // A null channel never counts as in use, so a pair with only one channel is judged
                // by that channel alone.
                if (ChannelInUse(pair.Channel1) || ChannelInUse(pair.Channel2))
                    return false;

                return true;
            }
        }

        private static bool ChannelInUse(VBoxApiChannelBase channel)
        {
            // A channel counts as in use when advanced logging, CAN pass-through or output
            // configuration refers to it.
            return channel != null && (channel.AdvancedLoggingUsage != AdvancedLoggingUsage.None || 
                channel.CanPassThroughUsage != CanPassThroughUsage.None ||
                channel.OutputConfigureUsage != OutputConfigureUsage.None);
        }

        internal static int CountChannelPairsSentToMfd(IVBoxApiModule module)
        {
            // CAN input modules count their sent channels and round up to pairs. For example, 3
            // sent channels give (3+1)/2 = 2, and a null channel list gives 0.
            if (module.VbbId.IsInternalCanInput() || module.VbbId.IsExternalCan02(module.UnitType))
            {
                var channelEnumerable = module.Channels;
                return ((channelEnumerable == null ? 0 : channelEnumerable.Sum(c => c.IsBeingSentOverCan ? 1 : 0)) + 1) / 2;
            }
            else
            {
                // Other modules count their sent channel pairs directly, and a null list counts as
                // 0.
                var channelEnumerable = module.PairedChannels;
                return channelEnumerable == null ? 0 : channelEnumerable.Sum(pc => pc.IsBeingSentOverCan ? 1 : 0);
            }
        }
    }
}
