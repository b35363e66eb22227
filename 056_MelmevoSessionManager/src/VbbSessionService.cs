/*
 * Adapts a VbbSession to the session base service by reading single records, whole channel sets,
 * ASC and CAN signal values, and GNSS positions from it. Most read paths call a session method
 * that returns a result object and turn an error result into an AggregateException. Many of them
 * also wrap that call in a Polly policy that retries when the returned value is null. Record
 * decoding comes in plain, temporary-storage and video forms, and each of the last two has a
 * variant that also interpolates extended channel groups. ASC and CAN values go into a
 * caller-supplied dictionary keyed by channel name, with times shifted onto the session clock by
 * the ASC sync time; CAN reads run in parallel tasks that share that dictionary under a lock.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Win32;
using Polly;
using Polly.Retry;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile.AscFile;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Melmevo.SessionManager
{
    internal partial class VbbSessionService : SessionBaseService<VbbSession>
    {
        // CoundntEnterWriteLockException is declared in VbbSessionService.SaveFile.cs, with its message
        private class AlreadyWritingVbbFileException : Exception
        {

        }

        /// <summary>
        /// Reads one record directly from the session. The policy handles only null results, so the
        /// AggregateException from an error result is not retried and propagates at once. A null
        /// result is retried, and the last result is returned even if it is still null.
        /// </summary>
        protected override void DecodeRecordCore(VbbSession session, int recordIndex, out Tuple<double, ChannelsRecord.ChannelRecord?, Position?> recordData)
        {
            // WaitAndRetry(2, ...) gives at most three attempts, each retry after a fixed
            // one-second pause.
            var retPolly = Policy.HandleResult<Tuple<double, ChannelsRecord.ChannelRecord?, Position?>>(c => c == null).WaitAndRetry(2, c => new TimeSpan(0, 0 , 1));
            recordData = retPolly.Execute(() =>
            {
                var result = session.GetRecordData(recordIndex, CancellationToken.None);
                if(result.IsError)
                    throw new AggregateException(result.ErrorMessage);
                return result.Result;
            });
        }

        /// <summary>
        /// Rebuilds a record from data held in temporary storage, without retries. The recorded
        /// times come back with the data and are handed out through recordedTimes for later video
        /// decoding.
        /// </summary>
        protected override void DecodeRecordFromTempStorageCore(VbbSession session, int recordIndex, IDictionary<int, List<SessionChannelInfo>> sessionChannels, List<SessionChannelInfo> sessionChannelsRequired, out List<Tuple<double, double>>? recordedTimes, out Tuple<double, ChannelsRecord.ChannelRecord?, Position?> recordData)
        {
                var result = session.GetRecordTimesData(recordIndex);
                if (result.IsError)
                    throw new AggregateException(result.ErrorMessage);
                Tuple<double, List<Tuple<double, double>>?, List<ChannelGroupDataHelper>?> recordTimsAndData = result.Result;
                recordedTimes = recordTimsAndData.Item2;
                    // The rebuilt record covers every channel of the GPS group and of the IMU
                    // group, plus any required channels flagged as custom; sessionChannels must
                    // hold entries for both group identifiers.
                    var interpolatedChannelList = new List<SessionChannelInfo>();
                    interpolatedChannelList.AddRange(sessionChannels[Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier]);
                    interpolatedChannelList.AddRange(sessionChannels[Melmevo.FileRoutines.MelmevoDataFile.VbbFile.ImuGroupIdentifier]);
                    if (sessionChannelsRequired != null)
                        interpolatedChannelList.AddRange(sessionChannelsRequired.Where(c => c.IsCustomChannel));
                    // Only the recorded-time pairs whose first element equals recordIndex are
                    // passed on, and the position slot is always null here.
                    recordData = new Tuple<double, ChannelsRecord.ChannelRecord?, Position?>(recordTimsAndData.Item1, session.CreateRecordFromTempstorage(interpolatedChannelList, recordTimsAndData.Item2.Where(c => c.Item1 == recordIndex).ToList()), null);
                // A null record is reported as an AggregateException with no message, so callers
                // see a failure rather than an empty record.
                if (recordData.Item2 == null)
                    throw new AggregateException();
        }

        /// <summary>
        /// Decodes a record through the video path, using recorded times obtained from
        /// temporary-storage decoding; retries work as in DecodeRecordCore.
        /// </summary>
        protected override void DecodeRecordFromVideoCore(VbbSession session, int recordIndex, SessionChannelInfo channel, List<Tuple<double, double>>? recordedTimes, out Tuple<double, ChannelsRecord.ChannelRecord?, Position?> recordData)
        {
            var retPolly = Policy.HandleResult<Tuple<double, ChannelsRecord.ChannelRecord?, Position?>>(c => c == null).WaitAndRetry(2, c => new TimeSpan(0, 0, 1));
            recordData = retPolly.Execute(() =>
            {
                var result = session.GetRecordFromVideo(recordIndex, channel, recordedTimes, CancellationToken.None);
                if (result.IsError)
                    throw new AggregateException(result.ErrorMessage);
                return result.Result;
            });
        }

        /// <summary>
        /// Follows the same flow as DecodeRecordFromTempStorageCore, but the session interpolates
        /// extended channel groups. It maps each extended group id to its primary group with the
        /// supplied function and can optionally resolve over-ground speed groups to UTC times.
        /// </summary>
        protected override void DecodeRecordFromTempStorageAndInterpolateExtendedChannelGroupDataCore(VbbSession session, int recordIndex, IDictionary<int, List<SessionChannelInfo>> sessionChannels, List<SessionChannelInfo> sessionChannelsRequired, Func<int, int> extendedChannelGroupIdsToPrimaryGourpIdsMapping, Func<int, double>? overgroundSpeedChannelGroupIdsToUtcTimesLookup, out List<Tuple<double, double>>? recordedTimes, out Tuple<double, ChannelsRecord.ChannelRecord?, Position?> recordData)
        {
                var result = session.GetRecordTimesDataInterpolateExtendedChannelGroups(recordIndex);
                if (result.IsError)
                    throw new AggregateException(result.ErrorMessage);
                Tuple<double, List<Tuple<double, double>>?, List<ChannelGroupDataHelper>?> recordTimsAndData = result.Result;
                recordedTimes = recordTimsAndData.Item2;
                    var interpolatedChannelList = new List<SessionChannelInfo>();
                    interpolatedChannelList.AddRange(sessionChannels[Melmevo.FileRoutines.MelmevoDataFile.VbbFile.GpsGroupIdentifier]);
                    interpolatedChannelList.AddRange(sessionChannels[Melmevo.FileRoutines.MelmevoDataFile.VbbFile.ImuGroupIdentifier]);
                    if (sessionChannelsRequired != null)
                        interpolatedChannelList.AddRange(sessionChannelsRequired.Where(c => c.IsCustomChannel));
                // Other-vehicle data is fetched for the required channels and handed to the record
                // builder along with the two mapping functions.
                var vehicleData = session.GetOtherVehiclesDataWhenRequested(sessionChannelsRequired);
                    recordData = new Tuple<double, ChannelsRecord.ChannelRecord?, Position?>(recordTimsAndData.Item1, session.CreateRecordFromPrestoredOtherVehiclesDataAndInterpolateExtendedChannelGroupData(interpolatedChannelList,
                       recordTimsAndData.Item2.Where(c => c.Item1 == recordIndex).ToList(), sessionChannelsRequired?.Any(c => false) ?? false ? null : vehicleData, extendedChannelGroupIdsToPrimaryGourpIdsMapping, overgroundSpeedChannelGroupIdsToUtcTimesLookup), null);
                    if (recordData.Item2 == null)
                        throw new AggregateException();
        }


        /// <summary>
        /// Video-path counterpart of the interpolating decode, with the same retry rules as
        /// DecodeRecordCore.
        /// </summary>
        protected override void DecodeRecordFromVideoAndInterpolateExtendedChannelGroupDataCore(VbbSession session, int recordIndex, SessionChannelInfo channel, List<Tuple<double, double>>? recordedTimes, Func<int, int> extendedChannelGroupIdsToPrimaryGourpIdsMapping, Func<int, double> overgroundSpeedChannelGroupIdsToUtcTimesLookup, out Tuple<double, ChannelsRecord.ChannelRecord?, Position?> recordData)
        {
            var retPolly = Policy.HandleResult<Tuple<double, ChannelsRecord.ChannelRecord?, Position?>>(c => c == null).WaitAndRetry(2, c => new TimeSpan(0, 0, 1));
            recordData = retPolly.Execute(() =>
            {
                var result = session.GetRecordFromVideoAndInterpolateExtendedChannelGroupData(recordIndex, channel, recordedTimes, extendedChannelGroupIdsToPrimaryGourpIdsMapping, overgroundSpeedChannelGroupIdsToUtcTimesLookup, CancellationToken.None);
                if (result.IsError)
                    throw new AggregateException(result.ErrorMessage);
                return result.Result;
            });
        }

        protected override ChannelsDataHelper GetChannelsDataCore(VbbSession session, IDictionary<int, List<SessionChannelInfo>> sessionChannelsByGroup, List<SessionChannelInfo> sessionChannelsRequired, bool dataGotFromTemporaryStorage)
        {
            // This retry condition also treats a non-null helper whose Records is null as a
            // failure, so attempts repeat until records are present or three attempts are used.
            var retPolly = Policy.HandleResult<ChannelsDataHelper?>(c => c?.Records == null).WaitAndRetry(2, c => new TimeSpan(0, 0, 1));
            var ch =  retPolly.Execute(() =>
            {
                var rets = session.GetChannelsData(sessionChannelsByGroup, sessionChannelsRequired, dataGotFromTemporaryStorage);
                if (rets.IsError)
                    throw new AggregateException(rets.ErrorMessage);
                return rets.Result;
            });
            return ch;
        }
        /// <summary>
        /// Works in two steps. The column index lookup runs once without retries and fixes the
        /// record range; then the data read for that range is retried on a null result.
        /// </summary>
        protected override (List<Tuple<double, double>>? recordedTimes, int firstrecord, int lastrecord) GetTimeIndexesAndChannelDataGroupCore(VbbSession session, SessionChannelInfo channel, out List<ChannelGroupDataHelper> groupData)
        {
            var retPolly = Policy.HandleResult<Tuple<double, List<Tuple<double, double>>?, List<ChannelGroupDataHelper>?>>(c => c == null).WaitAndRetry(2, c => new TimeSpan(0, 0, 1));
            var rets = session.GetCsvColumnIndexes(channel);
            if (rets.IsError)
                throw new AggregateException(rets.ErrorMessage);
            (List<Tuple<double, double>>? recordedTimes, int firstrecord, int lastrecord) channelIndexes = rets.Result;
            var r = retPolly.Execute(() =>
            {
                // The upper bound passed is lastrecord + 1, one past the last record index from
                // the lookup.
                var result = session.GetCsvDataById(channel, channelIndexes.firstrecord, channelIndexes.lastrecord + 1);
                if (result.IsError)
                    throw new AggregateException(result.ErrorMessage);
                return result.Result;
            });
            // Only the channel-group data, the third tuple item, is kept; the recorded times
            // returned come from the index lookup, not from this read.
            groupData = r.Item3;
            return (channelIndexes.Item1, channelIndexes.firstrecord, channelIndexes.lastrecord);
        }
        protected override List<SessionChannelInfo> GetExtendedChannelGroupChannelsCore(VbbSession session, List<SessionChannelInfo> sessionChannels)
        {
            return session.GetExtendedChannelGroupChannels(sessionChannels);
        }
        /// <summary>
        /// Caps the number of records covered by one ASC or CAN read; together with the sample rate
        /// it sets how many seconds of signal one call spans.
        /// </summary>
        const int MaxRecordsToRetrieveFromAscFileAtATime = 10000;
        /// <summary>
        /// Adds the timed values of each ASC property to tmpVals under its display name. It creates
        /// the list on first sight and appends on repeats, so duplicate names merge into one list.
        /// Each time is shifted by the ASC sync time to place it on the session clock.
        /// </summary>
        protected override void GetAscPropertyValueTimes(VbbSession session, IEnumerable<Tuple<double, AscPropertyValue>> ascTimeValsForEveryProperty, ulong startIndex, Dictionary<string, List<(double, double)>> tmpVals)
        {
            double startTime = (double)(ulong)(startIndex / session.VbbFile.SampleRate);
            double endtime = startTime + (double)(ulong)(Math.Min(MaxRecordsToRetrieveFromAscFileAtATime, session.VbbFile.ChannelGroupDefinitions[5].Record.Count - (int)startIndex) / session.VbbFile.SampleRate);
            foreach (Tuple<double, AscPropertyValue> timeVals in ascTimeValsForEveryProperty)
            {
                if (!tmpVals.ContainsKey(timeVals.Item2.PropertyDefinition.DisplayName))
                {
                    tmpVals[timeVals.Item2.PropertyDefinition.DisplayName] = new List<(double, double)>();
                }
                tmpVals[timeVals.Item2.PropertyDefinition.DisplayName].AddRange(timeVals.Item2.TimeValues.Select(c => (c.Item1 + session.AscMapping.SyncTime, c.Item2)));
            }
        }
        /// <summary>
        /// Reads CAN signal values for one window of records from every ASC file that overlaps that
        /// window and merges them into tmpVals, keyed by signal name.
        /// </summary>
        protected override void GetCanSignalReadValueTimes(VbbSession session, List<CanFullSignal> signalsToRead, ulong startIndex, Dictionary<string, List<(double, double)>> tmpVals)
        {
            // The window starts at startIndex converted to seconds and spans at most
            // MaxRecordsToRetrieveFromAscFileAtATime records, fewer near the end of the group at
            // index 5; the ulong casts drop fractions. For example, startIndex 25000, a rate of
            // 100 and 30000 records give a window of 250 to 300 seconds.
            double startTime = (double)(ulong)(startIndex / session.VbbFile.SampleRate);
            double endtime = startTime + (double)(ulong)(Math.Min(MaxRecordsToRetrieveFromAscFileAtATime, session.VbbFile.ChannelGroupDefinitions[5].Record.Count - (int)startIndex) / session.VbbFile.SampleRate);
            (string, List<CanFullSignal>)[] signalsGroupedByMessageType = signalsToRead.GroupBy(c => c.Message.MessageSource.GetHumanReadableDescription()).Select(c => (c.Key, c.ToList())).ToArray();
            // There is one wait handle per group, and the method blocks at the end until every
            // group's task has set its handle.
            ManualResetEvent[] waitHandles = new ManualResetEvent[signalsGroupedByMessageType.Length];
            int counter = 0;
            foreach ((string, List<CanFullSignal>) signalToQuery in signalsGroupedByMessageType)
            {
                ManualResetEvent waitTillFinishes = (waitHandles[counter] = new ManualResetEvent(false));
#pragma warning restore CS0618 // Type or member is obsolete
                Task t = Task.Run(async () =>
#pragma warning restore CS0618 // Type or member is obsolete
                {
                    try
                    {
                        List<AscFile2> ascFs = session.AscMapping.AscFiles;
                        foreach (AscFile2 ascF in ascFs)
                        {
                            // The window is moved from session time to ASC time by subtracting the
                            // sync time. With a sync time of 10, the 250–300 window becomes
                            // 240–290.
                            double ascStTime = startTime - session.AscMapping.SyncTime;
                            double ascEnTime = endtime - session.AscMapping.SyncTime;
                            // A file is read only when its time span overlaps the window; a file
                            // spanning 200–260 overlaps 240–290.
                            if (ascStTime < ascF.EndTime && ascEnTime > ascF.StartTime)
                            {
                                // A bound that lies outside the file is replaced by an open bound.
                                // For that file the read runs from 240 to double.MaxValue, that
                                // is, to the file's end.
                                double stTimeForThisFile = ascStTime > ascF.StartTime ? ascStTime : double.MinValue;
                                double enTimeForThisFile = ascEnTime < ascF.EndTime ? ascEnTime : double.MaxValue;
                                IEnumerable<(CanFullSignal, List<(double, double)>)> signalTimevals = await ascF.GetCanSignalValuesAsync(signalToQuery.Item1, signalToQuery.Item2, stTimeForThisFile, enTimeForThisFile);
                                signalTimevals.ForEach(timeVals =>
                                {
                                    // Tasks for different groups append to the same dictionary
                                    // concurrently, so every update happens under a lock on it.
                                    lock (tmpVals)
                                    {
                                        if (!tmpVals.ContainsKey(timeVals.Item1.Name))
                                        {
                                            tmpVals[timeVals.Item1.Name] = new List<(double, double)>();
                                        }
                                        tmpVals[timeVals.Item1.Name].AddRange(timeVals.Item2.Select(c => (c.Item1 + session.AscMapping.SyncTime, c.Item2)));
                                    }
                                });
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // failures while reading a file group are ignored
                    }
                    // The handle is set after the catch, so a failing group still releases the
                    // waiting loop; its values are simply absent from tmpVals.
                    waitTillFinishes.Set();
                });
                counter++;
            }
            foreach (ManualResetEvent waitHandle in waitHandles)
            {
                waitHandle.WaitOne();
            }
        }
        /// <summary>
        /// Splits the requested channels into ASC channels and custom CAN channels and fills
        /// tmpVals from both. ASC channels are first deduplicated by ChannelKey, and each is
        /// wrapped in a fresh property value with time 0; CAN channels are converted to signals and
        /// read in parallel.
        /// </summary>
        protected override void GetAscAndCanDataTimes(VbbSession session, List<SessionChannelInfo> ascOrCanChannelDataTimeToGet, ulong startIndex, Dictionary<string, List<(double, double)>> tmpVals)
        {
            GetAscPropertyValueTimes(session, ascOrCanChannelDataTimeToGet.Where(c => c.IsAscChannel).Distinct(new EqualityComparer<SessionChannelInfo>((SessionChannelInfo a, SessionChannelInfo b) => a.ChannelKey == b.ChannelKey, (SessionChannelInfo a) => a.ChannelKey.GetHashCode())).Select(c => new Tuple<double, AscPropertyValue>(0, new AscPropertyValue(c.ToAscChannel().AscPropertyDefinition))), startIndex, tmpVals);
            GetCanSignalReadValueTimes(session, ascOrCanChannelDataTimeToGet.Where(c => c.IsCustomChannel).Select(c => c.ToSignal()).ToList(), startIndex, tmpVals);
        }
        /// <summary>
        /// Builds own-vehicle positions keyed by UTC time from the GNSS records of the given
        /// channel group. From difference channels in the same records it also fills a position
        /// table for each other vehicle.
        /// </summary>
        protected override void GetPositionData(VbbSession session, int latLongChannelGroupId, Dictionary<TimeSeconds, Position> currPositions, Dictionary<string, (int, /*latdiff*/MelmevoChannel?, /*lngdiff*/MelmevoChannel?, /*yawdiff*/MelmevoChannel?)> otherVehicleChannels, Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehiclesTemp)
        {
            session.VbbFile.ChannelGroupDefinitions.Where(c => c.Id == latLongChannelGroupId).ForEach(channelGroup => channelGroup.Record.ForEach(@record =>
            {
                // Records that are not GNSS records, or that carry no location, are skipped.
                if (!(@record is GNSSGroupChannelsRecord channelRecord))
                    return;
                if (!@record.HasLocation(session, out Melmevo.DataSource.LatitudeMinutes latitude, out Melmevo.DataSource.LongitudeMinutes longitude))
                    return;
                var utcTimeIncludingDay = channelRecord.GetUtcTimeIncludingDay(latLongChannelGroupId);
                // When two records share a UTC time, the first one kept wins and later ones are
                // ignored.
                if (utcTimeIncludingDay != null && !currPositions.ContainsKey((Melmevo.DataSource.TimeSeconds)utcTimeIncludingDay.Value))
                {
                    var altitude = @record.GetChannelValue(Melmevo.DataSource.VBoxChannel.Height);
                    var heading = session.GetBestHeadingChannelValue(channelRecord);
                    // Latitude and longitude are held in minutes, so dividing by 60 after the
                    // degree-to-radian factor gives radians; 3000 minutes becomes 50 degrees. A
                    // missing height falls back to the type's default.
                    var position = new Geodetic((double)latitude * Melmevo.DataSource.AngleConstants.DegreeToRadians / 60, (double)longitude * Melmevo.DataSource.AngleConstants.DegreeToRadians / 60, altitude.GetValueOrDefault());
                    // The point is converted to ECEF with the EGM96 method and back to geodetic,
                    // and that round-tripped point is the reference passed to ToNed.
                    var ecef = position.ToEcefEGM96();
                    var latlong = ecef.ToGeodetic();
                    var ned = ecef.ToNed(ref latlong, out _);
                    currPositions.Add((Melmevo.DataSource.TimeSeconds)utcTimeIncludingDay.Value, new Position(position, ned, heading));
                   
                    // Extract other vehicle positions
                    foreach (var otherVehicle in session.OtherVehiclesAvailable)
                    {
                        // otherVehicleChannels and positionsForOtherVehiclesTemp must contain an
                        // entry for every vehicle in OtherVehiclesAvailable.
                        var (otherVehicleGpsGroupId, latdiff, lngdiff, yawdiff) = otherVehicleChannels[otherVehicle];
                        var posns = positionsForOtherVehiclesTemp[otherVehicle];
                        var driverUtcTimeIncludingDay = channelRecord.GetUtcTimeIncludingDay(otherVehicleGpsGroupId);
                        if (driverUtcTimeIncludingDay != null && !posns.ContainsKey((Melmevo.DataSource.TimeSeconds)driverUtcTimeIncludingDay.Value))
                        {
                            // Difference values are read only from the current record's own group.
                            var driverGpsHeading = @record.GetChannelValueFromAnyGroup(yawdiff, forceFromCurrentGroup: true);
                            var driverLatdiff = @record.GetChannelValueFromAnyGroup(latdiff, forceFromCurrentGroup: true);
                            var driverLngdiff = @record.GetChannelValueFromAnyGroup(lngdiff, forceFromCurrentGroup: true);
                            // A vehicle is skipped for this record when either offset is missing
                            // or larger than 1.0 in magnitude, and the loop carries on with the
                            // remaining vehicles.
                            if ((driverLatdiff == null || driverLngdiff == null || Math.Abs(driverLatdiff.Value) > 1.0 || Math.Abs(driverLngdiff.Value) > 1.0))
                                continue;
                            // Offsets are added to the own vehicle's values and negated when this
                            // session is the target vehicle. With latitude 3000 and offset 0.5 the
                            // result is 3000.5, or 2999.5 for a target vehicle.
                            var driverHeading = heading + driverGpsHeading * (session.IsTargetVehicle ? -1 : 1);
                            var driverLatitude = (double)latitude + driverLatdiff.Value * (session.IsTargetVehicle ? -1 : 1);
                            var driverLongitude = (double)longitude + driverLngdiff.Value * (session.IsTargetVehicle ? -1 : 1);
                            var driverLatLong = new Geodetic(driverLatitude * Melmevo.DataSource.AngleConstants.DegreeToRadians / 60, driverLongitude * Melmevo.DataSource.AngleConstants.DegreeToRadians / 60, altitude.GetValueOrDefault());
                            var driverEcef = driverLatLong.ToEcefEGM96();
                            // The other vehicle's NED is taken relative to the own vehicle's
                            // reference point, so both positions share one local frame at this
                            // time.
                            var driverNed = driverEcef.ToNed(ref latlong, out var _);
                            posns.Add((Melmevo.DataSource.TimeSeconds)driverUtcTimeIncludingDay.Value, new Position(driverLatLong, driverNed, driverHeading));
                        }
                    }
                }
            }));
        }
    }
}
