using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class PluginLevelSessionInfoExtension
    {
        /// <summary>
        /// The records of a range with the session's standard channels of a mask and its channels of
        /// the given keys or names (the brake test's raw or smoothed acceleration); nothing while the session
        /// is not loaded.
        /// </summary>
        public static IEnumerable<ChannelsRecord> GetRecordsInRange(this PluginLevelSessionInfo sessionInfo, double? startTimeIncludingDay, double? endTimeIncludingDay, VBoxChannel standardChannels, List<string> channelKeys)
        {
            SessionBase session = sessionInfo.Session;
            if (session == null)
            {
                return Enumerable.Empty<ChannelsRecord>();
            }

            var channels = session.AllAvailableChannels
                .Where(c => channelKeys.Contains(c.ChannelKey) || channelKeys.Contains(c.ChannelName) || (c.StandardChannel != VBoxChannel.None && (standardChannels & c.StandardChannel) == c.StandardChannel))
                .ToList();
            return session.GetRecordsInRange(startTimeIncludingDay, endTimeIncludingDay, channels);
        }
    }
}
