/*
 * Stores and reads time-keyed telemetry rows for a session. Each row is a flat list of doubles
 * keyed by UTC seconds plus 86400 for every midnight crossing. Every channel (standard, second
 * standard, calculated, or CAN by name) owns one column index handed out from the shared
 * LastAddedKey counter. The main Add turns an incoming Sample into a row, registering new channels
 * and tracking crossings through PrevTime and NoOfMidnightCrosses. The single-channel Add writes
 * later values into rows already stored. Readers rebuild Sample objects through ConvertToSample,
 * find or interpolate samples near a time, or project positions and chosen channels. When storage
 * is online, most methods first try SampleCollectionLocker for up to five seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Holds no state of its own. Everything it reads or changes lives in the SessionDataStorage
    /// passed to each call, so one instance can serve many sessions. Column indexes stored in
    /// StandardChannelKeys, StandardChannel2Keys, CalcChannelKeys, CanChannelKeys and ChannelList
    /// must stay in step with the row lists in Samples, which is why RemoveChannel rewrites all of
    /// them together.
    /// </summary>
    public class DataStorageService
    {
        #region Get Data

        /// <summary>
        /// Yields one Sample per stored row for export, using ConvertToSample with calculated
        /// channels excluded unless listed for export. An optional time window drops rows outside
        /// the range. Because this is an iterator, the lock attempt and the snapshot happen only
        /// when enumeration starts, not at the call.
        /// </summary>
        public IEnumerable<Sample> GetRawSamples(SessionDataStorage storage, List<SessionChannelInfo> listOfCalculatedChannelsToIncludeInExport = null, bool includeDayChannel = false, bool applyPrefixToExportedChannels = false, double? startUtcTimeIncludingDay = null, double? endUtcTimeIncludingDay = null, bool includeTriggerEventTimeChannel = true)
        {
            bool locked = false;
            if (storage.IsOnline)
            {
                // TryEnter waits at most 5000 ms. If it fails on an online storage, the condition
                // below is false and the sequence is simply empty.
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
            }
            // Offline storage is read without any lock.
            if (!storage.IsOnline || locked)
            {
                List<List<double>> valuesList;
                try
                {
                    // The values are copied into a list so the lock is held only for the copy, not
                    // while each row is converted and yielded.
                    valuesList = storage.Samples.Values.ToList();
                }
                finally
                {
                    if (locked) Monitor.Exit(storage.SampleCollectionLocker);
                }
                foreach (var sampleData in valuesList)
                {
                    // The inverted includeDayChannel becomes excludeDayChannel, and true for
                    // excludeCalculatedChannels keeps only exported calculated channels.
                    var sm = this.ConvertToSample(storage, sampleData, true, !includeDayChannel, listOfCalculatedChannelsToIncludeInExport, applyPrefixToExportedChannels, startUtcTimeIncludingDay, endUtcTimeIncludingDay, includeTriggerEventTimeChannel);
                    // ConvertToSample returns null for rows that fall outside the requested time
                    // window, so those rows are skipped.
                    if (sm != null)
                    {
                        yield return sm;
                    }
                }
            }
        }

        /// <summary>
        /// Yields every stored row as a Sample with calculated channels included, paired with a
        /// flag that is false for times recorded in UtcTimesUnfitForTest. The flag marks rows the
        /// main Add accepted although they came less than half a log period after the previous one.
        /// </summary>
        public IEnumerable<(Sample sample, bool isUsableForTest)> GetAllSamples(SessionDataStorage storage)
        {
            // Resetting PrevTime to double.MinValue changes shared storage state as soon as
            // enumeration begins. Any later time difference against it is then large and positive,
            // so no midnight crossing is detected from it.
            storage.PrevTime = double.MinValue;
            bool locked = false;
            if (storage.IsOnline)
            {
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000) ; 
            }
            if (!storage.IsOnline || locked)
            {
                List<double> keysList;
                try
                {
                    // Only the key list is copied under the lock. Each row is looked up by key
                    // inside the loop.
                    keysList = storage.Samples.Keys.ToList();
                }
                finally
                {
                    if (locked) Monitor.Exit(storage.SampleCollectionLocker);
                }
                foreach (double ky in keysList)
                {
                    yield return (this.ConvertToSample(storage, storage.Samples[ky], false), !storage.UtcTimesUnfitForTest.Contains(ky));
                }
            }
        }

        /// <summary>
        /// Yields, for each row with a position, the row key (UTC including day), latitude,
        /// longitude (negated when InvertLongitude is set), the GPS heading, the first usable
        /// heading channel value, and the positions of other vehicles derived from their diff
        /// channels. It yields nothing when the latitude or longitude channel has no column, or
        /// when an online lock cannot be obtained.
        /// </summary>
        public IEnumerable<(double utcTimeIncludingday, double lat, double lng, double gpsheading, double? frontheading, List<(string vehiclename, double latdiff, double lngdiff, double yawdiff, double? headingdiff)> othervehicles)> GetAllPositions(InMemorySessionBase session)
        {
            var storage = session.Storage;

            // A StandardChannel of 0 means the channel is looked up by name in CanChannelKeys
            // instead of StandardChannelKeys.
            var isLatStandardChannel = session.LatitudeChannel.StandardChannel != 0;
            var isLngStandardChannel = session.LongitudeChannel.StandardChannel != 0;

            var othervehchnls = new List<(string vehicleName, int latdiffIndex, int lngdiffIndex, int yawDiffIndex)>();

            if (session.OtherVehiclesAvailable!=null && session.OtherVehiclesAvailable.Count > 0)
            {
                foreach (var veh in session.OtherVehiclesAvailable)
                {
                    string vehicleKey = veh;
                    // Diff channels are matched by key prefix, case-insensitively, accepting both
                    // the "diff" and "dif" spellings followed by the vehicle key. The first match
                    // in AvailableSessionLevelChannels wins.
                    var latdiffchnl = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey.StartsWith("Latdiff-" + vehicleKey, StringComparison.InvariantCultureIgnoreCase) || c.ChannelKey.StartsWith("Latdif-" + vehicleKey, StringComparison.InvariantCultureIgnoreCase));
                    var lngdiffchnl = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey.StartsWith("Lngdiff-" + vehicleKey, StringComparison.InvariantCultureIgnoreCase) || c.ChannelKey.StartsWith("Lngdif-" + vehicleKey, StringComparison.InvariantCultureIgnoreCase));
                    var yawdiffchnl = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey.StartsWith("Yawdiff-" + vehicleKey, StringComparison.InvariantCultureIgnoreCase)|| c.ChannelKey.StartsWith("Yawdif-" + vehicleKey, StringComparison.InvariantCultureIgnoreCase));

                    // A missing diff channel gives -1. A yaw channel is optional (-1), but lat and
                    // lng are both required.
                    int latdiffindex = latdiffchnl != null && storage.CanChannelKeys.ContainsKey(latdiffchnl.ChannelKey) ? storage.CanChannelKeys[latdiffchnl.ChannelKey] : -1;
                    int lngdiffindex = lngdiffchnl != null && storage.CanChannelKeys.ContainsKey(lngdiffchnl.ChannelKey) ? storage.CanChannelKeys[lngdiffchnl.ChannelKey] : -1;
                    int yawdiffindex = yawdiffchnl != null && storage.CanChannelKeys.ContainsKey(yawdiffchnl.ChannelKey) ? storage.CanChannelKeys[yawdiffchnl.ChannelKey] : -1;
                    if (latdiffindex != -1 && lngdiffindex != -1)
                    {
                   
                        othervehchnls.Add((vehicleKey, latdiffindex, lngdiffindex, yawdiffindex));
                    }
                   
                }
            }

            // Resolves the row column of the latitude channel through the standard map or the CAN
            // map, giving -1 when the channel has no column. The next line does the same for
            // longitude.
            int latIndex = isLatStandardChannel ? storage.StandardChannelKeys.ContainsKey(session.LatitudeChannel.StandardChannel) ? storage.StandardChannelKeys[session.LatitudeChannel.StandardChannel] : -1 : storage.CanChannelKeys.ContainsKey(session.LatitudeChannel.Name) ? storage.CanChannelKeys[session.LatitudeChannel.Name] : -1;
            int lngIndex = isLngStandardChannel ? storage.StandardChannelKeys.ContainsKey(session.LongitudeChannel.StandardChannel) ? storage.StandardChannelKeys[session.LongitudeChannel.StandardChannel] : -1 : storage.CanChannelKeys.ContainsKey(session.LongitudeChannel.Name) ? storage.CanChannelKeys[session.LongitudeChannel.Name] : -1;
            if (latIndex == -1 || lngIndex == -1)
            { 
                yield break;
            }
            // The heading column is the one registered for standard channel enum value 64. Without
            // it, gpsheading is reported as 0.
            int? gpshedingindex = storage.StandardChannelKeys.ContainsKey((VBoxChannel)64) ? (int?)storage.StandardChannelKeys[(VBoxChannel)64] : null;
            
            // Builds parallel lists: entry i of headingChannelIndexes is the row column of
            // headingChannels[i], or -1 when that channel is not stored. GetHeadingChannelValue
            // relies on the two lists staying aligned.
            var hdata = new HeadingData { headingChannels = session.GetAllHeadingChannels().ToList(), headingChannelIndexes = new List<int>() };
            foreach (var headingChannel in hdata.headingChannels)
            {
                // Heading channels without a standard id are located by ChannelKey in the CAN map,
                // the others by their standard id.
                if (headingChannel.StandardChannel == 0)
                {
                    if (storage.CanChannelKeys.ContainsKey(headingChannel.ChannelKey))
                    {
                        hdata.headingChannelIndexes.Add(storage.CanChannelKeys[headingChannel.ChannelKey]);
                    }
                    else
                    {
                        hdata.headingChannelIndexes.Add(-1);
                    }
                }
                else
                {
                    if (storage.StandardChannelKeys.ContainsKey(headingChannel.StandardChannel))
                    {
                        hdata.headingChannelIndexes.Add(storage.StandardChannelKeys[headingChannel.StandardChannel]);
                    }
                    else
                    {
                        hdata.headingChannelIndexes.Add(-1);
                    }
                }
            }

            bool islocked = false;
            if (storage.IsOnline)
            {
                 islocked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
            }
            if (!storage.IsOnline || islocked)
            {
                List<double> keysList;
                try
                {
                    keysList = storage.Samples.Keys.ToList();
                }
                finally
                {
                    if (islocked) Monitor.Exit(storage.SampleCollectionLocker);
                }
                
                // A factor of -1 or 1, applied to every longitude read below, including the base
                // for other vehicle positions.
                var invertsign = session.InvertLongitude ? -1 : 1;

                foreach (double ky in keysList)
                {
                    var sample = storage.Samples[ky];

                    // A row where both latitude and longitude are exactly 0 is treated as having
                    // no fix and is not yielded at all.
                    if (sample[latIndex] == 0 && sample[lngIndex] == 0)
                    {
                        continue;
                    }

                    var lat = sample[latIndex];
                    var lng = invertsign * sample[lngIndex];
                    double gpsheading = gpshedingindex.HasValue ? sample[gpshedingindex.Value] : 0;
                    // hdata is passed by ref, but only its lists are read. The heading channels'
                    // ChannelHasNonZerovalue flags may be set during the call.
                    var frontheading = GetHeadingChannelValue(sample, ref hdata);

                    var othervehiclesval = new List<(string vehiclename, double latdiff, double lngdiff, double yawdiff, double? headingdiff)>();
                    foreach (var val in othervehchnls)
                    {
                        var latdiff = sample[val.latdiffIndex];
                        var lngdiff = sample[val.lngdiffIndex];
                        // Without a yaw diff column the yaw difference counts as 0, so the other
                        // vehicle's heading equals the front heading.
                        var yawdiff = val.yawDiffIndex == -1 ? 0 : sample[val.yawDiffIndex];

                        // Diffs whose magnitude exceeds 1 are dropped for this row only. The
                        // vehicle can still appear in other rows.
                        if (Math.Abs(latdiff) > 1  || Math.Abs(lngdiff) > 1)
                        {
                            continue;
                        }

                        // The other vehicle's heading is the front heading minus the yaw
                        // difference when this session is the target vehicle, and plus it
                        // otherwise. When no heading channel gave a value, it is null.
                        double? otherVehicleHeading = frontheading == null ? null : (double?)(frontheading.Value + (session.IsTargetVehicle ? -1 : 1) * yawdiff);
                        // The diff is subtracted for a target vehicle and added otherwise. For
                        // example, lat 51.5 with latdiff 0.0002 gives 51.4998 for a target vehicle
                        // and 51.5002 otherwise.
                        var latdiffTrue = lat + latdiff * (session.IsTargetVehicle ? -1 : 1);
                        var lngdiffTrue = lng + lngdiff * (session.IsTargetVehicle ? -1 : 1);


                        if(!(double.IsNaN(latdiffTrue) || double.IsNaN(lngdiffTrue)))
                        {
                            // The latdiff and lngdiff slots of the tuple receive the other
                            // vehicle's absolute position, the yawdiff slot receives this row's
                            // GPS heading, and the last slot receives the derived heading. Results
                            // with NaN coordinates are left out.
                            othervehiclesval.Add((val.vehicleName, latdiffTrue, lngdiffTrue, gpsheading, otherVehicleHeading));
                        }
                    }

                    yield return (ky, lat, lng, gpsheading, frontheading, othervehiclesval);
                }
            }
        }


        /// <summary>
        /// Yields one dictionary per row whose key lies in the inclusive range, mapping channel
        /// keys to values. The first entry is always the time key, whose value is the row key
        /// itself. Channels with no column in storage are left out of every dictionary, and a
        /// column past the end of a shorter row reads as 0.
        /// </summary>
        public IEnumerable<Dictionary<string, double>> GetChannelValuesInRange( SessionDataStorage storage, double? startTimeIncludingDay, double? endTimeIncludingDay, List<MelmevoChannel> channelsrequired)
        {
            List<(string ChannelKey, int Index)> chnlInfos = new List<(string ChannelKey, int Index)>();
            // Index -1 is a marker: it makes the output loop emit the row key, i.e. UTC time
            // including day offsets, rather than a stored column.
            chnlInfos.Add((ChannelDefinitionExtension.GetVbbChannelKey(VBoxChannel.Time), -1));
            foreach (MelmevoChannel chnl in channelsrequired)
            {
                // Precedence is standard id, then second standard id, then name. A channel that
                // carries a standard id is never looked up by name.
                if (chnl.StandardChannel != 0)
                {
                    if (chnl.StandardChannel == VBoxChannel.Time)
                    {
                        // The time channel is already present as the first entry, so it is not
                        // added twice.
                        continue;
                    }
                    else if (storage.StandardChannelKeys.ContainsKey(chnl.StandardChannel))
                    {
                        var kytoadd = ChannelDefinitionExtension.GetVbbChannelKey(chnl.StandardChannel);
                        // Duplicate requests for the same key are collapsed. Dictionary.Add below
                        // would throw on a repeated key.
                        if (!chnlInfos.Any(c => c.ChannelKey == kytoadd))
                            chnlInfos.Add((kytoadd, storage.StandardChannelKeys[chnl.StandardChannel]));
                    }
                }
                else if (chnl.StandardChannel2 != 0)
                {
                    if (storage.StandardChannel2Keys.ContainsKey(chnl.StandardChannel2))
                    {
                        var kytoadd = chnl.StandardChannel2.ToString();
                        if (!chnlInfos.Any(c => c.ChannelKey == kytoadd))
                            chnlInfos.Add((kytoadd, storage.StandardChannel2Keys[chnl.StandardChannel2]));
                    }
                }
                else if (chnl.Name is string name && !string.IsNullOrEmpty(name))
                {
                    if (!chnlInfos.Any(c => c.ChannelKey == name))
                    {
                        // Names are looked up in the calculated map before the CAN map, so a
                        // calculated channel shadows a CAN channel with the same name.
                        if (storage.CalcChannelKeys.ContainsKey(name))
                        {
                            chnlInfos.Add((name, storage.CalcChannelKeys[name]));
                        }
                        else if (storage.CanChannelKeys.ContainsKey(name))
                        {
                            chnlInfos.Add((name, storage.CanChannelKeys[name]));
                        }
                    }
                }
            }

            bool locked = false;
            if (storage.IsOnline)
            {
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
            }
            if (!storage.IsOnline || locked)
            {
                List<double> kys;
                try
                {
                    kys = storage.Samples.Keys.ToList();
                }
                finally
                {
                    if(locked) Monitor.Exit(storage.SampleCollectionLocker);
                }
                foreach (double ky in kys)
                {
                    // A missing bound leaves that side open. Both bounds are inclusive.
                    if ((!startTimeIncludingDay.HasValue || ky >= startTimeIncludingDay.Value) && (!endTimeIncludingDay.HasValue || ky <= endTimeIncludingDay.Value))
                    {
                        Dictionary<string, double> result = new Dictionary<string, double>();
                        foreach(var chnlInf in chnlInfos)
                        {
                            // Rows can be shorter than the highest column when a channel was
                            // registered after they were stored, so indexes past the end read as
                            // 0.
                            result.Add(chnlInf.ChannelKey, chnlInf.Index == -1 ? ky : (storage.Samples[ky].Count > chnlInf.Index ? storage.Samples[ky][chnlInf.Index] : 0));                            
                        }
                        yield return result;

                    }
                }
            }

        }

        /// <summary>
        /// Yields Samples in ascending time from the start bound onward. By default it stops before
        /// the first key beyond the end bound. With the flag set, it also yields the first key at
        /// or past the end bound and then stops. For example, with keys 10.0 and 10.1 and an end of
        /// 10.05, the flag adds 10.1 as the last result.
        /// </summary>
        public IEnumerable<Sample> GetSamplesInRange( SessionDataStorage storage, double? startTimeIncludingDay, double? endTimeIncludingDay, bool fetchValuesUptoOrOneRecordBeyondEndTime = false)
        {
            bool locked = false;
            if (storage.IsOnline)
            {
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
            }
            if (!storage.IsOnline || locked)
            {
                List<double> keysList;
                try
                {
                    // Keys are sorted here, so the break statements below can stop the scan at the
                    // first key past the end.
                    keysList = storage.Samples.Keys.OrderBy(k => k).ToList();
                }
                finally
                {
                    if (locked) Monitor.Exit(storage.SampleCollectionLocker);
                }
                foreach (double ky in keysList)
                {
                    if (!startTimeIncludingDay.HasValue || ky >= startTimeIncludingDay.Value)
                    {
                        // Without the flag, the first key beyond the end ends the whole
                        // enumeration, which holds because the keys are sorted.
                        if (!fetchValuesUptoOrOneRecordBeyondEndTime && endTimeIncludingDay.HasValue && ky > endTimeIncludingDay.Value)
                        {
                            break;
                        }
                        yield return this.ConvertToSample(storage, storage.Samples[ky], false);
                        // This check runs after the yield, so the row at or just past the end
                        // bound is included before stopping.
                        if (fetchValuesUptoOrOneRecordBeyondEndTime && endTimeIncludingDay.HasValue && ky >= endTimeIncludingDay.Value)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the row stored at exactly this key, converted with calculated channels, or null.
        /// No lock is taken, and channelsRequired is not consulted.
        /// </summary>
        public Sample GetSampleAt(SessionDataStorage storage, double utcTime, List<MelmevoChannel> channelsRequired = null)
        {
            if (storage.Samples.TryGetValue(utcTime, out var sampleData))
            {
                return this.ConvertToSample(storage, sampleData, false);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the first key later than the given time when it lies more than 5 s ahead;
        /// otherwise returns the time unchanged. For example, for 100.0 with the next key at 110.0
        /// it returns 110.0, but with 103.0 it returns 100.0.
        /// </summary>
        public double GetAdjustedUtcTimeIfUtcTimeFallsInGap(SessionDataStorage storage, double utcTimeIncludingDay)
        {
            // Takes the first later key in the key collection's enumeration order. When no key is
            // later, FirstOrDefault gives 0, the difference is not above 5, and the input time
            // comes back.
            double nearestTime = storage.Samples.Keys.FirstOrDefault(c => c > utcTimeIncludingDay);
            if (nearestTime - utcTimeIncludingDay > 5)
            {
                return nearestTime;
            }
            return utcTimeIncludingDay;
        }

        /// <summary>
        /// Returns the row at the exact time, or, for a time inside [FirstTime, LastTime], either
        /// the nearer neighbour or an interpolation between the two neighbours. uppertime and
        /// lowertime act as a cache: when the caller supplies both, the neighbour search is
        /// skipped, and freshly found values are handed back for reuse.
        /// </summary>
        public Sample GetSampleAt(SessionDataStorage storage, double time, bool interpolate, ref double? uppertime, ref double? lowertime, List<MelmevoChannel> channelsRequired = null)
        {
            if (channelsRequired != null)
            {
                // The caller's list is modified in place, gaining a time channel and a day channel
                // entry when they are missing.
                if (!channelsRequired.Any(c => c.StandardChannel == VBoxChannel.Time))
                {
                    channelsRequired.Add(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time));
                }
                if (!channelsRequired.Any(c => c.Name == ChannelNames.DayChannelName))
                {
                    channelsRequired.Add(new MelmevoChannel(ChannelNames.DayChannelName, 0));
                }
            }
            // An empty store yields null before any lookup. A time outside FirstTime..LastTime
            // that is not stored exactly also ends as null.
            if (storage.Samples.Count == 0) return null;
            bool found = storage.Samples.TryGetValue(time, out var rawsample);

            Sample sample = null;
            if (!found &&
                storage.LastTime >= time && storage.FirstTime <= time)
            {
                // The search runs only when either cached bound is missing. Stale bounds passed in
                // by the caller are used as they are.
                if (!uppertime.HasValue || !lowertime.HasValue)
                {
                    GetNearestSampleUtcTime(storage, time, out lowertime, out uppertime);
                }

                // When a neighbour is missing, the search leaves null, MinValue or MaxValue, which
                // can't be looked up.
                if (!uppertime.HasValue || !lowertime.HasValue || uppertime.Value == double.MaxValue || lowertime.Value == double.MinValue)
                {
                    return null;
                }

                // Both bounds must be stored keys here, because the indexer is used directly.
                var lowerSampleData = storage.Samples[lowertime.Value];
                var upperSampleData = storage.Samples[uppertime.Value];

                if (!interpolate)
                {
                    // Ties go to the upper sample, since the strict less-than chooses lower only
                    // when it is strictly nearer.
                    if (Math.Abs(lowertime.Value - time) < Math.Abs(uppertime.Value - time))
                    {
                        sample = this.ConvertToSample(storage, lowerSampleData, false);
                    }
                    else
                    {
                        sample = this.ConvertToSample(storage, upperSampleData, false);
                    }
                }
                else
                {
                    // Both neighbours are converted in full and blended by GetInterpolatedSample
                    // at the requested time.
                    sample = this.ConvertToSample(storage, lowerSampleData, false).GetInterpolatedSample(ConvertToSample(storage, upperSampleData, false), (TimeSeconds)time);
                }
            }
            else if (found)
            {
                sample = this.ConvertToSample(storage, rawsample, false);
            }

            return sample;
        }

        /// <summary>
        /// Finds the stored keys just below or at, and just above or at, a time. It first tries the
        /// keys implied by the log period, then steps through candidates rounded to 1, 2 and 3
        /// decimals, and finally scans the keys. Both outputs stay null when LogRate is 0. After
        /// the final scan, a missing neighbour is reported as double.MinValue or double.MaxValue.
        /// If the online lock cannot be obtained, the search proceeds without it.
        /// </summary>
        public void GetNearestSampleUtcTime(SessionDataStorage storage, double time, out double? lowerendtime, out double? upperendtime)
        {
            bool locked = false;
            lowerendtime = null;
            upperendtime = null;
            if (storage.IsOnline)
            {
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
            }
            try
            {
                if (storage.LogRate != 0)
                {
                    // For example, time 12.345 with a period of 0.1 gives about 3.45 slices. Floor
                    // 3 and ceiling 4 give lower 12.3 and upper 12.4 after rounding to 3 decimals.
                    // For a time exactly on a slice, both are equal.
                    var fractionpart = (time - Math.Floor(time));
                    var noofslices = fractionpart / storage.TimePeriodWith3decimalPlacePrecision;
                    var floorslices = Math.Floor(noofslices);
                    var ceilingSlices = Math.Ceiling(noofslices);

                    var lower = Math.Round(Math.Floor(time) + floorslices * storage.TimePeriodWith3decimalPlacePrecision, 3);
                    var upper = Math.Round(Math.Floor(time) + ceilingSlices * storage.TimePeriodWith3decimalPlacePrecision, 3);

                    // Both grid points must be stored keys. If either is absent, the candidate
                    // walks below take over.
                    if (storage.Samples.ContainsKey(lower) && storage.Samples.ContainsKey(upper))
                    {
                        upperendtime = upper;
                        lowerendtime = lower;

                    }
                    else
                    {
                        // Walks backwards from the time rounded to 1 decimal in 0.1 steps, for at
                        // most one log period, looking for a stored key at or below the time. This
                        // step is skipped when the period is 0.1 or less.
                        var firstTimeCandidate = Math.Round(time, 1);
                        if (storage.TimePeriodWith3decimalPlacePrecision > 0.1)
                        {
                            for (double k = 0; k <= storage.TimePeriodWith3decimalPlacePrecision; k += 1d / 10)
                            {
                                var lowercandidate = Math.Round(firstTimeCandidate - k, 1);
                                if (storage.Samples.ContainsKey(lowercandidate) && lowercandidate <= time)
                                {
                                    lowerendtime = lowercandidate;
                                    break;
                                }
                            }
                        }
                        if (!lowerendtime.HasValue)
                        {
                            // Retries at 0.01 resolution, then 0.001 below, only when no coarser
                            // candidate matched and the period is longer than that step.
                            if (storage.TimePeriodWith3decimalPlacePrecision > 0.01)
                            {
                                firstTimeCandidate = Math.Round(time, 2);
                                for (double k = 0; k <= storage.TimePeriodWith3decimalPlacePrecision; k += 1d / 100)
                                {
                                    var lowercandidate = Math.Round(firstTimeCandidate - k, 2);
                                    if (storage.Samples.ContainsKey(lowercandidate) && lowercandidate <= time)
                                    {
                                        lowerendtime = lowercandidate;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!lowerendtime.HasValue)
                        {
                            if (storage.TimePeriodWith3decimalPlacePrecision > 0.001)
                            {
                                firstTimeCandidate = Math.Round(time, 3);
                                for (double k = 0; k <= storage.TimePeriodWith3decimalPlacePrecision; k += 1d / 1000)
                                {
                                    var lowercandidate = Math.Round(firstTimeCandidate - k, 3);
                                    if (storage.Samples.ContainsKey(lowercandidate) && lowercandidate <= time)
                                    {
                                        lowerendtime = lowercandidate;
                                        break;
                                    }
                                }
                            }
                        }
                        // The forward walk for the upper key runs only once a lower key was found,
                        // using the same resolution cascade in the other direction.
                        if (lowerendtime.HasValue)
                        {
                            if (storage.TimePeriodWith3decimalPlacePrecision > 0.1)
                            {
                                firstTimeCandidate = Math.Round(time, 1);
                                for (double k = 0; k <= storage.TimePeriodWith3decimalPlacePrecision; k += 1d / 10)
                                {
                                    var uppercandidate = Math.Round(firstTimeCandidate + k, 1);
                                    if (storage.Samples.ContainsKey(uppercandidate) && uppercandidate >= time)
                                    {
                                        upperendtime = uppercandidate;
                                        break;
                                    }
                                }
                            }
                            if (!upperendtime.HasValue)
                            {
                                if (storage.TimePeriodWith3decimalPlacePrecision > 0.01)
                                {
                                    firstTimeCandidate = Math.Round(time, 2);
                                    for (double k = 0; k <= storage.TimePeriodWith3decimalPlacePrecision; k += 1d / 100)
                                    {
                                        var uppercandidate = Math.Round(firstTimeCandidate + k, 2);
                                        if (storage.Samples.ContainsKey(uppercandidate) && uppercandidate >= time)
                                        {
                                            upperendtime = uppercandidate;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!upperendtime.HasValue)
                            {
                                if (storage.TimePeriodWith3decimalPlacePrecision > 0.001)
                                {
                                    firstTimeCandidate = Math.Round(time, 3);
                                    for (double k = 0; k <= storage.TimePeriodWith3decimalPlacePrecision; k += 1d / 1000)
                                    {
                                        var uppercandidate = Math.Round(firstTimeCandidate + k, 3);
                                        if (storage.Samples.ContainsKey(uppercandidate) && uppercandidate >= time)
                                        {
                                            upperendtime = uppercandidate;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                    }


                    // Falls back to a scan whenever either bound is still missing. Even a bound
                    // already found is replaced by the scan's result.
                    if (!upperendtime.HasValue || !lowerendtime.HasValue)
                    {
                        double lowTime = double.MinValue;
                        double highTime = double.MaxValue;
                        double? startTimeForSearching = null;
                        double? endTimeForSearching = null;
                        if (storage.LogRate != 0)
                        {
                            // The first pass only looks at keys within 10 log periods of the time.
                            // For example, at LogRate 10 that is ±1 s.
                            startTimeForSearching = time - (10d / storage.LogRate);
                            endTimeForSearching = time + (10d / storage.LogRate);
                        }

                        // A second pass without the window runs only when the windowed pass left a
                        // neighbour unset.
                        for (int i = 0; i <= 1 && (highTime == double.MaxValue || lowTime == double.MinValue); i++)
                        {
                            foreach (var timerecord in storage.Samples.Keys)
                            {
                                if (!startTimeForSearching.HasValue || timerecord >= startTimeForSearching.Value)
                                {
                                    if (!endTimeForSearching.HasValue || timerecord <= endTimeForSearching.Value)
                                    {
                                        // Lower keeps the closest key at or below the time, and
                                        // upper the closest key strictly above it.
                                        if (timerecord <= time && time - timerecord < time - lowTime)
                                        {
                                            lowTime = timerecord;
                                        }
                                        if (timerecord > time && timerecord - time < highTime - time)
                                        {
                                            highTime = timerecord;
                                        }
                                    }
                                    // The early exit applies only once both neighbours are set and
                                    // a key past the window is reached.
                                    if (endTimeForSearching.HasValue && timerecord > endTimeForSearching.Value && lowTime != double.MinValue && highTime != double.MaxValue)
                                    {
                                        break;
                                    }
                                }
                            }
                            // Clearing the window makes the next pass, if any, scan every key.
                            startTimeForSearching = null;
                            endTimeForSearching = null;
                        }
                        lowerendtime = lowTime;
                        upperendtime = highTime;
                    }
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(storage.SampleCollectionLocker);
                }
            }
        }

        /// <summary>
        /// Parallel lists of heading channels and their row columns, with -1 for a channel absent
        /// from storage.
        /// </summary>
        private struct HeadingData
        {
            public List<SessionChannelInfo> headingChannels;
            public List<int> headingChannelIndexes;
        }

        /// <summary>
        /// Returns the value of the first heading channel, in list order, that has a column and is
        /// usable for this row, or null when none is. A channel that has not yet shown a non-zero
        /// value is skipped when its value is 0 or its column lies past the end of the row. Once a
        /// channel returns a value it is flagged, so its later zeros are returned as real headings.
        /// </summary>
        private static double? GetHeadingChannelValue(List<double> sample, ref HeadingData hdata)
        {
            for (int i = 0; i < hdata.headingChannels.Count; i++)
            {
                if (hdata.headingChannelIndexes[i] < 0) continue;
                if (!hdata.headingChannels[i].ChannelHasNonZerovalue)
                    if (hdata.headingChannelIndexes[i] >= sample.Count || sample[hdata.headingChannelIndexes[i]] == 0)
                    {
                        continue;
                    }
                double? headingval = sample[hdata.headingChannelIndexes[i]];
                if (headingval.HasValue)
                {
                    // The flag is set on the shared SessionChannelInfo, so it persists beyond this
                    // call and affects later rows and later enumerations.
                    hdata.headingChannels[i].ChannelHasNonZerovalue = true;
                    return headingval;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a Sample from a stored row. Standard and second standard channels come first,
        /// then calculated channels, then CAN channels. Exported calculated channels are moved into
        /// the CAN group, optionally under an "Exported_" name. Columns past the end of the row
        /// read as 0. With a start or end bound, rows outside the window widened by one log period
        /// return null.
        /// </summary>
        private Sample ConvertToSample(SessionDataStorage storage, List<double> data, bool excludeCalculatedChannels = false, bool excludeDayChannel = false, List<SessionChannelInfo> listOfCalculatedAndPluginDefinedChannelsToIncludeForExport = null, bool applyPrefixToExportedChannels = false, double? startUtcTimeIncludingDay = null, double? endUtcTimeIncludingDay = null, bool includeTriggerEventTimeChannel = true)
        {
            if (startUtcTimeIncludingDay.HasValue || endUtcTimeIncludingDay.HasValue)
            {
                // The window check needs both the standard time column and the day channel column
                // to be registered. The full time is the raw UTC time plus 86400 per day count.
                var utctime = data[storage.StandardChannelKeys[VBoxChannel.Time]];
                var dayChannel = storage.CanChannelKeys[ChannelNames.DayChannelName];
                var daytime = data[dayChannel];
                var utctimewithday = utctime + daytime * 86400;
                // For example, with a start of 1000.0 and a period of 0.1, a row at 999.9 or
                // earlier is rejected, while 999.95 is kept. The end bound mirrors this from
                // above.
                if (startUtcTimeIncludingDay.HasValue && utctimewithday <= startUtcTimeIncludingDay.Value - storage.TimePeriodWith3decimalPlacePrecision)
                    return null;
                if (endUtcTimeIncludingDay.HasValue && utctimewithday >= endUtcTimeIncludingDay.Value + storage.TimePeriodWith3decimalPlacePrecision)
                    return null;
            }

            var standardChannels = new StandardChannels();
            var calculatedChannels = new CalculatedChannels();
            var canChannels = new CanChannels();
            standardChannels.Channels = new List<MelmevoChannel>();

            double value;
            for (int sdx = 0; sdx < storage.StandardChannelList.Count; sdx++)
            {
                var standardChannel = storage.StandardChannelList[sdx];
                // The trigger event time channel can be left out on request. Every other standard
                // channel is always included.
                if (!includeTriggerEventTimeChannel && standardChannel == VBoxChannel.TriggerTimeSec)
                {
                    continue;
                }

                int sckdx = storage.StandardChannelKeys[standardChannel];
                // Rows stored before a channel was registered are shorter, so a missing column
                // reads as 0.
                value = sckdx < data.Count ? data[sckdx] : 0;
                standardChannels.Channels.Add(new MelmevoChannel(string.Empty, value, standardChannel));
            }
            for (int schdx = 0; schdx < storage.StandardChannel2List.Count; schdx++)
            {
                var standardChannel = storage.StandardChannel2List[schdx];
                int sckdx = storage.StandardChannel2Keys[standardChannel];
                value = sckdx < data.Count ? data[sckdx] : 0;
                standardChannels.Channels.Add(new MelmevoChannel(string.Empty, value, standardChannel));
            }

            calculatedChannels.Channels = new List<MelmevoChannel>();
            canChannels.Channels = new List<MelmevoChannel>();

            for (int cdx = 0; cdx < storage.CalcChannelList.Count; cdx++)
            {
                string chnl = storage.CalcChannelList[cdx];
                bool isexportedchannel = false;
                if (listOfCalculatedAndPluginDefinedChannelsToIncludeForExport != null)
                {
                    if (listOfCalculatedAndPluginDefinedChannelsToIncludeForExport.Any(c => c.ChannelKey == chnl))
                    {
                        isexportedchannel = true;

                    }
                }
                // With excludeCalculatedChannels, a calculated channel survives only when its key
                // is in the export list.
                if (!excludeCalculatedChannels || isexportedchannel)
                {
                    int index = storage.CalcChannelKeys[chnl];
                    ChannelStorageInformation ci = new ChannelStorageInformation();
                    storage.ChannelList.TryGetValue(index, out ci);

                    value = index < data.Count ? data[index] : 0;
                    if (isexportedchannel)
                    {
                        if (applyPrefixToExportedChannels)
                        {
                            // For example, the name Brake becomes Exported_Brake, or
                            // Exported_Brake_2, _3 and so on while that name already exists among
                            // the CAN channels built so far or in storage's CAN list.
                            chnl = "Exported_" + ci.ChannelName;
                            bool prefixwithnum = canChannels.Channels.Any(c => c.Name == chnl) || storage.CanChannelList.Contains(chnl);
                            int ctr = 2;
                            while (prefixwithnum)
                            {
                                chnl = "Exported_" + ci.ChannelName + "_" + ctr;
                                prefixwithnum = canChannels.Channels.Any(c => c.Name == chnl) || storage.CanChannelList.Contains(chnl);
                                ctr++;
                            }
                        }
                        // Exported calculated channels land in the CAN group, and non-exported
                        // ones in the calculated group, both carrying the units recorded in
                        // ChannelList.
                        canChannels.Channels.Add(new MelmevoChannel(chnl, value, storage.ChannelList[index].Units));
                    }
                    else
                    {
                        calculatedChannels.Channels.Add(new MelmevoChannel(chnl, value, storage.ChannelList[index].Units));
                    }
                }
            }
            for (int cdx = 0; cdx < storage.CanChannelList.Count; cdx++)
            {
                string chnl = storage.CanChannelList[cdx];
                string unit = storage.CanChannelUnits[cdx];
                int index = storage.CanChannelKeys[chnl];
                var isLocalChannel = false;
                var isLocalCalcs = new ChannelStorageInformation();
                // When calculated channels are excluded, a CAN channel is kept if it is exported
                // or its ChannelList entry exists with IsCalculated false. Channels registered
                // through the single-channel Add carry IsCalculated true, so they are dropped
                // unless exported.
                if (excludeCalculatedChannels)
                {
                    isLocalChannel = storage.ChannelList.TryGetValue(index, out isLocalCalcs);
                }
                var isexportedchannel = listOfCalculatedAndPluginDefinedChannelsToIncludeForExport?.Find(c => c.ChannelKey == chnl);
                if (!excludeCalculatedChannels || isexportedchannel != null || (isLocalChannel && !isLocalCalcs.IsCalculated))
                {
                    // The day channel is skipped only when it would otherwise be included. Its
                    // name is the one the main Add attaches to every row.
                    if (excludeDayChannel && chnl == ChannelNames.DayChannelName)
                    {
                        continue;
                    }

                    if (isexportedchannel != null && applyPrefixToExportedChannels)
                    {
                        chnl = "Exported_" + isexportedchannel.ChannelName;
                        bool prefixwithnum = canChannels.Channels.Any(c => c.Name == chnl) || storage.CanChannelList.Contains(chnl);
                        int ctr = 2;
                        while (prefixwithnum)
                        {
                            chnl = "Exported_" + isexportedchannel.ChannelName + "_" + ctr;
                            prefixwithnum = canChannels.Channels.Any(c => c.Name == chnl) || storage.CanChannelList.Contains(chnl);
                            ctr++;
                        }
                    }

                    if (index < data.Count)
                    {
                        value = data[index];
                    }
                    else
                    {
                        value = 0;
                    }
                    canChannels.Channels.Add(new MelmevoChannel(chnl, value, unit));
                }
            }

            return new Sample(standardChannels, calculatedChannels, canChannels);
        }

        #endregion

        #region Modify Data

        /// <summary>
        /// Deletes every row whose key lies in the inclusive range. If midnight crossings had been
        /// counted, it then recounts them over the remaining rows, rewrites each row's day column,
        /// and rekeys the rows as raw UTC plus 86400 per crossing.
        /// </summary>
        public void RemoveSamplesInrange(SessionDataStorage storage, double startTimeIncludingDay, double endTimeIncludingDay)
        {
            bool locked = false;
            if (storage.IsOnline)
            {
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
            }

            try
            {
                List<double> keysTodelete = new List<double>();
                // Keys to delete are collected first, because removing entries while enumerating
                // the same key collection is not allowed.
                foreach (var ky in storage.Samples.Keys)
                {
                    if (ky >= startTimeIncludingDay && ky <= endTimeIncludingDay)
                    {
                        keysTodelete.Add(ky);
                    }
                }
                foreach (var ky in keysTodelete)
                {
                    storage.Samples.Remove(ky);
                }
                if (storage.NoOfMidnightCrosses > 0)
                {
                    storage.NoOfMidnightCrosses = 0;
                    // Both columns come from ChannelList. If no entry matches, FirstOrDefault
                    // yields a default pair whose key is 0.
                    int utctimeindex = storage.ChannelList.FirstOrDefault(pr => pr.Value.Channel == VBoxChannel.Time).Key;
                    int daychannelindex = storage.ChannelList.FirstOrDefault(pr => pr.Value.ChannelName == ChannelNames.DayChannelName).Key;
                    Dictionary<double, List<double>> updatenewlist = new Dictionary<double, List<double>>();
                    double? prevUtcTime = null;

                    foreach (var ky in storage.Samples.Keys)
                    {
                        double utcTime = storage.Samples[ky][utctimeindex];
                        double utcTimeIncludingDay;
                        if (prevUtcTime.HasValue)
                        {
                            var diff = utcTime - prevUtcTime.Value;
                            // Crossings are counted in key enumeration order, comparing each row's
                            // raw UTC time with the previous row's.
                            if (IsDayCrossed(diff))
                            {
                                storage.NoOfMidnightCrosses++;
                            }
                        }

                        // For example, rows at raw times 86399.5 and then 0.5 differ by -86399.
                        // That counts one crossing, so the second row is rekeyed to 86400.5 and
                        // its day column is set to 1.
                        utcTimeIncludingDay = utcTime + 86400 * storage.NoOfMidnightCrosses;
                        storage.Samples[ky][daychannelindex] = storage.NoOfMidnightCrosses;
                        updatenewlist.Add(utcTimeIncludingDay, storage.Samples[ky]);
                        prevUtcTime = utcTime;
                    }

                    // The store is cleared and refilled from the rebuilt map, because keys change
                    // and cannot be renamed in place.
                    storage.Samples.Clear();
                    updatenewlist.ToList().ForEach(c => storage.Samples.Add(c.Key, c.Value));
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(storage.SampleCollectionLocker);
                }
            }
        }

        /// <summary>
        /// Removes a CAN channel by name: its column is deleted from every row, and every index
        /// map, ChannelList key and LastAddedKey is shifted so later columns stay aligned. A name
        /// not in CanChannelKeys changes nothing.
        /// </summary>
        internal void RemoveChannel(SessionDataStorage storage, string canChannelName)
        {
            bool locked = false;
            if (storage.IsOnline)
            {
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
            }
            try
            {
                if (storage.CanChannelKeys.TryGetValue(canChannelName, out var index))
                {
                    var keysList = storage.Samples.Keys.ToList();
                    // Remove channel data from samples
                    foreach (var key in keysList)
                    {
                        var channelData = storage.Samples[key];
                        // Rows shorter than the column never held a value for it and are left
                        // untouched.
                        if (channelData.Count > index) channelData.RemoveAt(index);
                    }

                    // Update storage references
                    storage.CanChannelKeys.Remove(canChannelName);
                    // CanChannelList and CanChannelUnits are parallel, so the same position is
                    // removed from both.
                    var listIndex = storage.CanChannelList.IndexOf(canChannelName);
                    if (listIndex != -1)
                    {
                        storage.CanChannelList.RemoveAt(listIndex);
                        storage.CanChannelUnits.RemoveAt(listIndex);
                    }

                    storage.ChannelList.Remove(index);

                    // Every key map that points above the removed slot is shifted down by one.
                    var storageKeys = storage.CanChannelKeys.Keys.ToList();
                    foreach (var key in storageKeys)
                    {
                        if (storage.CanChannelKeys[key] > index)
                        {
                            storage.CanChannelKeys[key]--;
                        }
                    }
                    foreach (var key in storage.CalcChannelKeys.Keys.ToList())
                    {
                        if (storage.CalcChannelKeys[key] > index) storage.CalcChannelKeys[key]--;
                    }
                    foreach (var key in storage.StandardChannelKeys.Keys.ToList())
                    {
                        if (storage.StandardChannelKeys[key] > index) storage.StandardChannelKeys[key]--;
                    }
                    foreach (var key in storage.StandardChannel2Keys.Keys.ToList())
                    {
                        if (storage.StandardChannel2Keys[key] > index) storage.StandardChannel2Keys[key]--;
                    }

                    // ChannelList is keyed by column, so each entry above the removed slot is
                    // moved one key down. For example, after removing column 4, the entry at 7
                    // becomes 6.
                    var channelListKeys = storage.ChannelList.Keys.ToList();
                    foreach (var key in channelListKeys)
                    {
                        if (key > index)
                        {
                            storage.ChannelList.Add(key - 1, storage.ChannelList[key]);
                            storage.ChannelList.Remove(key);
                        }

                    }

                    // The next new channel then takes the index freed at the top.
                    storage.LastAddedKey--;
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(storage.SampleCollectionLocker);
                }
            }
        }

        /// <summary>
        /// Writes one channel value into a row that already exists at the given time, registering
        /// the channel's column if it is new. For auto-calculated channels the time arrives without
        /// a day offset, and the offset is added first. When no row exists at the resulting key,
        /// nothing is written.
        /// </summary>
        internal void Add(SessionDataStorage storage, double utcTimeIncludingday, MelmevoChannel channel, bool isautocalculatedchannel, bool isUpdatingAfterSessionModification)
        {
            if (isautocalculatedchannel)
            {
                // PrevTime is compared raw in the update branch, because that branch stores raw
                // times into it.
                var timediff = utcTimeIncludingday - storage.PrevTime;
                if (isUpdatingAfterSessionModification)
                {
                    // In update mode the crossing count is rebuilt as values arrive in time order,
                    // and PrevTime follows the raw time.
                    if (this.IsDayCrossed(timediff))
                    {
                        storage.NoOfMidnightCrosses++;
                    }

                    storage.PrevTime = utcTimeIncludingday;
                    utcTimeIncludingday += 86400 * storage.NoOfMidnightCrosses;
                }
                else
                {
                    // Otherwise PrevTime holds a time including the day offset, so the offset is
                    // removed before comparing. For example, with 0 crossings and PrevTime 86399,
                    // an incoming 20 differs by -86379, is treated as past midnight, and becomes
                    // 86420. The stored count is not changed.
                    var prevtimediff = utcTimeIncludingday - (storage.PrevTime - 86400 * storage.NoOfMidnightCrosses);
                    if (this.IsDayCrossed(prevtimediff))
                    {
                        utcTimeIncludingday += 86400 * (storage.NoOfMidnightCrosses + 1);
                    }
                    else
                    {
                        utcTimeIncludingday += 86400 * storage.NoOfMidnightCrosses;
                    }
                }

            }

            if (storage.Samples.TryGetValue(utcTimeIncludingday, out var sample))
            {
                if (isUpdatingAfterSessionModification)
                {
                    // During update mode, the row's day column is overwritten with the current
                    // count whenever that column exists in the row.
                    if (storage.CanChannelKeys.TryGetValue(ChannelNames.DayChannelName, out var daychannelindex))
                    {
                        if (daychannelindex < sample.Count)
                        {
                            sample[daychannelindex] = storage.NoOfMidnightCrosses;
                        }
                    }
                }

                int index = 0;
                // Only auto-calculated calls route a calculated channel into the calculated maps.
                // A named channel otherwise goes to the CAN maps, and only an unnamed one with a
                // standard id goes to the standard maps.
                if (isautocalculatedchannel && channel.IsCalculatedChannel())
                {
                    if (!storage.CalcChannelKeys.TryGetValue(channel.Name, out index))
                    {
                        index = storage.LastAddedKey++;
                        storage.CalcChannelKeys.Add(channel.Name, index);
                        storage.CalcChannelList.Add(channel.Name);
                        storage.ChannelList.Add(index, new ChannelStorageInformation { ChannelName = channel.Name, Units = channel.Units, IsCalculated = true });
                    }
                }
                else if (channel.Name is string name && !string.IsNullOrEmpty(name))
                {
                    if (!storage.CanChannelKeys.TryGetValue(channel.Name, out index))
                    {
                        index = storage.LastAddedKey++;
                        storage.CanChannelKeys.Add(channel.Name, index);
                        storage.CanChannelList.Add(channel.Name);
                        storage.CanChannelUnits.Add(channel.Units);
                        storage.ChannelList.Add(index, new ChannelStorageInformation { ChannelName = channel.Name, Units = channel.Units, IsCalculated = true });
                    }
                }
                else if (channel.StandardChannel != 0)
                {
                    if (!storage.StandardChannelKeys.TryGetValue(channel.StandardChannel, out index))
                    {
                        index = storage.LastAddedKey++;
                        storage.StandardChannelKeys.Add(channel.StandardChannel, index);
                        storage.StandardChannelList.Add(channel.StandardChannel);
                        storage.ChannelList.Add(index, new ChannelStorageInformation { Channel = channel.StandardChannel, IsCalculated = false });
                    }
                }

                // Pads with zeros up to the column and then appends. For example, a row of length
                // 5 and column 8 gains three zeros at 5, 6 and 7, and the value lands at 8.
                if (index >= sample.Count)
                {
                    while (sample.Count != index)
                    {
                        sample.Add(0);
                    }
                    sample.Add(channel.Value);
                }
                else if (index < sample.Count)
                {
                    sample[index] = channel.Value;
                }
            }
        }
        #endregion

        public DataStorageService()
        {
        }

        /// <summary>
        /// Converts one incoming Sample into a stored row. It rejects times outside 0..86400, a
        /// failed online lock, and times not after the previous one. Midnight is detected as a
        /// large backward jump, which raises NoOfMidnightCrosses. Rows arriving less than half a
        /// log period apart are stored but marked unfit for tests. The caller's Sample is changed
        /// too: a day channel is appended, unlabelled standard entries move to CAN, and names may
        /// be rewritten.
        /// </summary>
        internal bool Add(SessionDataStorage storage, SessionBase session, double utcTime, Melmevo.FileRoutines.Sample sample, double videoSyncOffset, out bool unfitForTest, out double utctimewithday)
        {
            unfitForTest = false;
            utctimewithday = utcTime;
            // Input times are raw seconds of day. A return of false leaves utctimewithday equal to
            // the raw time and nothing stored.
            if (utcTime < 0 || utcTime > 86400)
                return false;

            bool locked = false;
            if (storage.IsOnline)
            {
                locked = Monitor.TryEnter(storage.SampleCollectionLocker, 5000);
                // For online storage a failed lock rejects the sample, instead of storing it
                // unguarded.
                if (!locked)
                    return false;
            }
            try
            {
                // The raw time is shifted by the crossings seen so far before it is compared with
                // PrevTime, which also holds shifted times.
                utcTime += 86400 * storage.NoOfMidnightCrosses;
                // Only a time of 0 after the shift, with either PrevTime 0 or a satellites value
                // of 0, bypasses the ordering checks.
                if (utcTime != 0 || (storage.PrevTime != 0 && sample.GetChannelValue(VBoxChannel.Satellites).GetValueOrDefault() != 0))
                {
                    var timeDiff = utcTime - storage.PrevTime;
                    // For example, PrevTime 86399.9 and an incoming raw 0.1 differ by -86399.8,
                    // which is below -100. The count rises and the stored key becomes 86400.1.
                    if (this.IsDayCrossed(timeDiff))
                    {
                        storage.NoOfMidnightCrosses++;
                        utcTime += 86400;
                    }
                    else if (timeDiff > 0 && timeDiff < storage.TimePeriodWith3decimalPlacePrecision / 2)
                    {
                        // With a period of 0.1, a row 0.03 s after the previous one is kept but
                        // marked unfit, since 0.03 is less than half the period.
                        unfitForTest = true;
                    }
                    else if (timeDiff <= 0)
                    {
                        // A repeated or earlier time (difference 0 or small negative) rejects the
                        // sample.
                        return false;
                    }
                }

                utctimewithday = utcTime;
                // PrevTime advances only for accepted samples. The day channel added next records
                // the crossing count in every row.
                storage.PrevTime = utcTime;

                //Add Day Channel
                sample.CanChannels.Channels.Add(new MelmevoChannel(ChannelNames.DayChannelName, storage.NoOfMidnightCrosses));

                // The offset counts as present only when it differs from 0 by more than 1e-11.
                var videosyncchannelavailable = Maths.Compare(videoSyncOffset, 0, 1e-11) != 0;

                // FirstTime starts as NaN and keeps the smallest accepted time.
                if (double.IsNaN(storage.FirstTime) || utcTime < storage.FirstTime)
                {
                    storage.FirstTime = utcTime;
                }

                storage.LastTime = utcTime;

                if (double.IsNaN(storage.LastTime) || utcTime > storage.LastTime)
                {
                    storage.LastTime = utcTime;
                }
                List<double> incomingSample = new List<double>();

                int sdx = 0;

                // A manual index is used because entries are removed from the list during the
                // walk.
                while (sdx < sample.StandardChannels.Channels.Count)
                {
                    MelmevoChannel chnl = sample.StandardChannels.Channels[sdx];
                    if (chnl.StandardChannel == 0 && chnl.StandardChannel2 == 0)
                    {
                        // Entries with no standard or second standard channel id are moved to the
                        // CAN list and stored by name later.
                        sample.StandardChannels.Channels.RemoveAt(sdx);
                        sample.CanChannels.Channels.Add(chnl);
                        // Decrementing before the shared increment below keeps the walk on the
                        // entry that shifted into this position.
                        sdx--;
                    }
                    else
                    {
                        int index = 0;
                        if (chnl.StandardChannel != 0)
                        {
                            if (!storage.StandardChannelKeys.TryGetValue(chnl.StandardChannel, out index))
                            {
                                // Standard, second standard, calculated and CAN channels all draw
                                // from the same counter, so each column index belongs to exactly
                                // one channel.
                                index = storage.LastAddedKey++;
                                storage.StandardChannelKeys.Add(chnl.StandardChannel, index);
                                storage.StandardChannelList.Add(chnl.StandardChannel);
                                storage.ChannelList.Add(index, new ChannelStorageInformation { Channel = chnl.StandardChannel, IsCalculated = chnl.IsCalculatedChannel() });
                            }
                        }
                        else if (chnl.StandardChannel2 != 0)
                        {
                            if (!storage.StandardChannel2Keys.TryGetValue(chnl.StandardChannel2, out index))
                            {
                                index = storage.LastAddedKey++;
                                storage.StandardChannel2Keys.Add(chnl.StandardChannel2, index);
                                storage.StandardChannel2List.Add(chnl.StandardChannel2);
                                storage.ChannelList.Add(index, new ChannelStorageInformation { Channel2 = chnl.StandardChannel2, IsCalculated = chnl.IsCalculatedChannel() });
                            }
                        }

                        var chnlval=chnl.Value;

                        // The sync offset shifts the video sync event value, clamped at 0, and the
                        // shifted value is also written back into the caller's channel.
                        if(chnl.StandardChannel == VBoxChannel.VideoSyncEvent && videosyncchannelavailable)
                        {
                            chnlval += videoSyncOffset;
                            if (chnlval < 0) chnlval = 0;
                            chnl.Value = chnlval;
                        }
                        // The list is padded with zeros up to the slot, as in the calculated-channel
                        // loop, so the value lands at its index.
                        while (index > incomingSample.Count)
                        {
                            incomingSample.Add(0);
                        }
                        if (index == incomingSample.Count)
                        {
                            incomingSample.Add(chnlval);
                        }
                        else if (index < incomingSample.Count)
                        {
                            incomingSample[index] = chnlval;
                        }
                    }
                    sdx++;
                }

                // Calculated channels without a name are skipped and get no column.
                for (int cdx = 0; cdx < sample.CalculatedChannels.Channels.Count; cdx++)
                {
                    MelmevoChannel calc = sample.CalculatedChannels.Channels[cdx];
                    if (!string.IsNullOrEmpty(calc.Name))
                    {
                        int index = 0;
                        if (!storage.CalcChannelKeys.TryGetValue(calc.Name, out index))
                        {
                            index = storage.LastAddedKey++;
                            storage.CalcChannelKeys.Add(calc.Name, index);
                            storage.CalcChannelList.Add(calc.Name);
                            storage.ChannelList.Add(index, new ChannelStorageInformation { ChannelName = calc.Name, Units = calc.Units, IsCalculated = calc.IsCalculatedChannel() });
                        }
                        while (index > incomingSample.Count)
                        {
                            incomingSample.Add(0);
                        }
                        if (index == incomingSample.Count)
                        {
                            incomingSample.Add(calc.Value);
                        }
                        else if (index < incomingSample.Count)
                        {
                            incomingSample[index] = calc.Value;
                        }
                    }
                }

                // CAN channels whose names match a listed duplicate, case-insensitively, are
                // renamed in order of appearance. For example, two channels named Speed become
                // Speed_1 and Speed_2. This runs before the name lookup, so each copy gets its own
                // column.
                if (storage.DuplicateChannelNames != null)
                {
                    for (int j = 0; j < storage.DuplicateChannelNames.Count; j++)
                    {
                        string dcolname = storage.DuplicateChannelNames[j];
                        int dcols = 1;
                        for (int ldx = 0; ldx < sample.CanChannels.Channels.Count; ldx++)
                        {
                            MelmevoChannel channel = sample.CanChannels.Channels[ldx];
                            if (string.Compare(channel.Name, dcolname, true) == 0)
                            {
                                channel.Name = channel.Name + "_" + dcols;
                                dcols = dcols + 1;
                            }
                        }
                    }
                }
                int cancindex = 0;
                while (cancindex < sample.CanChannels.Channels.Count)
                {
                    MelmevoChannel chnl = sample.CanChannels.Channels[cancindex];
                    if (string.IsNullOrEmpty(chnl.Name))
                    {                        
                        cancindex++;
                        continue;
                    }
                    int index = 0;

                    // A channel whose name equals an available channel's OriginalChannelKey is
                    // stored under that channel's ChannelKey instead.
                    var exportedChannel = session.AllAvailableChannels.Find(c => c.OriginalChannelKey == chnl.Name);
                    if(exportedChannel != null)
                    {
                        chnl.Name = exportedChannel.ChannelKey;
                    }

                    if (!storage.CanChannelKeys.TryGetValue(chnl.Name, out index))
                    {
                        // Once LastAddedKey reaches 255, new CAN channel names get no column and
                        // their values are dropped from this row. Known names are still stored.
                        if (storage.LastAddedKey == 255) { cancindex++; continue; }
                        index = storage.LastAddedKey++;
                        storage.CanChannelKeys.Add(chnl.Name, index);
                        storage.CanChannelList.Add(chnl.Name);
                        storage.CanChannelUnits.Add(chnl.Units);
                        storage.ChannelList.Add(index, new ChannelStorageInformation { ChannelName = chnl.Name, Units = chnl.Units, IsCalculated = chnl.IsCalculatedChannel() });
                    }

                    while (index > incomingSample.Count)
                    {
                        incomingSample.Add(0);
                    }
                    if (index == incomingSample.Count)
                    {
                        incomingSample.Add(chnl.Value);
                    }
                    else if (index < incomingSample.Count)
                    {
                        incomingSample[index] = chnl.Value;
                    }
                    cancindex++;

                }

                // Any exception from inserting the row is swallowed, and true is still returned.
                // The unfit mark is recorded only when the insert succeeded.
                try
                {
                    storage.Samples.Add(utcTime, incomingSample);
                    if (unfitForTest) storage.UtcTimesUnfitForTest.Add(utcTime);
                }
                catch
                {

                }
                return true;

            }
            finally
            {
                if (locked)
                    Monitor.Exit(storage.SampleCollectionLocker);
            }
        }

        /// <summary>
        /// A backward jump of more than 100 s is read as a midnight rollover. For example, 86399.5
        /// to 0.5 gives -86399 and counts, while a -5 s step does not.
        /// </summary>
        private bool IsDayCrossed(double timeDifference)
        {
            return timeDifference < -100;
        }
    }
}
