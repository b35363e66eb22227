/*
 * Holds the shared service logic for one session type, and the mapper that finds the service for a
 * given session. The generic base declares the scan, record reading, export and session-data
 * operations that each concrete service supplies. It adds common helpers: a position reference
 * cached on the session, a map from linear channel values to UTC times, a record count, a unit
 * check and a CEP radius. SessionServiceMapper is a lazily built singleton registry from session
 * type to service type, and each Map call creates a new service instance through Activator.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.Database;
using Melmevo.Geodetics;
using Melmevo.SessionManager.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Main Service class to populate a session and perform common actions on a session
    /// </summary>
    internal abstract partial class SessionBaseService<SessionClass> where SessionClass : SessionBase
    {
        protected FileSessionService fileSessionService = new FileSessionService();

        #region Abstract Methods
        internal abstract Task ScanAsync(SessionClass session, List<MelmevoChannel> channelsRequiredForData = null, List<MelmevoChannel> channelsRequiredForTesting = null, bool requireDistanceInAllChannelGroup = false, bool requireElapsedTimeInAllChannelGroup = false, Action<bool> ScanFinished = null, List<IVideoSupportingSession> videoSyncSessions = null, double leapSeconds = 0, Action<double> initialisationProgressPercentage = null, System.Threading.CancellationToken? cancellationToken = null);
        internal abstract IEnumerable<ChannelsRecord> GetAllRecords(SessionClass session, List<MelmevoChannel> channelsRequired = null, Action<double> initialisationProgressPercentage = null, System.Threading.CancellationToken? cancellationToken = null);

        internal abstract IEnumerable<Sample> GetSamplesToExportAsKml(SessionClass session);
        internal abstract IEnumerable<Sample> GetSamplesToExportAsVbo(SessionClass session, List<SessionChannelInfo> listOfCalculatedChannelsToIncludeInExport = null, bool applyPrefixToExportedChannels = false, double? startUtcTimeIncludingDay = null, double? endUtcTimeIncludingDay = null);
        internal abstract void SetSessionData(SessionClass session, string key, string value);
        internal abstract string GetSessionData(SessionClass session, string key);
        internal abstract List<string> GetSessionDataItemsForVboFile(SessionClass session);
        #endregion

        #region Internal Methods

        /// <summary>
        /// The reference is computed once and stored on the session, and later calls return the
        /// stored values. It comes from the first record that has a location.
        /// </summary>
        internal void GetPositionReference(SessionClass session, out Ecef? referenceEcef, out Geodetic? referenceLatLongForPositions) {
            if (!session.ReferenceEcefForPositions.HasValue) {
                var channelsRequired = new List<MelmevoChannel>{
                        session.LatitudeChannel,
                        session.LongitudeChannel,
                        new MelmevoChannel(string.Empty, 0, VBoxChannel.Height)
                    };

                // When no record has a location, the record is null and latitude, longitude and
                // height all fall back to 0. Records with channel groups are read from any group.
                ChannelsRecord channelsRecordForPostion = session.GetAllRecords(channelsRequired).FirstOrDefault(c => c.HasLocation(session));
                double latitude = (channelsRecordForPostion is GNSSGroupChannelsRecord channelGroup
                    ? channelGroup.GetChannelValueFromAnyGroup(session.LatitudeChannel)
                    : channelsRecordForPostion?.GetChannelValue(session.LatitudeChannel)) ?? 0;

                double longitude = (channelsRecordForPostion is GNSSGroupChannelsRecord group
                    ? group.GetChannelValueFromAnyGroup(session.LongitudeChannel)
                    : channelsRecordForPostion?.GetChannelValue(session.LongitudeChannel)) ?? 0;

                if (session.InvertLongitude) longitude = -longitude;

                double altitude = channelsRecordForPostion?.GetChannelValue(VBoxChannel.Height) ?? 0;

                // Channel values are in minutes of angle: converting to radians and then dividing
                // by 60 turns 3060 into 51 degrees in radians.
                Geodetic currentPostionGeodetic = new Geodetic((latitude * AngleConstants.DegreeToRadians) / 60, (longitude * AngleConstants.DegreeToRadians) / 60, altitude);
                session.ReferenceLatLongForPositions = currentPostionGeodetic;
                // The HasValue check above tests only the ECEF value, so both references are set
                // together here.
                session.ReferenceEcefForPositions = currentPostionGeodetic.ToEcefEGM96();
            }
            referenceLatLongForPositions = session.ReferenceLatLongForPositions;
            referenceEcef = session.ReferenceEcefForPositions;
        }

        /// <summary>
        /// Add details about index based Linear value of the spare channels in UTC time map
        /// </summary>
        internal virtual SessionClass AddChannelValue(SessionClass session, ChannelsRecord channelRecord, MelmevoChannel channelAndValue, bool isLinearChannel, string contextId) {
            if (isLinearChannel && channelAndValue != null && session != null) {
                // The context marker and id are appended when a context is given, so the same
                // channel in different contexts gets its own map.
                var key = channelAndValue.GetKey() + (!string.IsNullOrEmpty(contextId) ? "_|_ContextSpecificChannel_|_" + contextId : string.Empty);
                Dictionary<double, TimeSeconds> keyValuesUTCTimeByChannelValue;

                if (!session.UTCTimeByPluginDefinedLinearChannelValue.ContainsKey(key)) {
                    keyValuesUTCTimeByChannelValue = new Dictionary<double, TimeSeconds>();
                    session.UTCTimeByPluginDefinedLinearChannelValue.Add(key, keyValuesUTCTimeByChannelValue);
                }
                else {
                    keyValuesUTCTimeByChannelValue = session.UTCTimeByPluginDefinedLinearChannelValue[key];
                }
                // Each channel value maps to one UTC time including day. A repeated value
                // overwrites the entry, so the map keeps the latest time that value was seen.
                if (!keyValuesUTCTimeByChannelValue.ContainsKey(channelAndValue.Value)) {
                    keyValuesUTCTimeByChannelValue.Add(channelAndValue.Value, channelRecord.GetUtcTimeIncludingDay());
                }
                else {
                    keyValuesUTCTimeByChannelValue[channelAndValue.Value] = channelRecord.GetUtcTimeIncludingDay();
                }
            }
            return session;
        }

        internal int GetGPSGroupRecordCount(SessionBase session) {
            // The count of the elapsed-time map plus one, so an empty map gives 1.
            return (session.UTCTimeByElapsedTime.Count + 1);
        }

        internal bool IsVB3iS(SessionBase session) {
            return (session.UnitInfo.IsVb3iS() == true);
        }

        /// <summary>
        /// Returns the radius around the mean position that holds the given percentage of fixes.
        /// The centre is the mean latitude and longitude at height 0, the WGS84 surface distances
        /// to it are sorted, and the distance at the rounded count is returned. For example, 10
        /// fixes at 50 percent give a count of 5 and return the fifth smallest distance. With 5
        /// fixes at 50 percent, 2.5 rounds to even, giving 2. A count of 0, or no fixes at all,
        /// returns 0.
        /// </summary>
        public double CalculateCEP(SessionBase session, double percentage) {
            Dictionary<string, Dictionary<TimeSeconds, Position>>  dummy;
            var positions = session.GetPositions(out dummy);
            var geodeticCoordinates = positions.Values.Where(c => c.LatLong.HasValue).Select(d => d.LatLong.Value).ToList();
            if (geodeticCoordinates.Count > 0) {
                var avgPoint = new Geodetic(
                    geodeticCoordinates.Average(c => c.Latitude),
                    geodeticCoordinates.Average(c => c.Longitude),
                    0
                );
                var distancesFromCenter = geodeticCoordinates.Select(c => c.SurfaceDistance(ref avgPoint, Datum.WGS84)).ToList();
                var orderedDistances = distancesFromCenter.OrderBy(c => c).ToList();
                int countRequired = (int)Math.Round(orderedDistances.Count * percentage / 100, 0);
                var inRangeDistances = orderedDistances.Select((c, index) => (c, index)).TakeWhile(d => d.index < countRequired).Select(e => e.c).ToList();
                return inRangeDistances.LastOrDefault();
            }
            return 0;
        }

        #endregion

    }

    /// <summary>
    /// Mapper which maps a session and the appropriate service class to handle the sessions
    /// </summary>
    public class SessionServiceMapper {
        /// <summary>
        /// Created on first access to Mapper and reused afterwards.
        /// </summary>
        private static SessionServiceMapper mapper;
        private readonly System.Collections.Hashtable _registrations; 
        
        public static SessionServiceMapper Mapper
        {
            get
            {
                if (mapper == null)
                {
                    mapper = new SessionServiceMapper();
                    // In-memory sessions map to InMemorySessionService and VBB sessions map to
                    // VbbSessionService.
                    mapper.RegisterTransient<InMemorySessionBase, InMemorySessionService>();
                    mapper.RegisterTransient<VbbSession, VbbSessionService>();
                }
                return mapper;
            }
        }
        
        private SessionServiceMapper()
        {
            _registrations = new System.Collections.Hashtable();
        }

        /// <summary>
        /// Register a new session and the business logic service for the session
        /// </summary>
        internal void RegisterTransient<SessionClass, SessionServiceClass>() where SessionClass : SessionBase where SessionServiceClass : SessionBaseService<SessionClass>
        {
            // Hashtable.Add throws if the session type is already present, so each type can be
            // registered only once.
            _registrations.Add(typeof(SessionClass), typeof(SessionServiceClass));
        }

        /// <summary>
        /// Map to the session specific service class for to provide the business logic to perform on it.
        /// </summary>
        internal SessionBaseService<SessionClass> Map<SessionClass>() where SessionClass : SessionBase
        {
            // Only the exact type is looked up. An unregistered type gives a null Type, which
            // Activator.CreateInstance rejects by throwing. A registered service that is not a
            // SessionBaseService of this session type comes back as null.
            Type serviceClass = _registrations[typeof(SessionClass)] as Type;
            return Activator.CreateInstance(serviceClass) as SessionBaseService<SessionClass>;
        }

        /// <summary>
        /// Map to the session specific service class for to provide the business logic to perform on it.
        /// The service is returned as an object, as each service is a SessionBaseService of its own
        /// session type; the caller casts it to the service it expects.
        /// </summary>
        internal object Map(SessionBase session) {
            // Walks up the base types until a registered one is found. With only the default
            // registrations, a VboSession resolves through InMemorySessionBase to
            // InMemorySessionService.
            var type = session.GetType();

            // If no type in the chain is registered, type ends as null and the Hashtable lookup
            // with a null key throws.
            while (type != null && !_registrations.ContainsKey(type))
                type = type.BaseType;

            Type serviceClass = _registrations[type] as Type;
            return Activator.CreateInstance(serviceClass);
        }

    }
}
