/*
 * Supplies one channel group's samples by time. ChannelGroupDataHelper holds either VBB rows (a
 * time with one value per channel) or the time/value pairs of a single ASC channel. A cursor then
 * returns the values at a requested time by exact match, linear interpolation or extrapolation
 * past the last row. For VBB groups read from the file, the first constructor scans for times that
 * run backwards and stores the result in the session's ErroneousData. It then drops the leading
 * rows before a large jump and, for the GNSS group, records index ranges to skip.
 * ChannelGroupPositionPointer carries a group definition with that start index and skip list.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    internal partial class ChannelGroupDataHelper
    {
        /// <summary>
        /// Cursor into vbbValues or ascValues; starts at 0, is moved forward by MoveNext and
        /// MoveNextUntil, and may be -1 after MoveNextUntil when the requested time lies before the
        /// first row.
        /// </summary>
        private int index;
        /// <summary>
        /// Only one of vbbValues and ascValues is set, depending on the constructor; the lookups
        /// branch on vbbValues being null.
        /// </summary>
        private List<(double UtcTime, List<double> Values)> vbbValues;
        private List<(double UtcTime, double Value)> ascValues;

        internal ChannelGroupDataHelper(int groupId, List<SessionChannelInfo> sessionChannels, (List<SessionChannelInfo>, List<(double UtcTime, List<double> Values)>) vbbGroupData, bool dataGotFromTemporaryStorage, VbbSession session = null)
        {
            SessionChannels = sessionChannels;
            // The caller's list itself is kept, so the RemoveRange below also shortens
            // vbbGroupData.Item2.
            vbbValues = vbbGroupData.Item2;
            GroupId = groupId;
            ChannelsCount = vbbGroupData.Item1.Count;
            // Rows are checked and trimmed only for group ids below 129 with a session; otherwise
            // the data is used as given and GroupPointer stays null.
            if (session != null && groupId < 129)
            {
                //Find erroneous data in Gnss + channels
                if (!dataGotFromTemporaryStorage)
                {
                    // ErroneousData caches the scan per group as (start index, time before the
                    // jump, time after it); a value in Item3 means the group was already scanned,
                    // so Item1 is reused without scanning again.
                    var errinfo = session.ErroneousData[GroupId];
                    if (!errinfo.Item3.HasValue)
                    {
                        // prev is the last accepted time, starting at 0; i, loc and e keep the
                        // last large backward jump found.
                        var (j, i, loc, e, prev) = (0, 0, 0.0, 0.0, 0.0);
                        for (int j1 = 0; j1 < vbbGroupData.Item2.Count; j1++)
                        {
                            var item = vbbGroupData.Item2[j1];

                            if (prev > item.UtcTime)
                            {
                                // A drop under 100 is treated as a short glitch: rows are skipped
                                // until one is later than prev again and up to 21 following pairs
                                // keep strictly rising times.
                                if (prev - item.UtcTime < 100.0)
                                {
                                    // For times 100, 101, 102, 60, 61, 103, 104, 105, the drop at
                                    // index 3 is 42 and the walk stops at 103 on index 5. j1 then
                                    // becomes 6, so (3, 6) is added to the skip list for the GNSS
                                    // group.
                                    int strIndex = j1;
                                    bool gpsOk = true;
                                    while ((prev > item.UtcTime || !gpsOk) && j1 < vbbGroupData.Item2.Count - 1)
                                    {
                                        j1++;
                                        item = vbbGroupData.Item2[j1];
                                        gpsOk = true;
                                        for (int j2 = j1; j2 <= j1 + 20; j2++) // check is the time moves forward atleast for next 20 records.
                                        {
                                            if (j2 + 1 >= vbbGroupData.Item2.Count) break;
                                            if (vbbGroupData.Item2[j2 + 1].UtcTime <= vbbGroupData.Item2[j2].UtcTime)
                                            {
                                                gpsOk = false;
                                                break;
                                            }
                                        }
                                    }
                                    // Moves past the row that ended the skip; the range is
                                    // recorded only when it ends inside the data.
                                    j1++;
                                    if (j1 < vbbGroupData.Item2.Count)
                                    {
                                        if (GroupId == VbbFile.GpsGroupIdentifier)
                                        {
                                            session.IndicesToSkipInGNSSGroup.Add((strIndex, j1));
                                        }
                                        (j, i, loc, e, prev) = (j + 1, i, loc, e, item.UtcTime);
                                    }
                                }
                                else
                                {
                                    (j, i, loc, e, prev) = (j + 1, j1, prev, item.UtcTime, item.UtcTime);
                                }
                            }
                            else
                            {
                                (j, i, loc, e, prev) = (j + 1, i, loc, e, item.UtcTime);
                            }
                        }
                        // A drop of 100 or more marks every earlier row as erroneous, with loc and
                        // e the times on either side. For times 900, 901, 902, 5, 6 the result is
                        // (3, 902, 5), and rows 0 to 2 are removed; with no such jump i stays 0
                        // and nothing is removed.
                        session.ErroneousData[GroupId] = (i, loc, e);
                    }
                    // Also runs when the scan was cached, so each helper built for the group trims
                    // its own list.
                    if (session.ErroneousData[GroupId].Item1 != 0)
                    {
                        vbbValues.RemoveRange(0, session.ErroneousData[GroupId].Item1);
                    }
                }

                // GroupPointer is null when the file has no channel group with this id.
                var descr = session.VbbFileAccess.ChannelGroups.Find(c => c.Id == GroupId);
                GroupPointer = descr?.ToGroupPointer(session);
            }
        }

        /// <summary>
        /// Single ASC channel form: vbbValues stays null, so the lookups use ascValues, wrapping
        /// each value in a one-element list.
        /// </summary>
        internal ChannelGroupDataHelper(int groupId, SessionChannelInfo channel, List<(double utcTime, double value)> values)
        {
            SessionChannels = new List<SessionChannelInfo>()
            {
                channel
            };
            ascValues = values;
            GroupId = groupId;
            ChannelsCount = 1;
        }


        internal int GroupId { get; private set; }
        internal ChannelGroupPositionPointer GroupPointer { get; private set; }
        internal List<SessionChannelInfo> SessionChannels { get; private set; }
        internal int ChannelsCount { get; private set; }
        /// <summary>
        /// CurrentUtcTime, ChannelValues and MoveNext read vbbValues only.
        /// </summary>
        internal double CurrentUtcTime
        {
            get => vbbValues[index].UtcTime;
        }
        internal List<double> ChannelValues
        {
            get => vbbValues[index].Values;
        }

        /// <summary>
        /// Returns false, leaving index unchanged, at the last row or when the list is empty.
        /// </summary>
        internal bool MoveNext()
        {
            if (index < vbbValues.Count - 1)
            {
                index++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Advances index while row times are at or before time, stopping on an exact match;
        /// without one it steps back to the last earlier row. For times 10, 20, 30, the time 25
        /// ends at index 1, 20 at 1 and 35 at 2, while 5 from the start ends at -1. The walk starts
        /// from the current index, so requested times must not decrease between calls.
        /// </summary>
        private void MoveNextUntil(double time)
        {
            // Resets the -1 left by an earlier call with a time before the first row.
            if (index == -1) index = 0;
            bool contains = false;
            if (vbbValues != null)
            {
                while (index < vbbValues.Count && vbbValues[index].UtcTime <= time)
                {
                    if (vbbValues[index].UtcTime == time)
                    {
                        contains = true;
                        break;
                    }
                    index++;
                }
            }
            if (ascValues != null)
            {
                while (index < ascValues.Count && ascValues[index].UtcTime <= time)
                {
                    if (ascValues[index].UtcTime == time)
                    {
                        contains = true;
                        break;
                    }
                    index++;
                }
            }
            //if the time doesnt exactly exist, get the closest previous item index
            if (!contains) index--;
        }

        /// <summary>
        /// Returns one value per channel at the given time; for rows (10, [1, 100]) and (20, [3,
        /// 200]), time 15 gives diff 0.5 and [2, 150].
        /// </summary>
        internal List<double> GetInterpolatedList(double interpolateAtUtcTime)
        {
            MoveNextUntil(interpolateAtUtcTime);
            // if index == - 1 then we consider it valid case. 
            if (index == -1)
            {
                // Before the first row, the first row's values are returned as they are, without
                // extrapolating backwards.
                return vbbValues == null ? new List<double> { ascValues[0].Value } : vbbValues[0].Values;
            }
            // else we consider interpolateAtUtcTime is greater than or equal to the time at index, but less than the time at index + 1
            var first = vbbValues != null ? vbbValues[index] : (UtcTime: ascValues[index].UtcTime, Values: new List<double> { ascValues[index].Value });

            // if the match is exact, then return the channel list.
            if (first.UtcTime == interpolateAtUtcTime) return first.Values;

            // At the last row, a single-row list returns that row; otherwise the line through the
            // last two rows is extended.
            var lastIndex = vbbValues != null ? vbbValues.Count - 1 : ascValues.Count - 1;
            if (index == lastIndex)
                return lastIndex == 0 ? first.Values : GetExtraPolatedListBeyondLastItem(interpolateAtUtcTime);

            var second = vbbValues != null ? vbbValues[index + 1] : (UtcTime: ascValues[index + 1].UtcTime, Values: new List<double> { ascValues[index + 1].Value });
            var diff = (interpolateAtUtcTime - first.UtcTime) / (second.UtcTime - first.UtcTime);
            var interpolatedList = new List<double>();
            for (int i = 0; i < first.Values.Count; i++)
            {
                var val = first.Values[i] + ((second.Values[i] - first.Values[i]) * diff);
                interpolatedList.Add(val);

            }
            return interpolatedList;
        }

        /// <summary>
        /// With the two rows above, time 25 gives diff 1.5 and [4, 250]; the caller calls this only
        /// when there are at least two rows.
        /// </summary>
        private List<double> GetExtraPolatedListBeyondLastItem(double extrapolateAtUtcTime)
        {
            // the last two items
            var first = vbbValues != null ? vbbValues[vbbValues.Count - 2] : (UtcTime: ascValues[ascValues.Count - 2].UtcTime, Values: new List<double> { ascValues[ascValues.Count - 2].Value });
            var second = vbbValues != null ? vbbValues[vbbValues.Count - 1] : (UtcTime: ascValues[ascValues.Count - 1].UtcTime, Values: new List<double> { ascValues[ascValues.Count - 1].Value });
            
            var diff = (extrapolateAtUtcTime - first.UtcTime) / (second.UtcTime - first.UtcTime);
            var interpolatedList = new List<double>();
            for (int i = 0; i < first.Values.Count; i++)
            {
                var val = first.Values[i] + ((second.Values[i] - first.Values[i]) * diff);
                interpolatedList.Add(val);

            }
            return interpolatedList;
        }

    }

    /// <summary>
    /// Reading position for a group's records, starting before the first record; the session must
    /// already hold an ErroneousData entry for the group, and its GNSS skip list is shared by
    /// reference.
    /// </summary>
    internal class ChannelGroupPositionPointer
    {
        internal ChannelGroupPositionPointer(VbbFile.ChannelGroupDefinition groupDefinition, VbbSession session)
        {
            GroupId = groupDefinition.Id;
            CurrentPosition = -1;
            RecordCount = groupDefinition.RecordCount;
            GroupDefinition = groupDefinition;
            ErroneousDataStartIndex = session.ErroneousData[GroupId].Item1;
            IndicesToSkipInGNSSGroup = session.IndicesToSkipInGNSSGroup;
        }

        internal VbbFile.ChannelGroupDefinition GroupDefinition { get; private set; }
        internal int CurrentPosition { get; set; }
        internal int ErroneousDataStartIndex { get; private set; }
        internal List<(int start, int end)> IndicesToSkipInGNSSGroup { get; }
        internal int RecordCount { get; private set; }
        internal byte GroupId { get; private set; }
    }
}
