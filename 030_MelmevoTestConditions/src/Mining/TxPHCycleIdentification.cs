using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using static Melmevo.FileRoutines.ChannelNames;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Uses the movements of the test vehicle to identify individual load/dump cycles during mining.
    /// </summary>
    public abstract class TxPHCycleIdentification : BasePropertyChanged
    {
        private ReadOnlyCollection<MelmevoChannelResult> requiredChannels;

        internal abstract MiningStatus GetCycles(MiningStatus cycleStatus);

        public TxPHCycleIdentification(bool log)
        {
            // UTC time is not allowed to wrap round at midnight; DayCount holds the number of elapsed days
            // so that full UTC time can be calculated to the second.
            DayCount = 0;

            CurrentDistance = 0;
            CurrentSpeedKmh = double.NaN;
            CurrentUtcTime = double.NaN;

            OldSpeedKmh = double.NaN;
            OldUtcTime = double.NaN;
            IsMoving = false;
            TempStartLine = null;
            LogTxPhCalculationsPermission = log;

            if (LogTxPhCalculationsPermission)
            {
                TxPHHelper.DeleteExistingFile(TxPHHelper.AmbientTemperatureCalculationsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.BridgestoneCorrectionsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.MichelinCorrectionsFile);
            }
        }

        /// <summary>
        /// Contains the ambient temperature channels recorded before mining commences so they can be used to create
        /// annotation channels during mining.
        /// </summary>
        protected IAmbientTemperature AmbientTemperature
        {
            get;
            private set;
        }

        /// <summary>
        /// The average speed across all samples of the current cycle
        /// </summary>
        protected double AverageCycleSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// The number of samples used to calculate the average speed across the current cycle
        /// </summary>
        protected int AverageCycleSpeedCount
        {
            get;
            set;
        }

        /// <summary>
        /// The distance travelled by the vehicle since the test started
        /// </summary>
        protected double CurrentDistance
        {
            get;
            private set;
        }

        /// <summary>
        /// When the current cycle has ended (at a dump site), contains the sample with the earliest possible UTC time
        /// that matched the dump site criteria. Defined as null whenver a new cycle begins.
        /// </summary>
        protected LineResult? CurrentDumpLine
        {
            get;
            set;
        }

        /// <summary>
        /// Set every time the GetDistanceAndSpeed method is called
        /// </summary>
        protected Sample CurrentSample
        {
            get;
            set;
        }

        /// <summary>
        /// The speed of the current sample
        /// </summary>
        protected double CurrentSpeedKmh
        {
            get;
            private set;
        }

        /// <summary>
        /// When the current cycle has started, contains the sample with the earliest possible UTC time
        /// that matched the mining (load or dump) site criteria.
        /// </summary>
        protected LineResult? CurrentStartLine
        {
            get;
            set;
        }

        /// <summary>
        /// The UTC time of the current sample, without accounting for day changes at midnight
        /// </summary>
        protected double CurrentUtcTime
        {
            get;
            private set;
        }

        /// <summary>
        /// The number of days that have passed since the test started. Can be used to determine UTC time, since
        /// CurrentUtcTime does not count the number of days elapsed
        /// </summary>
        protected uint DayCount
        {
            get;
            private set;
        }

        /// <summary>
        /// The name of the dump site of the current cycle
        /// </summary>
        protected string DumpSiteIdentifier
        {
            get;
            set;
        }

        /// <summary>
        /// The time when the vehicle began to move away from the dump site
        /// </summary>
        protected double DumpUtcTime
        {
            get;
            set;
        }

        /// <summary>
        /// The distance travelled by the vehicle between leaving the load site and leaving the dump site
        /// </summary>
        protected double DumpDistance { get; set; }

        /// <summary>
        /// The speed of the vehicle when it began to move away from the dump site
        /// </summary>
        protected double DumpSpeed { get; set; }

        /// <summary>
        /// The sum speeds of all samples across all samples whilst the vehicle was moving separately to a load or dump site
        /// </summary>
        protected double EmptyCycleSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// The number of samples summed into EmptyCycleSpeed
        /// </summary>
        protected int EmptyCycleSpeedCount
        {
            get;
            set;
        }

        /// <summary>
        /// True if the current speed is above the configured IsMovingkmh value
        /// </summary>
        protected bool IsMoving { get; private set; }

        /// <summary>
        /// The name of the load site where the current cycle began
        /// </summary>
        protected string LoadSiteIdentifier { get; set; }

        /// <summary>
        /// The time when the vehicle arrived at a load site. Used to calculate test throughput (metric tonnes per hour)
        /// </summary>
        protected double? LoadSiteUtcTime { get; set; }

        /// <summary>
        /// The sum speeds of all samples across all samples whilst the vehicle was moving between load and dump sites
        /// </summary>
        protected double LoadedCycleSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// The number of samples summed into LoadedCycleSpeed
        /// </summary>
        protected int LoadedCycleSpeedCount
        {
            get;
            set;
        }

        /// <summary>
        /// If true, the calculation factors used to determine the test payload, for each cycle, are recorded into
        /// csv formatted files.
        /// </summary>
        protected bool LogTxPhCalculationsPermission { get; }

        /// <summary>
        /// The maximum vehicle speed during the current cycle
        /// </summary>
        protected double MaximumCycleSpeedKmh
        {
            get;
            set;
        }

        /// <summary>
        /// The maximum speed whilst the vehicle was loaded during the current cycle
        /// </summary>
        protected double MaximumLoadedSpeedKmh
        {
            get;
            set;
        }

        /// <summary>
        /// The distance from the start of the test just before the current sample was recorded
        /// </summary>
        protected double OldDistance
        {
            get;
            set;
        }

        /// <summary>
        /// The previous speed recorded, used to determine IsMoving state as well
        /// as create statistics
        /// </summary>
        protected double OldSpeedKmh
        {
            get;
            set;
        }

        /// <summary>
        /// The previous time recorded, used to calculate the distance travelled since the previous sample
        /// </summary>
        protected double OldUtcTime
        {
            get;
            set;
        }

        /// <summary>
        /// The reference position used to convert the GPS position into local coordinates when checking sites.
        /// Assigned by SetSites.
        /// </summary>
        protected Ecef Reference { get; private set; }

        /// <summary>
        /// The channels that must be present in the upcoming Dataset, so that mining status can be correctly assessed.
        /// </summary>
        protected internal ReadOnlyCollection<MelmevoChannelResult> RequiredChannels
        {
            get => requiredChannels;
            private set => requiredChannels = value;
        }

        /// <summary>
        /// The index containing the sample element referring to the test vehicle's speed
        /// </summary>
        protected int SpeedIndex
        {
            get;
            set;
        }

        /// <summary>
        /// The sum of all speeds recorded prior to the vehicle moving from a load site, used when calculating payload once the
        /// vehicle stops at a dump site.
        /// </summary>
        protected double TempAverageCycleSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// The sum of all speed counts recorded prior to the vehicle moving from a load site, used when calculating payload once the
        /// vehicle stops at a dump site.
        /// </summary>
        protected int TempAverageCycleSpeedCount
        {
            get;
            set;
        }

        /// <summary>
        /// Acts as a temporary record whilst the vehicle is stopped at a dump site and is distinctly different to the 
        /// CurrentDumpLine reference.
        /// </summary>
        protected LineResult? TempDumpLine
        {
            get;
            set;
        }

        /// <summary>
        /// The sum of speeds recorded since the vehicle drove away from the last dump site. Used to calculate payload.
        /// </summary>
        protected double TempEmptyCycleSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// The number of samples summed into TempEmptyCycleSpeed. Used to calculate payload.
        /// </summary>
        protected int TempEmptyCycleSpeedCount
        {
            get;
            set;
        }

        /// <summary>
        /// The test distance recorded as the vehicle left the load site. Used to determine the distance from load site to first unload site.
        /// </summary>
        protected double TempStartDistance
        {
            get;
            set;
        }

        /// <summary>
        /// Contains the sample that denotes the end of the loading cycle, recorded as the vehicle moves away from a load site,
        /// until the vehicle has left the load site and the cycle is started.
        /// </summary>
        protected LineResult? TempStartLine
        {
            get;
            set;
        }

        /// <summary>
        /// The test distance recorded as the vehicle left the load site at the start of the current cycle
        /// </summary>
        protected double TestStartDistance
        {
            get;
            set;
        }

        /// <summary>
        /// The speed, in kmh, of the current sample as the vehicle left a load site
        /// </summary>
        protected double TestStartSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// The UTC seconds, including day counter, of the sample as the vehicle left a load site
        /// </summary>
        protected double TestStartTime
        {
            get;
            set;
        }
        
        /// <summary>
        /// The index containing the sample element referring to the UTC time of the processed sample
        /// </summary>
        protected int UtcTimeIndex
        {
            get;
            set;
        }

        /// <summary>
        /// True if the previous speed was above IsMovingkmh
        /// </summary>
        protected bool WasMoving { get; private set; }

        /// <summary>
        /// Obtained from the dataset's records and is used to identify the number of axles that constitute the test vehicle arrangement.
        /// </summary>
        protected IWeightDistribution WeightDistribution { get; private set; }

        internal IRegionList DumpSites
        {
            get;
            private set;
        }

        /// <summary>
        /// The index containing the sample element referring to the test vehicle's latitude
        /// </summary>
        internal int LatitudeIndex
        {
            get;
            private set;
        }

        internal IRegionList LoadSites
        {
            get;
            private set;
        }

        /// <summary>
        /// The index containing the sample element referring to the test vehicle's longitude
        /// </summary>
        internal int LongitudeIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// Used to enforce the required threshold speeds between various mining stages
        /// </summary>
        internal ITxPHMinimumSpeedConfiguration MinimumSpeedConfig { get; set; }

        internal IRegionList RestSites
        {
            get;
            private set;
        }

        /// <summary>
        /// Used to enforce the required timeouts for load and dump sites
        /// </summary>
        internal ITxPHTimerConfiguration TimerConfiguration { get; set; }

        /// <summary>
        /// The current latitude in arcminutes
        /// </summary>
        private double CurrentLatitude { get; set; }

        /// <summary>
        /// The current longitude in arcminutes
        /// </summary>
        private double CurrentLongitude { get; set; }

        #region Protected Methods

        /// <summary>
        /// Returns true if the current GPS position is within the supplied parameter, otherwise false
        /// </summary>
        protected bool InSite(IRegionList sites)
        {
            // It isn't impossible for the user to draw a site but not include it in the test
            // configuration, hence sites are null if no sites are required.
            if (sites == null)
            {
                return false;
            }

            // Latitude and longitude are held in arcminutes, so they are divided by 60 to get
            // degrees. Height is taken as zero. The result is projected onto the site drawing
            // plane relative to Reference, with east as X and north as Y.
            LocalTangentPlane ned = Geodetic.FromDegrees(CurrentLatitude / 60d, CurrentLongitude / 60d, 0).ToEcef2().ToNed(Reference);

            // Reference must be set through SetSites before the first call where sites is
            // non-null.
            return sites.IsPointInsideRegion(new Point(ned.East, ned.North));
        }

        protected void LogCycle(bool logCalculations)
        {
            // The result is built and added on the application dispatcher, because AddNewResult
            // may update a UI-bound collection. Invoke blocks the calling thread until the call
            // completes.
            Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                // TempStartLine here already belongs to the next load departure. So this line runs
                // from that departure back to the current dump line.
                LineResult currentLoadLine = new LineResult(
                    //Start time
                    TempStartLine.Value.UtcTimeIncludingDayCount,
                    //End time
                    CurrentDumpLine.Value.UtcTimeIncludingDayCount,
                    // Start time in test 
                    TestStartTime,
                    // Distance in km
                    TempStartDistance - TestStartDistance,
                    // Distance in test
                    DumpDistance,
                    // Speed at start
                    TempStartLine.Value.SpeedKmh,
                    // Speed at end
                    DumpSpeed,
                    // Site name
                    LoadSiteIdentifier,
                    null, 0);

                AddNewResult?.Invoke(new CycleResult(
                    CurrentStartLine.Value,
                    CurrentDumpLine.Value,
                    currentLoadLine,
                    MaximumCycleSpeedKmh,
                    MaximumLoadedSpeedKmh,
                    (AverageCycleSpeed - TempAverageCycleSpeed) / (AverageCycleSpeedCount - TempAverageCycleSpeedCount),
                    ((AverageCycleSpeed - TempAverageCycleSpeed) - (EmptyCycleSpeed)) / (AverageCycleSpeedCount - TempAverageCycleSpeedCount - EmptyCycleSpeedCount),
                    (EmptyCycleSpeed) / (EmptyCycleSpeedCount),
                    WeightDistribution,
                    TxPHHelper.GetAmbientTemperature(AmbientTemperature, CurrentStartLine.Value.UtcTimeIncludingDayCount, logCalculations, TxPHHelper.AmbientTemperatureCalculationsFile),
                    LoadSiteUtcTime));
            }));
        }
        #endregion Protected Methods


        #region Internal Properties

        /// <summary>
        /// Used to add the newly identified cycle to the end of the collection that describes the mining test
        /// </summary>
        internal Action<CycleResult> AddNewResult
        {
            get;
            set;
        }

        #endregion Internal Properties

        #region Internal Methods

        /// <summary>
        /// Reads the position, speed, UTC time and day count from the sample and updates the distance travelled
        /// and the speed statistics.
        /// </summary>
        internal void GetDistanceAndSpeed(
            Sample sample,
            double sampleRateHz)
        {
            {
                // The channels in a dataset may vary, so the channel indices are looked up again
                // whenever they have been reset.
                if (LatitudeIndex == -1)
                {
                    // Only LatitudeIndex is tested, so all four indices are refreshed together.
                    // ResetChannelIndices does not reset SpeedIndex, but SetChannelIndices
                    // reassigns it. A channel that is still missing leaves an index of -1, and the
                    // indexer then throws.
                    SetChannelIndices(sample);
                }

                CurrentLatitude = sample.StandardChannels.Channels[LatitudeIndex].Value;
                CurrentLongitude = sample.StandardChannels.Channels[LongitudeIndex].Value;

                WasMoving = IsMoving;
                OldSpeedKmh = CurrentSpeedKmh;
                CurrentSpeedKmh = sample.StandardChannels.Channels[SpeedIndex].Value;
                // WasMoving must be captured before IsMoving is updated. The start-moving
                // transition (!WasMoving && IsMoving) drives both load and dump departure.
                IsMoving = MinimumSpeedConfig.IsMoving(CurrentSpeedKmh);
                OldUtcTime = CurrentUtcTime;
                CurrentUtcTime = sample.StandardChannels.Channels[UtcTimeIndex].Value;
                CurrentSample = sample;
                // The day counter comes from a CAN channel. If that channel is missing, DayCount
                // falls back to 0, so every "including day count" time counts as day zero.
                DayCount = sample.CanChannels?.Channels?.Find(c => c.Name == DayChannelName)?.Value is double v ? (uint)v : 0;
                OldDistance = CurrentDistance;

                // On the first sample there is no previous speed or time. The current speed is
                // reused, and the previous time is taken as one sample period earlier. At 10 Hz
                // that is CurrentUtcTime − 0.1 s.
                CurrentDistance = TestSetup.GetDistance(
                    CurrentDistance,
                    (SpeedKilometresPerHour)CurrentSpeedKmh,
                    (SpeedKilometresPerHour)(double.IsNaN(OldSpeedKmh) ? CurrentSpeedKmh : OldSpeedKmh),
                    CurrentUtcTime,
                    double.IsNaN(OldUtcTime) ? (CurrentUtcTime - (1d / sampleRateHz)) : OldUtcTime);

                // Every sample is added to all three running sums. The derived class later resets
                // each sum to a base at the matching event: leaving the load site, or leaving the
                // dump site.
                AverageCycleSpeed += CurrentSpeedKmh;
                AverageCycleSpeedCount++;

                TempAverageCycleSpeed += CurrentSpeedKmh;
                TempAverageCycleSpeedCount++;

                EmptyCycleSpeed += CurrentSpeedKmh;
                EmptyCycleSpeedCount++;
            }
        }

        /// <summary>
        /// Takes the provided list of load/dump/rest sites and returns the current site identifier, if any
        /// </summary>
        internal static string GetSiteId(IRegionList regionList)
        {
            if (regionList.CurrentRegion is IRegion currentRegion)
            {
                return currentRegion.Identifier;
            }

            return "";
        }

        /// <summary>
        /// The channels in the Dataset change between tests, and during the test, so use this to ensure that the correct 
        /// channel indices are used between tests.  
        /// </summary>
        internal void ResetChannelIndices()
        {
            LatitudeIndex = -1;
            LongitudeIndex = -1;
            UtcTimeIndex = -1;
        }

        internal void SetAmbientTemperature(IAmbientTemperature ambientTemperature)
        {
            // If there is no recorded ambient data, fixed defaults are used: 38 °C at 07:00 UTC
            // and 20 bar at 19:00 UTC on every tyre group.
            AmbientTemperature = ambientTemperature ?? new AmbientTemperature(
                timestampUtcSeconds: 3600 * 7, // 7AM UTC
                temperatureCelciusFrontLeft: 38,
                temperatureCelciusFrontRight: 38,
                temperatureCelciusRear: 38,
                timestampPsiUtcSeconds: 3600 * 19, // 7PM UTC
                pressureBarFrontLeft: 20,
                pressureBarFrontRight: 20,
                pressureBarRear: 20);
        }

        /// <summary>
        /// When a new measurement has arrived, this method is used to obtain the indexes containing
        /// the required channel types (i.e. latitude, speed, UTC time)
        /// </summary>
        internal void SetChannelIndices(Sample sample)
        {
            LatitudeIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Latitude);
            LongitudeIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Longitude);
            SpeedIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Speed);
            UtcTimeIndex = sample.StandardChannels.Channels.FindIndex(p => p.StandardChannel == VBoxChannel.Time);
        }

        /// <summary>
        /// Takes the Ecef reference used to convert GPS positions into local coordinates, and the load, dump and rest
        /// sites that those positions are compared against.
        /// </summary>
        internal void SetSites(Ecef reference, IRegionList loadSites, IRegionList dumpSites, IRegionList restSites)
        {
            Reference = reference;
            LoadSites = loadSites;
            DumpSites = dumpSites;
            RestSites = restSites;
        }

        internal void SetWeightDistribution(IWeightDistribution weightDistribution)
        {
            // If no weight distribution is supplied, a default two-axle arrangement is used, with
            // no extra axles.
            WeightDistribution = weightDistribution ?? new WeightDistribution(
                frontToRearCentreOfGravityMm: 240,
                centreOfGravityAboveRoadSurfaceMm: 600,
                axleFront: new DefaultFrontAxle(),
                axleRear: new DefaultRearAxle(),
                axleOther: new Axle[] { });
        }

        #endregion Internal Methods
    }

    /// <summary>
    /// Derived from TxPHCycleIdentification, used to identify individual mining cycles during load-haul-dump tests, 
    /// from when the vehicle leaves the load site until it leaves the dump site.
    /// </summary>
    public class TxPHFirstLoadToLastDump : TxPHCycleIdentification
    {
        public TxPHFirstLoadToLastDump(bool log) : base(log)
        {
        }

        internal override MiningStatus GetCycles(MiningStatus cycleStatus)
        {
            // The maximum is updated before any state change. This means the sample on which
            // SetLoaded resets the maximum to 0 is not included.
            MaximumCycleSpeedKmh = Math.Max(MaximumCycleSpeedKmh, CurrentSpeedKmh);

            if ((cycleStatus & MiningStatus.IsLoaded) == MiningStatus.IsLoaded)
            {
                MaximumLoadedSpeedKmh = Math.Max(MaximumLoadedSpeedKmh, CurrentSpeedKmh);
                LoadedCycleSpeed += CurrentSpeedKmh;
                LoadedCycleSpeedCount++;
                // While loaded, only dump-site checks run. Load-site checks run only while not
                // loaded.
                cycleStatus = CheckForDumpSite(cycleStatus);
            }
            else
            {
                TempEmptyCycleSpeed += CurrentSpeedKmh;
                TempEmptyCycleSpeedCount++;
                cycleStatus = CheckForLoadSite(cycleStatus);
            }

            return cycleStatus;
        }

        private MiningStatus CheckForDumping(MiningStatus cycleStatus)
        {
            // Look for the first sample recorded after the vehicle has begun to move again, with DumeState = IsDumping
            if (((cycleStatus & MiningStatus.IsDumping) == MiningStatus.IsDumping) && (!WasMoving && IsMoving))
            {
                cycleStatus = SetDumped(cycleStatus);
            }

            return cycleStatus;
        }

        private MiningStatus CheckForDumpSite(MiningStatus cycleStatus)
        {
            // After IsLoaded is cleared by SetDumped, HasDumped keeps this branch active. That
            // lets the vehicle remain at or return to the dump site until the next load.
            if ((cycleStatus & MiningStatus.IsLoaded) == MiningStatus.IsLoaded ||
                (cycleStatus & MiningStatus.HasDumped) == MiningStatus.HasDumped)
            {
                // We're either loaded and look out for the vehicle at a dump site, or
                // we've dumped but aren't yet loaded and waiting for the settlement period to expire so
                // we know the site is genuinely the dump site.
                if (InSite(DumpSites))
                {
                    if (IsMoving)
                    {
                        // Slow creeping below MinimumMoveFromDumpSpeed keeps the timer running, so
                        // a short roll does not restart the dwell.
                        if (TimerConfiguration.DumpTimer.IsRunning && CurrentSpeedKmh > MinimumSpeedConfig.MinimumMoveFromDumpSpeed)
                        {
                            // We have to move faster than the MinimumMoveFromDumpSpeed config parameter, otherwise 
                            // we remain within the dump timer's tolerance, which is checked for when we actually stop
                            TimerConfiguration.DumpTimer.Stop();
                        }

                        cycleStatus = CheckForDumping(cycleStatus);
                    }
                    else
                    {
                        if (TimerConfiguration.DumpTimer.IsRunning)
                        {
                            // CurrentUtcTime is seconds within the day, so DayCount is added to
                            // keep the milliseconds passed to the timer rising across midnight.
                            if (TimerConfiguration.DumpTimer.HasExpired((uint)((CurrentUtcTime + (DayCount * 86400)) * 1000)))
                            {
                                //The vehicle has stopped at the dump site for long enough so we can flag
                                //that as dumping so the cycle is completed once the vehicle starts moving again
                                cycleStatus |= MiningStatus.IsDumping;
                            }
                        }
                        else if ((cycleStatus & MiningStatus.HasDumped) == MiningStatus.HasDumped)
                        {
                            // A second stop at the same dump site, while the timer is idle, sets
                            // IsDumping straight away. SetDumped then replaces TempDumpLine with
                            // this later departure.
                            if (TempDumpLine != null &&
                                string.Equals(GetSiteId(DumpSites), TempDumpLine.Value.Description))
                            {
                                // If the vehicle has dumped, but has then left the dump site and
                                // returned to the same one, it may have passed over the dump site whilst driving
                                // through to get somewhere else. In this instance, we might as well 
                                // flag the test as dumping.
                                cycleStatus |= MiningStatus.IsDumping;
                            }
                        }
                        else
                        {
                            //At this point in the test, the vehicle has arrived at the dump site with sufficient
                            //speed so we start the timeout.
                            TimerConfiguration.DumpTimer.Start((uint)((CurrentUtcTime + (DayCount * 86400)) * 1000), TimerConfiguration.DumpTimerIntervalmS);
                            // IsDumping is cleared whenever a new dwell timing starts.
                            cycleStatus &= ~MiningStatus.IsDumping;
                        }
                    }
                    return cycleStatus;
                }
            }

            // If we aren't loaded or if we aren't at the dump site
            cycleStatus &= ~MiningStatus.IsDumping;

            if (TimerConfiguration.DumpTimer.IsRunning)
            {
                TimerConfiguration.DumpTimer.Stop();
            }

            if (TempDumpLine != null)
            {
                // The same pending dump line is only committed once, because TempDumpLine is
                // nulled straight afterwards.
                CurrentDumpLine = new LineResult(TempDumpLine.Value);
                EmptyCycleSpeed = TempEmptyCycleSpeed;
                EmptyCycleSpeedCount = TempEmptyCycleSpeedCount;
                TempDumpLine = null;
            }

            return cycleStatus;
        }

        private MiningStatus CheckForLoading(MiningStatus cycleStatus)
        {
            // Look for the first sample recorded when the vehicle starts moving again, with MiningStatus = IsLoading.
            // Note - the conditions for MiningStatus = IsLoading are handled in CheckForLoadSite
            if (((cycleStatus & MiningStatus.IsLoading) == MiningStatus.IsLoading) && (!WasMoving && IsMoving))
            {
                // Load site distance, used to calculate distance between loading and dump sites
                LoadSiteIdentifier = GetSiteId(LoadSites);
                TempStartDistance = CurrentDistance;
                // Vehicle speed at load site departure
                TestStartSpeed = CurrentSpeedKmh;

                // All three times are the departure time in seconds including days, with DayCount
                // × 86400. Day 2 at 3600 s gives 176,400 s.
                TempStartLine =
                    new LineResult(
                        //Start time
                        CurrentUtcTime + (DayCount * 86400),
                        //End time
                        CurrentUtcTime + (DayCount * 86400),
                        // Start time in test 
                        CurrentUtcTime + (DayCount * 86400),
                        // Distance in km 
                        0,
                        // Distance in test
                        0,
                        // Speed at start
                        TestStartSpeed,
                        // Speed at end
                        0,
                        // Site name
                        LoadSiteIdentifier,
                        null, 0);

                // Required for payload calculation
                TempAverageCycleSpeed = TestStartSpeed;
                TempAverageCycleSpeedCount = 1;
            }

            // The dump site is checked on the same sample, to handle load and dump sites that
            // overlap.
            return CheckForDumpSite(cycleStatus);
        }

        private MiningStatus CheckForLoadSite(MiningStatus cycleStatus)
        {
            // At a load site, set IsLoading once the vehicle has been still for long enough, so CheckForLoading
            // can be used to mark the new start sample and distance of the current cycle.
            if (InSite(LoadSites))
            {
                if (LoadSiteUtcTime == null)
                {
                    // The first arrival time at a load site is kept until SetLoaded clears it.
                    // Later samples at the site do not overwrite it.
                    LoadSiteUtcTime = CurrentUtcTime + (DayCount * 86400);
                }

                if (IsMoving)
                {
                    if (TimerConfiguration.LoadTimer.IsRunning && CurrentSpeedKmh > MinimumSpeedConfig.MinimumMoveFromLoadSpeed)
                    {
                        // only stop the timer if we're going faster than the min speed, otherwise the remainder of the 
                        // timer configuration's timeout defines the duration we must remain within the site until we're deemed 
                        // at the load site. This is ultimately checked for when we actually stop
                        TimerConfiguration.LoadTimer.Stop();
                    }
                    cycleStatus = CheckForLoading(cycleStatus);
                }
                else
                {
                    if (TimerConfiguration.LoadTimer.IsRunning)
                    {
                        if (TimerConfiguration.LoadTimer.HasExpired((uint)((CurrentUtcTime + (DayCount * 86400)) * 1000)))
                        {
                            // The vehicle has stopped at the load site for long enough so we can flag
                            // that as loading so the cycle is started once the vehicle leaves the site
                            cycleStatus |= MiningStatus.IsLoading;
                        }
                    }
                    else
                    {
                        // The dwell timer starts on the first stationary sample at the site.
                        TimerConfiguration.LoadTimer.Start((uint)((CurrentUtcTime + (DayCount * 86400)) * 1000), TimerConfiguration.LoadTimerIntervalmS);
                    }
                }
            }
            else
            {
                // Not at a load site and not within a timeout
                if (TimerConfiguration.LoadTimer.IsRunning)
                {
                    TimerConfiguration.LoadTimer.Stop();
                }

                // A departure has been recorded and the vehicle is now outside the load site. Only
                // at this point is the cycle treated as loaded.
                if (TempStartLine != null)
                {
                    // The vehicle moved away from a load site after loading and has now left it
                    cycleStatus = SetLoaded(cycleStatus);
                }

                cycleStatus = CheckForLoading(cycleStatus);
                if (TempStartLine != null)
                {
                    cycleStatus = SetLoaded(cycleStatus);
                }
                // IsLoading is cleared after the checks above, which still need it set.
                cycleStatus &= ~MiningStatus.IsLoading;
            }

            return cycleStatus;
        }

        private MiningStatus SetDumped(MiningStatus cycleStatus)
        {
            // Leaving the dump site ends the loaded leg. HasDumped keeps the cycle open until the
            // next load departure completes it.
            cycleStatus &= ~MiningStatus.IsLoaded;
            cycleStatus &= ~MiningStatus.IsDumping;
            cycleStatus |= MiningStatus.HasDumped;

            // The test time at which the vehicle left the dump site
            DumpUtcTime = CurrentUtcTime + (DayCount * 86400);
            // Test distance travelled between leaving the load site and the vehicle now leaving the dump site
            DumpDistance = CurrentDistance - TestStartDistance;
            // Test speed at which the vehicle left the dump site.
            DumpSpeed = CurrentSpeedKmh;
            string dumpSiteId = GetSiteId(DumpSites);

            // An empty site id keeps the previous dump site name.
            if (!string.IsNullOrEmpty(dumpSiteId))
            {
                DumpSiteIdentifier = dumpSiteId;
            }

            // The end time here uses TestStartTime, the load departure time of this cycle, not a
            // later time.
            TempDumpLine = new LineResult(
                //Start time
                DumpUtcTime,
                //End time
                TestStartTime,
                // Start time in test 
                TestStartTime,
                // Distance in km
                DumpDistance,
                // Distance in test
                0,
                // Speed at start
                DumpSpeed,
                // Speed at end
                TestStartSpeed,
                // Site name
                DumpSiteIdentifier,
                null, 0);
            // Used as a base for average statistics
            TempEmptyCycleSpeedCount = 1;
            TempEmptyCycleSpeed = CurrentSpeedKmh;

            return cycleStatus;
        }

        private MiningStatus SetLoaded(MiningStatus cycleStatus)
        {
            if (((cycleStatus & MiningStatus.IsLoading) == MiningStatus.IsLoading) &&
                TempStartLine != null)
            {
                if ((cycleStatus & MiningStatus.HasDumped) == MiningStatus.HasDumped)
                {
                    cycleStatus &= ~MiningStatus.HasDumped;
                    // The previous cycle has dumped and the vehicle has been loaded again, so the previous cycle is complete.
                    LogCycle(LogTxPhCalculationsPermission);
                }

                cycleStatus &= ~MiningStatus.IsLoading;
                cycleStatus |= MiningStatus.IsLoaded;

                // Set a new max, as we'll be loaded now and this will act as a base
                MaximumCycleSpeedKmh = 0;
                MaximumLoadedSpeedKmh = 0;

                // The current load cycle has been loaded and driven away from the load site properly
                TestStartDistance = TempStartDistance;
                TestStartTime = TempStartLine.Value.UtcTimeIncludingDayCount;
                TestStartSpeed = TempStartLine.Value.SpeedKmh;
                CurrentStartLine = new LineResult(TempStartLine.Value);
                TempStartLine = null;

                // Payload data
                CurrentDumpLine = null;
                // This is cleared after logging, so the next load site arrival is recorded fresh.
                LoadSiteUtcTime = null;

                AverageCycleSpeed = TempAverageCycleSpeed;
                AverageCycleSpeedCount = TempAverageCycleSpeedCount;
            }

            return cycleStatus;
        }
    }

    /// <summary>
    /// Derived from TxPHCycleIdentification, intended to identify individual mining cycles during load-haul-dump tests, 
    /// starting each cycle from the most recent load site visit.
    /// </summary>
    public class TxPHLastLoadToLastDump : TxPHCycleIdentification
    {
        public TxPHLastLoadToLastDump(bool log) : base(log)
        {
        }

        internal override MiningStatus GetCycles(MiningStatus cycleStatus)
        {
            // This strategy returns the status unchanged and identifies no cycles.
            return cycleStatus;
        }
    }

    public sealed class DefaultFrontAxle : Axle
    {
        /// <summary>
        /// Only these three values are passed to the axle base constructor. The rear values pair
        /// with the front ones: 33.3 + 66.7 = 100 and 2 + 4 tyres.
        /// </summary>
        public DefaultFrontAxle() : base(50, 33.3, 2) { }
    }

    public sealed class DefaultRearAxle : Axle
    {
        public DefaultRearAxle() : base(50, 66.7, 4) { }
    }

    /// <summary>
    /// Used to enfore minimum delay times between mining stages.
    /// </summary>
    public class MiningTimer : ITimer
    {
        public bool HasExpired(uint timeNowMilliSeconds)
        {
            // Not expired while StartTime is uint.MaxValue. The sum is in uint milliseconds, so
            // StartTime + IntervalmS can wrap past uint.MaxValue and make the comparison true at
            // once. For example, StartTime 4,294,960,000 plus 10,000 ms wraps to 2,704.
            return StartTime != uint.MaxValue && timeNowMilliSeconds > StartTime + IntervalmS;
        }

        public bool IsRunning { get; private set; }

        private uint IntervalmS { get; set; }

        private uint StartTime { get; set; }

        public void Start(uint startTimeMs, uint intervalMs)
        {
            StartTime = startTimeMs;
            IntervalmS = intervalMs;
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }
    }
}
