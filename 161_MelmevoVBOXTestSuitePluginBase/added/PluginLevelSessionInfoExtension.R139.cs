using System.Collections.Generic;
using System.Linq;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class PluginLevelSessionInfoExtension
    {
        public static IEnumerable<ChannelsRecord> GetRecordsInRange(this PluginLevelSessionInfo sessionInfo, double? startTimeIncludingDay, double? endTimeIncludingDay, List<SessionChannelInfo> channelsRequired)
        {
            return sessionInfo.Session?.GetRecordsInRange(startTimeIncludingDay, endTimeIncludingDay, channelsRequired) ?? Enumerable.Empty<ChannelsRecord>();
        }
    }
}
