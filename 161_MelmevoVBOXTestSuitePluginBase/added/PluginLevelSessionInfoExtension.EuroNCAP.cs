using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>What the Euro NCAP plug-in reads of a plug-in's session: through the session it holds.</summary>
    public static class PluginLevelSessionInfoEuroNCAPExtension
    {
        /// <summary>The record at a time; a VBB session's own time offset is left out when asked.</summary>
        public static ChannelsRecord GetRecordAt(this PluginLevelSessionInfo sessionInfo, double utcTimeIncludingDay, List<MelmevoChannel> channelsRequired, bool interpolateifRequired, bool dontApplyVbbTimeOffset)
        {
            if (sessionInfo.Session is VbbSession vbb)
            {
                return vbb.GetRecordAt(utcTimeIncludingDay, channelsRequired, interpolateifRequired, dontApplyVbbTimeOffset);
            }
            return sessionInfo.GetRecordAt(utcTimeIncludingDay, channelsRequired, interpolateifRequired);
        }

        /// <summary>True when the session has the channel of that name.</summary>
        public static bool HasChannel(this PluginLevelSessionInfo sessionInfo, string channelName, PluginViewModelBase plugin)
        {
            return sessionInfo.Session != null && sessionInfo.Session.HasChannel(channelName, plugin);
        }
    }
}
