using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Service for sessions whose samples are kept in memory (files read whole, live sessions): the
    /// samples live in the session's <see cref="SessionDataStorage"/> and are read and changed
    /// through the <see cref="DataStorageService"/>.
    /// </summary>
    internal class InMemorySessionService : SessionBaseService<InMemorySessionBase>
    {
        protected DataStorageService datastorageservice = new DataStorageService();

        private readonly CalculatedChannelService calculatedChannelService = new CalculatedChannelService();

        /// <summary>
        /// The first scan stores the samples read from the file; every scan then works out the
        /// calculated channels, the UTC time maps and the start and end times again.
        /// </summary>
        internal override Task ScanAsync(InMemorySessionBase session, List<MelmevoChannel> channelsRequiredForData = null, List<MelmevoChannel> channelsRequiredForTesting = null, bool requireDistanceInAllChannelGroup = false, bool requireElapsedTimeInAllChannelGroup = false, Action<bool> ScanFinished = null, List<IVideoSupportingSession> videoSyncSessions = null, double leapSeconds = 0, Action<double> initialisationProgressPercentage = null, CancellationToken? cancellationToken = null)
        {
            return Task.Run(() =>
            {
                bool completed = false;
                try
                {
                    double videoSyncOffset = (session as IVideoSupportingSession)?.VideoSyncTimeOffset ?? 0;
                    if (session.RequiresInitialScan)
                    {
                        foreach (var sample in session.DirectFileReadForFirstIteration)
                        {
                            cancellationToken?.ThrowIfCancellationRequested();
                            var utcTime = sample.GetUtcTime();
                            if (utcTime.HasValue)
                            {
                                this.datastorageservice.Add(session.Storage, session, (double)utcTime.Value, sample, videoSyncOffset, out _, out _);
                            }
                        }

                        session.DirectFileReadForFirstIteration = null;
                        session.RequiresInitialScan = false;
                    }

                    MergeVideoChannels(session as IVideoSupportingSession, videoSyncSessions, leapSeconds, cancellationToken);
                    CountRecordsWithCalculatedChannels(this.calculatedChannelService, session, this.GetAllRecordsOneTime(session).ToList(), cancellationToken);
                    completed = true;
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    session.IsLoaded |= completed;
                    ScanFinished?.Invoke(completed);
                }
            });
        }

        /// <summary>
        /// The video channels of the sessions logged beside the session (a video sync), their times
        /// moved by <paramref name="leapSeconds"/>, written into the session's records.
        /// </summary>
        internal static void MergeVideoChannels(IVideoSupportingSession session, List<IVideoSupportingSession> videoSyncSessions, double leapSeconds, CancellationToken? cancellationToken)
        {
            if (session == null || videoSyncSessions == null || videoSyncSessions.Count == 0)
            {
                return;
            }

            foreach (var merged in new VideoSupportingSessionService().VideoMerge(session, videoSyncSessions, leapSeconds))
            {
                cancellationToken?.ThrowIfCancellationRequested();
            }
        }

        internal IEnumerable<ChannelsRecord> GetAllRecordsOneTime(InMemorySessionBase session)
        {
            foreach (var (sample, isUsableForTest) in this.datastorageservice.GetAllSamples(session.Storage))
            {
                yield return new GNSSGroupChannelsRecord(sample) { FitForTest = isUsableForTest };
            }
        }

        /// <summary>
        /// Before the first scan the records come straight from the file.
        /// </summary>
        internal override IEnumerable<ChannelsRecord> GetAllRecords(InMemorySessionBase session, List<MelmevoChannel> channelsRequired = null, Action<double> initialisationProgressPercentage = null, CancellationToken? cancellationToken = null)
        {
            return session.RequiresInitialScan
                ? session.DirectFileReadForFirstIteration.Select(s => (ChannelsRecord)new GNSSGroupChannelsRecord(s))
                : this.GetAllRecordsOneTime(session);
        }

        internal IEnumerable<Sample> GetRawSamples(InMemorySessionBase session, List<SessionChannelInfo> listOfCalculatedChannelsToIncludeInExport, bool includeDayChannel, bool applyPrefixToExportedChannels)
        {
            return this.datastorageservice.GetRawSamples(session.Storage, listOfCalculatedChannelsToIncludeInExport, includeDayChannel, applyPrefixToExportedChannels);
        }

        internal override IEnumerable<Sample> GetSamplesToExportAsKml(InMemorySessionBase session)
        {
            return this.datastorageservice.GetRawSamples(session.Storage);
        }

        internal override IEnumerable<Sample> GetSamplesToExportAsVbo(InMemorySessionBase session, List<SessionChannelInfo> listOfCalculatedChannelsToIncludeInExport = null, bool applyPrefixToExportedChannels = false, double? startUtcTimeIncludingDay = null, double? endUtcTimeIncludingDay = null)
        {
            return this.datastorageservice.GetRawSamples(session.Storage, listOfCalculatedChannelsToIncludeInExport, false, applyPrefixToExportedChannels, startUtcTimeIncludingDay, endUtcTimeIncludingDay);
        }

        internal IEnumerable<ChannelsRecord> GetRecordsInRange(InMemorySessionBase session, double? startTimeIncludingDay, double? endTimeIncludingDay, List<MelmevoChannel> channelsRequired, bool fetchValuesUptoOrOneRecordBeyondEndTime)
        {
            return this.datastorageservice.GetSamplesInRange(session.Storage, startTimeIncludingDay, endTimeIncludingDay, fetchValuesUptoOrOneRecordBeyondEndTime).Select(s => (ChannelsRecord)new GNSSGroupChannelsRecord(s));
        }

        internal ChannelsRecord GetRecordAt(InMemorySessionBase session, double utcTimeIncludingDay, ref double? upperRecordTime, ref double? lowerRecordTime, List<MelmevoChannel> channelsRequired, bool interpolateifRequired)
        {
            var sample = this.datastorageservice.GetSampleAt(session.Storage, utcTimeIncludingDay, interpolateifRequired, ref upperRecordTime, ref lowerRecordTime, channelsRequired);
            return sample == null ? null : new GNSSGroupChannelsRecord(sample);
        }

        internal virtual SessionChannelInfo GetSessionChannelInfo(InMemorySessionBase session, MelmevoChannel channel, string contextId)
        {
            SessionChannelInfo ret = null;
            if (!string.IsNullOrEmpty(contextId))
            {
                ret = session.GetReplacedChannel(contextId, channel) ?? session.GetContextBasedChannel(contextId, channel);
            }

            var key = channel.GetKey();
            return ret
                ?? session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ToMelmevoChannel().GetKey() == key)
                ?? session.AllAvailableChannels.FirstOrDefault(c => c.ToMelmevoChannel().GetKey() == key);
        }

        internal double GetAdjustedUtcTimeIfUtcTimeFallsInGap(InMemorySessionBase session, double utcTimeIncludingDay)
        {
            return this.datastorageservice.GetAdjustedUtcTimeIfUtcTimeFallsInGap(session.Storage, utcTimeIncludingDay);
        }

        /// <summary>
        /// The position at the time, interpolated between the stored samples around it.
        /// </summary>
        internal Position? GetPositionAt(InMemorySessionBase session, double utcTimeIncludingDay, double highEndTime, double lowEndTime)
        {
            double? upper = highEndTime, lower = lowEndTime;
            var record = this.GetRecordAt(session, utcTimeIncludingDay, ref upper, ref lower, null, true) as GNSSGroupChannelsRecord;
            var latlong = record?.GetLocation(session);
            if (!latlong.HasValue)
            {
                return null;
            }

            this.GetPositionReference(session, out _, out var reference);
            return new Position(latlong, new Melmevo.Geodetics.LocalTangentPlane(latlong.Value, reference.Value), record.GetBestHeadingValue(session));
        }

        /// <summary>
        /// Positions of the session (and of the other vehicles it logged) by UTC time, kept on the
        /// session until it changes.
        /// </summary>
        internal Dictionary<TimeSeconds, Position> GetPositions(InMemorySessionBase session, out Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehicles)
        {
            positionsForOtherVehicles = new Dictionary<string, Dictionary<TimeSeconds, Position>>();
            if (session.PositionsByUtcTime != null)
            {
                return session.PositionsByUtcTime;
            }

            this.GetPositionReference(session, out _, out var reference);
            var positions = new Dictionary<TimeSeconds, Position>();
            foreach (var p in this.datastorageservice.GetAllPositions(session))
            {
                var latlong = ToGeodetic(p.lat, p.lng);
                positions[(TimeSeconds)p.utcTimeIncludingday] = new Position(latlong, new Melmevo.Geodetics.LocalTangentPlane(latlong, reference.Value), p.frontheading ?? p.gpsheading);
                foreach (var other in p.othervehicles)
                {
                    if (!positionsForOtherVehicles.TryGetValue(other.vehiclename, out var otherPositions))
                    {
                        otherPositions = new Dictionary<TimeSeconds, Position>();
                        positionsForOtherVehicles.Add(other.vehiclename, otherPositions);
                    }

                    var otherLatLong = ToGeodetic(other.latdiff, other.lngdiff);
                    otherPositions[(TimeSeconds)p.utcTimeIncludingday] = new Position(otherLatLong, new Melmevo.Geodetics.LocalTangentPlane(otherLatLong, reference.Value), other.headingdiff ?? other.yawdiff);
                }
            }

            session.PositionsByUtcTime = positions;
            return positions;
        }

        /// <summary>
        /// Latitude and longitude are logged in minutes.
        /// </summary>
        private static Geodetic ToGeodetic(double latitudeMinutes, double longitudeMinutes)
        {
            return new Geodetic(latitudeMinutes * AngleConstants.DegreeToRadians / 60, longitudeMinutes * AngleConstants.DegreeToRadians / 60, 0);
        }

        internal void GetNearestSampleUtcTime(InMemorySessionBase session, double time, out double? lowerendtime, out double? upperendtime)
        {
            this.datastorageservice.GetNearestSampleUtcTime(session.Storage, time, out lowerendtime, out upperendtime);
        }

        internal void RemoveSamplesInrange(InMemorySessionBase session, double startTimeIncludingDay, double endTimeIncludingDay)
        {
            this.datastorageservice.RemoveSamplesInrange(session.Storage, startTimeIncludingDay, endTimeIncludingDay);
            session.PositionsByUtcTime = null;
            session.IsModified = true;
        }

        internal void RemoveChannel(InMemorySessionBase session, string channelKey)
        {
            this.datastorageservice.RemoveChannel(session.Storage, channelKey);
            session.AllAvailableChannels.RemoveAll(c => c.ChannelKey == channelKey);
            session.ClearChannelsCache();
        }

        internal List<string> GetAllSessionDataKeys(InMemorySessionBase session)
        {
            return session.SessionData.Select(c => c.Key).ToList();
        }

        internal override string GetSessionData(InMemorySessionBase session, string key)
        {
            return session.SessionData.Find(c => string.Compare(c.Key, key, true) == 0).Value;
        }

        internal override void SetSessionData(InMemorySessionBase session, string key, string value)
        {
            int index = session.SessionData.FindIndex(c => string.Compare(c.Key, key, true) == 0);
            var item = new KeyValuePair<string, string>(index < 0 ? key : session.SessionData[index].Key, value);
            if (index < 0)
            {
                session.SessionData.Add(item);
            }
            else
            {
                session.SessionData[index] = item;
            }

            session.IsModified = true;
        }

        /// <summary>
        /// "key:value" lines as a VBO file keeps them; line breaks in a value are written as
        /// &lt;CRLF&gt; (the file reader turns them back).
        /// </summary>
        internal override List<string> GetSessionDataItemsForVboFile(InMemorySessionBase session)
        {
            return session.SessionData.Where(c => !string.IsNullOrEmpty(c.Key) && !string.IsNullOrEmpty(c.Value))
                .Select(c => c.Key + ":" + c.Value.Replace("\r\n", "<CRLF>")).ToList();
        }

        internal override InMemorySessionBase AddChannelValue(InMemorySessionBase session, ChannelsRecord channelRecord, MelmevoChannel channelAndValue, bool isLinearChannel, string contextId)
        {
            var key = channelAndValue.GetKey() + (!string.IsNullOrEmpty(contextId) ? SessionChannelInfo.ContextSpecificChannelKeyPart + contextId : string.Empty);
            this.StoreValue(session, channelRecord, new MelmevoChannel(key, channelAndValue.Value, channelAndValue.Units), channelAndValue.GetKey());
            return base.AddChannelValue(session, channelRecord, channelAndValue, isLinearChannel, contextId);
        }

        internal void ReplaceChannelValue(InMemorySessionBase session, string contextId, ChannelsRecord channelRecord, MelmevoChannel channelAndValue)
        {
            var key = channelAndValue.GetKey() + SessionChannelInfo.ReplacedChannelKeyPart + (!string.IsNullOrEmpty(contextId) ? SessionChannelInfo.ContextSpecificChannelKeyPart + contextId : string.Empty);
            this.StoreValue(session, channelRecord, new MelmevoChannel(key, channelAndValue.Value, channelAndValue.Units));
        }

        internal void AddAutoCalculatedChannelValue(InMemorySessionBase session, ChannelsRecord channelRecord, SessionChannelInfo autoCalculatedChannel, double value, bool isUpdatingAfterSessionModification)
        {
            if (autoCalculatedChannel == null)
            {
                return;
            }

            var channel = autoCalculatedChannel.ToMelmevoChannel();
            channel.Value = value;
            channelRecord.Sample?.CalculatedChannels.Channels.RemoveAll(c => c.Name == channel.Name);
            channelRecord.Sample?.CalculatedChannels.Channels.Add(channel);
            // Calculated values are stored against the time without the day; the storage adds it.
            this.datastorageservice.Add(session.Storage, channelRecord.GetUtcTime(), channel, true, isUpdatingAfterSessionModification);
        }

        /// <summary>
        /// Puts the value in the stored sample of the same time and in the record's sample, there
        /// under <paramref name="sampleName"/> when given (an added channel under its own name, as
        /// a VBB record gives it).
        /// </summary>
        private void StoreValue(InMemorySessionBase session, ChannelsRecord channelRecord, MelmevoChannel channel, string sampleName = null)
        {
            var inSample = new MelmevoChannel(sampleName ?? channel.Name, channel.Value, channel.Units);
            channelRecord.Sample?.CanChannels.Channels.RemoveAll(c => c.Name == inSample.Name);
            channelRecord.Sample?.CanChannels.Channels.Add(inSample);
            this.datastorageservice.Add(session.Storage, channelRecord.GetUtcTimeIncludingDay(), channel, false, false);
            session.IsModified = true;
        }

        internal void SaveSessionDataToFile(InMemorySessionBase session)
        {
            session.IsModified = true;
        }
    }
}
