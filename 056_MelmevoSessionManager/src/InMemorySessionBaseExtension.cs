/*
 * Adds extension methods to InMemorySessionBase, most of which forward to one
 * InMemorySessionService obtained from SessionServiceMapper. The code kept here manages derived
 * channel keys, which are built by appending "_|_"-separated markers to an original channel key.
 * Replaced channels carry "_|_ReplacedChannel_|_", and context-specific ones end with
 * "_|_ContextSpecificChannel_|_" plus a context id. Lookups and removals find these by prefix,
 * suffix or marker matches over AllAvailableChannels, and methods that change the session return
 * it so calls can be chained.
 */
using System.Collections.Generic;
using System;
using Melmevo.DataSource;
using Csv = Melmevo.FileRoutines.Csv;
using Kml = Melmevo.FileRoutines.Kml;
using Vbo = Melmevo.FileRoutines.Vbo;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Utilities.ExtensionMethods;
using Melmevo.Utilities.Gps;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Melmevo.SessionManager
{
    public static class InMemorySessionBaseExtension
    {
        /// <summary>
        /// The mapper's result is cast directly, so a mapping to any other service type fails when
        /// this class is first initialised.
        /// </summary>
        private static InMemorySessionService service = (InMemorySessionService)SessionServiceMapper.Mapper.Map<InMemorySessionBase>();

        /// <summary>
        /// Calls the service with an empty extra-channel list and both boolean options off.
        /// </summary>
        public static IEnumerable<Sample> GetRawSamples(this InMemorySessionBase session)
        {
            return service.GetRawSamples(session, new List<SessionChannelInfo>(), false, false); 
        }

        internal static IEnumerable<ChannelsRecord> GetAllRecordsOneTime(this InMemorySessionBase session)
        {
            return service.GetAllRecordsOneTime(session);
        }

        public static double CalculateCEP(this InMemorySessionBase session, double percentage)
        {
            return service.CalculateCEP(session, percentage);
        }

        internal static IEnumerable<Sample> GetSamplesToExportAsKml(this InMemorySessionBase session)
        {
            return service.GetSamplesToExportAsKml(session);
        }

        internal static IEnumerable<Sample> GetSamplesToExportAsVbo(this InMemorySessionBase session, List<SessionChannelInfo> listOfCalculatedChannelsAndContextSpecificToIncludeInExport = null, bool applyPrefixToExportedChannels = false, double? startUtcTimeIncludingDay = default(double?), double? endUtcTimeIncludingDay = default(double?))
        {
            return service.GetSamplesToExportAsVbo(session, listOfCalculatedChannelsAndContextSpecificToIncludeInExport, applyPrefixToExportedChannels, startUtcTimeIncludingDay, endUtcTimeIncludingDay);
        }

        /// <summary>
        /// Resolves each requested channel against a context before fetching. With a non-empty
        /// contextId a replaced channel is preferred, then a context-based one; otherwise the
        /// original channel is used. The primary channel is always first in the list handed to
        /// GetRecordsInRange, followed by the others in their given order. A null
        /// otherChannelsRequired makes AddRange throw.
        /// </summary>
        public static IEnumerable<ChannelsRecord> GetRecordsInRangeAgainstPrimaryChannel(this InMemorySessionBase session, MelmevoChannel primaryChannel, List<MelmevoChannel> otherChannelsRequired, string contextId = null, double? startTimeIncludingDay = default(double?), double? endTimeIncludingDay = default(double?))
        {
            var channelsRequriredWithPrimaryChannel = new List<MelmevoChannel>();
            channelsRequriredWithPrimaryChannel.Add(primaryChannel);
            channelsRequriredWithPrimaryChannel.AddRange(otherChannelsRequired);
            var channelsRequiredWithContext = new List<MelmevoChannel>();

            channelsRequriredWithPrimaryChannel.ForEach(c => {
                SessionChannelInfo replacedChannel = null;
                // A null or empty contextId skips both lookups, leaving every channel as given.
                if (!string.IsNullOrEmpty(contextId))
                {
                    replacedChannel = session.GetReplacedChannel(contextId, c);
                    if(replacedChannel==null)
                    replacedChannel = session.GetContextBasedChannel(contextId, c);

                }
                // Substitutions happen in place, so the list order and count match the input.
                channelsRequiredWithContext.Add(replacedChannel == null ? c : replacedChannel.ToMelmevoChannel());
            });

            return session.GetRecordsInRange(startTimeIncludingDay, endTimeIncludingDay, channelsRequiredWithContext);
        }

        /// <summary>
        /// fetchValuesUptoOrOneRecordBeyondEndTime and the nullable bounds are passed unchanged to
        /// the service.
        /// </summary>
        public static IEnumerable<ChannelsRecord> GetRecordsInRange(this InMemorySessionBase session, double? startTimeIncludingDay, double? endTimeIncludingDay, List<MelmevoChannel> channelsRequired, bool fetchValuesUptoOrOneRecordBeyondEndTime = false)
        {
            return service.GetRecordsInRange(session, startTimeIncludingDay, endTimeIncludingDay, channelsRequired, fetchValuesUptoOrOneRecordBeyondEndTime);
        }

        /// <summary>
        /// upperRecordTime and lowerRecordTime are passed by ref, so the service can read and
        /// update the caller's bracketing times.
        /// </summary>
        public static ChannelsRecord GetRecordAt(this InMemorySessionBase session, double utcTimeIncludingDay, ref double? upperRecordTime, ref double? lowerRecordTime, List<MelmevoChannel> channelsRequired = null, bool interpolateifRequired = true)
        {
            return service.GetRecordAt(session, utcTimeIncludingDay, ref upperRecordTime, ref lowerRecordTime, channelsRequired, interpolateifRequired);
        }

        public static IEnumerable<ChannelsRecord> GetAllRecords(this InMemorySessionBase session, List<MelmevoChannel> channelsRequired = null)
        {
            return service.GetAllRecords(session, channelsRequired);
        }

        /// <summary>
        /// Matches any replaced channel for the context whose key starts with the original key plus
        /// "_|_"; the separator stops key "A" from matching a channel derived from "AB".
        /// </summary>
        internal static bool HasReplacedChannel(this InMemorySessionBase session, string contextid, MelmevoChannel originalChannel)
        {
            return session.GetReplacedChannels(contextid).Any(c => c.ChannelKey.StartsWith(originalChannel.GetKey() + "_|_"));
        }

        /// <summary>
        /// Uses the same prefix rule as HasReplacedChannel but returns the first match, or null
        /// when none exists.
        /// </summary>
        public static SessionChannelInfo GetReplacedChannel(this InMemorySessionBase session, string contextid, MelmevoChannel originalChannel)
        {
            return session.GetReplacedChannels(contextid).Find(c => c.ChannelKey.StartsWith(originalChannel.GetKey() + "_|_"));
        }

        /// <summary>
        /// Removes a channel only when its key ends with contextid, contains the replaced-channel
        /// marker and starts with one of the original keys plus "_|_". An empty contextid matches
        /// every ending. Matches are copied to a list before any RemoveChannel call.
        /// </summary>
        public static InMemorySessionBase RemoveReplacedChannels(this InMemorySessionBase session, string contextid, List<MelmevoChannel> originalChannels)
        {
            var replacedChannels = session.AllAvailableChannels.Where(c => c.ChannelKey.EndsWith(contextid) && c.ChannelKey.Contains("_|_ReplacedChannel_|_") && originalChannels.Any(d => c.ChannelKey.StartsWith(d.GetKey() + "_|_"))).ToList();
            replacedChannels.ForEach(c => session.RemoveChannel(c.ChannelKey));
            return session;

        }

        /// <summary>
        /// Builds the key as the original key plus "_|_ReplacedChannel_|_", adding
        /// "_|_ContextSpecificChannel_|_" and contextId when a context is given; for key K and
        /// context c1 that gives "K_|_ReplacedChannel_|__|_ContextSpecificChannel_|_c1". Calling
        /// again with the same key adds nothing.
        /// </summary>
        public static void AddChannelDefinitionForReplacedChannel(this InMemorySessionBase session, string contextId, MelmevoChannel channelReplaced, string customCaption)
        {
            var channelKey = channelReplaced.GetKey() + "_|_ReplacedChannel_|_" + (!string.IsNullOrEmpty(contextId) ? "_|_ContextSpecificChannel_|_" + contextId : string.Empty);
            var replacedchannel = session.AllAvailableChannels.FirstOrDefault(c => c.ChannelKey == channelKey);
            if (replacedchannel == null)
            {
                replacedchannel = new SessionChannelInfo(channelKey, new MelmevoChannel(channelKey, 0, channelReplaced.Units), false, true, contextId, customCaption);
                session.AllAvailableChannels.Add(replacedchannel);
                // The channel cache is cleared only after a new definition is added, so later
                // lookups see it.
                session.ClearChannelsCache();
            }
        }

        public static SessionChannelInfo GetSessionChannelInfo(this InMemorySessionBase session, MelmevoChannel channel, string contextId)
        {
            return service.GetSessionChannelInfo(session, channel, contextId);
        }

        /// <summary>
        /// Removes every channel whose key ends with contextid, or, when additionalChannelName is
        /// given, only those whose key also starts with that name plus "_|_". No marker is checked,
        /// so any key ending in the id qualifies.
        /// </summary>
        public static InMemorySessionBase RemoveContextBasedChannels(this InMemorySessionBase session, string contextid, string additionalChannelName = null)
        {
            var replacedChannels = session.AllAvailableChannels.Where(c => (additionalChannelName == null || c.ChannelKey.StartsWith(additionalChannelName + "_|_")) && c.ChannelKey.EndsWith(contextid)).ToList();

            replacedChannels.ForEach(c => session.RemoveChannel(c.ChannelKey));
            return session;
        }

        /// <summary>
        /// Handles two cases by channel name. If the name already holds the context marker, the
        /// channel is itself derived, and only its exact key is returned, restricted to the given
        /// context when one is set. Otherwise the method returns channels keyed off this one (key
        /// plus "_|_") that end in the marker plus contextId, or, without a context, any of them
        /// carrying the marker. The result is a lazy Where, evaluated on each enumeration.
        /// </summary>
        internal static IEnumerable<SessionChannelInfo> GetReplacedAndContextBasedChannels(this InMemorySessionBase session, MelmevoChannel channel, string contextId = null)
        {
            var isaReplacedChannel = !string.IsNullOrEmpty(channel.Name) && channel.Name.Contains("_|_ContextSpecificChannel_|_");
            if (isaReplacedChannel)
                return session.AllAvailableChannels.Where(c => c.ChannelKey == channel.Name && (!string.IsNullOrEmpty(contextId) && c.ChannelKey.EndsWith("_|_ContextSpecificChannel_|_" + contextId) || string.IsNullOrEmpty(contextId)));
            else
                return session.AllAvailableChannels.Where(c => c.ChannelKey.StartsWith(channel.GetKey() + "_|_") && (!string.IsNullOrEmpty(contextId) && c.ChannelKey.EndsWith("_|_ContextSpecificChannel_|_" + contextId) || string.IsNullOrEmpty(contextId) && c.ChannelKey.Contains("_|_ContextSpecificChannel_|_")));
        }

        public static Sample GetSampleAt(this InMemorySessionBase session, double utcTime)
        {
            return null;
        }

        public static double GetAdjustedUtcTimeIfUtcTimeFallsInGap(this InMemorySessionBase session, double utcTimeIncludingDay)
        {
            return service.GetAdjustedUtcTimeIfUtcTimeFallsInGap(session, utcTimeIncludingDay);
        }

        public static Position? GetPositionAt(this InMemorySessionBase session,double utcTimeIncludingDay, double highEndTime, double lowEndTime)
        {
            return service.GetPositionAt(session, utcTimeIncludingDay, highEndTime, lowEndTime);
        }

        /// <summary>
        /// Positions for the session's own vehicle are returned; positions for other vehicles come
        /// back keyed by string through the out dictionary.
        /// </summary>
        public static Dictionary<TimeSeconds, Position> GetPositions(this InMemorySessionBase session, out Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehicles)
        {
            return service.GetPositions(session, out positionsForOtherVehicles);
        }

        /// <summary>
        /// Results come back through the out bounds, and the session is returned for chaining.
        /// </summary>
        public static InMemorySessionBase GetNearestSampleUtcTime(this InMemorySessionBase session, double time, out double? lowerendtime, out double? upperendtime)
        {
             service.GetNearestSampleUtcTime(session, time, out lowerendtime, out upperendtime);
            return session;
        }

        /// <summary>
        /// Forwards every option and passes null for the one service argument this wrapper doesn't
        /// expose; a null cancellationToken is passed on as null.
        /// </summary>
        public static async Task ScanAsync(this InMemorySessionBase session, List<MelmevoChannel> channelsRequiredForData = null, List<MelmevoChannel> channelsRequiredForTest = null, bool requireDistanceInAllChannelGroup = false, bool requireElapsedTimeInAllChannelGroup = false, Action<bool> ScanFinished = null, List<IVideoSupportingSession> videoSyncSessions = null, double leapSeconds = 0, CancellationToken? cancellationToken = default(CancellationToken?))
        {
            await service.ScanAsync(session, channelsRequiredForData, channelsRequiredForTest, requireDistanceInAllChannelGroup, requireElapsedTimeInAllChannelGroup, ScanFinished, videoSyncSessions, leapSeconds, null, cancellationToken);
        }

        /// <summary>
        /// Returns the session for chaining, as RemoveChannel and SetSessionData also do.
        /// </summary>
        public static InMemorySessionBase RemoveSamplesInrange(this InMemorySessionBase session, double startTimeIncludingDay, double endTimeIncludingDay)
        {
            service.RemoveSamplesInrange(session, startTimeIncludingDay, endTimeIncludingDay);
            return session;
        }

        public static void GetPositionReference(this InMemorySessionBase session, out Ecef? referenceEcef, out Geodetic? referenceLatLongForPositions)
        {
            service.GetPositionReference(session, out referenceEcef, out referenceLatLongForPositions);
        }

        public static InMemorySessionBase RemoveChannel(this InMemorySessionBase session, string canChannelName)
        {
            service.RemoveChannel(session, canChannelName);
            return session;
        }

        public static List<string> GetAllSessionDataKeys(this InMemorySessionBase session)
        {
            return service.GetAllSessionDataKeys(session);
        }

        public static string GetSessionData(this InMemorySessionBase session, string key)
        {
            return service.GetSessionData(session, key);
        }

        public static InMemorySessionBase SetSessionData(this InMemorySessionBase session, string key, string value)
        {
            service.SetSessionData(session, key, value);
            return session;
        }

        public static int GetGPSGroupRecordCount(this InMemorySessionBase session)
        {
            return service.GetGPSGroupRecordCount(session);
        }

        public static List<string> GetSessionDataItemsForVboFile(this InMemorySessionBase session)
        {
            return service.GetSessionDataItemsForVboFile(session);

        }

        public static bool IsVB3iS(this InMemorySessionBase session)
        {
            return service.IsVB3iS(session);
        }

        public static void SaveSessionDataToFile(this InMemorySessionBase session)
        {
            service.SaveSessionDataToFile(session);
        }
    }
}
