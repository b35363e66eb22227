using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;


namespace Melmevo.SessionManager
{
    internal partial class VbbSessionService : SessionBaseService<VbbSession>
    {
        /// <summary>
        /// Lazily yields time-ordered records for the requested channels. The primary channel's
        /// group sets the timeline, and every other group is interpolated onto its timestamps. A
        /// disabled session yields nothing.
        /// </summary>
        public IEnumerable<ChannelsRecord> GetEnumerator(VbbSession session, MelmevoChannel primaryChannel, IEnumerable<MelmevoChannel> otherChannelsRequired, string primaryChannelContextId, double? startTimeIncludingDay, double? endTimeIncludingDay)
        {
            if (!session.IsDisabled)
            {
                var channelsRequired = new List<MelmevoChannel> { primaryChannel };
                if (otherChannelsRequired != null)
                {
                    channelsRequired.AddRange(otherChannelsRequired);
                }

                // A request made only of the Kalman filter status channel is resolved directly.
                // Any other request also pulls in context-based channels for
                // primaryChannelContextId.
                var sessionChannelsRequired = channelsRequired.All(_ => _.Name == ChannelNames.KalmanFilterStatusChannelName)
                    ? new List<SessionChannelInfo> { session.GetSessionChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.KalmanFilterStatus), null) }
                    : GetAllChannelsIncludingContextBasedChannels(session, channelsRequired, primaryChannelContextId, true).ToList();

                // To Get Valid Points We Need GPS Channels.
                if (primaryChannel.Name == ChannelNames.KalmanFilterStatusChannelName)
                {
                    primaryChannel = session.AvailableSessionLevelChannels.FirstOrDefault(_ => _.Name == ChannelNames.GpsQualityIndicatorChannelName)?.ToMelmevoChannel(false);
                }

                // A primary channel that is not a VbbMelmevoChannel, or is null, falls back to
                // the GPS group.
                var primaryGroupId = (primaryChannel as VbbMelmevoChannel)?.GroupId ?? MelmevoDataFile.VbbFile.GpsGroupIdentifier;

                var containsGpsGroup = sessionChannelsRequired.Any(_ => _.MelmevoChannel.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier);

                List<(List<SessionChannelInfo> receivedChannels, List<(double interpolatedTime, List<double> interpolatedChannelValues)> channelsAndTheirValuesAtDifferentInterpolatedTimes)> tempStorage = null;

                // Cached data is reused only for an unbounded time range with no GPS group. GPS
                // records need the fresh read so that the valid-range and faulty-entry filtering
                // stays correct.
                if (session.RecentlyQueriedDataTemporaryStorage != null && !containsGpsGroup && !startTimeIncludingDay.HasValue && !endTimeIncludingDay.HasValue)
                {
                    tempStorage = GetValueFromTemporaryStorage(session, sessionChannelsRequired);
                }

                var dataGotFromTempStorage = tempStorage != null;

                List<(SessionChannelInfo channel, List<(double utcTime, double value)> values)> channelsWithOwnTimestamps = null;

                if (!dataGotFromTempStorage)
                {
                    tempStorage = GetChannelValuesInValidTimeRanges(session, sessionChannelsRequired, startTimeIncludingDay, endTimeIncludingDay, out channelsWithOwnTimestamps);
                }

                // Keyed by the group of each block's first channel, so every block is assumed to
                // hold a single group. Two blocks sharing a group would make ToDictionary throw.
                var channelsByGroup = tempStorage?.Where(_ => _.receivedChannels.Count > 0).ToDictionary(_ => _.receivedChannels.First().MelmevoChannel.GroupId, _ => _.receivedChannels) ?? new Dictionary<int, List<SessionChannelInfo>>();

                var interpolated = new Dictionary<int, List<SessionChannelInfo>>();
                var previousInterpolatedChannels = new List<(double utcTime, List<double> channelValues)>();
                var mainChannelBlock = tempStorage?.Find(_ => _.receivedChannels.Any(x => x.MelmevoChannel.GroupId == primaryGroupId));

                if (channelsWithOwnTimestamps != null && channelsWithOwnTimestamps.Count != 0)
                {
                    var channelsWithOwnTimestampsByGroup = channelsWithOwnTimestamps.GroupBy(_ => _.channel.MelmevoChannel.GroupId).ToDictionary(_ => _.Key, _ => _.Select(x => x.channel).ToList());
                    // Channels with their own timestamps overwrite any same-group entry taken from
                    // the blocks.
                    channelsWithOwnTimestampsByGroup.ForEach(_ => channelsByGroup[_.Key] = _.Value);

                    // When no block holds the primary group, the timeline is built from the
                    // primary channel's own timestamps. Each sample becomes a one-value row.
                    if (mainChannelBlock?.receivedChannels == null)
                    {
                        var primaryChannelValues = channelsWithOwnTimestamps.Find(_ => _.channel.MelmevoChannel.GroupId == primaryGroupId);
                        var primaryChannelValuesByTime = primaryChannelValues.values.Select(_ => (_.utcTime, new List<double> { _.value })).ToList();
                        mainChannelBlock = (new List<SessionChannelInfo> { primaryChannelValues.channel }, primaryChannelValuesByTime);
                    }
                }

                var resultChannels = mainChannelBlock?.receivedChannels ?? new List<SessionChannelInfo>();
                var interpolatedChannelsToReturnByOtherLibraries = mainChannelBlock?.channelsAndTheirValuesAtDifferentInterpolatedTimes ?? new List<(double interpolatedTime, List<double> interpolatedChannelValues)>();

                var list = new List<ChannelGroupDataHelper>();
                if (tempStorage != null)
                {
                    // If a block carrying latitude or longitude from another group also holds
                    // primary-group channels, those channels are removed. They are already
                    // provided by the main block, so this prevents duplicate values in a row.
                    tempStorage.Where(_ => _.receivedChannels.Any(x => x.MelmevoChannel.GroupId != primaryGroupId
                        && (x.MelmevoChannel.Name == ChannelNames.LatitudeChannelName || x.MelmevoChannel.Name == ChannelNames.LongitudeChannelName))).ToList().ForEach(_ =>
                        {
                            _.receivedChannels.RemoveAll(x => x.MelmevoChannel.GroupId == primaryGroupId);
                        });

                    var channelsToSkipInterpolation = tempStorage.Where(_ => _.receivedChannels.Any(x => x.MelmevoChannel.GroupId != primaryGroupId)).ToList();
                    list.AddRange(channelsToSkipInterpolation.Select(_ => new ChannelGroupDataHelper(_)).ToList());
                    channelsToSkipInterpolation = null;
                }

                if (channelsWithOwnTimestamps != null && channelsWithOwnTimestamps.Count != 0)
                {
                    // Primary-group channels that are not in the result set are dropped by
                    // clearing their sample lists in place.
                    channelsWithOwnTimestamps.Where(_ => _.channel.MelmevoChannel.GroupId == primaryGroupId && !resultChannels.Contains(_.channel)).ToList().ForEach(_ => _.values.Clear());

                    var channelsWithOwnTimestampsToSkipInterpolation = channelsWithOwnTimestamps.Where(_ => _.channel.MelmevoChannel.GroupId != primaryGroupId).ToList();
                    list.AddRange(channelsWithOwnTimestampsToSkipInterpolation.Select(_ => new ChannelGroupDataHelper(_)).ToList());
                    channelsWithOwnTimestampsToSkipInterpolation = null;
                }

                if (channelsByGroup.ContainsKey(primaryGroupId))
                {
                    var interpolatedChannelList = channelsByGroup[primaryGroupId].ToList();
                    // Appends the other groups' channels to the primary channel list, in the same
                    // order as list. That order must match the order in which values are added to
                    // each row below.
                    list.ForEach(_ => interpolatedChannelList.GetInterpolatedChannels(_));

                    interpolated.Add(primaryGroupId, interpolatedChannelList);

                    double? lastInterpolatedTime = null;

                    foreach (var (interpolatedTime, interpolatedChannelValues) in interpolatedChannelsToReturnByOtherLibraries)
                    {
                        // Only consecutive repeated timestamps are collapsed, keeping the first
                        // one. This assumes the timeline is sorted.
                        if (lastInterpolatedTime.HasValue && lastInterpolatedTime.Value == interpolatedTime)
                        {
                            continue;
                        }

                        lastInterpolatedTime = interpolatedTime;

                        var combinedInterpolatedValues = interpolatedChannelValues.ToList();

                        // Each other group adds its values interpolated at this primary timestamp.
                        // The row is primary values first, then each group in list order.
                        foreach (var channelsByOtherGroups in list)
                        {
                            var interpolatedChannelValuesToAdd = channelsByOtherGroups.GetInterpolatedList(interpolatedTime);
                            combinedInterpolatedValues.AddRange(interpolatedChannelValuesToAdd);
                            interpolatedChannelValuesToAdd = null;
                        }

                        previousInterpolatedChannels.Add((interpolatedTime, combinedInterpolatedValues));
                        combinedInterpolatedValues = null;
                    }

                    var recordIndex = 0;
                    var indexOfIndexToSkip = 0;

                    // Start-point skipping applies only when a valid start point exists and
                    // validation is enabled both globally and for this session.
                    var doNotSkipCheck = session.ValidRecordStartPoint == null
                        || (session != null && (SessionsMaster.Instance.IsStartRecordValidationEnabledByUserForVbb == false || session.IsStartRecordValidationEnabledByUser == false));
                    // Item2 is scaled by 86400, the number of seconds in a day. For example, 2
                    // becomes 172800 s, which is added to each record's time before comparing with
                    // Item1.
                    var realStartTime = doNotSkipCheck ? 0d : session.ValidRecordStartPoint.Value.Item2 * 86400;

                    var recordBlocks = new List<(List<SessionChannelInfo>, List<(double, List<double>)>)> { (resultChannels, previousInterpolatedChannels) };

                    foreach (var channelsRecord in GetRecordGroupedByChannelGroupAndUtcTime(session, recordBlocks, null, interpolated, dataGotFromTempStorage))
                    {
                        var currentChannelsRecord = new ChannelsRecord(channelsRecord, session);

                        if (!doNotSkipCheck)
                        {
                            var currentUtcTime = currentChannelsRecord.GetUtcTimeIncludingDay() + realStartTime;

                            // Once a record reaches the valid start, the check is switched off for
                            // good. Later records are never skipped, even if their time goes
                            // backwards.
                            doNotSkipCheck = currentUtcTime >= session.ValidRecordStartPoint.Value.Item1;

                            if (!doNotSkipCheck)
                            {
                                continue;
                            }
                        }

                        // recordIndex counts only GPS-group records that pass the start check.
                        // IndicesToSkipInGNSSGroup is matched against that count.
                        if (currentChannelsRecord.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier)
                        {
                            if (indexOfIndexToSkip == 0)
                            {
                                var toSkip = session.IndicesToSkipInGNSSGroup.Find(_ => _.improperGpsIndex == recordIndex);
                                // Find returns a default tuple when nothing matches, so the index
                                // is compared again and a zero count is ignored.
                                if (toSkip.improperGpsIndex == recordIndex && toSkip.numberOfImproperEntries != 0)
                                {
                                    indexOfIndexToSkip = toSkip.numberOfImproperEntries;
                                }
                            }

                            recordIndex++;

                            if (indexOfIndexToSkip != 0)
                            {
                                // The skip ends once recordIndex passes numberOfImproperEntries.
                                // That value is compared as an absolute index, not as a count
                                // after the start. For example, with start 3 and 5 entries,
                                // records 4 and 5 are skipped and record 6 is returned.
                                if (recordIndex <= indexOfIndexToSkip)
                                {
                                    continue;
                                }

                                indexOfIndexToSkip = 0;
                            }
                        }

                        yield return currentChannelsRecord;
                    }
                }
            }
        }
    }
}
