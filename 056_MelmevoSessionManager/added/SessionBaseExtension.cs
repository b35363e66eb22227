using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;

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

        public static void GetPositionReference(this SessionBase session, out Ecef? referenceEcef, out Geodetic? referenceLatLongForPositions)
        {
            if (session is VbbSession vbb)
            {
                VbbSessionExtension.GetPositionReference(vbb, out referenceEcef, out referenceLatLongForPositions);
            }
            else
            {
                InMemorySessionBaseExtension.GetPositionReference((InMemorySessionBase)session, out referenceEcef, out referenceLatLongForPositions);
            }
        }

        /// <summary>
        /// The position at a time. The bounds, when known, are the times of the records either side,
        /// which spare the in-memory search; a file session finds its own.
        /// </summary>
        public static Position? GetPositionAt(this SessionBase session, double utcTimeIncludingDay, double? highEndTime = null, double? lowEndTime = null)
        {
            if (session is VbbSession vbb)
            {
                return VbbSessionExtension.GetPositionAt(vbb, utcTimeIncludingDay);
            }

            var inMemory = (InMemorySessionBase)session;
            if (highEndTime.HasValue && lowEndTime.HasValue)
            {
                return InMemorySessionBaseExtension.GetPositionAt(inMemory, utcTimeIncludingDay, highEndTime.Value, lowEndTime.Value);
            }

            double? upper = null, lower = null;
            var record = InMemorySessionBaseExtension.GetRecordAt(inMemory, utcTimeIncludingDay, ref upper, ref lower) as GNSSGroupChannelsRecord;
            var latlong = record?.GetLocation(inMemory);
            if (!latlong.HasValue)
            {
                return null;
            }

            InMemorySessionBaseExtension.GetPositionReference(inMemory, out _, out var reference);
            return new Position(latlong, new Melmevo.Geodetics.LocalTangentPlane(latlong.Value, reference.Value), record.GetBestHeadingValue(inMemory));
        }

        public static SessionBase SetSessionData(this SessionBase session, string key, string value)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.SetSessionData(vbb, key, value)
                : InMemorySessionBaseExtension.SetSessionData((InMemorySessionBase)session, key, value);
        }

        public static string GetSessionData(this SessionBase session, string key)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.GetSessionData(vbb, key)
                : InMemorySessionBaseExtension.GetSessionData((InMemorySessionBase)session, key);
        }

        public static SessionBase RemoveContextBasedChannels(this SessionBase session, string contextid, string additionalChannelName = null)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.RemoveContextBasedChannels(vbb, contextid, additionalChannelName)
                : InMemorySessionBaseExtension.RemoveContextBasedChannels((InMemorySessionBase)session, contextid, additionalChannelName);
        }

        public static bool HasReplacedChannel(this SessionBase session, string contextid, MelmevoChannel originalChannel)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.HasReplacedChannel(vbb, contextid, originalChannel)
                : InMemorySessionBaseExtension.HasReplacedChannel((InMemorySessionBase)session, contextid, originalChannel);
        }

        public static SessionChannelInfo GetReplacedChannel(this SessionBase session, string contextid, MelmevoChannel originalChannel)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.GetReplacedChannel(vbb, contextid, originalChannel)
                : InMemorySessionBaseExtension.GetReplacedChannel((InMemorySessionBase)session, contextid, originalChannel);
        }

        public static void AddChannelDefinitionForReplacedChannel(this SessionBase session, string contextId, MelmevoChannel channelReplaced, string customCaption)
        {
            if (session is VbbSession vbb)
            {
                VbbSessionExtension.AddChannelDefinitionForReplacedChannel(vbb, contextId, channelReplaced, customCaption);
            }
            else
            {
                InMemorySessionBaseExtension.AddChannelDefinitionForReplacedChannel((InMemorySessionBase)session, contextId, channelReplaced, customCaption);
            }
        }

        public static int GetGPSGroupRecordCount(this SessionBase session)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.GetGPSGroupRecordCount(vbb)
                : InMemorySessionBaseExtension.GetGPSGroupRecordCount((InMemorySessionBase)session);
        }

        public static IEnumerable<Sample> GetSamplesToExportAsKml(this SessionBase session)
        {
            return session is VbbSession vbb
                ? VbbSessionExtension.GetSamplesToExportAsKml(vbb)
                : InMemorySessionBaseExtension.GetSamplesToExportAsKml((InMemorySessionBase)session);
        }
    }
}
