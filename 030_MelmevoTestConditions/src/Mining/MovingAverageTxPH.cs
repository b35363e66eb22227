/*
 * Computes a moving-average TxPH per axle from a stream of samples. Each ProcessData call reads
 * speed, time and distance from one sample and adds them to a short averaging period. When that
 * period ends, TxPHHelper.CalculateTxPh runs on it and the result is queued. The queue covers a
 * rolling interval of TimeIntervalSeconds: when a sample reaches the interval end, the queued
 * per-axle values are averaged and written into that sample as channels or handed to a callback,
 * and other samples get NaN in those channels. State is built lazily from the first sample, times
 * are sample time plus DayCount times 86400, and each sample's time is compared to the open
 * period's end, so samples are expected in time order.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO.MemoryMappedFiles;

namespace Melmevo.TestConditions.Mining
{
    public class MovingAverageTxPH : BasePropertyChanged, ITestSetup
    {
        /// <summary>
        /// Validates and stores the settings through Initialize, then sets the callback and the
        /// logging flag. Channel indexes are not looked up until the first ProcessData call,
        /// because they come from that sample's channel layout.
        /// </summary>
        public MovingAverageTxPH(
            IWeightDistribution weightDistribution,
            IList<CycleResult> results,
            uint timeIntervalSeconds = 14400,
            uint averagingPeriodSeconds = 10,
            IAmbientTemperature ambientTemperature = null,
            List<Tyre> tyres = null,
            MelmevoChannel weightChannel = null,
            bool logCalculations = true,
            Action<(string ChannelName, double ChannelValue)> addAxleTxPHCallBack = null)
        {
            Initialize(weightDistribution, results, timeIntervalSeconds, averagingPeriodSeconds, ambientTemperature, tyres, weightChannel);
            AddAxleTxPHCallBack = addAxleTxPHCallBack;
            LogTxPhCalculationsPermission = logCalculations;
        }
        /// <summary>
        /// Set by Initialize only when the weight distribution has extra axles; it is used as a
        /// format string in InitialiseTest and as a name prefix when writing values.
        /// </summary>
        public string ExtraAxlesChannelName { get; set; }
        public string FrontAxleChannelName { get; set; }
        public string Id { get; set; }
        public string RearAxleChannelName { get; set; }
        /// <summary>
        /// Returns null, so this setup names no required channels through this property.
        /// </summary>
        public ReadOnlyCollection<MelmevoChannelResult> RequiredChannels { get => null; }
        private TestStatus status = TestStatus.Running;
        public TestStatus Status
        {
            get => status;
            // Raises PropertyChanged only when the value really changes; being private, only this
            // class can move it away from Running.
            private set
            {
                if (value != status)
                {
                    status = value;
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }
        public string ErrorMessage { get; set; }
        public bool SupplementaryTest { get; set; }
        public bool ValidationRegion { get; set; }
        private IAmbientTemperature AmbientTemperature { get; set; }
        private uint AveragingPeriodSeconds { get; set; }
        private bool LogTxPhCalculationsPermission { get; set; }
        /// <summary>
        /// Cumulative distance since the first sample, integrated step by step by
        /// TestSetup.GetDistance; a period's distance is its difference from
        /// CurrentPeriodStartDistance.
        /// </summary>
        private double CurrentDistance { get; set; }
        private double CurrentSpeed { get; set; }
        private double CurrentTime { get; set; }
        /// <summary>
        /// Running sum of sample speeds in the open period, divided by
        /// CurrentPeriodAverageSpeedCount at period end for a per-sample mean, e.g. speeds 30, 40
        /// and 50 give 40.
        /// </summary>
        private double CurrentPeriodAverageSpeed { get; set; }
        private int CurrentPeriodAverageSpeedCount { get; set; }
        private double CurrentPeriodAverageSpeedEmpty { get; set; }
        private double CurrentPeriodAverageSpeedLoaded { get; set; }
        private double CurrentPeriodAverageSpeedEmptyCount { get; set; }
        private double CurrentPeriodAverageSpeedLoadedCount { get; set; }
        /// <summary>
        /// Day-extended time at which the open period closes; InitialiseCurrentPeriod caps it at
        /// the interval end.
        /// </summary>
        private double CurrentPeriodEndTime { get; set; }
        private double CurrentPeriodMaximumSpeed { get; set; }
        private double CurrentPeriodStartTime { get; set; }
        private double CurrentPeriodStartDistance { get; set; }
        private double CurrentPeriodDistanceEmpty { get; set; }
        private double CurrentPeriodDistanceLoaded { get; set; }
        /// <summary>
        /// True or false when the load state at period start is known from the weight channel or
        /// the cycle list, null when neither gives it; it decides how the period is split between
        /// front and rear data.
        /// </summary>
        private bool? CurrentPeriodIsLoadedAtStart { get; set; }
        private double CurrentPeriodTimeEmpty { get; set; }
        private double CurrentPeriodTimeLoaded { get; set; }
        private List<CycleResult> CycleResults { get; set; }
        /// <summary>
        /// Whole days from the day channel of the latest sample, 0 when the sample has none.
        /// </summary>
        private int DayCount { get; set; }
        /// <summary>
        /// Per-period (time, mean speed, distance) for the empty share of each period; created with
        /// LoadedData only when the weight channel is found in the first sample, and padded or
        /// dequeued alongside TxPhResults.
        /// </summary>
        private Queue<Tuple<double, double, double>> EmptyData { get; set; }
        private int[] ExtraAxlesTxPHIndex { get; set; }
        private int FrontAxleTxPHIndex { get; set; }
        /// <summary>
        /// Stays -1 until InitialiseTest finds the channel in the first sample.
        /// </summary>
        private int SpeedChannelIndex { get; set; } = -1;
        /// <summary>
        /// Bounds of the rolling interval, recomputed only when InitialiseCurrentPeriod runs with
        /// setStartEndIntervalTimes true.
        /// </summary>
        private double IntervalStartTime;
        private double IntervalEndTime;
        private int TimeChannelIndex { get; set; } = -1;
        private int WeightChannelIndex { get; set; } = -1;
        private Queue<Tuple<double, double, double>> LoadedData { get; set; }
        private bool MichelinCorrectionRequired { get; set; }
        private double OldDistance { get; set; }
        private double OldSpeed { get; set; }
        private double OldTime { get; set; }
        private int RearAxleTxPHIndex { get; set; }
        private uint TimeIntervalSeconds { get; set; }
        /// <summary>
        /// Per-period results, oldest first. It is null until the first sample, which is how
        /// ProcessData detects its first call.
        /// </summary>
        private Queue<MovingAverageTxPhCalculationData> TxPhResults { get; set; }
        private Tyre[] BridgestoneTyres { get; set; }
        private MelmevoChannel WeightChannel { get; set; }
        private IWeightDistribution WeightDistribution { get; set; }
        /// <summary>
        /// Last real period result; FillInTheBlanks hands it to each filler entry, while real
        /// entries are built with null in that slot.
        /// </summary>
        private MovingAverageTxPhCalculationData? ResultFromEndOfLastAveragingPeriod { get; set; }

        /// <summary>
        /// After this, later calls pass false as the logging flag to
        /// TxPHHelper.GetAmbientTemperature and to each new MovingAverageTxPhCalculationData.
        /// </summary>
        public void DisableLogging()
        {
            LogTxPhCalculationsPermission = false;
        }
        /// <summary>
        /// Queues one zero-valued filler entry for each averaging period that got no samples, from
        /// requiredEndTime up to currentTime, so the rolling average still spans the right number
        /// of periods.
        /// </summary>
        void FillInTheBlanks(double intervalEndTime, double intervalSeconds, double requiredEndTime, double currentTime, uint averagingPeriodSeconds, bool? isloadedAtStart)
        {
            // Fillers ask for Michelin corrections and Bridgestone tyres only when a cycle list
            // exists.
            var hasCycleResults = CycleResults != null && CycleResults.Count > 0;

            while (requiredEndTime < currentTime)
            {
                // Each filler has a default TxpH, zero speed, distance and time, and carries
                // requiredEndTime in the slot where real entries carry their start time.
                TxPhResults.Enqueue(
                    new MovingAverageTxPhCalculationData(
                        default(CycleTxPHResult),
                        0,
                        0,
                        TxPHHelper.GetAmbientTemperature(AmbientTemperature, requiredEndTime, LogTxPhCalculationsPermission, TxPHHelper.AmbientTemperatureMovingAverageCalculationsFile),
                        0,
                        requiredEndTime,
                        WeightDistribution,
                        isloadedAtStart,
                        0,
                        0,
                        0,
                        MichelinCorrectionRequired && hasCycleResults,
                        hasCycleResults ? BridgestoneTyres : new Tyre[0],
                        LogTxPhCalculationsPermission,
                        ResultFromEndOfLastAveragingPeriod));
                // The side queues are padded only if they already hold entries, so they can be
                // shorter than TxPhResults.
                if (LoadedData != null)
                {
                    if (LoadedData.Count > 0)
                        LoadedData.Enqueue(new Tuple<double, double, double>(0, 0, 0));
                    if (EmptyData.Count > 0)
                        EmptyData.Enqueue(new Tuple<double, double, double>(0, 0, 0));
                }
                requiredEndTime += averagingPeriodSeconds;
                // When the next end time reaches the interval end, the oldest entry is dropped and
                // the local copy of the interval end moves on one period. This keeps the queue at
                // about one interval's worth, while the IntervalEndTime field is left unchanged
                // here.
                if (requiredEndTime >= intervalEndTime)
                {
                    TxPhResults.Dequeue();
                    if (LoadedData != null)
                    {
                        if (LoadedData.Count > 0)
                            LoadedData.Dequeue();
                        if (EmptyData.Count > 0)
                            EmptyData.Dequeue();
                    }
                    intervalEndTime += averagingPeriodSeconds;
                }
            }
        }
        /// <summary>
        /// Moves the calculation on by one sample, data[index]. It updates speed and distance and
        /// closes the averaging period if the sample has reached its end. It then writes the
        /// moving-average channels, real values at interval end and NaN otherwise. Last, it adds
        /// the sample's speed to whichever period is now open.
        /// </summary>
        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
        {
            var endOfAveragingInterval = false;
            var endOfAveragingPeriod = false;

            //Initial value of CurrentDistance.
            if (TxPhResults == null)
            {
                // On the first sample the indexes and queues are built before any reading. Because
                // the last argument is true, the double.MaxValue passed in is replaced by an
                // interval end computed from this sample.
                InitialiseTest(data[index]);
                GetSpeedAndDistance(data[index], sampleRateHz);
                InitialiseCurrentPeriod(data[index], double.MaxValue, true); //No interval end time.
            }
            else
            {
                GetSpeedAndDistance(data[index], sampleRateHz);
            }
            CurrentPeriodMaximumSpeed = Math.Max(CurrentPeriodMaximumSpeed, CurrentSpeed);

            //Which averaging period does this sample belong to?
            if (CurrentTime + DayCount * 86400 >= CurrentPeriodEndTime)
            {
                //Fill in for missing periods.
                if (CurrentTime + (DayCount * 86400 - AveragingPeriodSeconds) >= CurrentPeriodEndTime)
                    FillInTheBlanks(IntervalEndTime, TimeIntervalSeconds, CurrentPeriodEndTime, CurrentTime + DayCount * 86400, AveragingPeriodSeconds, CurrentPeriodIsLoadedAtStart);

                endOfAveragingPeriod = true;
                // Distance is the change in cumulative distance since the period opened; it
                // includes this closing sample's step, because GetSpeedAndDistance ran first.
                TxPhResults.Enqueue(CalculateMovingAverageTxPHAtEndOfPeriod(CurrentPeriodAverageSpeed / CurrentPeriodAverageSpeedCount, CurrentDistance - CurrentPeriodStartDistance, CurrentPeriodStartTime, DayCount, CurrentPeriodIsLoadedAtStart));
                if (LoadedData != null)
                {
                    // A loaded or empty summary is queued only when that state had samples in the
                    // period.
                    if (CurrentPeriodAverageSpeedLoadedCount > 0)
                        LoadedData.Enqueue(new Tuple<double, double, double>(CurrentPeriodTimeLoaded, CurrentPeriodAverageSpeedLoaded / CurrentPeriodAverageSpeedLoadedCount, CurrentPeriodDistanceLoaded));
                    if (CurrentPeriodAverageSpeedEmptyCount > 0)
                        EmptyData.Enqueue(new Tuple<double, double, double>(CurrentPeriodTimeEmpty, CurrentPeriodAverageSpeedEmpty / CurrentPeriodAverageSpeedEmptyCount, CurrentPeriodDistanceEmpty));
                }
                if (CurrentTime + DayCount * 86400 >= IntervalEndTime)
                    endOfAveragingInterval = true;
            }
            // Runs before the oldest entry is dropped below, so the average at interval end covers
            // both the oldest and the newest period.
            CalculateMovingAverageTxPH(data[index], endOfAveragingInterval);
            if (endOfAveragingPeriod)
            {
                if (endOfAveragingInterval)
                {
                    TxPhResults.Dequeue();
                    if (LoadedData != null)
                    {
                        if (LoadedData.Count != 0)
                            LoadedData.Dequeue();
                        if (EmptyData.Count != 0)
                            EmptyData.Dequeue();
                    }
                }
                // Opens the next period at this sample; the interval bounds are recomputed only
                // when an interval has just ended.
                InitialiseCurrentPeriod(data[index], IntervalEndTime, endOfAveragingInterval);
            }
            //Average speed.
            CurrentPeriodAverageSpeed += CurrentSpeed;
            CurrentPeriodAverageSpeedCount++;
            if (WeightChannel != null)
            {
                if (IsLoaded(data[index]))
                {
                    CurrentPeriodAverageSpeedLoaded += CurrentSpeed;
                    CurrentPeriodAverageSpeedLoadedCount++;
                }
                else
                {
                    CurrentPeriodAverageSpeedEmpty += CurrentSpeed;
                    CurrentPeriodAverageSpeedEmptyCount++;
                }
            }
        }
        void InitialiseTest(Sample sample)
        {
            //Initialise "yesterday".
            DayCount = 0;

            //Create the data structure to hold a new interval's averaging period information.
            TxPhResults = new Queue<MovingAverageTxPhCalculationData>((int)(TimeIntervalSeconds / AveragingPeriodSeconds));

            //Get channels.
            if (WeightChannel != null)
            {
                // If a weight channel is given but absent here, the side queues stay null and
                // IsLoaded later retries the lookup by name.
                WeightChannelIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(WeightChannel));
                if (WeightChannelIndex != -1)
                {
                    //Create the data structures to hold information per averaging periods.
                    LoadedData = new Queue<Tuple<double, double, double>>((int)(TimeIntervalSeconds / AveragingPeriodSeconds));
                    EmptyData = new Queue<Tuple<double, double, double>>((int)(TimeIntervalSeconds / AveragingPeriodSeconds));
                }
            }
            SpeedChannelIndex = sample.StandardChannels.Channels.FindIndex(c => c.StandardChannel == VBoxChannel.GroundSpeed);
            TimeChannelIndex = sample.StandardChannels.Channels.FindIndex(c => c.StandardChannel == VBoxChannel.UtcTimeMs);
            // An axle index stays -1 when this sample lacks the channel; AddAxleTxPHChannel then
            // appends a new channel to each sample instead of overwriting one.
            FrontAxleTxPHIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(FrontAxleChannelName, 0)));
            RearAxleTxPHIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(RearAxleChannelName, 0)));
            if (WeightDistribution.ExtraAxles != null && WeightDistribution.ExtraAxles.Length > 0)
            {
                ExtraAxlesTxPHIndex = new int[WeightDistribution.ExtraAxles.Length];
                for (int i = 0; i < ExtraAxlesTxPHIndex.Length; i++)
                    ExtraAxlesTxPHIndex[i] = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(string.Format(ExtraAxlesChannelName, i + 1), 0)));
            }
        }
        Action<(string ChannelName, double ChannelValue)> AddAxleTxPHCallBack { get; set; }
        /// <summary>
        /// A callback, when set, receives every value and the sample is left as it is. Without one,
        /// index -1 appends a new channel and any other index overwrites that channel's value.
        /// Michelin and Bridgestone values are passed -1, so they are appended on each call.
        /// </summary>
        void AddAxleTxPHChannel(Sample sample, int axleTxPHIndex, string axleChannelName, double axleTxPH)
        {
            if (AddAxleTxPHCallBack != null)
            {
                AddAxleTxPHCallBack((axleChannelName, axleTxPH));
                return;
            }
            if (axleTxPHIndex == -1)
            {
                sample.CanChannels.Channels.Add(new MelmevoChannel(axleChannelName, axleTxPH, ""));
            }
            else
                sample.CanChannels.Channels[axleTxPHIndex].Value = axleTxPH;
        }
        MovingAverageTxPhCalculationData CalculateMovingAverageTxPHAtEndOfPeriod(
            double averageSpeed,
            double distanceTravelled,
            double startUtcTime,
            int dayCount,
            bool? isLoadedAtStart)
        {
            // Period duration is the current day-extended time minus startUtcTime.
            var movingAverageCalculationData = new CycleCalculationData(
                averageSpeed,
                distanceTravelled,
                CurrentTime + DayCount * 86400 - startUtcTime);
            
            GetCycleSpeedsAndDistance(startUtcTime, dayCount, out var cycleDistance, out var cycleMaximumSpeed, out var cycleAverageSpeed);


            // With an unknown load state the period is shared evenly: 100 m in 10 s at 36 km/h
            // gives 50 m and 5 s to each of the front and rear data, both at 36 km/h. A known
            // state puts the whole period on one side, front when loaded and rear when empty.
            var frontDistance = movingAverageCalculationData.DistanceTravelledMetres / 2d;
            var rearDistance = movingAverageCalculationData.DistanceTravelledMetres / 2d;
            var averageFrontSpeed = movingAverageCalculationData.AverageSpeedKmh;
            var averageRearSpeed = movingAverageCalculationData.AverageSpeedKmh;
            var timeFront = movingAverageCalculationData.TimeSeconds / 2d;
            var timeRear = movingAverageCalculationData.TimeSeconds / 2d;
            if (isLoadedAtStart != null)
            {
                frontDistance = isLoadedAtStart.Value ? movingAverageCalculationData.DistanceTravelledMetres : 0;
                rearDistance = isLoadedAtStart.Value ? 0 : movingAverageCalculationData.DistanceTravelledMetres;
                averageFrontSpeed = isLoadedAtStart.Value ? movingAverageCalculationData.AverageSpeedKmh : 0;
                averageRearSpeed = isLoadedAtStart.Value ? 0 : movingAverageCalculationData.AverageSpeedKmh;
                timeFront = isLoadedAtStart.Value ? movingAverageCalculationData.TimeSeconds : 0;
                timeRear = isLoadedAtStart.Value ? 0 : movingAverageCalculationData.TimeSeconds;
            }
            var frontAxleCycleCalculationData = new CycleCalculationData(averageFrontSpeed, frontDistance, timeFront);
            var rearAxleCycleCalculationData = new CycleCalculationData(averageRearSpeed, rearDistance, timeRear);
            
            // Ambient temperature is taken at the period start.
            var ambientTemperature = TxPHHelper.GetAmbientTemperature(AmbientTemperature, startUtcTime, LogTxPhCalculationsPermission, TxPHHelper.AmbientTemperatureMovingAverageCalculationsFile);
            var cycleTxPHResult = TxPHHelper.CalculateTxPh(
                movingAverageCalculationData,
                frontAxleCycleCalculationData,
                rearAxleCycleCalculationData,
                WeightDistribution,
                ambientTemperature);
            // Stored as well as returned so that fillers queued later can carry it. Corrections
            // are requested only when GetCycleSpeedsAndDistance found a non-zero cycle distance,
            // which needs a non-empty cycle list.
            ResultFromEndOfLastAveragingPeriod = new MovingAverageTxPhCalculationData(
                cycleTxPHResult,
                cycleMaximumSpeed,
                cycleAverageSpeed,
                ambientTemperature,
                cycleDistance,
                startUtcTime,
                WeightDistribution,
                isLoadedAtStart,
                averageSpeed,
                distanceTravelled,
                movingAverageCalculationData.TimeSeconds,
                MichelinCorrectionRequired && cycleDistance != 0,
                cycleDistance != 0 ? BridgestoneTyres : new Tyre[0],
                LogTxPhCalculationsPermission,
                null);
            return ResultFromEndOfLastAveragingPeriod.Value;
        }
        /// <summary>
        /// At interval end, writes the mean of the queued periods to each axle channel, plus
        /// Michelin and Bridgestone channels when a cycle list exists; at any other sample it
        /// writes NaN to the same channel names.
        /// </summary>
        void CalculateMovingAverageTxPH(Sample sample, bool endOfAveragingInterval)
        {
            var numberOfExtraAxles = WeightDistribution.ExtraAxles == null ? 0 : WeightDistribution.ExtraAxles.Length;
            if (endOfAveragingInterval)
            {
                // Each axle value is the plain mean of TimeWeighted over every queued period,
                // fillers included.
                AddAxleTxPHChannel(sample, FrontAxleTxPHIndex, FrontAxleChannelName, TxPhResults.Average(i => i.TxpH.FrontAxle.TimeWeighted));
                AddAxleTxPHChannel(sample, RearAxleTxPHIndex, RearAxleChannelName, TxPhResults.Average(i => i.TxpH.RearAxle.TimeWeighted));

                for (int i = 0; i < numberOfExtraAxles; i++)
                    AddAxleTxPHChannel(sample, ExtraAxlesTxPHIndex[i], string.Format("{0}_{1}", ExtraAxlesChannelName, i + 1), TxPhResults.Average(j => j.TxpH.ExtraAxles[i].TimeWeighted));

                if (CycleResults != null && CycleResults.Count > 0)
                {
                    if (MichelinCorrectionRequired)
                    {
                        // MichelinCorrections is indexed front 0, rear 1, then extra axles from 2.
                        AddAxleTxPHChannel(sample, -1, "Michelin" + FrontAxleChannelName, TxPhResults.Average(i => i.MichelinCorrections[0]));
                        AddAxleTxPHChannel(sample, -1, "Michelin" + RearAxleChannelName, TxPhResults.Average(i => i.MichelinCorrections[1]));

                        for (int i = 0; i < numberOfExtraAxles; i++)
                            AddAxleTxPHChannel(sample, -1, string.Format("Michelin{0}_{1}", ExtraAxlesChannelName, i + 1), TxPhResults.Average(j => j.MichelinCorrections[i + 2]));
                    }

                    // Bridgestone values come from the oldest queued period rather than being
                    // averaged.
                    var firstResult = TxPhResults.First();
                    for (int i = 0; i < BridgestoneTyres.Length; i++)
                        AddAxleTxPHChannel(sample, -1, BridgestoneTyres[i].CustomLabel, firstResult.BridgestoneCorrections[i]);
                }
            }
            else
            {
                // Between interval ends the output channels are still written, with NaN, so every
                // sample carries them.
                AddAxleTxPHChannel(sample, FrontAxleTxPHIndex, FrontAxleChannelName, double.NaN);
                AddAxleTxPHChannel(sample, RearAxleTxPHIndex, RearAxleChannelName, double.NaN);

                for (int i = 0; i < numberOfExtraAxles; i++)
                    AddAxleTxPHChannel(sample, ExtraAxlesTxPHIndex[i], string.Format("{0}_{1}", ExtraAxlesChannelName, i + 1), double.NaN);

                if (MichelinCorrectionRequired)
                {
                    AddAxleTxPHChannel(sample, -1, "Michelin" + FrontAxleChannelName, double.NaN);
                    AddAxleTxPHChannel(sample, -1, "Michelin" + RearAxleChannelName, double.NaN);

                    for (int i = 0; i < numberOfExtraAxles; i++)
                        AddAxleTxPHChannel(sample, -1, string.Format("Michelin{0}_{1}", ExtraAxlesChannelName, i + 1), double.NaN);
                }

                for (int i = 0; i < BridgestoneTyres.Length; i++)
                    AddAxleTxPHChannel(sample, -1, BridgestoneTyres[i].CustomLabel, double.NaN);
            }
        }    
        /// <summary>
        /// Returns zeros with no cycle list. Otherwise it starts from the first entry and walks the
        /// list in order, taking each cycle whose day-extended start is at or before startTime and
        /// stopping at the first that starts later. With starts 0, 1000 and 2000 in list order and
        /// startTime 1500, it takes 0, then 1000, then stops, returning the 1000 cycle's values.
        /// </summary>
        void GetCycleSpeedsAndDistance(double startTime, int dayCount, out double cycleDistance, out double cycleMaxSpeed, out double cycleAverageSpeed)
        {
            if (CycleResults == null || CycleResults.Count == 0)
            {
                cycleMaxSpeed = 0;
                cycleAverageSpeed = 0;
                cycleDistance = 0;
                return;
            }
            //cycles are in reverse order with the latest at the start.
            //find the cycle that the averaging period belongs to.
            cycleDistance = CycleResults[0].DistanceTravelledLoaded + CycleResults[0].DistanceTravelledEmpty;
            cycleMaxSpeed = CycleResults[0].MaximumCycleSpeedKmh;
            cycleAverageSpeed = CycleResults[0].AverageSpeedKmh;
            foreach (var cycle in CycleResults)
            {
                if (cycle.StartTime + cycle.DayCount * 86400 > startTime)
                    return;
                cycleDistance = cycle.DistanceTravelledLoaded + cycle.DistanceTravelledEmpty;
                cycleMaxSpeed = cycle.MaximumCycleSpeedKmh;
                cycleAverageSpeed = cycle.AverageSpeedKmh;
            }
        }
        void GetSpeedAndDistance(Sample sample, double sampleRateHz)
        {
            OldSpeed = CurrentSpeed;
            CurrentSpeed = sample.StandardChannels.Channels[SpeedChannelIndex].Value;
            OldTime = CurrentTime;
            CurrentTime = sample.StandardChannels.Channels[TimeChannelIndex].Value;
            // A missing CAN channel list or day channel gives DayCount 0 through the
            // null-conditional chain.
            DayCount = (int?)sample.CanChannels?.Channels?.Find(c => c.Name == ChannelNames.DayChannelName)?.Value ?? 0;

            OldDistance = CurrentDistance;
            // A NaN previous speed falls back to the current speed, and a NaN previous time falls
            // back to one sample interval earlier, e.g. 0.1 s at 10 Hz.
            CurrentDistance = TestSetup.GetDistance(CurrentDistance,
                CurrentSpeed,
                Double.IsNaN(OldSpeed) ? CurrentSpeed : OldSpeed,
                CurrentTime,
                Double.IsNaN(OldTime) ? CurrentTime - 1 / sampleRateHz : OldTime);


            // Each step's distance and time go to the loaded or empty totals by the state of the
            // current sample; IsLoaded throws when the weight channel cannot be found.
            if (WeightChannel != null)
            {
                if (IsLoaded(sample))
                {
                    CurrentPeriodDistanceLoaded += CurrentDistance - OldDistance;
                    CurrentPeriodTimeLoaded += CurrentTime - OldTime;
                }
                else
                {
                    CurrentPeriodDistanceEmpty += CurrentDistance - OldDistance;
                    CurrentPeriodTimeEmpty += CurrentTime - OldTime;
                }
            }
        }
        void Initialize(IWeightDistribution weightDistribution, IList<CycleResult> results, uint timeIntervalSeconds = 14400, uint averagingPeriodSeconds = 10, IAmbientTemperature ambientTemperature = null, List<Tyre> tyres = null, MelmevoChannel weightChannel = null)
        {
            // The interval must hold a whole number of periods: 14400 with 10 passes, while 14400
            // with 7 fails, leaving 1. A zero period passes the first check and then throws
            // DivideByZeroException on the modulo.
            if (averagingPeriodSeconds >= timeIntervalSeconds)
                throw new ArgumentException("Averaging period must be less than time interval.");

            if (timeIntervalSeconds % averagingPeriodSeconds != 0)
                throw new ArgumentException(" Time interval must be divisable by averaging period.");

            // Copies the caller's list, so later changes to it do not reach here; a null list
            // throws from the List constructor.
            CycleResults = new List<CycleResult>(results);
            TimeIntervalSeconds = timeIntervalSeconds;
            AveragingPeriodSeconds = averagingPeriodSeconds;
            // Null arguments fall back to default instances built here.
            WeightDistribution = weightDistribution ?? new WeightDistribution(240, 600, new DefaultFrontAxle(), new DefaultRearAxle());
            AmbientTemperature = ambientTemperature ?? new AmbientTemperature(7 * 3600, 38, 38, 38, 19 * 3600, 20, 20, 20);

            FrontAxleChannelName = Resources.MovingAverageFrontAxleTxPH;
            RearAxleChannelName = Resources.MovingAverageRearAxleTxPH;
            WeightChannel = weightChannel;

            if (WeightDistribution.ExtraAxles != null && WeightDistribution.ExtraAxles.Length > 0)
                ExtraAxlesChannelName = Resources.MovingAverageExtraAxleTxPH;

            //Michelin and Bridgestone.
            if (tyres == null || tyres.Count == 0)
            {
                MichelinCorrectionRequired = false;
                BridgestoneTyres = new Tyre[0];
            }
            else
            {
                var tempList = new List<Tyre>();
                foreach (var tyre in tyres)
                {
                    if (string.Equals(tyre.Brand, "Michelin", StringComparison.OrdinalIgnoreCase))
                        MichelinCorrectionRequired = true;
                    else if (string.Equals(tyre.Brand, "Bridgestone", StringComparison.OrdinalIgnoreCase))
                        tempList.Add(tyre);
                }
                BridgestoneTyres = tempList.ToArray();
            }
            if (LogTxPhCalculationsPermission)
            {
                TxPHHelper.DeleteExistingFile(TxPHHelper.BridgestoneMovingAverageCorrectionsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.MichelinMovingAverageCorrectionsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.AmbientTemperatureMovingAverageCalculationsFile);
            }
        }
        void InitialiseCurrentPeriod(Sample currentSample, double intervalEndTime, bool setStartEndIntervalTimes)
        {
            //Get a new starting point and next averaging time.
            CurrentPeriodStartTime = CurrentTime + DayCount * 86400;
            // The period never starts before the day-extended start of the first listed cycle.
            if (CycleResults != null && CycleResults.Count > 0)
                CurrentPeriodStartTime = Math.Max(CurrentPeriodStartTime, CycleResults[0].StartTime + CycleResults[0].DayCount * 86400);

            //This is a new interval so drop the averaging periods that have fallen out of it.
            if (setStartEndIntervalTimes)
            {
                // Drops queued periods that began a full interval or more ago. With a 14400 s
                // interval and a current time of 15405, an entry starting at 1000 ends at 15400
                // and is dropped.
                while (TxPhResults.Count > 0)
                {
                    if(CurrentTime + DayCount * 86400 >= TxPhResults.Peek().StartUtcTime + TimeIntervalSeconds)
                    {
                        TxPhResults.Dequeue();
                        if (LoadedData != null)
                        {
                            if (LoadedData.Count > 0)
                                LoadedData.Dequeue();
                            if (EmptyData.Count > 0)
                                EmptyData.Dequeue();
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // With an empty queue, the interval starts with this period.
                IntervalStartTime = TxPhResults.Count > 0 ? TxPhResults.Peek().StartUtcTime : CurrentPeriodStartTime;
                IntervalEndTime = IntervalStartTime + TimeIntervalSeconds;
                intervalEndTime = IntervalEndTime;
            }

            //Now we have the start time we can calculate the end time for the averaging peroid.
            CurrentPeriodEndTime = Math.Min(CurrentPeriodStartTime + AveragingPeriodSeconds, intervalEndTime);
            //Other variables.
            CurrentPeriodAverageSpeed = 0;
            CurrentPeriodAverageSpeedCount = 0;
            CurrentPeriodStartDistance = CurrentDistance;
            CurrentPeriodAverageSpeedLoaded = 0;
            CurrentPeriodAverageSpeedLoadedCount = 0;
            CurrentPeriodAverageSpeedEmpty = 0;
            CurrentPeriodAverageSpeedEmptyCount = 0;
            CurrentPeriodDistanceLoaded = 0;
            CurrentPeriodDistanceEmpty = 0;
            CurrentPeriodTimeLoaded = 0;
            CurrentPeriodTimeEmpty = 0;
            CurrentPeriodMaximumSpeed = 0;
            if (WeightChannelIndex != -1)
                CurrentPeriodIsLoadedAtStart = IsLoaded(currentSample);
            else
            {
                CurrentPeriodIsLoadedAtStart = null;
                if (CycleResults != null && CycleResults.Count > 0)
                {
                    //Find the cycle where the averaging period begins.
                    foreach (var cycle in CycleResults.Where(r => CurrentPeriodStartTime >= r.StartTime + r.DayCount * 86400))
                        CurrentPeriodIsLoadedAtStart = CurrentPeriodStartTime < cycle.DumpTime + cycle.DumpDayCount * 86400;
                }
                else
                    CurrentPeriodIsLoadedAtStart = null;
            }
        }
        bool IsLoaded(Sample sample)
        {
            //weight is set on restart so reevaluate
            if (WeightChannelIndex == -1)
            {
                // Looks the channel up by name when no index is stored yet, and throws if the
                // sample still lacks it.
                WeightChannelIndex = sample.CanChannels.Channels.FindIndex(c => c.Name == WeightChannel.Name);
                if (WeightChannelIndex == -1)
                    throw new ArgumentNullException("Cannot check IsLoaded without valid weight channel.");
            }
            if (sample.CanChannels.Channels.Count <= WeightChannelIndex)
                throw new ArgumentNullException("Sample does not contain weight channel.");

            // Loaded means more than 10% above EmptyWeightTonne: with 100 t empty the threshold is
            // 110, so 110 reads as empty and 110.5 as loaded.
            return sample.CanChannels.Channels[WeightChannelIndex].Value > WeightDistribution.EmptyWeightTonne * 1.1;
        }
    }
}
