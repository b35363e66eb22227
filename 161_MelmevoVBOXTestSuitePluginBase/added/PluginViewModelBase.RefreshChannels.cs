using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>
        /// Reads the channels the plug-in offers again after its sessions or its own channels changed: each
        /// channel of the sessions once (by its key), then the channels the plug-in computes that are not
        /// hidden from the lists. The settings are told to offer them, and the changes that plug-ins earlier
        /// in the chain made to their channels are worked in.
        /// </summary>
        public void RefreshAvailableChannels()
        {
            var channels = new List<ChannelInfo>();
            var keys = new HashSet<string>();
            foreach (SessionBase session in SessionInfoList.Select(c => c.Session).Where(c => c != null))
            {
                foreach (SessionChannelInfo sessionChannel in session.AvailableSessionLevelChannels)
                {
                    MelmevoChannel channel = sessionChannel.ToMelmevoChannel();
                    if (keys.Add(channel.GetKey()))
                    {
                        channels.Add(new ChannelInfo(channel));
                    }
                }
            }

            foreach (PluginDefinedChannel pluginChannel in ChannelsComputedByPluginMain.Where(c => !c.HideFromChannelList && c.Channel != null))
            {
                if (keys.Add(pluginChannel.Channel.GetKey()))
                {
                    channels.Add(new ChannelInfo(pluginChannel.Channel, true, pluginChannel.ComputedWhileTestProcessing, pluginChannel.ComputedBasedOnTestResult, pluginChannel.CustomCaption));
                }
            }

            AvailableChannels = channels;
            RaisePropertyChanged(nameof(AvailableChannels));
            RaisePropertyChanged(nameof(AvailableCommonChannels));
            RaisePropertyChanged(nameof(AvailableCommonChannelsExcludingPluginDefinedChannels));
            RaisePropertyChanged(nameof(AvailableCommonChannelsIncludingBrakeTrigger));
            RaisePropertyChanged(nameof(AvailableChannelsForDashboard));
            RaisePropertyChanged(nameof(AvailableTriggerChannels));
            mySetting?.RefreshAvailableChannels();
            this.RefreshThisPluginBasedOnOtherPluginChannelChangesIfRequired();
        }
    }
}
