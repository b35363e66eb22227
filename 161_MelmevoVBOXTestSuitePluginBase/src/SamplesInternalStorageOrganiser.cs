/*
 * Stores logged samples in a dictionary keyed by time in seconds with whole days added, where each
 * value is a flat list of doubles and each channel owns a fixed byte slot in that list. The public
 * Add gives a slot to each standard, second standard, calculated or CAN channel the first time it
 * appears. It also counts midnight crossings and rejects times that are out of range or out of
 * order. The internal Add later writes plugin values into samples already stored. Samples,
 * GetRawSamples, GetSamplesInRange and both GetSampleAt overloads rebuild Sample objects from a
 * value list through ConvertToSample, which reads the slot maps. SetNearestSampleUtcTime finds the
 * stored times either side of a request, RemoveChannel renumbers every slot map after dropping a
 * CAN channel, and online instances run range removal and the nearest-time search under
 * OnlineDataLocker.
 */
namespace Melmevo.VBOXTestSuite.PluginBase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;

    /// <summary>
    /// This class Handles the samples data
    /// This class holds the samples as a list of doubles which are identified by key in an dictionary 
    /// the samples are accessed from this class by its time index.
    /// 
    /// The Channels of the data are identified by the keys assigned to them at time of addition
    /// the key is also the index at which the channel data is stored in the list
    /// there is a second dictionary to eplicitly  identify the channel by its key
    /// if the key is not found in this dictionary, it indicates that there is no data held for that channel and should simply
    /// return 0.0 for those channels. this can be optimised if the samples are guaranteed to have no nulls
    /// 
    /// 
    /// </summary>
    public class SamplesInternalStorageOrganiser
    {
        /// <summary>
        /// DayChannelName
        /// </summary>
        public const string DayChannelName = "Day";

        /// <summary>
        /// whole number of seconds for full day
        /// </summary>
        public const double WholeSecondsForFullDay = 86400;

        /// <summary>
        /// ConvertToSample puts this in front of a plugin-defined channel name when
        /// applyPrefixToExportedChannels is set; a name clash then gets "_2", "_3" and so on
        /// appended.
        /// </summary>
        internal const string PluginDefinedChannelNameExportPrefix = "Exported_";

        /// <summary>
        /// day count
        /// </summary>
        private int dayCount;
        /// <summary>
        /// Maps each byte slot to what it holds. It is kept in step with the four key maps below,
        /// and RemoveChannel moves its keys down when a slot is freed.
        /// </summary>
        private Dictionary<byte, ChannelInformation> channelList;
        /// <summary>
        /// Slot of each standard channel; standardChannelList holds the same channels in first-seen
        /// order, which is the order ConvertToSample emits them in.
        /// </summary>
        private Dictionary<VBoxChannel, byte> standardChannelKeys;
        private List<VBoxChannel> standardChannelList;
        /// <summary>
        /// Same pairing of slot map and first-seen list for the second standard channel set.
        /// </summary>
        private Dictionary<VBoxChannel2, byte> standardChannel2Keys;
        private List<VBoxChannel2> standardChannel2List;
        /// <summary>
        /// CAN and plugin channel name to slot. canChannelList and canChannelUnits are parallel
        /// lists read at the same index, so an entry removed from one must be removed from the
        /// other at that index.
        /// </summary>
        private Dictionary<string, byte> canChannelKeys;
        private List<string> canChannelList;
        private List<string> canChannelUnits;
        /// <summary>
        /// Calculated channel name to slot, with calcChannelList giving the order ConvertToSample
        /// emits them in.
        /// </summary>
        private Dictionary<string, byte> calcChannelKeys;
        private List<string> calcChannelList;

        /// <summary>
        /// the dictionary containing all the samples
        /// </summary>
        private Dictionary<double, List<double>> samples;
        /// <summary>
        /// Names whose repeats among a sample's CAN channels get "_1", "_2" suffixes before slots
        /// are assigned; null means no renaming.
        /// </summary>
        private List<string> duplicateChannelNames;
        /// <summary>
        /// Next free slot. Each new channel of any kind takes this value and then increments it, so
        /// slots are handed out 0, 1, 2 and so on across all channel kinds together. As a byte it
        /// tops out at 255, which the CAN path in Add checks.
        /// </summary>
        private byte lastAddedKey;
        private double logRate;
        /// <summary>
        /// With logRate 20 this is Math.Round(0.05, 3) = 0.05; with logRate 0 it stays 0 and the
        /// grid search in SetNearestSampleUtcTime is skipped.
        /// </summary>
        private double timePeriodWith3decimalPlacePrecision;
        /// <summary>
        /// When true, range removal and the nearest-time search take the OnlineDataLocker lock.
        /// </summary>
        private bool isOnline;

        /// <summary>
        /// container for channel information
        /// </summary>
        public struct ChannelInformation
        {
            /// <summary>
            /// standard channel
            /// </summary>
            public VBoxChannel Channel;

            /// <summary>
            /// second standard channel
            /// </summary>
            public VBoxChannel2 Channel2;

            /// <summary>
            /// name of the channel
            /// </summary>
            public string ChannelName;

            /// <summary>
            /// units of the channel
            /// </summary>
            public string Units;

            /// <summary>
            /// defined by plugin
            /// </summary>
            public bool pluginDefined;
        }

        /// <summary>
        /// Session key that GetSampleAt and SetNearestSampleUtcTime compare with
        /// PositionChangedEventArgs.SessionName, so requests for another session get nothing.
        /// </summary>
        private string key;
        /// <summary>
        /// Static, so a default set here is shared by every instance until
        /// ClearChannelDefaultValueSettings empties it.
        /// </summary>
        private static Dictionary<string, double> channelDefaultValue = new Dictionary<string, double>();

        /// <summary>
        /// sets the default value for channel when its doesn't exists in the Samples
        /// </summary>
        /// <param name="channelName">name of the channel</param>
        /// <param name="defaultValue">value of the channel to be defaulted</param>
        public static void SetDefaultValue(string channelName, double defaultValue)
        {
            // An existing entry is overwritten, so the last call for a name wins.
            if (channelDefaultValue.ContainsKey(channelName))
            {
                channelDefaultValue[channelName] = defaultValue;
            }
            else
            {
                channelDefaultValue.Add(channelName, defaultValue);
            }
        }

        /// <summary>
        /// flushes the channe default values
        /// </summary>
        public static void ClearChannelDefaultValueSettings()
        {
            channelDefaultValue.Clear();
        }

        /// <summary>
        /// Initialisesthe SamplesInternalStorageOrganiser class
        /// </summary>
        /// <param name="key">the session key.</param>
        /// <param name="logRate">the lograte</param>
        /// <param name="isOnline">true is online</param>
        /// <param name="duplicateChannelNames">list of duplicate channel names or null if none</param>
        public SamplesInternalStorageOrganiser(string key, double logRate, bool isOnline, List<string> duplicateChannelNames)
        {
            this.duplicateChannelNames = duplicateChannelNames;
            this.isOnline = isOnline;
            this.key = key;
            this.logRate = logRate;
            // Only a non-zero rate gives a period; the time barriers in SetNearestSampleUtcTime
            // divide by logRate and check it again.
            if (logRate != 0)
            {
                this.timePeriodWith3decimalPlacePrecision = Math.Round(1 / logRate, 3);
            }

            // All maps and lists start empty; the Add methods create slots as channels first
            // appear.
            this.samples = new Dictionary<double, List<double>>();
            this.standardChannelKeys = new Dictionary<VBoxChannel, byte>();
            this.standardChannel2Keys = new Dictionary<VBoxChannel2, byte>();
            this.canChannelKeys = new Dictionary<string, byte>();
            this.calcChannelKeys = new Dictionary<string, byte>();
            this.channelList = new Dictionary<byte, ChannelInformation>();
            this.standardChannelList = new List<VBoxChannel>();
            this.standardChannel2List = new List<VBoxChannel2>();
            this.calcChannelList = new List<string>();
            this.canChannelList = new List<string>();
            this.canChannelUnits = new List<string>();
        }

        /// <summary>
        /// this attribute holds the last added samples time. this is the sum of Day * time of day
        /// </summary>
        private double prevTime = -double.MaxValue;

        /// <summary>
        /// attribute holds the first time in seconds
        /// </summary>
        private double firstTime = double.NaN;

        /// <summary>
        /// attribute holds the last time in seconds
        /// </summary>
        private double lastTime = double.NaN;

        /// <summary>
        /// Gets the session key
        /// </summary>
        public string SessionKey
        {
            get { return this.key; }
        }

        /// <summary>
        /// Gets the samples
        /// </summary>
        public IEnumerable<Sample> Samples
        {
            get
            {
                // Yields one Sample per stored time in the dictionary's own enumeration order,
                // which is not sorted by time; every channel, including Day, is included.
                foreach (List<double> ch in this.samples.Values)
                {
                    yield return this.ConvertToSample(ch);
                }
            }
        }

        /// <summary>
        /// returns original samples without any processing
        /// </summary>
        /// <param name="listOfCalculatedChannelsToIncludeInExport">list of plugin defined calculated channels which needs to be included</param>
        /// <param name="includeDayChannel">boolean to indicate if day channel should be allowed</param>
        /// <param name="applyPrefixToExportedChannels">Rename plugin defined channel with prefix at times of export</param>
        /// <returns>enumerable</returns>
        public IEnumerable<Sample> GetRawSamples(List<MelmevoChannel> listOfCalculatedChannelsToIncludeInExport = null, bool includeDayChannel = false, bool applyPrefixToExportedChannels = false)
        {
            // Calculated and plugin channels are left out unless they are named in the list, and
            // those named then appear in the CAN group. The Day channel is dropped unless
            // includeDayChannel is set, since false here passes excludeDayChannel true.
            foreach (List<double> ch in this.samples.Values)
            {
                yield return this.ConvertToSample(ch, true, !includeDayChannel, listOfCalculatedChannelsToIncludeInExport, applyPrefixToExportedChannels);
            }
        }

        /// <summary>
        /// Gets the collection of UTC times held internally
        /// </summary>
        /// <value>Collection of UTC utcTimes</value>
        public Dictionary<double, List<double>>.KeyCollection UtcTimeCollection
        {
            get
            {
                // Live key view: it reflects later Add and Remove calls, and changing the
                // dictionary while iterating it throws.
                return this.samples.Keys;
            }
        }

        /// <summary>
        /// gets the midnight crosses count.
        /// </summary>
        public int NoOfMidnightCrosses
        {
            // Add increments this each time it takes a backward jump of more than 100 seconds as a
            // midnight crossing.
            get { return this.dayCount; }
        }

        /// <summary>
        /// gets the count
        /// </summary>
        public int Count
        {
            get
            {
                return this.samples.Count;
            }
        }

        /// <summary>
        /// Removes the samples in time range given for online  operations
        /// </summary>
        /// <param name="startTimeIncludingDay">start time UTC time</param>
        /// <param name="endTimeIncludingDay">end time UTC time.</param>
        public void RemoveSamplesInrange(double startTimeIncludingDay, double endTimeIncludingDay)
        {
            // Offline this stays the default token, and the finally block still passes it to
            // ReleaseLock.
            LockToken lt = new LockToken();

            if (this.isOnline)
            {
                // Online, the lock is taken with the arguments 5000 and true before the dictionary
                // is touched.
                lt = OnlineDataLocker.GainLock(5000, true);
            }

            try
            {
                // Keys are gathered first and removed in a second pass, because removing from a
                // Dictionary while enumerating its Keys throws.
                List<double> removeList = new List<double>();
                foreach (double key in this.samples.Keys)
                {
                    // Both ends are inclusive: removing 10.0 to 10.5 also removes samples stored
                    // at exactly 10.0 and 10.5.
                    if (key >= startTimeIncludingDay && key <= endTimeIncludingDay)
                    {
                        removeList.Add(key);
                    }
                }

                foreach (double key in removeList)
                {
                    this.samples.Remove(key);
                }
            }
            finally
            {
                OnlineDataLocker.ReleaseLock(lt);
            }
        }

        /// <summary>
        /// Gets the samples between time
        /// </summary>
        /// <param name="startTimeIncludingDay">start time UTC time</param>
        /// <param name="endTimeIncludingDay">end time UTC time.</param>
        /// <returns>sample details at all times in the range requested</returns>
        public IEnumerable<Sample> GetSamplesInRange(double startTimeIncludingDay, double endTimeIncludingDay)
        {
            // The keys are sorted, so the early break holds even after removals.
            List<double> keys = this.samples.Keys.OrderBy(k => k).ToList();
            foreach (double key in keys)
            {
                // Keys before the start are skipped and the first key past the end stops the loop,
                // with both ends inclusive.
                if (key >= startTimeIncludingDay)
                {
                    if (key > endTimeIncludingDay)
                    {
                        break;
                    }

                    // Each Sample is built only as the caller advances the enumeration.
                    yield return this.ConvertToSample(this.samples[key]);
                }
            }
        }

        /// <summary>
        /// Gets the sample at specified time
        /// </summary>
        /// <param name="utcTime">UTC time including day</param>
        /// <returns>sample details at the time requested</returns>
        internal Sample GetSampleAt(double utcTime)
        {
            List<double> chList;
            // Exact key match only; a time between samples gives null rather than an interpolated
            // value.
            if (this.samples.TryGetValue(utcTime, out chList))
            {
                return this.ConvertToSample(chList);
            }

            return null;
        }

        internal double GetAdjustedUtcTimeIfUtcTimeFallsInGap(double utcTimeIncludingDay)
        {
            // FirstOrDefault takes the first later key in dictionary enumeration order and gives 0
            // when no key is later.
            var nextTime = this.samples.Keys.FirstOrDefault(c => c > utcTimeIncludingDay);
            // A gap of more than 5 seconds moves the time forward to that key: time 100 with next
            // key 107 returns 107. With no later key the difference is negative and the time comes
            // back unchanged.
            if (nextTime - utcTimeIncludingDay > 5)
            {
                return nextTime;
            }

            return utcTimeIncludingDay;
        }

        /// <summary>
        /// Gets the sample at given time
        /// </summary>
        /// <param name="args">event args containing the current positional value fetch request</param>
        /// <param name="dontInterpolate">request to get the sample closes to the given time request</param>
        /// <returns>interpolated sample details at the time requested</returns>
        internal Sample GetSampleAt(PositionChangedEventArgs args, bool dontInterpolate)
        {
            // An empty store or a request for another session yields null.
            if (this.samples.Count == 0 || args.SessionName != this.key)
            {
                return null;
            }

            List<double> listAtUtcTime;
            bool PrecomputedValueforTheTimeAvailable = this.samples.TryGetValue(args.Time, out listAtUtcTime);
            Sample ret = null;
            // Only times inside the first-to-last span are bracketed. A time outside it with no
            // exact hit falls through both branches and returns null.
            if (!PrecomputedValueforTheTimeAvailable && this.lastTime >= args.Time && this.firstTime <= args.Time)
            {
                // Bounds already set on args are used as they are; they are only computed when one
                // of them is missing.
                if (!args.ExactHigherEndTime.HasValue || !args.ExactLowerEndTime.HasValue)
                {
                    this.SetNearestSampleUtcTime(args);
                }

                // SetNearestSampleUtcTime leaves double.MaxValue or double.MinValue when it found
                // no stored time on that side, so no sample can be formed.
                if ((double)args.ExactHigherEndTime.Value == double.MaxValue || (double)args.ExactLowerEndTime.Value == double.MinValue)
                {
                    return null;
                }

                // Both bounds are used directly as dictionary keys, so they must be stored times.
                List<double> lowerEndData = this.samples[(double)args.ExactLowerEndTime.Value];
                List<double> higherEndData = this.samples[(double)args.ExactHigherEndTime.Value];
                if (dontInterpolate)
                {
                    // Picks the nearer neighbour, and a tie goes to the higher one: bounds 10.0
                    // and 10.2 with time 10.1 are equally far, so the 10.2 sample is returned.
                    if (Math.Abs((double)args.ExactLowerEndTime.Value - args.Time) < Math.Abs((double)args.ExactHigherEndTime.Value - args.Time))
                    {
                        ret = this.ConvertToSample(lowerEndData);
                    }
                    else
                    {
                        ret = this.ConvertToSample(higherEndData);
                    }
                }
                else
                {
                    // CommonFunctions interpolates between the two neighbouring samples at
                    // args.Time.
                    ret = CommonFunctions.Instance.GetInterpolatedSample(this.ConvertToSample(lowerEndData), this.ConvertToSample(higherEndData), (TimeSeconds)args.Time);
                }
            }
            else if (PrecomputedValueforTheTimeAvailable)
            {
                // An exact hit is returned as stored, with no interpolation.
                ret = this.ConvertToSample(listAtUtcTime);
            }

            return ret;
        }

        /// <summary>
        /// Sets the nints of data holding times that immediately surrounds the given time
        /// </summary>
        /// <param name="args">event args containing the current positional value fetch request</param>
        internal void SetNearestSampleUtcTime(PositionChangedEventArgs args)
        {
            LockToken lt = new LockToken();

            if (this.isOnline)
            {
                // Online, the lock is taken with false as the second argument, unlike
                // RemoveSamplesInrange; the finally block releases it only when online.
                lt = OnlineDataLocker.GainLock(5000, false);
            }

            try
            {
                // Requests for another session leave args untouched.
                if (args.SessionName == this.key)
                {
                    if (this.logRate != 0)
                    {
                        // Grid guess: the fractional second divided by the period says how many
                        // periods past the whole second the time lies. Example: time 100.37 with
                        // period 0.05 gives t = 7.4 up to rounding, d1 7 and d2 8, so lowerTime is
                        // 100.35 and higherTime 100.4.
                        double t = (args.Time - Math.Floor(args.Time)) / this.timePeriodWith3decimalPlacePrecision;
                        double d1 = Math.Floor(t);
                        double d2 = Math.Ceiling(t);
                        // Rounded to 3 places so floating error in the sum does not spoil the
                        // exact key lookup.
                        double lowerTime = Math.Round(Math.Floor(args.Time) + (d1 * this.timePeriodWith3decimalPlacePrecision), 3);
                        double higherTime = Math.Round(Math.Floor(args.Time) + (d2 * this.timePeriodWith3decimalPlacePrecision), 3);
                        // Both grid points must be stored. When the time lies exactly on a grid
                        // point, d1 equals d2 and both bounds are that same time.
                        if (this.samples.ContainsKey(lowerTime) && this.samples.ContainsKey(higherTime))
                        {
                            args.ExactHigherEndTime = (TimeSeconds)higherTime;
                            args.ExactLowerEndTime = (TimeSeconds)lowerTime;
                        }
                        else
                        {
                            // Fallback for samples off the grid: search backwards from the time in
                            // 0.1 steps, then 0.01, then 0.001, each pass only if the period is
                            // larger than its step, and reaching back at most one period.
                            double roundOfftime = Math.Round(args.Time, 1);

                            if (this.timePeriodWith3decimalPlacePrecision > 0.1)
                            {
                                // offset starts at 0, so the rounded time itself is tried first,
                                // but only accepted if it is not after args.Time. Example: period
                                // 0.2 and time 100.37 round to 100.4, which is rejected as later,
                                // then 100.3 and 100.2 are tried.
                                for (double offset = 0; offset <= this.timePeriodWith3decimalPlacePrecision; offset += 0.1)
                                {
                                    // Re-rounding removes the drift that builds up from adding 0.1
                                    // to offset repeatedly.
                                    double time = Math.Round(roundOfftime - offset, 1);
                                    if (this.samples.ContainsKey(time) && time <= args.Time)
                                    {
                                        args.ExactLowerEndTime = (TimeSeconds)time;
                                        break;
                                    }
                                }
                            }

                            // The finer step is only tried when the coarser pass found no lower
                            // bound.
                            if (!args.ExactLowerEndTime.HasValue)
                            {
                                if (this.timePeriodWith3decimalPlacePrecision > 0.01)
                                {
                                    roundOfftime = Math.Round(args.Time, 2);
                                    for (double offset = 0; offset <= this.timePeriodWith3decimalPlacePrecision; offset += 0.01)
                                    {
                                        double time = Math.Round(roundOfftime - offset, 2);
                                        if (this.samples.ContainsKey(time) && time <= args.Time)
                                        {
                                            args.ExactLowerEndTime = (TimeSeconds)time;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!args.ExactLowerEndTime.HasValue)
                            {
                                if (this.timePeriodWith3decimalPlacePrecision > 0.001)
                                {
                                    roundOfftime = Math.Round(args.Time, 3);
                                    for (double offset = 0; offset <= this.timePeriodWith3decimalPlacePrecision; offset += 0.001)
                                    {
                                        double time = Math.Round(roundOfftime - offset, 3);
                                        if (this.samples.ContainsKey(time) && time <= args.Time)
                                        {
                                            args.ExactLowerEndTime = (TimeSeconds)time;
                                            break;
                                        }
                                    }
                                }
                            }

                            // The upper bound is searched only once a lower bound exists, with the
                            // same coarse-to-fine passes but starting one step above the rounded
                            // time.
                            if (args.ExactLowerEndTime.HasValue)
                            {
                                if (this.timePeriodWith3decimalPlacePrecision > 0.1)
                                {
                                    roundOfftime = Math.Round(args.Time, 1);
                                    for (double offset = 0.1; offset <= this.timePeriodWith3decimalPlacePrecision; offset += 0.1)
                                    {
                                        double time = Math.Round(roundOfftime + offset, 1);
                                        // The test is time >= args.Time, so a stored time equal to
                                        // the request can also be the upper bound.
                                        if (this.samples.ContainsKey(time) && time >= args.Time)
                                        {
                                            args.ExactHigherEndTime = (TimeSeconds)time;
                                            break;
                                        }
                                    }
                                }

                                if (!args.ExactHigherEndTime.HasValue)
                                {
                                    if (this.timePeriodWith3decimalPlacePrecision > 0.01)
                                    {
                                        roundOfftime = Math.Round(args.Time, 2);
                                        for (double offset = 0.01; offset <= this.timePeriodWith3decimalPlacePrecision; offset += 0.01)
                                        {
                                            double time = Math.Round(roundOfftime + offset, 2);
                                            if (this.samples.ContainsKey(time) && time >= args.Time)
                                            {
                                                args.ExactHigherEndTime = (TimeSeconds)time;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (!args.ExactHigherEndTime.HasValue)
                                {
                                    if (this.timePeriodWith3decimalPlacePrecision > 0.001)
                                    {
                                        roundOfftime = Math.Round(args.Time, 3);
                                        for (double offset = 0.001; offset <= this.timePeriodWith3decimalPlacePrecision; offset += 0.001)
                                        {
                                            double time = Math.Round(roundOfftime + offset, 3);
                                            if (this.samples.ContainsKey(time) && time >= args.Time)
                                            {
                                                args.ExactHigherEndTime = (TimeSeconds)time;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Brute-force scan whenever the grid and step searches left either bound
                    // unset, which includes every call with logRate 0.
                    if (!args.ExactHigherEndTime.HasValue || !args.ExactLowerEndTime.HasValue)
                    {
                        // Sentinels that GetSampleAt checks; they remain when no stored time lies
                        // on that side.
                        double tLowerEndTime = double.MinValue;
                        double tHigherEndTime = double.MaxValue;
                        double? timeBarrierLower = null;
                        double? timeBarrierHigher = null;
                        if (this.logRate != 0)
                        {
                            // The first pass only looks at keys within 10 periods either side;
                            // with logRate 10 that is 1 second around the time.
                            timeBarrierLower = args.Time - (10 / this.logRate);
                            timeBarrierHigher = args.Time + (10 / this.logRate);
                        }

                        // At most two passes: the first within the barriers, the second over every
                        // key after the barriers are cleared, and the second runs only if a bound
                        // is still a sentinel.
                        for (byte trynum = 0; trynum <= 1 && (tHigherEndTime == double.MaxValue || tLowerEndTime == double.MinValue); trynum++)
                        {
                            foreach (double key in this.samples.Keys)
                            {
                                if (timeBarrierLower.HasValue && key < timeBarrierLower)
                                {
                                    continue;
                                }

                                if (timeBarrierHigher.HasValue && key > timeBarrierHigher)
                                {
                                    // Past the upper barrier the loop stops only once both bounds
                                    // are found, and otherwise keeps going, since dictionary keys
                                    // are not in time order.
                                    if (tLowerEndTime != double.MinValue && tHigherEndTime != double.MaxValue)
                                    {
                                        break;
                                    }

                                    continue;
                                }

                                // The lower bound is the closest key at or before the time, the
                                // upper bound the closest key strictly after it.
                                if (key <= args.Time)
                                {
                                    // While tLowerEndTime is double.MinValue the right side is
                                    // huge, so any candidate replaces it.
                                    if (args.Time - key < args.Time - tLowerEndTime)
                                    {
                                        tLowerEndTime = key;
                                    }
                                }

                                if (key > args.Time)
                                {
                                    if ((key - args.Time) < (tHigherEndTime - args.Time))
                                    {
                                        tHigherEndTime = key;
                                    }
                                }
                            }

                            timeBarrierLower = null;
                            timeBarrierHigher = null;
                        }

                        // Written back even when still sentinels, which lets GetSampleAt see that
                        // no bracket exists.
                        args.ExactLowerEndTime = (TimeSeconds)tLowerEndTime;
                        args.ExactHigherEndTime = (TimeSeconds)tHigherEndTime;
                    }
                }
            }
            finally
            {
                if (this.isOnline)
                {
                    OnlineDataLocker.ReleaseLock(lt);
                }
            }
        }

        /// <summary>
        /// removes the channel
        /// </summary>
        /// <param name="canChannelName">Name of the channel to be removed.</param>
        internal void RemoveChannel(string canChannelName)
        {
            byte key;
            // Only CAN and plugin channel names are looked up; an unknown name leaves everything
            // unchanged.
            if (this.canChannelKeys.TryGetValue(canChannelName, out key))
            {
                // Removing the slot shifts every later value down by one, which is why every key
                // map is decremented below. A list shorter than the slot has nothing to remove.
                foreach (List<double> d in this.samples.Values)
                {
                    if (key < d.Count)
                    {
                        d.RemoveAt(key);
                    }
                }

                this.canChannelKeys.Remove(canChannelName);
                // The position in the name list is found separately because that list is in
                // first-seen order, not slot order; the units are removed at the same index.
                int loc = this.canChannelList.IndexOf(canChannelName);
                if (loc != -1)
                {
                    this.canChannelList.RemoveAt(loc);
                    this.canChannelUnits.RemoveAt(loc);
                }

                this.channelList.Remove(key);
                // Each channel whose slot is above the removed one moves down by one, so slot and
                // list index agree again. Example: slots 3, 4 and 5 with 4 removed leave the
                // channel from 5 at 4.
                foreach (string canKey in this.canChannelKeys.Keys.ToList())
                {
                    if (this.canChannelKeys[canKey] > key)
                    {
                        this.canChannelKeys[canKey]--;
                    }
                }

                foreach (VBoxChannel stdKey in this.standardChannelKeys.Keys.ToList())
                {
                    if (this.standardChannelKeys[stdKey] > key)
                    {
                        this.standardChannelKeys[stdKey]--;
                    }
                }

                foreach (VBoxChannel2 std2Key in this.standardChannel2Keys.Keys.ToList())
                {
                    if (this.standardChannel2Keys[std2Key] > key)
                    {
                        this.standardChannel2Keys[std2Key]--;
                    }
                }

                foreach (string calcKey in this.calcChannelKeys.Keys.ToList())
                {
                    if (this.calcChannelKeys[calcKey] > key)
                    {
                        this.calcChannelKeys[calcKey]--;
                    }
                }

                // Keys above the removed one are moved down in ascending order, so each target
                // slot is already free when it is added. Standard and calculated key maps are
                // shifted above in the same way.
                foreach (byte byteKey in this.channelList.Keys.ToList())
                {
                    if (byteKey > key)
                    {
                        this.channelList.Add((byte)(byteKey - 1), this.channelList[byteKey]);
                        this.channelList.Remove(byteKey);
                    }
                }

                // The next free slot also moves down by one, since one slot fewer is in use.
                this.lastAddedKey--;
            }
        }

        /// <summary>
        /// Writes one plugin-defined channel value into a sample already stored at utcTime plus day
        /// whole days; with no stored sample at that time, or an empty name, nothing is done.
        /// Example: utcTime 10 and day 1 look up key 86410.
        /// </summary>
        internal void Add(double utcTime, int day, MelmevoChannel channel)
        {
            utcTime += (day * WholeSecondsForFullDay);
            List<double> values;
            if (this.samples.TryGetValue(utcTime, out values))
            {
                if (!string.IsNullOrEmpty(channel.Name))
                {
                    byte key;
                    // A new name takes the next slot and is flagged pluginDefined, which
                    // ConvertToSample uses to drop it from raw exports unless it is requested.
                    if (!this.canChannelKeys.TryGetValue(channel.Name, out key))
                    {
                        key = this.lastAddedKey++;
                        this.canChannelKeys.Add(channel.Name, key);
                        this.canChannelList.Add(channel.Name);
                        this.canChannelUnits.Add(channel.Units);
                        this.channelList.Add(key, new ChannelInformation { ChannelName = channel.Name, Units = channel.Units, pluginDefined = true });
                    }

                    // A list shorter than the slot is padded with 0.0 first: slot 7 in a list of 5
                    // adds 0.0 at 5 and 6, then the value at 7.
                    if (key >= values.Count)
                    {
                        while (values.Count != key)
                        {
                            values.Add(0.0);
                        }

                        values.Add(channel.Value);
                    }
                    else if (key < values.Count)
                    {
                        values[key] = channel.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the next sample to the internal store.
        /// </summary>
        /// <param name="utcTime">The time at which the sample was logged</param>
        /// <param name="sample">The sample at a given time point</param>
        /// <param name="minimumTimeIntervalOfGPSSamples">lowest time interval between subsequent data by date time stamp</param>
        /// <param name="utcTimeAdjustedForDay">day only time in seconds</param>
        /// <param name="unfitForTest">true means the sample doesn't confirm to the needs</param>
        /// <param name="rogueSample">true means this not a valid sample</param>
        public void Add(double utcTime, Sample sample, double minimumTimeIntervalOfGPSSamples, out double utcTimeAdjustedForDay, out bool unfitForTest, out bool rogueSample)
        {
            unfitForTest = false;
            // Times outside 0 to 86400 seconds, both ends allowed, are rogue and are not stored.
            if (utcTime < 0 || utcTime > WholeSecondsForFullDay)
            {
                rogueSample = true;
            }
            else
            {
                rogueSample = false;
            }

            if (!rogueSample)
            {
                // The running day count turns time of day into continuous time: 30 seconds with
                // dayCount 2 becomes 172830.
                utcTime += WholeSecondsForFullDay * this.dayCount;
                // A time of exactly 0 is accepted without comparing it with the previous time when
                // the previous time was also 0 or the sample's Satellites value is 0 or absent.
                if (utcTime == 0 && ((this.prevTime == 0) || (sample.GetChannelValue(VBoxChannel.Satellites).GetValueOrDefault() == 0)))
                {
                    ////This is the actual date received and it appears to be new year's eve. anyway, add it.
                }
                else
                {
                    double timeDiff = utcTime - this.prevTime;
                    // A backward jump of more than 100 seconds counts as a midnight crossing.
                    // Example: prevTime 86399.9 and time 0.1 differ by about -86399.8, so dayCount
                    // becomes 1 and the sample is stored at 86400.1.
                    if (utcTime < this.prevTime && Math.Abs(timeDiff) > 100)
                    {
                        this.dayCount++;
                        utcTime += WholeSecondsForFullDay;
                    }
                    else if (timeDiff > 0 && timeDiff < (minimumTimeIntervalOfGPSSamples / 2))
                    {
                        // Forward but closer than half the minimum GPS interval: the sample is
                        // still stored, but flagged. With a minimum interval of 0.1, a step of
                        // 0.04 sets unfitForTest.
                        unfitForTest = true;
                    }
                    else if (timeDiff <= 0)
                    {
                        // Equal times and backward steps of up to 100 seconds are rogue.
                        rogueSample = true;
                    }
                }
            }

            // The adjusted time is reported even for rogue samples.
            utcTimeAdjustedForDay = utcTime;
            if (rogueSample)
            {
                return;
            }

            // Only accepted samples move prevTime, so a rogue one does not shift the next
            // comparison.
            this.prevTime = utcTime;

            // The day count is added to the caller's sample as a CAN channel named Day, so it gets
            // a slot like any CAN channel.
            sample.CanChannels.Channels.Add(new MelmevoChannel(DayChannelName, this.dayCount));

            // firstTime and lastTime bound the span in which GetSampleAt brackets and
            // interpolates.
            if (double.IsNaN(this.firstTime) || utcTime < this.firstTime)
            {
                this.firstTime = utcTime;
            }

            this.lastTime = utcTime;
            if (double.IsNaN(this.lastTime) || utcTime > this.lastTime)
            {
                this.lastTime = utcTime;
            }

            // One list per stored time; each index is a channel slot.
            List<double> channelValues = new List<double>();

            for (int i = 0; i < sample.StandardChannels.Channels.Count; i++)
            {
                MelmevoChannel standardChannel = sample.StandardChannels.Channels[i];
                //// This has been added to handle changes to software that
                //// allow users to log CAN to CSV flat file using v1.4.0. v1.5.0 onwards this will never occur.
                if (standardChannel.StandardChannel == VBoxChannel.None && standardChannel.StandardChannel2 == VBoxChannel2.None)
                {
                    // A standard entry with neither channel set is moved to the CAN list, and i is
                    // stepped back so the element that slides into position i is not skipped.
                    sample.StandardChannels.Channels.RemoveAt(i);
                    sample.CanChannels.Channels.Add(standardChannel);
                    i--;
                    continue;
                }

                // First sighting of a channel takes lastAddedKey as its slot and records it in the
                // key map, the ordered list and channelList.
                byte key = 0;
                if (standardChannel.StandardChannel != VBoxChannel.None)
                {
                    if (!this.standardChannelKeys.TryGetValue(standardChannel.StandardChannel, out key))
                    {
                        key = this.lastAddedKey++;
                        this.standardChannelKeys.Add(standardChannel.StandardChannel, key);
                        this.standardChannelList.Add(standardChannel.StandardChannel);
                        this.channelList.Add(key, new ChannelInformation { Channel = standardChannel.StandardChannel });
                    }
                }
                else if (standardChannel.StandardChannel2 != VBoxChannel2.None)
                {
                    if (!this.standardChannel2Keys.TryGetValue(standardChannel.StandardChannel2, out key))
                    {
                        key = this.lastAddedKey++;
                        this.standardChannel2Keys.Add(standardChannel.StandardChannel2, key);
                        this.standardChannel2List.Add(standardChannel.StandardChannel2);
                        this.channelList.Add(key, new ChannelInformation { Channel2 = standardChannel.StandardChannel2 });
                    }
                }

                // The list is padded with 0.0 up to the key, as in the calculated and plugin
                // paths, so the value lands at index key.
                while (key > channelValues.Count)
                {
                    channelValues.Add(0.0);
                }

                if (key == channelValues.Count)
                {
                    channelValues.Add(standardChannel.Value);
                }
                else if (key < channelValues.Count)
                {
                    channelValues[key] = standardChannel.Value;
                }
            }

            for (int i = 0; i < sample.CalculatedChannels.Channels.Count; i++)
            {
                MelmevoChannel calcChannel = sample.CalculatedChannels.Channels[i];
                // Calculated channels with an empty name get no slot and are not stored.
                if (!string.IsNullOrEmpty(calcChannel.Name))
                {
                    byte key = 0;
                    if (!this.calcChannelKeys.TryGetValue(calcChannel.Name, out key))
                    {
                        key = this.lastAddedKey++;
                        this.calcChannelKeys.Add(calcChannel.Name, key);
                        this.calcChannelList.Add(calcChannel.Name);
                        this.channelList.Add(key, new ChannelInformation { ChannelName = calcChannel.Name, Units = calcChannel.Units });
                    }

                    while (key > channelValues.Count)
                    {
                        channelValues.Add(0.0);
                    }

                    if (key == channelValues.Count)
                    {
                        channelValues.Add(calcChannel.Value);
                    }
                    else if (key < channelValues.Count)
                    {
                        channelValues[key] = calcChannel.Value;
                    }
                }
            }

            // Runs before CAN slots are assigned, so repeated names land in separate slots.
            if (this.duplicateChannelNames != null)
            {
                for (int i = 0; i < this.duplicateChannelNames.Count; i++)
                {
                    string channelName = this.duplicateChannelNames[i];
                    // The index restarts at 1 for each duplicate name: two case-insensitive
                    // matches of Temp become Temp_1 and Temp_2.
                    int index = 1;
                    for (int j = 0; j < sample.CanChannels.Channels.Count; j++)
                    {
                        MelmevoChannel canChannel = sample.CanChannels.Channels[j];
                        if (string.Compare(canChannel.Name, channelName, true) == 0)
                        {
                            canChannel.Name = canChannel.Name + "_" + index;
                            index++;
                        }
                    }
                }
            }

            for (int i = 0; i < sample.CanChannels.Channels.Count; i++)
            {
                MelmevoChannel canChannel = sample.CanChannels.Channels[i];
                if (!string.IsNullOrEmpty(canChannel.Name))
                {
                    byte key = 0;
                    if (!this.canChannelKeys.TryGetValue(canChannel.Name, out key))
                    {
                        // Once the next slot would be 255, new CAN names are left out of this
                        // sample, while channels that already have a slot are still stored.
                        if (this.lastAddedKey == byte.MaxValue)
                        {
                            ////we have reached maximum number of unique channels, ignore adding the rest of the channel.
                            continue;
                        }

                        key = this.lastAddedKey++;
                        this.canChannelKeys.Add(canChannel.Name, key);
                        this.canChannelList.Add(canChannel.Name);
                        this.canChannelUnits.Add(canChannel.Units);
                        this.channelList.Add(key, new ChannelInformation { ChannelName = canChannel.Name, Units = canChannel.Units });
                    }

                    while (key > channelValues.Count)
                    {
                        channelValues.Add(0.0);
                    }

                    if (key == channelValues.Count)
                    {
                        channelValues.Add(canChannel.Value);
                    }
                    else if (key < channelValues.Count)
                    {
                        channelValues[key] = canChannel.Value;
                    }
                }
            }

            // If the time is already stored, Dictionary.Add throws and the empty catch discards
            // the exception, so the values first stored at that time remain, while slots assigned
            // during this call stay.
            try
            {
                this.samples.Add(utcTime, channelValues);
            }
            catch
            {
            }
        }

        /// <summary>
        /// returns default value of a given channel
        /// </summary>
        /// <param name="channelName">channel name</param>
        /// <returns>default value</returns>
        internal static double GetDefaultValue(string channelName)
        {
            double val;
            // Null or empty names and names without a default give 0.0.
            if (!string.IsNullOrEmpty(channelName) && channelDefaultValue.TryGetValue(channelName, out val))
            {
                return val;
            }

            return 0.0;
        }

        /// <summary>
        /// Converts a list of channel data to a sample
        /// </summary>
        /// <param name="data">List of channels to convert</param>
        /// <param name="excludeCalculatedAndPluginDefinedChannels">if set to <c>true</c> [exclude calculated and plugin defined channels].</param>
        /// <param name="excludeDayChannel">if set to <c>true</c> exclude day channel</param>
        /// <param name="listOfCalculatedAndPluginDefinedChannelsToIncludeForExport">list of calculated channels to always include even when requested to exclude calculated channels</param>
        /// <param name="applyPrefixToExportedChannels">Rename plugin defined channel with prefix at times of export</param>
        /// <returns>Converted sample instance</returns>
        private Sample ConvertToSample(List<double> data, bool excludeCalculatedAndPluginDefinedChannels = false, bool excludeDayChannel = false, List<MelmevoChannel> listOfCalculatedAndPluginDefinedChannelsToIncludeForExport = null, bool applyPrefixToExportedChannels = false)
        {
            // Rebuilds a Sample from one value list by walking each ordered channel list and
            // reading its slot; a slot past the end of the list reads as 0.0.
            StandardChannels standardChannels = new StandardChannels();
            CalculatedChannels calculatedChannels = new CalculatedChannels();
            CanChannels canChannels = new CanChannels();
            standardChannels.Channels = new List<MelmevoChannel>();
            for (int i = 0; i < this.standardChannelList.Count; i++)
            {
                VBoxChannel channel = this.standardChannelList[i];
                byte key = this.standardChannelKeys[channel];
                // A value list stored before a channel first appeared is shorter than that
                // channel's slot, which is why out-of-range slots read as 0.0.
                if (key < data.Count)
                {
                    standardChannels.Channels.Add(new MelmevoChannel(string.Empty, data[key], channel));
                }
                else
                {
                    standardChannels.Channels.Add(new MelmevoChannel(string.Empty, 0.0, channel));
                }
            }

            for (int i = 0; i < this.standardChannel2List.Count; i++)
            {
                VBoxChannel2 channel = this.standardChannel2List[i];
                byte key = this.standardChannel2Keys[channel];
                standardChannels.Channels.Add(new MelmevoChannel(string.Empty, key < data.Count ? data[key] : 0.0, channel));
            }

            calculatedChannels.Channels = new List<MelmevoChannel>();
            canChannels.Channels = new List<MelmevoChannel>();
            for (int i = 0; i < this.calcChannelList.Count; i++)
            {
                string chnl = this.calcChannelList[i];
                // A calculated channel named in the export list counts as plugin-defined here and
                // goes into the CAN group instead of the calculated group.
                bool chnlIsPluginDefined = listOfCalculatedAndPluginDefinedChannelsToIncludeForExport != null && listOfCalculatedAndPluginDefinedChannelsToIncludeForExport.Any(c => c.Name == chnl);
                if (!excludeCalculatedAndPluginDefinedChannels || chnlIsPluginDefined)
                {
                    byte key = this.calcChannelKeys[chnl];
                    ChannelInformation channelInfo = new ChannelInformation();
                    // TryGetValue leaves channelInfo at its default when the slot has no entry.
                    this.channelList.TryGetValue(key, out channelInfo);
                    double val = key < data.Count ? data[key] : 0.0;
                    if (chnlIsPluginDefined)
                    {
                        if (applyPrefixToExportedChannels)
                        {
                            // Example: a channel named Speed becomes Exported_Speed, or
                            // Exported_Speed_2 when that name is already among the CAN names or
                            // the channels built so far.
                            chnl = PluginDefinedChannelNameExportPrefix + channelInfo.ChannelName;
                            bool nameExists = canChannels.Channels.Any(c => c.Name == chnl) || this.canChannelList.Contains(chnl);
                            int prefix = 2;
                            while (nameExists)
                            {
                                chnl = PluginDefinedChannelNameExportPrefix + channelInfo.ChannelName + "_" + prefix.ToString();
                                nameExists = canChannels.Channels.Any(c => c.Name == chnl) || this.canChannelList.Contains(chnl);
                                prefix++;
                            }
                        }

                        canChannels.Channels.Add(new MelmevoChannel(chnl, val, this.channelList[key].Units));
                    }
                    else
                    {
                        calculatedChannels.Channels.Add(new MelmevoChannel(chnl, val, this.channelList[key].Units));
                    }
                }
            }

            for (int i = 0; i < this.canChannelList.Count; i++)
            {
                string chnl = this.canChannelList[i];
                string units = this.canChannelUnits[i];
                byte key = this.canChannelKeys[chnl];
                // chnlIsPluginDefined only records whether channelList has an entry for the slot,
                // and it is looked up only when excluding.
                bool chnlIsPluginDefined = false;
                ChannelInformation channelInfo = new ChannelInformation();
                if (excludeCalculatedAndPluginDefinedChannels)
                {
                  chnlIsPluginDefined = this.channelList.TryGetValue(key, out channelInfo);
                }

                bool chnlIsRequestedForPluginDefined = listOfCalculatedAndPluginDefinedChannelsToIncludeForExport != null && listOfCalculatedAndPluginDefinedChannelsToIncludeForExport.Any(c => c.Name == chnl);
                // When excluding and the name was not requested, a CAN channel is kept only if
                // channelList has its slot, it is not flagged pluginDefined, and its name is
                // neither Radius of turn nor Relative height.
                if (excludeCalculatedAndPluginDefinedChannels && !chnlIsRequestedForPluginDefined)
                {
                    if ((chnl != "Radius of turn" && chnl != "Relative height") && chnlIsPluginDefined)
                    {
                        if (channelInfo.pluginDefined)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                // The Day channel is dropped only when excludeDayChannel is set; all other names
                // pass.
                if (!excludeDayChannel || chnl != SamplesInternalStorageOrganiser.DayChannelName)
                {
                    if (chnlIsRequestedForPluginDefined)
                    {
                        if (applyPrefixToExportedChannels)
                        {
                            chnl = PluginDefinedChannelNameExportPrefix + channelInfo.ChannelName;
                            bool nameExists = canChannels.Channels.Any(c => c.Name == chnl) || this.canChannelList.Contains(chnl);
                            int prefix = 2;
                            while (nameExists)
                            {
                                chnl = PluginDefinedChannelNameExportPrefix + channelInfo.ChannelName + "_" + prefix.ToString();
                                nameExists = canChannels.Channels.Any(c => c.Name == chnl) || this.canChannelList.Contains(chnl);
                                prefix++;
                            }
                        }
                    }

                    double val;
                    if (key < data.Count)
                    {
                        val = data[key];
                    }
                    else
                    {
                        val = 0.0;
                    }

                    // The units come from the parallel units list, not from channelList.
                    canChannels.Channels.Add(new MelmevoChannel(chnl, val, units));
                }
            }

            return new Sample(standardChannels, calculatedChannels, canChannels);
        }
    }
}
