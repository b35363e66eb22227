using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System;
using System.Collections.ObjectModel;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// TxPH Cycle Identification logic.
    /// </summary>
    public abstract class TxPHCycleIdentification : BasePropertyChanged
    {
        private ReadOnlyCollection<MelmevoChannelResult> requiredChannels;

        /// <summary>
        /// Initializes a new instance of the <see cref="TxPHCycleIdentification"/> class.
        /// </summary>
        /// <param name="log">Whether to log data.</param>
        public TxPHCycleIdentification(bool log)
        {
            // The Old values start as NaN so the first sample can tell it has no previous speed or
            // time.
            DayCount = 0;
            CurrentDistance = 0;
            CurrentSpeedKmh = double.NaN;
            CurrentUtcTime = double.NaN;
            OldSpeedKmh = double.NaN;
            OldUtcTime = double.NaN;
            IsMoving = false;
            TempStartLine = null;

            LogTxPhCalculationsPermission = log;

            // The log files are deleted once per instance, so each run writes fresh logs and does
            // not add to old ones.
            if (LogTxPhCalculationsPermission)
            {
                TxPHHelper.DeleteExistingFile(TxPHHelper.AmbientTemperatureCalculationsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.BridgestoneCorrectionsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.MichelinCorrectionsFile);
            }
        }

        /// <summary>
        /// Gets the ambient temperature object.
        /// </summary>
        /// <value>
        /// The ambient temperature.
        /// </value>
        protected IAmbientTemperature AmbientTemperature { get; private set; }

        /// <summary>
        /// Gets or sets the average cycle speed.
        /// </summary>
        /// <value>
        /// The average cycle speed.
        /// </value>
        protected double AverageCycleSpeed { get; set; }

        /// <summary>
        /// Gets or sets the average cycle speed count.
        /// </summary>
        /// <value>
        /// The average cycle speed count.
        /// </value>
        protected int AverageCycleSpeedCount { get; set; }

        /// <summary>
        /// Gets the current distance.
        /// </summary>
        /// <value>
        /// The current distance.
        /// </value>
        protected double CurrentDistance { get; private set; }

        /// <summary>
        /// Gets or sets the current dump line.
        /// </summary>
        /// <value>
        /// The current dump line.
        /// </value>
        protected LineResult? CurrentDumpLine { get; set; }

        /// <summary>
        /// Gets or sets the current sample.
        /// </summary>
        /// <value>
        /// The current sample.
        /// </value>
        protected Sample CurrentSample { get; set; }

        /// <summary>
        /// Gets the current speed in km/h.
        /// </summary>
        /// <value>
        /// The current speed km/h.
        /// </value>
        protected double CurrentSpeedKmh { get; private set; }

        /// <summary>
        /// Gets or sets the current start line.
        /// </summary>
        /// <value>
        /// The current start line.
        /// </value>
        protected LineResult? CurrentStartLine { get; set; }

        /// <summary>
        /// Gets the current UTC time.
        /// </summary>
        /// <value>
        /// The current UTC time.
        /// </value>
        protected double CurrentUtcTime { get; private set; }

        /// <summary>
        /// Gets the day count.
        /// </summary>
        /// <value>
        /// The day count.
        /// </value>
        protected uint DayCount { get; private set; }

        /// <summary>
        /// Gets or sets the dump site identifier.
        /// </summary>
        /// <value>
        /// The dump site identifier.
        /// </value>
        protected string DumpSiteIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the dump time.
        /// </summary>
        /// <value>
        /// The dump time.
        /// </value>
        protected double DumpUtcTime { get; set; }

        /// <summary>
        /// Gets or sets the dump distance in meters.
        /// </summary>
        /// <value>
        /// The dump distance.
        /// </value>
        protected double DumpDistance { get; set; }

        /// <summary>
        /// Gets or sets the dump speed in km/h.
        /// </summary>
        /// <value>
        /// The dump speed.
        /// </value>
        protected double DumpSpeed { get; set; }

        /// <summary>
        /// Gets or sets the empty cycle speed.
        /// </summary>
        /// <value>
        /// The empty cycle speed.
        /// </value>
        protected double EmptyCycleSpeed { get; set; }

        /// <summary>
        /// Gets or sets the empty cycle speed count.
        /// </summary>
        /// <value>
        /// The empty cycle speed count.
        /// </value>
        protected int EmptyCycleSpeedCount { get; set; }

        /// <summary>
        /// Gets a value indicating if the truck is moving in km/h.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is moving; otherwise, <c>false</c>.
        /// </value>
        protected bool IsMoving { get; private set; }

        /// <summary>
        /// Gets or sets the load site identifier.
        /// </summary>
        /// <value>
        /// The load site identifier.
        /// </value>
        protected string LoadSiteIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the load site UTC time.
        /// </summary>
        /// <value>
        /// The load site UTC time.
        /// </value>
        protected double? LoadSiteUtcTime { get; set; }

        /// <summary>
        /// Gets or sets the loaded cycle speed.
        /// </summary>
        /// <value>
        /// The loaded cycle speed.
        /// </value>
        protected double LoadedCycleSpeed { get; set; }

        /// <summary>
        /// Gets or sets the loaded cycle speed count.
        /// </summary>
        /// <value>
        /// The loaded cycle speed count.
        /// </value>
        protected int LoadedCycleSpeedCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum cycle speed in km/h.
        /// </summary>
        /// <value>
        /// The maximum cycle speed km/h.
        /// </value>
        protected double MaximumCycleSpeedKmh { get; set; }

        /// <summary>
        /// Gets or sets the maximum loaded speed km/h.
        /// </summary>
        /// <value>
        /// The maximum loaded speed km/h.
        /// </value>
        protected double MaximumLoadedSpeedKmh { get; set; }

        /// <summary>
        /// Gets or sets the old distance.
        /// </summary>
        /// <value>
        /// The old distance.
        /// </value>
        protected double OldDistance { get; set; }

        /// <summary>
        /// Gets or sets the old speed km/h.
        /// </summary>
        /// <value>
        /// The old speed km/h.
        /// </value>
        protected double OldSpeedKmh { get; set; }

        /// <summary>
        /// Gets or sets the old UTC time.
        /// </summary>
        /// <value>
        /// The old UTC time.
        /// </value>
        protected double OldUtcTime { get; set; }

        /// <summary>
        /// Gets the reference position.
        /// </summary>
        /// <value>
        /// The reference.
        /// </value>
        protected Ecef Reference { get; private set; }

        /// <summary>
        /// Gets or sets the required channels.
        /// </summary>
        /// <value>
        /// The required channels.
        /// </value>
        protected internal ReadOnlyCollection<MelmevoChannelResult> RequiredChannels { get => requiredChannels; private set => requiredChannels = value; }

        /// <summary>
        /// Gets or sets the speed index.
        /// </summary>
        /// <value>
        /// The speed index.
        /// </value>
        protected int SpeedIndex { get; set; }

        /// <summary>
        /// Gets or sets the temporary average cycle speed.
        /// </summary>
        /// <value>
        /// The temporary average cycle speed.
        /// </value>
        protected double TempAverageCycleSpeed { get; set; }

        /// <summary>
        /// Gets or sets the temporary average cycle speed count.
        /// </summary>
        /// <value>
        /// The temporary average cycle speed count.
        /// </value>
        protected int TempAverageCycleSpeedCount { get; set; }

        /// <summary>
        /// Gets or sets the temporary dump line.
        /// </summary>
        /// <value>
        /// The temporary dump line.
        /// </value>
        protected LineResult? TempDumpLine { get; set; }

        /// <summary>
        /// Gets or sets the temporary empty cycle speed.
        /// </summary>
        /// <value>
        /// The temporary empty cycle speed.
        /// </value>
        protected double TempEmptyCycleSpeed { get; set; }

        /// <summary>
        /// Gets or sets the temporary empty cycle speed count.
        /// </summary>
        /// <value>
        /// The temporary empty cycle speed speed count.
        /// </value>
        protected int TempEmptyCycleSpeedCount { get; set; }

        /// <summary>
        /// Gets or sets the temporary start distance.
        /// </summary>
        /// <value>
        /// The temporary start distance.
        /// </value>
        protected double TempStartDistance { get; set; }

        /// <summary>
        /// Gets or sets the temporary start line UTC time.
        /// </summary>
        /// <value>
        /// The temporary start line UTC time.
        /// </value>
        protected LineResult? TempStartLine { get; set; }

        /// <summary>
        /// Gets or sets the test start distance.
        /// </summary>
        /// <value>
        /// The test start distance.
        /// </value>
        protected double TestStartDistance { get; set; }

        /// <summary>
        /// Gets or sets the test start speed.
        /// </summary>
        /// <value>
        /// The test start speed.
        /// </value>
        protected double TestStartSpeed { get; set; }

        /// <summary>
        /// Gets or sets the test start time.
        /// </summary>
        /// <value>
        /// The test start time.
        /// </value>
        protected double TestStartTime { get; set; }

        /// <summary>
        /// Gets or sets the UTC time index.
        /// </summary>
        /// <value>
        /// The UTC time index.
        /// </value>
        protected int UtcTimeIndex { get; set; }

        /// <summary>
        /// Gets a value indicating whether the truck was moving at the last sample.
        /// </summary>
        /// <value>
        /// <c>true</c> if the truck was moving at the last sample; otherwise, <c>false</c>.
        /// </value>
        protected bool WasMoving { get; private set; }

        /// <summary>
        /// Gets the weight distribution.
        /// </summary>
        /// <value>
        /// The weight distribution.
        /// </value>
        protected IWeightDistribution WeightDistribution { get; private set; }

        /// <summary>
        /// Logs the permission.
        /// </summary>
        protected bool LogTxPhCalculationsPermission { get; } = false;

        /// <summary>
        /// Gets the dump sites.
        /// </summary>
        /// <value>
        /// The dump sites.
        /// </value>
        internal IRegionList DumpSites { get; private set; }

        /// <summary>
        /// Gets the index of the latitude.
        /// </summary>
        /// <value>
        /// The index of the latitude.
        /// </value>
        internal int LatitudeIndex { get; private set; }

        /// <summary>
        /// Gets the load sites.
        /// </summary>
        /// <value>
        /// The load sites.
        /// </value>
        internal IRegionList LoadSites { get; private set; }

        /// <summary>
        /// Gets the index of the longitude.
        /// </summary>
        /// <value>
        /// The index of the longitude.
        /// </value>
        internal int LongitudeIndex { get; private set; }

        /// <summary>
        /// Gets or sets the minimum speed configuration.
        /// </summary>
        /// <value>
        /// The minimum speed configuration.
        /// </value>
        internal ITxPHMinimumSpeedConfiguration MinimumSpeedConfig { get; set; }

        /// <summary>
        /// Gets the rest sites.
        /// </summary>
        /// <value>
        /// The rest sites.
        /// </value>
        internal IRegionList RestSites { get; private set; }

        /// <summary>
        /// Gets or sets the timer configuration.
        /// </summary>
        /// <value>
        /// The timer configuration.
        /// </value>
        internal ITxPHTimerConfiguration TimerConfiguration { get; set; }

        private double CurrentLatitude { get; set; }

        private double CurrentLongitude { get; set; }

        /// <summary>
        /// Adds the new results.
        /// </summary>
        internal Action<CycleResult> AddNewResult { get; set; }

        /// <summary>
        /// Gets the cycles.
        /// </summary>
        /// <param name="cycleStatus">The cycle status.</param>
        /// <returns>the cycle status.</returns>
        internal abstract MiningStatus GetCycles(MiningStatus cycleStatus);

        /// <summary>
        /// Gets the distance and speed.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="sampleRateHz">Rate of the sample in hertz.</param>
        internal void GetDistanceAndSpeed(Sample sample, double sampleRateHz)
        {
            // An index of -1 means the indices have not yet been found, so the first sample after
            // ResetChannelIndices looks them up by channel type.
            if (LatitudeIndex == -1)
            {
                SetChannelIndices(sample);
            }

            // A channel missing from the sample gives an index of -1, and reading it then throws.
            CurrentLatitude = sample.StandardChannels.Channels[LatitudeIndex].Value;
            CurrentLongitude = sample.StandardChannels.Channels[LongitudeIndex].Value;

            // The previous moving state is saved before it is updated, so the "stopped then
            // moving" checks compare two samples in a row.
            WasMoving = IsMoving;

            OldSpeedKmh = CurrentSpeedKmh;
            CurrentSpeedKmh = sample.StandardChannels.Channels[SpeedIndex].Value;

            IsMoving = MinimumSpeedConfig.IsMoving(CurrentSpeedKmh);

            OldUtcTime = CurrentUtcTime;
            CurrentUtcTime = sample.StandardChannels.Channels[UtcTimeIndex].Value;

            CurrentSample = sample;

            // With no day channel the day count is 0, so times that cross midnight are not pushed
            // forward by a day.
            double? day = sample.CanChannels?.Channels?.Find(c => c.Name == ChannelNames.DayChannelName)?.Value;

            DayCount = (uint)(day ?? 0);

            OldDistance = CurrentDistance;
            // On the first sample the old speed is the current speed and the old time is one
            // sample period back, so at 10 Hz the step is taken as 0.1 s.
            CurrentDistance = TestSetup.GetDistance(CurrentDistance, CurrentSpeedKmh, double.IsNaN(OldSpeedKmh) ? CurrentSpeedKmh : OldSpeedKmh, CurrentUtcTime, double.IsNaN(OldUtcTime) ? CurrentUtcTime - (1d / sampleRateHz) : OldUtcTime);

            // Every sample goes into all three running sums; the cycle logic later resets them to
            // the values from the start and dump points to cut out each part of the cycle.
            AverageCycleSpeed += CurrentSpeedKmh;
            AverageCycleSpeedCount++;
            TempAverageCycleSpeed += CurrentSpeedKmh;
            TempAverageCycleSpeedCount++;
            EmptyCycleSpeed += CurrentSpeedKmh;
            EmptyCycleSpeedCount++;
        }

        /// <summary>
        /// Gets the site identifier.
        /// </summary>
        /// <param name="regionList">The region list.</param>
        /// <returns>
        /// The site identifier.
        /// </returns>
        internal static string GetSiteId(IRegionList regionList)
        {
            var region = regionList.CurrentRegion;
            // No current region gives an empty string, which SetDumped treats as "keep the
            // previous dump site identifier".
            return region == null ? "" : region.Identifier;
        }

        /// <summary>
        /// Sets the ambient temperature.
        /// </summary>
        /// <param name="ambientTemperature">The ambient temperature.</param>
        internal void SetAmbientTemperature(IAmbientTemperature ambientTemperature) => AmbientTemperature = ambientTemperature ?? new AmbientTemperature();

        /// <summary>
        /// Sets the sites.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="loadSites">The load sites.</param>
        /// <param name="dumpSites">The dump sites.</param>
        /// <param name="restSites">The rest sites.</param>
        internal void SetSites(Ecef reference, IRegionList loadSites, IRegionList dumpSites, IRegionList restSites)
        {
            Reference = reference;
            LoadSites = loadSites;
            DumpSites = dumpSites;
            RestSites = restSites;
        }

        /// <summary>
        /// Sets the weight distribution.
        /// </summary>
        /// <param name="weightDistribution">The weight distribution.</param>
        internal void SetWeightDistribution(IWeightDistribution weightDistribution) => WeightDistribution = weightDistribution ?? new WeightDistribution(240, 600, new DefaultFrontAxle(), new DefaultRearAxle());

        /// <summary>
        /// Resets the channel indices.
        /// </summary>
        internal void ResetChannelIndices()
        {
            LatitudeIndex = -1;
            LongitudeIndex = -1;
            // SpeedIndex is not reset here, but the latitude check causes SetChannelIndices to
            // find it again anyway.
            UtcTimeIndex = -1;
        }

        /// <summary>
        /// Sets the channel indices.
        /// </summary>
        /// <param name="sample">The sample.</param>
        internal void SetChannelIndices(Sample sample)
        {
            LatitudeIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Latitude);
            LongitudeIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Longitude);
            SpeedIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Speed);
            UtcTimeIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Time);
        }

        /// <summary>
        /// Indicates whether the vehicle is within a site.
        /// </summary>
        /// <param name="sites">The sites to check.</param>
        /// <returns>
        /// True if the vehicle is within one of the sites.
        /// </returns>
        protected bool InSite(IRegionList sites)
        {
            // With no site list, the truck is never treated as being inside a site.
            if (sites == null)
            {
                return false;
            }

            // Latitude and longitude are divided by 60, which means the channels are read as
            // minutes; they are turned into east/north metres relative to Reference before the
            // region test.
            var ned = Reference.ToNed(Geodetic.FromDegrees(CurrentLatitude / 60, CurrentLongitude / 60, 0).ToEcef2());
            return sites.IsPointInsideRegion(new Melmevo.Maths.Point(ned.East, ned.North));
        }

        /// <summary>
        /// Logs the cycle.
        /// </summary>
        /// <param name="logCalculations">Whether to log calculations.</param>
        protected void LogCycle(bool logCalculations)
        {
            // This needs TempStartLine, CurrentStartLine and CurrentDumpLine to be set; the Value
            // calls throw if any of them is null.
            var finalLine = new LineResult(TempStartLine.Value.UtcTimeIncludingDayCount, CurrentDumpLine.Value.UtcTimeIncludingDayCount, TestStartTime, TempStartDistance - TestStartDistance, DumpDistance, TempStartLine.Value.SpeedKmh, DumpSpeed, LoadSiteIdentifier);

            AddNewResult?.Invoke(new CycleResult(
                CurrentStartLine.Value,
                CurrentDumpLine.Value,
                finalLine,
                MaximumCycleSpeedKmh,
                MaximumLoadedSpeedKmh,
                (AverageCycleSpeed - TempAverageCycleSpeed) / (AverageCycleSpeedCount - TempAverageCycleSpeedCount),
                // The empty sums run on to this sample too: the next cycle's samples (the Temp
                // sums, from moving off in the load site) come off them as off the cycle's.
                ((AverageCycleSpeed - TempAverageCycleSpeed) - (EmptyCycleSpeed - TempAverageCycleSpeed)) / ((AverageCycleSpeedCount - TempAverageCycleSpeedCount) - (EmptyCycleSpeedCount - TempAverageCycleSpeedCount)),
                (EmptyCycleSpeed - TempAverageCycleSpeed) / (EmptyCycleSpeedCount - TempAverageCycleSpeedCount),
                WeightDistribution,
                TxPHHelper.GetAmbientTemperature(AmbientTemperature, CurrentStartLine.Value.UtcTimeIncludingDayCount, logCalculations, TxPHHelper.AmbientTemperatureCalculationsFile),
                LoadSiteUtcTime));
        }
    }
}
