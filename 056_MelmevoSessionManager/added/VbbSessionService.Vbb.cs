using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// What the record enumerator against a primary channel (VbbSessionService.RecordEnumerator.cs) reads.
    /// </summary>
    internal partial class VbbSessionService
    {
        /// <summary>
        /// Compares by the functions given (the ASC channels are told apart by their keys).
        /// </summary>
        private class EqualityComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> equals;
            private readonly Func<T, int> hashCode;

            internal EqualityComparer(Func<T, T, bool> equals, Func<T, int> hashCode)
            {
                this.equals = equals;
                this.hashCode = hashCode;
            }

            public bool Equals(T x, T y) => this.equals(x, y);

            public int GetHashCode(T obj) => this.hashCode(obj);
        }

        /// <summary>
        /// The session's channels for the channels asked for: with includeContextBasedChannels, a
        /// channel that the context replaces or adds is taken first; channels the session does not
        /// have are left out.
        /// </summary>
        internal IEnumerable<SessionChannelInfo> GetAllChannelsIncludingContextBasedChannels(VbbSession session, List<MelmevoChannel> channelsRequired, string contextId, bool includeContextBasedChannels)
        {
            var found = new List<SessionChannelInfo>();
            foreach (var channel in channelsRequired.Where(c => c != null))
            {
                var info = this.GetSessionChannelInfo(session, channel, includeContextBasedChannels ? contextId : null);
                if (info != null && !found.Contains(info))
                {
                    found.Add(info);
                }
            }

            return found;
        }

        /// <summary>
        /// The values stored from the last read for the channels asked for, block by block (each
        /// block keeps only the channels asked for); null when a channel asked for is not stored.
        /// </summary>
        internal List<(List<SessionChannelInfo> receivedChannels, List<(double interpolatedTime, List<double> interpolatedChannelValues)> channelsAndTheirValuesAtDifferentInterpolatedTimes)> GetValueFromTemporaryStorage(VbbSession session, List<SessionChannelInfo> sessionChannelsRequired)
        {
            var storage = session.RecentlyQueriedDataTemporaryStorage;
            if (storage == null || !sessionChannelsRequired.All(c => storage.Any(b => b.channelinfo.Any(s => VbbSessionReaders.IsSameChannel(s, c)))))
            {
                return null;
            }

            var result = new List<(List<SessionChannelInfo>, List<(double, List<double>)>)>();
            foreach (var block in storage)
            {
                var columns = block.channelinfo.Select((c, i) => (c, i)).Where(c => sessionChannelsRequired.Any(r => VbbSessionReaders.IsSameChannel(r, c.c))).ToList();
                if (columns.Count == 0)
                {
                    continue;
                }

                result.Add((columns.Select(c => c.c).ToList(), block.data.Select(row => (row.sessiontime, columns.Select(c => row.channelvalues[c.i]).ToList())).ToList()));
            }

            return result;
        }

        /// <summary>
        /// The values of the channels asked for between the times (the session's, including the
        /// day; null leaves that end open), leaving out the time ranges removed from the session:
        /// one block for each group of the file, in the group's order; the channels of the logs
        /// kept beside the file come with their own times. The blocks are stored for the next read
        /// when the session is asked to.
        /// </summary>
        internal List<(List<SessionChannelInfo> receivedChannels, List<(double interpolatedTime, List<double> interpolatedChannelValues)> channelsAndTheirValuesAtDifferentInterpolatedTimes)> GetChannelValuesInValidTimeRanges(VbbSession session, List<SessionChannelInfo> sessionChannelsRequired, double? startTimeIncludingDay, double? endTimeIncludingDay, out List<(SessionChannelInfo channel, List<(double utcTime, double value)> values)> channelsWithOwnTimestamps)
        {
            var startFileTime = startTimeIncludingDay - session.UtcTimeOffsetInSeconds;
            var endFileTime = endTimeIncludingDay - session.UtcTimeOffsetInSeconds;
            bool InRange(double fileTime) => (!startFileTime.HasValue || fileTime >= startFileTime.Value) && (!endFileTime.HasValue || fileTime <= endFileTime.Value) && !VbbSessionReaders.IsIgnored(session, fileTime);

            channelsWithOwnTimestamps = sessionChannelsRequired.Where(c => c.IsVbbAscChannel)
                .Select(c => (c, VbbSessionReaders.GetChannelSeries(session, c, startFileTime, endFileTime).Where(v => InRange(v.utcTime)).ToList()))
                .ToList();

            var blocks = new List<(List<SessionChannelInfo>, List<(double, List<double>)>)>();
            foreach (var group in sessionChannelsRequired.Where(c => c.VbbChannelDefinition != null).GroupBy(c => c.GroupId))
            {
                var (channels, rows) = VbbSessionReaders.ReadRows(session, group.Distinct().ToList());
                if (group.Key == MelmevoDataFile.VbbFile.GpsGroupIdentifier && rows.Count > 0)
                {
                    // finds the GNSS records to skip (a restart of the logger's clock) and leaves out those before a restart
                    new ChannelGroupDataHelper(group.Key, channels, (channels, rows), false, session);
                }

                blocks.Add((channels, rows.Where(r => InRange(r.UtcTime)).ToList()));
            }

            if (session.StoreNextScanDataTemporarily)
            {
                session.RecentlyQueriedDataTemporaryStorage = blocks.Select(b => (b.Item1, b.Item2)).ToList();
            }

            return blocks;
        }

        /// <summary>
        /// The rows of the blocks as records in time order: each with its group's place in the file,
        /// its time and its values under the channels of the group (with those interpolated onto it
        /// when the group has them). Each block keeps its own order (the file's), so a record whose
        /// time steps back stays where it is, and the GNSS records to skip are counted in that order.
        /// </summary>
        internal IEnumerable<(ChannelGroupPositionPointer, double, List<SessionChannelInfo>, List<double>)> GetRecordGroupedByChannelGroupAndUtcTime(VbbSession session, List<(List<SessionChannelInfo>, List<(double, List<double>)>)> recordBlocks, Action<double> dataReadProgressPercentage, Dictionary<int, List<SessionChannelInfo>> interpolatedChannelsByGroup, bool dataGotFromTemporaryStorage)
        {
            var blocks = recordBlocks.Where(b => b.Item1.Count > 0 && b.Item2.Count > 0)
                .Select(b =>
                {
                    var groupId = b.Item1[0].GroupId;
                    var channels = interpolatedChannelsByGroup != null && interpolatedChannelsByGroup.TryGetValue(groupId, out var withInterpolated) ? withInterpolated : b.Item1;
                    return (groupId, channels, rows: b.Item2);
                })
                .ToList();

            // the blocks merged: at each step the block whose next row is the earliest gives it
            var rows = new List<(int groupId, double time, List<SessionChannelInfo> channels, List<double> values)>();
            var next = new int[blocks.Count];
            while (true)
            {
                int earliest = -1;
                for (int b = 0; b < blocks.Count; b++)
                {
                    if (next[b] < blocks[b].rows.Count && (earliest < 0 || blocks[b].rows[next[b]].Item1 < blocks[earliest].rows[next[earliest]].Item1))
                    {
                        earliest = b;
                    }
                }

                if (earliest < 0)
                {
                    break;
                }

                var row = blocks[earliest].rows[next[earliest]++];
                rows.Add((blocks[earliest].groupId, row.Item1, blocks[earliest].channels, row.Item2));
            }

            var pointers = new Dictionary<int, ChannelGroupPositionPointer>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                if (!pointers.TryGetValue(row.groupId, out var pointer))
                {
                    pointer = session.VbbFileAccess.ChannelGroups.Find(g => g.Id == row.groupId)?.ToGroupPointer(session);
                    pointers[row.groupId] = pointer;
                }

                dataReadProgressPercentage?.Invoke(100.0 * (i + 1) / rows.Count);
                yield return (pointer, row.time, row.channels, row.values);
            }
        }
    }
}
