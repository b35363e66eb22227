using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Service for sessions read from .vbb files: the records come from the file's GNSS channel
    /// group (through <see cref="VbbFile"/>), channels added to the session are additional channels
    /// of the file's groups, and the session's own data is kept beside the file (.vbbses).
    /// </summary>
    internal partial class VbbSessionService
    {
        private const string ContextPart = "_|_ContextSpecificChannel_|_";
        private const string ReplacedPart = "_|_ReplacedChannel_|_";

        private static readonly ConditionalWeakTable<VbbSession, List<KeyValuePair<string, string>>> sessionData = new ConditionalWeakTable<VbbSession, List<KeyValuePair<string, string>>>();

        private readonly CalculatedChannelService calculatedChannelService = new CalculatedChannelService();

        internal override Task ScanAsync(VbbSession session, List<MelmevoChannel> channelsRequiredForData = null, List<MelmevoChannel> channelsRequiredForTesting = null, bool requireDistanceInAllChannelGroup = false, bool requireElapsedTimeInAllChannelGroup = false, Action<bool> ScanFinished = null, List<IVideoSupportingSession> videoSyncSessions = null, double leapSeconds = 0, Action<double> initialisationProgressPercentage = null, CancellationToken? cancellationToken = null)
        {
            return Task.Run(() =>
            {
                bool completed = false;
                try
                {
                    InMemorySessionService.MergeVideoChannels(session, videoSyncSessions, leapSeconds, cancellationToken);
                    CountRecordsWithCalculatedChannels(this.calculatedChannelService, session, this.GetAllRecordsOneTime(session), cancellationToken);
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

        internal override IEnumerable<ChannelsRecord> GetAllRecords(VbbSession session, List<MelmevoChannel> channelsRequired = null, Action<double> initialisationProgressPercentage = null, CancellationToken? cancellationToken = null)
        {
            return session.IsDisabled ? Enumerable.Empty<ChannelsRecord>() : this.GetAllRecordsOneTime(session);
        }

        /// <summary>
        /// The records of the GNSS group with every channel the session has in it, in file order,
        /// leaving out the time ranges removed from the session.
        /// </summary>
        internal IEnumerable<ChannelsRecord> GetAllRecordsOneTime(VbbSession session)
        {
            var channels = session.AllAvailableChannels.Where(c => c.VbbChannelDefinition != null && c.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier).ToList();
            if (channels.Count == 0)
            {
                yield break;
            }

            var values = session.VbbFileAccess.GetChannelValue(channels.Select(c => c.VbbChannelDefinition).ToList());
            foreach (var (definitions, rows) in values)
            {
                if (rows.Count == 0)
                {
                    continue;
                }

                var groupChannels = definitions.Select(d => channels.First(c => c.VbbChannelDefinition == d)).ToList();
                var helper = new ChannelGroupDataHelper(definitions[0].GroupId, groupChannels, (groupChannels, rows), false, session);
                do
                {
                    var time = helper.CurrentUtcTime + session.UtcTimeOffsetInSeconds;
                    if (!session.RangesOfTimeToIgnore.Any(r => (!r.start.HasValue || time >= r.start.Value) && (!r.end.HasValue || time <= r.end.Value)))
                    {
                        yield return new GNSSGroupChannelsRecord((helper.GroupPointer, helper.CurrentUtcTime, helper.SessionChannels, helper.ChannelValues), session);
                    }
                }
                while (helper.MoveNext());
            }
        }

        internal IEnumerable<ChannelsRecord> GetRecordsInRange(VbbSession session, double? startTimeIncludingDay, double? endTimeIncludingDay, List<MelmevoChannel> channelsRequired, bool fetchValuesUptoOrOneRecordBeyondEndTime, bool dataReadOnly, Action<double> dataReadProgressPercentage)
        {
            foreach (var record in this.GetAllRecords(session, channelsRequired))
            {
                var time = record.GetUtcTimeIncludingDay();
                if (startTimeIncludingDay.HasValue && time < startTimeIncludingDay.Value)
                {
                    continue;
                }

                if (endTimeIncludingDay.HasValue && time > endTimeIncludingDay.Value)
                {
                    // the first record past the end is the last one given when asked for
                    if (fetchValuesUptoOrOneRecordBeyondEndTime)
                    {
                        yield return record;
                    }

                    yield break;
                }

                yield return record;
            }
        }

        /// <summary>
        /// The records of the primary channel's group between the times, the other channels'
        /// values interpolated at each (VbbSessionService.RecordEnumerator.cs).
        /// </summary>
        internal IEnumerable<ChannelsRecord> GetRecordsInRangeAgainstPrimaryChannel(VbbSession session, double? startTimeIncludingDay, double? endTimeIncludingDay, MelmevoChannel primaryChannel, List<MelmevoChannel> otherChannelsRequired, string contextId)
        {
            return this.GetEnumerator(session, primaryChannel, otherChannelsRequired, contextId, startTimeIncludingDay, endTimeIncludingDay);
        }

        /// <summary>
        /// The record nearest to the time (the session's time, or the file's with dontApplyVbbTimeOffset).
        /// </summary>
        internal ChannelsRecord GetRecordAt(VbbSession session, double utcTimeIncludingDay, List<MelmevoChannel> channelsRequired, bool interpolateifRequired, bool dontApplyVbbTimeOffset)
        {
            var time = dontApplyVbbTimeOffset ? utcTimeIncludingDay + session.UtcTimeOffsetInSeconds : utcTimeIncludingDay;
            ChannelsRecord nearest = null;
            foreach (var record in this.GetAllRecords(session, channelsRequired))
            {
                if (nearest == null || Math.Abs(record.GetUtcTimeIncludingDay() - time) < Math.Abs(nearest.GetUtcTimeIncludingDay() - time))
                {
                    nearest = record;
                }
                else
                {
                    break;
                }
            }

            return nearest;
        }

        internal VbbSession GetNearestGPSRecordUtcTime(VbbSession session, double time, out double? lowerendtime, out double? upperendtime)
        {
            lowerendtime = null;
            upperendtime = null;
            foreach (var record in this.GetAllRecords(session))
            {
                var recordTime = record.GetUtcTimeIncludingDay();
                if (recordTime <= time)
                {
                    lowerendtime = recordTime;
                }

                if (recordTime >= time)
                {
                    upperendtime = recordTime;
                    break;
                }
            }

            return session;
        }

        /// <summary>
        /// The positions of the session's latitude and longitude group by their UTC time, and of
        /// each other vehicle from its latitude, longitude and yaw differences (channels
        /// "Latdiff-", "Lngdiff-", "Yawdiff-" and the vehicle's name).
        /// </summary>
        internal Dictionary<TimeSeconds, Position> GetPositions(VbbSession session, out Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehicles)
        {
            positionsForOtherVehicles = new Dictionary<string, Dictionary<TimeSeconds, Position>>();
            var positions = new Dictionary<TimeSeconds, Position>();
            if (session.IsDisabled)
            {
                return positions;
            }

            if (session.OtherVehiclesAvailable == null)
            {
                session.OtherVehiclesAvailable = new List<string>();
            }

            var otherVehicleChannels = new Dictionary<string, (int, MelmevoChannel, MelmevoChannel, MelmevoChannel)>();
            foreach (var vehicle in session.OtherVehiclesAvailable)
            {
                SessionChannelInfo DiffChannel(string name) => session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey != null
                    && (c.ChannelKey.StartsWith(name + "diff-" + vehicle, StringComparison.InvariantCultureIgnoreCase) || c.ChannelKey.StartsWith(name + "dif-" + vehicle, StringComparison.InvariantCultureIgnoreCase)));
                var latdiff = DiffChannel("Lat");
                otherVehicleChannels[vehicle] = (latdiff?.GroupId ?? MelmevoDataFile.VbbFile.GpsGroupIdentifier, latdiff?.ToMelmevoChannel(), DiffChannel("Lng")?.ToMelmevoChannel(), DiffChannel("Yaw")?.ToMelmevoChannel());
                positionsForOtherVehicles[vehicle] = new Dictionary<TimeSeconds, Position>();
            }

            var latLongChannelGroupId = session.AllAvailableChannels.FirstOrDefault(c => c.VbbChannelDefinition != null && c.StandardChannel == VBoxChannel.Latitude)?.GroupId
                ?? MelmevoDataFile.VbbFile.GpsGroupIdentifier;
            this.GetPositionData(session, latLongChannelGroupId, positions, otherVehicleChannels, positionsForOtherVehicles);
            if (positions.Count == 0)
            {
                return positions;
            }

            // as for the other sessions, each point north and east of the session's reference (the first position)
            this.GetPositionReference(session, out _, out var reference);
            Position FromReference(Position p) => p.LatLong.HasValue ? new Position(p.LatLong, new Melmevo.Geodetics.LocalTangentPlane(p.LatLong.Value, reference.Value), p.Heading) : p;
            foreach (var time in positions.Keys.ToList())
            {
                positions[time] = FromReference(positions[time]);
            }

            foreach (var vehiclePositions in positionsForOtherVehicles.Values)
            {
                foreach (var time in vehiclePositions.Keys.ToList())
                {
                    vehiclePositions[time] = FromReference(vehiclePositions[time]);
                }
            }

            return positions;
        }

        internal Position? GetPositionAt(VbbSession session, double utcTimeIncludingDay)
        {
            var positions = this.GetPositions(session, out _);
            if (positions.Count == 0)
            {
                return null;
            }

            return positions.OrderBy(p => Math.Abs((double)p.Key - utcTimeIncludingDay)).First().Value;
        }

        /// <summary>
        /// The range is left out of the session's records (and of a saved copy).
        /// </summary>
        internal VbbSession RemoveDataInrange(VbbSession session, double? startTimeIncludingDay, double? endTimeIncludingDay)
        {
            session.RangesOfTimeToIgnore.Add((startTimeIncludingDay, endTimeIncludingDay));
            return session;
        }

        internal SessionChannelInfo GetSessionChannelInfo(VbbSession session, MelmevoChannel channel, string contextId)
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

        /// <summary>
        /// The group, of the ones given, whose records come most often (the most records in the file).
        /// </summary>
        internal (int, string) GetHighFrequencyChannelGroup(VbbSession session, List<int> groupIds)
        {
            var group = session.VbbFileAccess.ChannelGroups.Where(g => groupIds.Contains(g.Id)).OrderByDescending(g => g.RecordCount).FirstOrDefault();
            return group == null ? (MelmevoDataFile.VbbFile.GpsGroupIdentifier, null) : (group.Id, session.GetGroupName(group.Id));
        }

        /// <summary>
        /// A channel added to the session is an additional channel of its group in the file.
        /// </summary>
        internal void AddChannelDefinition(VbbSession session, string contextId, string additionalChannelName, string additionalChannelUnit, int? channelGroupId, bool isAutoCalculated)
        {
            var key = additionalChannelName + (!string.IsNullOrEmpty(contextId) ? ContextPart + contextId : string.Empty);
            this.AddAdditionalChannel(session, channelGroupId ?? MelmevoDataFile.VbbFile.GpsGroupIdentifier, additionalChannelName, additionalChannelUnit, key, isAutoCalculated, false, contextId, null);
        }

        internal void AddChannelDefinitionForReplacedChannel(VbbSession session, string contextId, MelmevoChannel channelReplaced, string customCaption)
        {
            var key = channelReplaced.GetVbbChannelKey() + ReplacedPart + (!string.IsNullOrEmpty(contextId) ? ContextPart + contextId : string.Empty);
            var groupId = (channelReplaced as VbbMelmevoChannel)?.GroupId ?? MelmevoDataFile.VbbFile.GpsGroupIdentifier;
            this.AddAdditionalChannel(session, groupId, key, channelReplaced.Units, key, false, true, contextId, customCaption);
        }

        private void AddAdditionalChannel(VbbSession session, int groupId, string name, string units, string key, bool isAutoCalculated, bool isCustom, string contextId, string customCaption)
        {
            var group = session.VbbFileAccess.ChannelGroups.Find(g => g.Id == groupId);
            if (group == null || session.AllAvailableChannels.Any(c => c.ChannelKey == key && c.GroupId == groupId))
            {
                return;
            }

            group.AddChannel(name, units, null, key);
            var definition = group.AdditionalChannels.Last().Channel;
            session.AllAvailableChannels.Add(new SessionChannelInfo(session.VbbFileAccess, definition, isAutoCalculated, isCustom, key, contextId, customCaption));
            session.ClearChannelsCache();
        }

        internal VbbSession RemoveChannel(VbbSession session, string channelKey)
        {
            session.AllAvailableChannels.RemoveAll(c => c.ChannelKey == channelKey);
            session.ClearChannelsCache();
            return session;
        }

        internal void ReplaceChannelValue(VbbSession session, string contextId, ChannelsRecord channelRecord, MelmevoChannel channelAndValue)
        {
            this.SetValue(session, channelRecord, session.GetReplacedChannel(contextId, channelAndValue), channelAndValue.Value);
        }

        internal void AddAutoCalculatedChannelValue(VbbSession session, ChannelsRecord channelRecord, SessionChannelInfo autoCalculatedChannel, double value)
        {
            this.SetValue(session, channelRecord, autoCalculatedChannel, value);
        }

        /// <summary>
        /// Writes the value of an added channel at the record's place in its group, and in the record.
        /// </summary>
        private void SetValue(VbbSession session, ChannelsRecord channelRecord, SessionChannelInfo channel, double value)
        {
            if (channel?.VbbChannelDefinition == null)
            {
                return;
            }

            var group = session.VbbFileAccess.ChannelGroups.Find(g => g.Id == channel.GroupId);
            if (group != null)
            {
                group.Reset();
                if (group.Move(channelRecord.VbbRecordPosition + 1, null))
                {
                    group.SetAdditionalChannelValue(channel.VbbChannelDefinition, value);
                }
            }

            channelRecord.ChannelValues[channel.ChannelKey] = value;
        }

        /// <summary>
        /// The value of an ASC channel at a session time: the log's clock is the session's moved by
        /// the mapping's sync time. NaN when no log of the mapping has it.
        /// </summary>
        internal double GetAscChannelValueAt(VbbSession session, SessionChannelInfo channel, double utcTimeIncludingDay)
        {
            var ascTime = utcTimeIncludingDay - session.AscMapping.SyncTime;
            foreach (var ascFile in session.AscMapping.AscFiles)
            {
                var value = ascFile.GetValueAt(channel.BusId, channel.AscSignal, ascTime);
                if (value.HasValue)
                {
                    return value.Value;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Puts channels added to the session back into its (reloaded) file: each added channel is
        /// added again to its group with its values, record by record; the dictionaries kept in
        /// memory replace the file's.
        /// </summary>
        internal void CopyAdditionalChannelValues(VbbSession session, List<(List<MelmevoDataFile.VbbFile.ChannelDefinition> ChannelDefinition, List<(double, List<double>)> ChannelValues)> additionalChannelvals, List<MelmevoDataFile.VbbFile.ChannelInformationDefinition> sessionChannels, List<MelmevoDataFile.VbbFile.DictionaryItemDefinition> dictionaries)
        {
            foreach (var (definitions, rows) in additionalChannelvals)
            {
                if (definitions.Count == 0)
                {
                    continue;
                }

                var group = session.VbbFileAccess.ChannelGroups.Find(g => g.Id == definitions[0].GroupId);
                if (group == null)
                {
                    continue;
                }

                for (int i = 0; i < definitions.Count; i++)
                {
                    group.AddChannel(definitions[i].Name, definitions[i].Units, null, definitions[i].Key);
                    var added = group.AdditionalChannels.Last().Channel;
                    group.Reset();
                    foreach (var row in rows)
                    {
                        if (!group.Move(1, null))
                        {
                            break;
                        }

                        group.SetAdditionalChannelValue(added, row.Item2[i]);
                    }

                    var match = session.AllAvailableChannels.Find(c => c.ChannelKey == added.Key && c.GroupId == added.GroupId);
                    if (match != null)
                    {
                        match.VbbChannelDefinition = added;
                    }
                }
            }

            if (dictionaries != null)
            {
                session.VbbFileAccess.Dictionaries.Clear();
                session.VbbFileAccess.Dictionaries.AddRange(dictionaries);
            }

            session.ClearChannelsCache();
        }

        /// <summary>
        /// A .vbb file is written back by the VBB save layer, which is not in the tree (the data file
        /// routines have no VBB writer); the save reports that.
        /// </summary>
        internal async Task SaveAsVbbFile(VbbSession session, string saveFileName, List<SessionChannelInfo> additionalChannelsToSave, bool addPrefixForAdditionalChannels, Action<double> PercentComplete, Action<(Exception exception, bool ExportInProgress)> SaveCompletedCallBack, CancellationToken? cancellationToken)
        {
            try
            {
                await this.SaveFileAsync(session, addPrefixForAdditionalChannels, additionalChannelsToSave, saveFileName, PercentComplete, cancellationToken, c => SaveCompletedCallBack?.Invoke(c));
            }
            catch (Exception ex)
            {
                SaveCompletedCallBack?.Invoke((ex, false));
            }
        }

        internal override IEnumerable<Sample> GetSamplesToExportAsKml(VbbSession session)
        {
            return this.GetAllRecords(session).ToSamples(session);
        }

        internal override IEnumerable<Sample> GetSamplesToExportAsVbo(VbbSession session, List<SessionChannelInfo> listOfCalculatedChannelsToIncludeInExport = null, bool applyPrefixToExportedChannels = false, double? startUtcTimeIncludingDay = null, double? endUtcTimeIncludingDay = null)
        {
            return this.GetRecordsInRange(session, startUtcTimeIncludingDay, endUtcTimeIncludingDay, null, false, false, null)
                .OfType<GNSSGroupChannelsRecord>()
                .Select(r => r.ToSample(session, listOfCalculatedChannelsToIncludeInExport, applyPrefixToExportedChannels));
        }

        private static List<KeyValuePair<string, string>> SessionData(VbbSession session) => sessionData.GetValue(session, _ => new List<KeyValuePair<string, string>>());

        internal List<string> GetAllSessionDataKeys(VbbSession session)
        {
            return SessionData(session).Select(c => c.Key).ToList();
        }

        internal override string GetSessionData(VbbSession session, string key)
        {
            return SessionData(session).Find(c => string.Compare(c.Key, key, true) == 0).Value;
        }

        internal override void SetSessionData(VbbSession session, string key, string value)
        {
            var data = SessionData(session);
            int index = data.FindIndex(c => string.Compare(c.Key, key, true) == 0);
            var item = new KeyValuePair<string, string>(index < 0 ? key : data[index].Key, value);
            if (index < 0)
            {
                data.Add(item);
            }
            else
            {
                data[index] = item;
            }
        }

        /// <summary>
        /// "key:value" lines as a VBO file keeps them; line breaks in a value are written as &lt;CRLF&gt;.
        /// </summary>
        internal override List<string> GetSessionDataItemsForVboFile(VbbSession session)
        {
            return SessionData(session).Where(c => !string.IsNullOrEmpty(c.Key) && !string.IsNullOrEmpty(c.Value))
                .Select(c => c.Key + ":" + c.Value.Replace("\r\n", VBOReader.CarriageReturnReplacementString)).ToList();
        }

        /// <summary>
        /// Writes the session data beside the file (.vbbses, "key=value" entries separated by ';'),
        /// where the file loader reads it back.
        /// </summary>
        internal void SaveSessionDataToFile(VbbSession session)
        {
            File.WriteAllText(Path.ChangeExtension(session.SessionKey, ".vbbses"), string.Concat(SessionData(session).Select(c => c.Key + "=" + c.Value + ";")));
        }
    }
}
