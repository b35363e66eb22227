using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Reading a session's records by the session's own channel descriptions. These stand beside
    /// SessionBase's methods that take channels, so that a null list still means all channels there.
    /// </summary>
    public static class SessionBaseExtension
    {
        public static ChannelsRecord GetRecordAt(this SessionBase session, double utcTimeIncludingDay, List<SessionChannelInfo> channelsRequired, bool interpolateifRequired = true)
        {
            return session.GetRecordAt(utcTimeIncludingDay, channelsRequired?.Select(c => c.ToMelmevoChannel()).ToList(), interpolateifRequired);
        }

        /// <summary>The session's positions by time, and those of the other vehicles it carries.</summary>
        public static Dictionary<TimeSeconds, Position> GetPositions(this SessionBase session, out Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehicles)
        {
            return session.GetPositions(out positionsForOtherVehicles);
        }

        public static IEnumerable<ChannelsRecord> GetRecordsInRange(this SessionBase session, double? startTimeIncludingDay, double? endTimeIncludingDay, List<SessionChannelInfo> channelsRequired, bool fetchValuesUptoOrOneRecordBeyondEndTime = false)
        {
            return session.GetRecordsInRange(startTimeIncludingDay, endTimeIncludingDay, channelsRequired?.Select(c => c.ToMelmevoChannel()).ToList(), fetchValuesUptoOrOneRecordBeyondEndTime);
        }
    }
}
