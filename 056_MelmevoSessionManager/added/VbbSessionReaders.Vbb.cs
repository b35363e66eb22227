using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// What the VBB session service reads of a session's file: records by index, the values of
    /// channel groups, the values stored from the last read, and the values of the logs kept
    /// beside the file. Times in the rows are the file's (the session adds its UTC offset when it
    /// makes a record of them).
    /// </summary>
    internal static class VbbSessionReaders
    {
        private static readonly int GpsGroup = VbbFile.GpsGroupIdentifier;

        internal static bool IsSameChannel(SessionChannelInfo a, SessionChannelInfo b) => a.ChannelKey == b.ChannelKey && a.GroupId == b.GroupId;

        /// <summary>The channels of the session kept in the file's group.</summary>
        internal static List<SessionChannelInfo> FileChannels(VbbSession session, int groupId) =>
            session.AllAvailableChannels.Where(c => c.VbbChannelDefinition != null && c.GroupId == groupId).ToList();

        /// <summary>
        /// The rows of one group of the file for the channels (all of one group), in file order,
        /// with the channels in the order of the values in each row.
        /// </summary>
        internal static (List<SessionChannelInfo> channels, List<(double UtcTime, List<double> Values)> rows) ReadRows(VbbSession session, List<SessionChannelInfo> channels)
        {
            var fileChannels = channels.Where(c => c.VbbChannelDefinition != null).ToList();
            if (fileChannels.Count == 0)
            {
                return (fileChannels, new List<(double, List<double>)>());
            }

            var values = session.VbbFileAccess.GetChannelValue(fileChannels.Select(c => c.VbbChannelDefinition).ToList());
            if (values.Count == 0)
            {
                return (fileChannels, new List<(double, List<double>)>());
            }

            var (definitions, rows) = values[0];
            return (definitions.Select(d => fileChannels.First(c => c.VbbChannelDefinition == d)).ToList(), rows);
        }

        /// <summary>
        /// One group of the file walked record by record (records before a restart of the logger's
        /// clock are left out, see <see cref="ChannelGroupDataHelper"/>); null when it has no records.
        /// </summary>
        internal static ChannelGroupDataHelper ReadGroup(VbbSession session, int groupId, List<SessionChannelInfo> channels = null)
        {
            var (ordered, rows) = ReadRows(session, channels ?? FileChannels(session, groupId));
            if (rows.Count == 0)
            {
                return null;
            }

            var helper = new ChannelGroupDataHelper(groupId, ordered, (ordered, rows), false, session);
            return helper.HasRecords ? helper : null;
        }

        internal static bool IsIgnored(VbbSession session, double fileTime)
        {
            var time = fileTime + session.UtcTimeOffsetInSeconds;
            return session.RangesOfTimeToIgnore.Any(r => (!r.start.HasValue || time >= r.start.Value) && (!r.end.HasValue || time <= r.end.Value));
        }

        /// <summary>The records of a group of the file, GNSS records for the GNSS group.</summary>
        internal static List<ChannelsRecord> ReadGroupRecords(VbbSession session, int groupId)
        {
            var records = new List<ChannelsRecord>();
            var helper = ReadGroup(session, groupId);
            if (helper == null)
            {
                return records;
            }

            do
            {
                if (IsIgnored(session, helper.CurrentUtcTime))
                {
                    continue;
                }

                var row = (helper.GroupPointer, helper.CurrentUtcTime, helper.SessionChannels, helper.ChannelValues);
                records.Add(groupId == GpsGroup ? new GNSSGroupChannelsRecord(row, session) : new ChannelsRecord(row, session));
            }
            while (helper.MoveNext());

            return records;
        }

        /// <summary>
        /// The GNSS record at the index (counted from the group's first valid record), with its
        /// position when it has one.
        /// </summary>
        internal static VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>> GetRecordData(this VbbSession session, int recordIndex, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var helper = ReadGroup(session, GpsGroup);
            if (helper == null)
            {
                return VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>>.Error("The file has no GNSS records.");
            }

            if (recordIndex < 0 || !helper.MoveTo(recordIndex))
            {
                return VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>>.Error($"Record {recordIndex} is not in the GNSS group of the file.");
            }

            var record = new ChannelsRecord.ChannelRecord((helper.GroupPointer, helper.CurrentUtcTime, helper.SessionChannels, helper.ChannelValues), session);
            return VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>>.Read(Tuple.Create(record.GetUtcTimeIncludingDay(), record, PositionOf(session, record)));
        }

        private static Position? PositionOf(VbbSession session, ChannelsRecord record)
        {
            if (!record.HasLocation(session, out LatitudeMinutes latitude, out LongitudeMinutes longitude))
            {
                return null;
            }

            var latlong = new Melmevo.Geodetics.Geodetic((double)latitude * AngleConstants.DegreeToRadians / 60, (double)longitude * AngleConstants.DegreeToRadians / 60, record.GetChannelValue(VBoxChannel.Height).GetValueOrDefault());
            return new Position(latlong, null, session.GetBestHeadingChannelValue(record));
        }

        /// <summary>
        /// The time of a record of the values stored from the last read (the record's index and
        /// time for every record of the primary block) and each stored block to interpolate from.
        /// </summary>
        internal static VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>> GetRecordTimesData(this VbbSession session, int recordIndex)
        {
            var storage = session.RecentlyQueriedDataTemporaryStorage;
            if (storage == null || storage.Count == 0)
            {
                return VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>>.Error("No values of the session are stored from its last read.");
            }

            var primary = storage.FirstOrDefault(b => b.channelinfo.Any(c => c.GroupId == GpsGroup));
            if (primary.channelinfo == null)
            {
                primary = storage[0];
            }

            if (recordIndex < 0 || recordIndex >= primary.data.Count)
            {
                return VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>>.Error($"Record {recordIndex} is not in the stored values.");
            }

            var times = primary.data.Select((row, index) => Tuple.Create((double)index, row.sessiontime)).ToList();
            var groups = storage.Where(b => b.channelinfo.Count > 0 && b.data.Count > 0).Select(b => new ChannelGroupDataHelper((b.channelinfo, b.data))).ToList();
            return VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>>.Read(Tuple.Create(primary.data[recordIndex].sessiontime, times, groups));
        }

        /// <summary>
        /// The same as <see cref="GetRecordTimesData"/>: the channels of extended groups are
        /// interpolated when the record is made (<see cref="CreateRecordFromPrestoredOtherVehiclesDataAndInterpolateExtendedChannelGroupData"/>).
        /// </summary>
        internal static VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>> GetRecordTimesDataInterpolateExtendedChannelGroups(this VbbSession session, int recordIndex)
        {
            return session.GetRecordTimesData(recordIndex);
        }

        /// <summary>
        /// The record, made of the stored values, of the channels at the first of the times given
        /// (each stored block interpolated at that time); null when no time is given.
        /// </summary>
        internal static ChannelsRecord.ChannelRecord CreateRecordFromTempstorage(this VbbSession session, List<SessionChannelInfo> channels, List<Tuple<double, double>> recordedTimes)
        {
            return CreateRecordFromStorage(session, channels, recordedTimes, null, null);
        }

        /// <summary>
        /// The other vehicles' channels (their latitude, longitude and yaw differences) among those
        /// asked for.
        /// </summary>
        internal static List<SessionChannelInfo> GetOtherVehiclesDataWhenRequested(this VbbSession session, List<SessionChannelInfo> sessionChannelsRequired)
        {
            if (sessionChannelsRequired == null || session.OtherVehiclesAvailable == null)
            {
                return new List<SessionChannelInfo>();
            }

            return sessionChannelsRequired.Where(c => session.OtherVehiclesAvailable.Any(v => IsOtherVehicleChannel(c, v))).ToList();
        }

        internal static bool IsOtherVehicleChannel(SessionChannelInfo channel, string vehicle) =>
            new[] { "Latdiff-", "Latdif-", "Lngdiff-", "Lngdif-", "Yawdiff-", "Yawdif-" }.Any(p => channel.ChannelKey?.StartsWith(p + vehicle, StringComparison.InvariantCultureIgnoreCase) == true);

        /// <summary>
        /// As <see cref="CreateRecordFromTempstorage"/>, with the other vehicles' channels too; a
        /// channel of an extended group is read from the block of its primary group when its own
        /// group is not stored, and a group whose time the lookup gives is interpolated at that time.
        /// </summary>
        internal static ChannelsRecord.ChannelRecord CreateRecordFromPrestoredOtherVehiclesDataAndInterpolateExtendedChannelGroupData(this VbbSession session, List<SessionChannelInfo> channels, List<Tuple<double, double>> recordedTimes, List<SessionChannelInfo> otherVehiclesData, Func<int, int> extendedChannelGroupIdsToPrimaryGourpIdsMapping, Func<int, double> overgroundSpeedChannelGroupIdsToUtcTimesLookup)
        {
            var all = channels.ToList();
            if (otherVehiclesData != null)
            {
                all.AddRange(otherVehiclesData.Where(c => !all.Any(a => IsSameChannel(a, c))));
            }

            return CreateRecordFromStorage(session, all, recordedTimes, extendedChannelGroupIdsToPrimaryGourpIdsMapping, overgroundSpeedChannelGroupIdsToUtcTimesLookup);
        }

        private static ChannelsRecord.ChannelRecord CreateRecordFromStorage(VbbSession session, List<SessionChannelInfo> channels, List<Tuple<double, double>> recordedTimes, Func<int, int> primaryGroupOf, Func<int, double> timeOfGroup)
        {
            var storage = session.RecentlyQueriedDataTemporaryStorage;
            if (storage == null || recordedTimes == null || recordedTimes.Count == 0)
            {
                return null;
            }

            var time = recordedTimes[0].Item2;
            var found = new List<SessionChannelInfo>();
            var values = new List<double>();
            foreach (var block in storage.Where(b => b.channelinfo.Count > 0 && b.data.Count > 0))
            {
                var groupId = block.channelinfo[0].GroupId;
                var blockTime = timeOfGroup != null ? timeOfGroup(groupId) : time;
                var interpolated = new ChannelGroupDataHelper((block.channelinfo, block.data)).GetInterpolatedList(blockTime);
                for (int i = 0; i < block.channelinfo.Count; i++)
                {
                    var stored = block.channelinfo[i];
                    var asked = channels.Find(c => IsSameChannel(c, stored)
                        || (primaryGroupOf != null && c.ChannelKey == stored.ChannelKey && primaryGroupOf(c.GroupId) == stored.GroupId));
                    if (asked != null && !found.Contains(asked))
                    {
                        found.Add(asked);
                        values.Add(interpolated[i]);
                    }
                }
            }

            return found.Count == 0 ? null : new ChannelsRecord.ChannelRecord((null, time, found, values), session);
        }

        /// <summary>
        /// The record at the time recorded for the index (a video frame's): the first GNSS record at
        /// or after it, with the channel's value interpolated at that time when the channel is of
        /// another group.
        /// </summary>
        internal static VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>> GetRecordFromVideo(this VbbSession session, int recordIndex, SessionChannelInfo channel, List<Tuple<double, double>> recordedTimes, CancellationToken cancellationToken)
        {
            return RecordAtRecordedTime(session, recordIndex, channel, recordedTimes, null, cancellationToken);
        }

        internal static VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>> GetRecordFromVideoAndInterpolateExtendedChannelGroupData(this VbbSession session, int recordIndex, SessionChannelInfo channel, List<Tuple<double, double>> recordedTimes, Func<int, int> extendedChannelGroupIdsToPrimaryGourpIdsMapping, Func<int, double> overgroundSpeedChannelGroupIdsToUtcTimesLookup, CancellationToken cancellationToken)
        {
            return RecordAtRecordedTime(session, recordIndex, channel, recordedTimes, extendedChannelGroupIdsToPrimaryGourpIdsMapping, cancellationToken);
        }

        private static VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>> RecordAtRecordedTime(VbbSession session, int recordIndex, SessionChannelInfo channel, List<Tuple<double, double>> recordedTimes, Func<int, int> primaryGroupOf, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var recorded = recordedTimes?.Find(t => t.Item1 == recordIndex);
            if (recorded == null)
            {
                return VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>>.Error($"No time is recorded for record {recordIndex}.");
            }

            var gnss = ReadGroup(session, GpsGroup);
            if (gnss == null)
            {
                return VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>>.Error("The file has no GNSS records.");
            }

            var time = recorded.Item2;
            while (gnss.CurrentUtcTime < time && gnss.MoveNext())
            {
            }

            var channels = gnss.SessionChannels.ToList();
            var values = gnss.ChannelValues.ToList();
            if (channel != null && !channels.Any(c => IsSameChannel(c, channel)))
            {
                var groupId = primaryGroupOf != null && channel.VbbChannelDefinition == null ? primaryGroupOf(channel.GroupId) : channel.GroupId;
                var other = ReadGroup(session, groupId, new List<SessionChannelInfo> { channel });
                if (other != null)
                {
                    channels.Add(channel);
                    values.Add(other.GetInterpolatedList(gnss.CurrentUtcTime)[0]);
                }
            }

            var record = new ChannelsRecord.ChannelRecord((gnss.GroupPointer, gnss.CurrentUtcTime, channels, values), session);
            return VbbReadResult<Tuple<double, ChannelsRecord.ChannelRecord, Position?>>.Read(Tuple.Create(record.GetUtcTimeIncludingDay(), record, PositionOf(session, record)));
        }

        /// <summary>
        /// The records of the channels of each group, of the file or of the values stored from the
        /// last read, in time order (GNSS records for the GNSS group).
        /// </summary>
        internal static VbbReadResult<ChannelsDataHelper> GetChannelsData(this VbbSession session, IDictionary<int, List<SessionChannelInfo>> sessionChannelsByGroup, List<SessionChannelInfo> sessionChannelsRequired, bool dataGotFromTemporaryStorage)
        {
            var records = new List<ChannelsRecord>();
            foreach (var group in sessionChannelsByGroup)
            {
                List<SessionChannelInfo> channels;
                List<(double UtcTime, List<double> Values)> rows;
                ChannelGroupPositionPointer pointer = session.VbbFileAccess.ChannelGroups.Find(g => g.Id == group.Key)?.ToGroupPointer(session);
                if (dataGotFromTemporaryStorage)
                {
                    var block = session.RecentlyQueriedDataTemporaryStorage?.FirstOrDefault(b => b.channelinfo.Count > 0 && b.channelinfo[0].GroupId == group.Key) ?? default;
                    if (block.channelinfo == null)
                    {
                        return VbbReadResult<ChannelsDataHelper>.Error($"No values of group {group.Key} are stored from the last read.");
                    }

                    (channels, rows) = (block.channelinfo, block.data);
                }
                else
                {
                    (channels, rows) = ReadRows(session, group.Value);
                }

                foreach (var row in rows.Where(r => !IsIgnored(session, r.UtcTime)))
                {
                    var values = (pointer, row.UtcTime, channels, row.Values);
                    records.Add(group.Key == GpsGroup ? new GNSSGroupChannelsRecord(values, session) : new ChannelsRecord(values, session));
                }
            }

            return VbbReadResult<ChannelsDataHelper>.Read(new ChannelsDataHelper(records.OrderBy(r => r.GetUtcTimeIncludingDay()).ToList()));
        }

        /// <summary>
        /// The values of one channel with their times: a channel of the logs kept beside the file
        /// from those logs (moved onto the file's clock), else from its group of the file.
        /// </summary>
        internal static List<(double utcTime, double value)> GetChannelSeries(VbbSession session, SessionChannelInfo channel, double? startFileTime = null, double? endFileTime = null)
        {
            if (channel.IsVbbAscChannel && session.AscMapping != null)
            {
                var shift = session.AscMapping.SyncTime - session.UtcTimeOffsetInSeconds;
                var values = new List<(double, double)>();
                foreach (var ascFile in session.AscMapping.AscFiles ?? new List<Melmevo.FileRoutines.AscFile2>())
                {
                    var read = ascFile.GetCanSignalValuesAsync(channel.BusId, new List<CanFullSignal> { channel.AscSignal },
                        startFileTime.HasValue ? startFileTime.Value - shift : double.MinValue, endFileTime.HasValue ? endFileTime.Value - shift : double.MaxValue).Result;
                    values.AddRange(read.SelectMany(s => s.Item2).Select(v => (v.time + shift, v.value)));
                }

                return values.OrderBy(v => v.Item1).ToList();
            }

            var (_, rows) = ReadRows(session, new List<SessionChannelInfo> { channel });
            return rows.Where(r => (!startFileTime.HasValue || r.UtcTime >= startFileTime.Value) && (!endFileTime.HasValue || r.UtcTime <= endFileTime.Value))
                .Select(r => (r.UtcTime, r.Values[0])).ToList();
        }

        /// <summary>
        /// Every record of the channel as its index and time, with the first and last index.
        /// </summary>
        internal static VbbReadResult<(List<Tuple<double, double>> recordedTimes, int firstrecord, int lastrecord)> GetCsvColumnIndexes(this VbbSession session, SessionChannelInfo channel)
        {
            var series = GetChannelSeries(session, channel);
            if (series.Count == 0)
            {
                return VbbReadResult<(List<Tuple<double, double>>, int, int)>.Error($"The channel {channel.ChannelKey} has no values.");
            }

            return VbbReadResult<(List<Tuple<double, double>>, int, int)>.Read((series.Select((v, i) => Tuple.Create((double)i, v.utcTime)).ToList(), 0, series.Count - 1));
        }

        /// <summary>
        /// The channel's records from the first index up to (not including) the end index: the
        /// first one's time, each one's index and time, and the values to interpolate from.
        /// </summary>
        internal static VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>> GetCsvDataById(this VbbSession session, SessionChannelInfo channel, int firstRecord, int endRecord)
        {
            var series = GetChannelSeries(session, channel);
            if (firstRecord < 0 || firstRecord >= series.Count || endRecord <= firstRecord)
            {
                return VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>>.Error($"Records {firstRecord} to {endRecord} are not in the channel {channel.ChannelKey}.");
            }

            var part = series.Skip(firstRecord).Take(Math.Min(endRecord, series.Count) - firstRecord).ToList();
            var times = part.Select((v, i) => Tuple.Create((double)(firstRecord + i), v.utcTime)).ToList();
            return VbbReadResult<Tuple<double, List<Tuple<double, double>>, List<ChannelGroupDataHelper>>>.Read(
                Tuple.Create(part[0].utcTime, times, new List<ChannelGroupDataHelper> { new ChannelGroupDataHelper((channel, part)) }));
        }

        /// <summary>
        /// The session's channels of the groups that extend (share the master group of) the groups
        /// of the channels given, other than those groups themselves.
        /// </summary>
        internal static List<SessionChannelInfo> GetExtendedChannelGroupChannels(this VbbSession session, List<SessionChannelInfo> sessionChannels)
        {
            var groups = sessionChannels.Select(c => c.GroupId).Distinct().ToList();
            var masters = sessionChannels.Select(c => c.MasterGroupId).Distinct().ToList();
            return session.AllAvailableChannels.Where(c => c.VbbChannelDefinition != null && !groups.Contains(c.GroupId) && masters.Contains(c.MasterGroupId)).ToList();
        }
    }

    internal static class ChannelsRecordVbbExtension
    {
        /// <summary>
        /// The UTC time (including the day) of the record of the group: the record's own, or that of
        /// the record of the group a GNSS record carries; null when it has none.
        /// </summary>
        internal static double? GetUtcTimeIncludingDay(this ChannelsRecord record, int groupId)
        {
            if (record.GroupId == groupId)
            {
                return record.GetUtcTimeIncludingDay();
            }

            var other = (record as GNSSGroupChannelsRecord)?.OtherGroupRecords?.Find(r => r.GroupId == groupId);
            return other?.GetUtcTimeIncludingDay();
        }

        /// <summary>
        /// The channel's value in the record; unless forced to the record's own group, a GNSS record
        /// looks in the records of the other groups it carries too.
        /// </summary>
        internal static double? GetChannelValueFromAnyGroup(this ChannelsRecord record, MelmevoChannel channel, bool forceFromCurrentGroup)
        {
            if (channel == null)
            {
                return null;
            }

            if (!forceFromCurrentGroup && record is GNSSGroupChannelsRecord gnssRecord)
            {
                return gnssRecord.GetChannelValueFromAnyGroup(channel);
            }

            return record.GetChannelValue(channel);
        }
    }
}
