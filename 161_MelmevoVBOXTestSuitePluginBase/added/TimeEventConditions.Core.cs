using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.TestConditions
{
    public partial class TimeEventCondition
    {
        /// <summary>The test context (plug-in) whose time events the condition reads; null until it is given one.</summary>
        public string TimeEventContextId { get; set; }

        /// <summary>
        /// The channels whose test context the time events were marked in. A time event of this
        /// generation is marked on the session's time alone, so it names no channel.
        /// </summary>
        public IEnumerable<MelmevoChannel> GetContextChannels()
        {
            return Enumerable.Empty<MelmevoChannel>();
        }
    }

    public partial class TimeEventTypeCondition
    {
        /// <summary>The test context (plug-in) whose time events of the type the condition reads; null until it is given one.</summary>
        public string TimeEventContextId { get; set; }
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class ChannelInfo
    {
        /// <summary>A standard channel by its name.</summary>
        public ChannelInfo(string name, VBoxChannel standardChannel)
            : this(new MelmevoChannel(name, 0, standardChannel), (Melmevo.Core.ResourceMapper)null)
        {
        }

        /// <summary>The test context the channel is read in (the plug-in's content id), null for none.</summary>
        public string ContextID => ContextId;

        /// <summary>
        /// The channel as the plug-in reads it in the session: its copy in the plug-in's test
        /// context when the session has one, else the channel itself (units given replace the
        /// channel's). correctedContextId is the context the channel was found in, or null.
        /// </summary>
        public CorrectedChannelInfo GetCorrectedChannelInfoBasedOnSourceContext(PluginViewModelBase plugin, SessionBase session, string units, out string correctedContextId)
        {
            correctedContextId = null;
            if (Channel == null)
            {
                return null;
            }
            MelmevoChannel channel = Channel;
            if (plugin != null && session?.GetSessionChannelInfo(channel, plugin.ContentID) is SessionChannelInfo inContext && inContext.ContextId == plugin.ContentID)
            {
                correctedContextId = plugin.ContentID;
            }
            if (!string.IsNullOrEmpty(units))
            {
                channel = new MelmevoChannel(channel.Name, channel.Value, channel.StandardChannel, units);
            }
            return new CorrectedChannelInfo(new ChannelInfo(channel) { ContextId = correctedContextId });
        }
    }

    /// <summary>A channel corrected for the test context it is read in.</summary>
    public sealed class CorrectedChannelInfo
    {
        public CorrectedChannelInfo(ChannelInfo channel)
        {
            Channel = channel;
        }

        public ChannelInfo Channel { get; }
    }
}
