using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>A plug-in's session read through the session it holds; nothing while that is not loaded.</summary>
    public static partial class PluginLevelSessionInfoExtension
    {
        public static ChannelsRecord GetRecordAt(this PluginLevelSessionInfo sessionInfo, double utcTimeIncludingDay, List<MelmevoChannel> channelsRequired = null, bool interpolateifRequired = true)
        {
            return sessionInfo.Session?.GetRecordAt(utcTimeIncludingDay, channelsRequired, interpolateifRequired);
        }

        public static List<(double value, double timestamp)> GetChannelValsIncludingInterPolatedStartAndEndVal(this PluginLevelSessionInfo sessionInfo, SessionChannelInfo channel, double startTime, double endTime, out bool startInterPolated, out bool endInterpolated)
        {
            startInterPolated = false;
            endInterpolated = false;
            return sessionInfo.Session?.GetChannelValsIncludingInterPolatedStartAndEndVal(channel, startTime, endTime, out startInterPolated, out endInterpolated);
        }

        public static IEnumerable<ChannelsRecord> GetRecordsInRange(this PluginLevelSessionInfo sessionInfo, double? startTimeIncludingDay, double? endTimeIncludingDay, List<MelmevoChannel> channelsRequired = null)
        {
            return sessionInfo.Session?.GetRecordsInRange(startTimeIncludingDay, endTimeIncludingDay, channelsRequired) ?? Enumerable.Empty<ChannelsRecord>();
        }
    }
}
