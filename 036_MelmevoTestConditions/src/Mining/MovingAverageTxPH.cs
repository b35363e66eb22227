/*
 * Computes a moving average of per-axle TxPH over a sliding time interval from a stream of
 * samples, and writes it into channels on the sample or passes it to a callback. ProcessData runs
 * once per sample index: the first call finds the channels and opens the first averaging period,
 * and each later call integrates speed and distance. A period closes when the sample time, with
 * the day offset added, reaches the period's end. Each closed period becomes one queued
 * calculation entry, skipped periods are padded with blank entries, and entries older than the
 * interval are dropped. When a period reaches the interval end, the averages over the queue are
 * written out, and every other sample gets NaN in the same channels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;

namespace Melmevo.TestConditions.Mining
{
    public partial class MovingAverageTxPH : BasePropertyChanged, ITestSetup
    {
        #region Public Constructors

        /// <summary>
        /// Initialize checks the interval and period and fills in defaults before the callback and
        /// logging flag are stored. With the defaults, a 14400 s interval split into 10 s periods
        /// gives up to 1440 queued entries.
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
            Action<(string channelName, double value)> addAxleTxPHCallBack = null)
        {
            Initialize(weightDistribution, results, timeIntervalSeconds, averagingPeriodSeconds, ambientTemperature, tyres, weightChannel);
            AddAxleTxPHCallBack = addAxleTxPHCallBack;
            LogTxPhCalculationsPermission = logCalculations;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Used with string.Format and the 1-based axle number when existing channels are looked
        /// up, and with a "_N" suffix when values are written. Initialize sets it only when the
        /// weight distribution has extra axles.
        /// </summary>
        public string ExtraAxlesChannelName { get; set; }

        public string FrontAxleChannelName { get; set; }

        public string Id { get; set; }

        public string RearAxleChannelName { get; set; }

        /// <summary>
        /// No channels are declared; the speed, time, weight and axle channels are found by lookup
        /// on the first sample instead.
        /// </summary>
        public ReadOnlyCollection<MelmevoChannelResult> RequiredChannels => null;

        public TestStatus Status
        {
            get
            {
                return status;
            }

            private set
            {
                // The notification is raised only when the value actually changes, so setting the
                // same status twice raises it once.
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

        #endregion Public Properties

        #region Private Properties

        private IAmbientTemperature AmbientTemperature { get; set; }

        private uint AveragingPeriodSeconds { get; set; }

        /// <summary>
        /// Latest sample values. CurrentTime is a time of day in seconds, so the absolute time used
        /// for periods is CurrentTime plus DayCount times 86400.
        /// </summary>
        private double CurrentDistance { get; set; }

        private double CurrentSpeed { get; set; }

        private double CurrentTime { get; set; }

        /// <summary>
        /// Running speed sum and sample count for the open period; their quotient is the period's
        /// average speed. The count is at least one when a period closes, because the sample that
        /// opens a period is added after the reset.
        /// </summary>
        private double CurrentPeriodAverageSpeed { get; set; }

        private int CurrentPeriodAverageSpeedCount { get; set; }

        /// <summary>
        /// Speed sums and counts split by IsLoaded. They are fed only when a weight channel was
        /// given.
        /// </summary>
        private double CurrentPeriodAverageSpeedEmpty { get; set; }

        private double CurrentPeriodAverageSpeedLoaded { get; set; }

        private double CurrentPeriodAverageSpeedEmptyCount { get; set; }

        private double CurrentPeriodAverageSpeedLoadedCount { get; set; }

        /// <summary>
        /// Absolute end of the open period. It never lies past IntervalEndTime, because
        /// InitialiseCurrentPeriod clips it there.
        /// </summary>
        private double CurrentPeriodEndTime { get; set; }
        private double CurrentPeriodMaximumSpeed { get; set; }

        private double CurrentPeriodStartTime { get; set; }

        private double CurrentPeriodStartDistance { get; set; }

        private double CurrentPeriodDistanceEmpty { get; set; }

        private double CurrentPeriodDistanceLoaded { get; set; }

        /// <summary>
        /// True or false when the load state at the period start is known from the weight channel
        /// or a cycle's dump time, otherwise null.
        /// </summary>
        private bool? CurrentPeriodIsLoadedAtStart { get; set; }

        private double CurrentPeriodTimeEmpty { get; set; }

        private double CurrentPeriodTimeLoaded { get; set; }

        private List<CycleResult> CycleResults { get; set; }

        private int DayCount { get; set; }

        /// <summary>
        /// Per-period (time, average speed, distance) for empty samples. A tuple is added only for
        /// periods that had at least one empty sample. The queue exists only when the weight
        /// channel was found on the first sample.
        /// </summary>
        private Queue<Tuple<double, double, double>> EmptyData { get; set; }

        /// <summary>
        /// Holds -1 for any extra axle with no matching channel, in which case AddAxleTxPHChannel
        /// appends a new one.
        /// </summary>
        private int[] ExtraAxlesTxPHIndex { get; set; }

        private int FrontAxleTxPHIndex { get; set; }

        /// <summary>
        /// Always IntervalStartTime plus TimeIntervalSeconds. A period that closes at or after it
        /// triggers output of the averages.
        /// </summary>
        private double IntervalEndTime;

        private double IntervalStartTime;

        /// <summary>
        /// Loaded counterpart of EmptyData, with the same tuple layout and the same creation rule.
        /// </summary>
        private Queue<Tuple<double, double, double>> LoadedData { get; set; }

        private bool LogTxPhCalculationsPermission { get; set; } = false;

        /// <summary>
        /// Set by Initialize when any supplied tyre matches the first brand it checks; it adds
        /// per-axle correction channels to the output.
        /// </summary>
        private bool MichelinCorrectionRequired { get; set; }

        private double OldDistance { get; set; }

        private double OldSpeed { get; set; }

        private double OldTime { get; set; }

        private int RearAxleTxPHIndex { get; set; }

        private TestStatus status = TestStatus.StartConditionMet;

        private uint TimeIntervalSeconds { get; set; }

        /// <summary>
        /// Per-period calculation entries, oldest first. Their StartUtcTime values drive pruning in
        /// InitialiseCurrentPeriod.
        /// </summary>
        private Queue<MovingAverageTxPhCalculationData> TxPhResults { get; set; }
        /// <summary>
        /// Tyres kept by the second brand check in Initialize; an empty array when none match.
        /// </summary>
        private Tyre[] BridgestoneTyres { get; set; }

        /// <summary>
        /// Stays -1 until InitialiseTest runs on the first sample.
        /// </summary>
        private int SpeedChannelIndex { get; set; } = -1;

        private int TimeChannelIndex { get; set; } = -1;

        private MelmevoChannel WeightChannel { get; set; }

        private int WeightChannelIndex { get; set; } = -1;

        private IWeightDistribution WeightDistribution { get; set; }

        #endregion Private Properties

        #region Private Fields

        /// <summary>
        /// Backing store for ResultFromEndOfLastAveragingPeriod, hidden from the debugger view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MovingAverageTxPhCalculationData? dd = null;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Only calculations made after this call get false in the helper's logging parameter.
        /// </summary>
        public void DisableLogging()
        {
            LogTxPhCalculationsPermission = false;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Pads the queues with blank entries for averaging periods that no sample closed, stepping
        /// requiredEndTime one period at a time until it reaches currentTime. A blank has a zero
        /// result and zero speeds and distances. It is stamped with its period end as start time
        /// and carries the last real period result. For example, with 10 s periods, a period ending
        /// at 10 and a sample at 35 enqueue blanks stamped 10, 20 and 30.
        /// </summary>
        private void FillInTheBlanks(double intervalEndTime, double intervalSeconds, double requiredEndTime, double currentTime, uint averagingPeriodSeconds, bool? isloadedAtStart)
        {
            // The correction flags given to blank entries depend only on whether cycle results
            // exist, not on a cycle distance as they do for real entries.
            bool IsMichelinRequired = MichelinCorrectionRequired && CycleResults != null && CycleResults.Count > 0;
            bool AreBridgestoneTyresRequired = CycleResults != null && CycleResults.Count > 0;
            while (requiredEndTime < currentTime)
            {
                TxPhResults.Enqueue(new MovingAverageTxPhCalculationData(
                    default(CycleTxPHResult), 0, 0, TxPHHelper.GetAmbientTemperature(AmbientTemperature, requiredEndTime, LogTxPhCalculationsPermission, TxPHHelper.AmbientTemperatureMovingAverageCalculationsFile), 0, requiredEndTime, WeightDistribution, isloadedAtStart, 0, 0, 0, 
                    IsMichelinRequired, AreBridgestoneTyresRequired ? BridgestoneTyres : new Tyre[0], LogTxPhCalculationsPermission, ResultFromEndOfLastAveragingPeriod));
                // A zero tuple is added only to a queue that already holds data. Until a first
                // loaded or empty period closes, that queue stays empty.
                if (LoadedData != null)
                {
                    if (LoadedData.Count > 0)
                    {
                        LoadedData.Enqueue(new Tuple<double, double, double>(0, 0, 0));
                    }
                    if (EmptyData.Count > 0)
                    {
                        EmptyData.Enqueue(new Tuple<double, double, double>(0, 0, 0));
                    }
                }
                requiredEndTime += averagingPeriodSeconds;
                // Crossing the interval end drops the oldest entry, so the window holds at most
                // one interval of periods. The local interval end then moves on by one averaging
                // period.
                if (requiredEndTime >= intervalEndTime)
                {
                    TxPhResults.Dequeue();
                    if (LoadedData != null)
                    {
                        if (LoadedData.Count > 0)
                        {
                            LoadedData.Dequeue();
                        }
                        if (EmptyData.Count > 0)
                        {
                            EmptyData.Dequeue();
                        }
                    }
                    intervalEndTime += averagingPeriodSeconds;
                }
            }
        }

        /// <summary>
        /// Feeds the sample at index into the averaging state and writes this sample's output
        /// channels. Call it in time order. It never reports that earlier samples were changed.
        /// </summary>
        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, out bool updatedPreviousSamples)
        {
            updatedPreviousSamples = false;
            bool FinalAveragePeriodOfInterval = false;
            bool NewAveragePeriod = false;
            // A null queue marks the first call. Channel indexes must be found before
            // GetSpeedAndDistance reads speed and time by index.
            if (TxPhResults == null)
            {
                InitialiseTest(data[index]);
                GetSpeedAndDistance(data[index], sampleRateHz);
                // With double.MaxValue and true, the interval starts at this period's start and
                // the first period gets the full averaging length.
                InitialiseCurrentPeriod(data[index], double.MaxValue, true);
            }
            else
            {
                GetSpeedAndDistance(data[index], sampleRateHz);
            }
            // Reset to zero each time a period opens.
            CurrentPeriodMaximumSpeed = Math.Max(CurrentPeriodMaximumSpeed, CurrentSpeed);
            // The day offset turns time of day into a continuous time, so a period that spans
            // midnight still closes.
            if ((CurrentTime + (DayCount * 86400)) >= CurrentPeriodEndTime)
            {
                // A gap of at least one whole period beyond the period end is padded before the
                // closing entry is queued.
                if ((CurrentTime + (DayCount * 86400) - AveragingPeriodSeconds) >= CurrentPeriodEndTime)
                {
                    FillInTheBlanks(IntervalEndTime, TimeIntervalSeconds, CurrentPeriodEndTime, CurrentTime + (DayCount * 86400), AveragingPeriodSeconds, CurrentPeriodIsLoadedAtStart);
                }
                NewAveragePeriod = true;
                // Distance for the period is the integrated distance since the period opened. It
                // includes this sample's step, because GetSpeedAndDistance already ran.
                TxPhResults.Enqueue(CalculateMovingAverageTxPHAtEndOfPeriod(CurrentPeriodAverageSpeed / CurrentPeriodAverageSpeedCount, CurrentDistance - CurrentPeriodStartDistance, CurrentPeriodStartTime, DayCount, CurrentPeriodIsLoadedAtStart));
                if (LoadedData != null)
                {
                    if (CurrentPeriodAverageSpeedLoadedCount > 0)
                    {
                        LoadedData.Enqueue(new Tuple<double, double, double>(
                            CurrentPeriodTimeLoaded,
                            (CurrentPeriodAverageSpeedLoaded / CurrentPeriodAverageSpeedLoadedCount),
                            CurrentPeriodDistanceLoaded));
                    }
                    if (CurrentPeriodAverageSpeedEmptyCount > 0)
                    {
                        EmptyData.Enqueue(new Tuple<double, double, double>(
                            CurrentPeriodTimeEmpty,
                            (CurrentPeriodAverageSpeedEmpty / CurrentPeriodAverageSpeedEmptyCount),
                            CurrentPeriodDistanceEmpty));
                    }
                }
                // Closing at or after the interval end makes this the interval's last period, and
                // the output is written for this sample only.
                if ((CurrentTime + (DayCount * 86400)) >= IntervalEndTime)
                {
                    FinalAveragePeriodOfInterval = true;
                }
            }

            // Runs for every sample, so each sample has the output channels, with NaN unless this
            // is the interval's last period.
            CalculateMovingAverageTxPH(data[index], FinalAveragePeriodOfInterval);

            if (NewAveragePeriod)
            {
                // The oldest entry is dropped only after the averages were taken, so the output
                // covers the full window.
                if (FinalAveragePeriodOfInterval)
                {
                    TxPhResults.Dequeue();
                    if (LoadedData != null)
                    {
                        if (LoadedData.Count != 0)
                        {
                            LoadedData.Dequeue();
                        }
                        if (EmptyData.Count != 0)
                        {
                            EmptyData.Dequeue();
                        }
                    }
                }
                // On a normal period change the old IntervalEndTime is passed, so the next period
                // is clipped to the interval end. After the last period, the interval is
                // recomputed from the oldest remaining entry.
                InitialiseCurrentPeriod(data[index], IntervalEndTime, FinalAveragePeriodOfInterval);
            }
            // The sample that closed a period contributes its speed to the new period, while its
            // distance and time step stayed with the closed one.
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

        /// <summary>
        /// Creates the queues and finds each channel index on the first sample. Any index that is
        /// not found stays -1.
        /// </summary>
        private void InitialiseTest(Sample sample)
        {
            DayCount = 0;
            // The capacity is the number of periods per interval, for example 14400 / 10 = 1440.
            TxPhResults = new Queue<MovingAverageTxPhCalculationData>((int)(TimeIntervalSeconds / AveragingPeriodSeconds));
            if (WeightChannel != null)
            {
                // If the weight channel is not on this sample, the loaded and empty queues stay
                // null. CurrentPeriodIsLoadedAtStart then falls back to the cycle results.
                WeightChannelIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(WeightChannel));
                if (WeightChannelIndex != -1)
                {
                    LoadedData = new Queue<Tuple<double, double, double>>((int)(TimeIntervalSeconds / AveragingPeriodSeconds));
                    EmptyData = new Queue<Tuple<double, double, double>>((int)(TimeIntervalSeconds / AveragingPeriodSeconds));
                }
            }
            SpeedChannelIndex = sample.StandardChannels.Channels.FindIndex(c => c.StandardChannel == VBoxChannel.Speed);
            TimeChannelIndex = sample.StandardChannels.Channels.FindIndex(c => c.StandardChannel == VBoxChannel.Time);
            FrontAxleTxPHIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(FrontAxleChannelName, 0)));
            RearAxleTxPHIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(RearAxleChannelName, 0)));
            if (WeightDistribution.ExtraAxles != null && WeightDistribution.ExtraAxles.Length != 0)
            {
                ExtraAxlesTxPHIndex = new int[WeightDistribution.ExtraAxles.Length];
                for (int i = 0; i < ExtraAxlesTxPHIndex.Length; i++)
                {
                    ExtraAxlesTxPHIndex[i] = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(string.Format(ExtraAxlesChannelName, i + 1), 0)));
                }
            }
        }

        private Action<(string channelName, double value)> AddAxleTxPHCallBack { get; set; }
        /// <summary>
        /// A supplied callback gets every value, and the sample's channels are then left unchanged.
        /// Otherwise an existing channel is overwritten by index, or a new channel is appended when
        /// the index is -1. Corrections always pass -1, so each call appends to that sample.
        /// </summary>
        private void AddAxleTxPHChannel(Sample sample, int axleTxPHIndex, string axleChannelName, double axleTxPH)
        {
            if (AddAxleTxPHCallBack != null)
            {
                AddAxleTxPHCallBack((axleChannelName, axleTxPH));
            }
            else
            {
                if (axleTxPHIndex == -1)
                {
                    sample.CanChannels.Channels.Add(new MelmevoChannel(axleChannelName, axleTxPH, ""));
                }
                else
                {
                    sample.CanChannels.Channels[axleTxPHIndex].Value = axleTxPH;
                }
            }
        }

        /// <summary>
        /// Builds the queued entry for a period that just closed. The period's average speed,
        /// distance and elapsed time are split into loaded and empty parts. TxPH is calculated with
        /// the ambient temperature at the period start, and the matching cycle's values are
        /// attached.
        /// </summary>
        private MovingAverageTxPhCalculationData CalculateMovingAverageTxPHAtEndOfPeriod(double averageSpeed, double distanceTravelled, double startUtcTime, int dayCount, bool? isLoadedAtStart)
        {
            // Elapsed time is the absolute current time minus the period start, for example 86400
            // + 5 − 86395 = 10 s across midnight.
            CycleCalculationData summaryData = new CycleCalculationData(averageSpeed, distanceTravelled, CurrentTime + (DayCount * 24 * 60 * 60) - startUtcTime);

            GetCycleSpeedsAndDistance(startUtcTime, dayCount, out double cycleDistance, out double cycleMaxSpeed, out double cycleAverageSpeed);

            // With the load state unknown, distance and time are split half and half, and both
            // halves get the full average speed. For example, 200 m over 10 s becomes 100 m over 5
            // s each.
            double loadedDistance = summaryData.DistanceTravelledMetres / 2;
            double emptyDistance = summaryData.DistanceTravelledMetres / 2;
            double loadedAverage = summaryData.AverageSpeedKmh;
            double emptyAverage = summaryData.AverageSpeedKmh;
            double loadedTime = summaryData.TimeSeconds / 2;
            double emptyTime = summaryData.TimeSeconds / 2;

            // Unless the user has specified that the system has WB.

            if (isLoadedAtStart != null)
            {
                // A known load state puts everything on one side: loaded at the start gives loaded
                // 200 m over 10 s and empty zeros.
                loadedDistance = isLoadedAtStart.Value ? (summaryData.DistanceTravelledMetres) : 0;
                emptyDistance = isLoadedAtStart.Value ? 0 : (summaryData.DistanceTravelledMetres);
                loadedAverage = isLoadedAtStart.Value ? (summaryData.AverageSpeedKmh) : 0;
                emptyAverage = isLoadedAtStart.Value ? 0 : (summaryData.AverageSpeedKmh);
                loadedTime = isLoadedAtStart.Value ? (summaryData.TimeSeconds) : 0;
                emptyTime = isLoadedAtStart.Value ? 0 : (summaryData.TimeSeconds);
            }

            CycleCalculationData loadedData = new CycleCalculationData(loadedAverage, loadedDistance, loadedTime);
            CycleCalculationData emptyData = new CycleCalculationData(emptyAverage, emptyDistance, emptyTime);

            double ambientTemperature = TxPHHelper.GetAmbientTemperature(AmbientTemperature, startUtcTime, LogTxPhCalculationsPermission, TxPHHelper.AmbientTemperatureMovingAverageCalculationsFile);
            CycleTxPHResult AverageResult = TxPHHelper.CalculateTxPh(summaryData, loadedData, emptyData, WeightDistribution, ambientTemperature);

            // Kept so that blank entries made later by FillInTheBlanks can carry the last real
            // result. Correction tyres and the correction flag apply only when a matching cycle
            // had nonzero distance.
            ResultFromEndOfLastAveragingPeriod = new MovingAverageTxPhCalculationData(
                AverageResult, 
                cycleAverageSpeed, 
                cycleMaxSpeed, 
                ambientTemperature,
                cycleDistance, 
                startUtcTime,
                WeightDistribution, 
                isLoadedAtStart, 
                averageSpeed, 
                distanceTravelled, 
                summaryData.TimeSeconds, 
                (MichelinCorrectionRequired && cycleDistance != 0),
                (cycleDistance != 0? BridgestoneTyres : new Tyre[0]), 
                LogTxPhCalculationsPermission, null);
            return ResultFromEndOfLastAveragingPeriod.Value;
        }

        /// <summary>
        /// At the interval's last period, writes each axle's time-weighted TxPH averaged over all
        /// queued entries, blanks included. Correction values are written only when cycle results
        /// exist. On every other sample the same channels get NaN.
        /// </summary>
        private void CalculateMovingAverageTxPH(Sample sample, bool endOfAveragingInterval)
        {
            int extraAxlesCount = WeightDistribution.ExtraAxles == null ? 0 : WeightDistribution.ExtraAxles.Length;
            if (endOfAveragingInterval)
            {
                AddAxleTxPHChannel(sample, FrontAxleTxPHIndex, FrontAxleChannelName, TxPhResults.Average(i => i.TxpH.FrontAxle.TimeWeighted));
                AddAxleTxPHChannel(sample, RearAxleTxPHIndex, RearAxleChannelName, TxPhResults.Average(i => i.TxpH.RearAxle.TimeWeighted));
                for (int j = 0; j < extraAxlesCount; j++)
                {
                    AddAxleTxPHChannel(sample, ExtraAxlesTxPHIndex[j], $"{ExtraAxlesChannelName}_{j + 1}", TxPhResults.Average(i => i.TxpH.ExtraAxles[j].TimeWeighted));
                }
                if (CycleResults != null && CycleResults.Count > 0)
                {
                    if (MichelinCorrectionRequired)
                    {
                        // Correction arrays are indexed with front at 0, rear at 1 and extra axle
                        // j at j + 2.
                        AddAxleTxPHChannel(sample, -1, "Michelin" + FrontAxleChannelName, TxPhResults.Average(i => i.MichelinCorrections[0]));
                        AddAxleTxPHChannel(sample, -1, "Michelin" + RearAxleChannelName, TxPhResults.Average(i => i.MichelinCorrections[1]));
                        for (int j = 0; j < extraAxlesCount; j++)
                        {
                            AddAxleTxPHChannel(sample, -1, $"Michelin{ExtraAxlesChannelName}_{j + 1}", TxPhResults.Average(i => i.MichelinCorrections[j + 2]));
                        }
                    }
                    // Tyre corrections are taken from the oldest queued entry only, not averaged.
                    for (int j = 0; j < BridgestoneTyres.Length; j++)
                    {
                        AddAxleTxPHChannel(sample, -1, BridgestoneTyres[j].CustomLabel, TxPhResults.First().BridgestoneCorrections[j]);
                    }
                }
            }
            else
            {
                // On this path the correction channels are written whether or not cycle results
                // exist.
                AddAxleTxPHChannel(sample, FrontAxleTxPHIndex, FrontAxleChannelName, double.NaN);
                AddAxleTxPHChannel(sample, RearAxleTxPHIndex, RearAxleChannelName, double.NaN);
                for (int j = 0; j < extraAxlesCount; j++)
                {
                    AddAxleTxPHChannel(sample, ExtraAxlesTxPHIndex[j], $"{ExtraAxlesChannelName}_{j + 1}", double.NaN);
                }
                if (MichelinCorrectionRequired)
                {
                    AddAxleTxPHChannel(sample, -1, "Michelin" + FrontAxleChannelName, double.NaN);
                    AddAxleTxPHChannel(sample, -1, "Michelin" + RearAxleChannelName, double.NaN);
                    for (int j = 0; j < extraAxlesCount; j++)
                    {
                        AddAxleTxPHChannel(sample, -1, $"Michelin{ExtraAxlesChannelName}_{j + 1}", double.NaN);
                    }
                }
                for (int j = 0; j < BridgestoneTyres.Length; j++)
                {
                    AddAxleTxPHChannel(sample, -1, BridgestoneTyres[j].CustomLabel, double.NaN);
                }
            }
        }

        /// <summary>
        /// Picks the cycle that applies to startTime: the last cycle, in list order, whose absolute
        /// start is at or before it. The loop stops at the first later cycle, so the list is
        /// expected in start-time order. With no cycles, all three outputs are zero.
        /// </summary>
        private void GetCycleSpeedsAndDistance(double startTime, int dayCount, out double cycleDistance, out double cycleMaxSpeed, out double cycleAverageSpeed)
        {
            if (CycleResults == null || CycleResults.Count == 0)
            {
                cycleMaxSpeed = 0;
                cycleAverageSpeed = 0;
                cycleDistance = 0;
            }
            else
            {
                // If no cycle has started yet, the first cycle's values are used anyway.
                cycleDistance = (double)CycleResults[0].DistanceTravelledLoaded + (double)CycleResults[0].DistanceTravelledEmpty;
                cycleMaxSpeed = (double)CycleResults[0].MaximumCycleSpeedKmh;
                cycleAverageSpeed = (double)CycleResults[0].AverageSpeedKmh;
                foreach (CycleResult cr in CycleResults)
                {
                    if ((double)cr.StartTime + (cr.DayCount * 24 * 60 * 60) <= startTime)
                    {
                        cycleDistance = (double)cr.DistanceTravelledLoaded + (double)cr.DistanceTravelledEmpty;
                        cycleMaxSpeed = (double)cr.MaximumCycleSpeedKmh;
                        cycleAverageSpeed = (double)cr.AverageSpeedKmh;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the current speed, time and distance into the Old values, reads new ones, and
        /// integrates distance with TestSetup.GetDistance. It then adds the step to the loaded or
        /// empty totals of the open period.
        /// </summary>
        private void GetSpeedAndDistance(Sample sample, double sampleRateHz)
        {
            OldSpeed = CurrentSpeed;
            CurrentSpeed = sample.StandardChannels.Channels[SpeedChannelIndex].Value;
            OldTime = CurrentTime;
            CurrentTime = sample.StandardChannels.Channels[TimeChannelIndex].Value;
            // A missing day channel gives day 0. The value is cast to int, so any fraction is
            // dropped.
            DayCount = (int?)sample.CanChannels?.Channels?.Find(c => c.Name == ChannelNames.DayChannelName)?.Value ?? 0;
            OldDistance = CurrentDistance;
            // A NaN previous speed is replaced by the current speed. A NaN previous time is taken
            // as one sample interval earlier, for example 0.1 s at 10 Hz.
            CurrentDistance = TestSetup.GetDistance(
                CurrentDistance,
                (SpeedKilometresPerHour)CurrentSpeed,
                (SpeedKilometresPerHour)(double.IsNaN(OldSpeed) ? CurrentSpeed : OldSpeed),
                CurrentTime,
                double.IsNaN(OldTime) ? CurrentTime - (1 / sampleRateHz) : OldTime);
            // The time step added here is the raw time-of-day difference, without the day offset.
            if (WeightChannel != null)
            {
                if (IsLoaded(sample))
                {
                    CurrentPeriodDistanceLoaded += (CurrentDistance - OldDistance);
                    CurrentPeriodTimeLoaded += (CurrentTime - OldTime);
                }
                else
                {
                    CurrentPeriodDistanceEmpty += (CurrentDistance - OldDistance);
                    CurrentPeriodTimeEmpty += (CurrentTime - OldTime);
                }
            }
        }

        /// <summary>
        /// Checks the interval against the period and copies the cycle results. It fills in a
        /// default weight distribution and ambient temperature profile when none is given, sorts
        /// the tyres into the correction flag and the kept-tyre array, and clears the log files
        /// when logging is allowed.
        /// </summary>
        private void Initialize(
            IWeightDistribution weightDistribution, IList<CycleResult> results, 
            uint timeIntervalSeconds = 14400, uint averagingPeriodSeconds = 10,  IAmbientTemperature ambientTemperature = null, 
            List<Tyre> tyres = null, MelmevoChannel weightChannel = null)
        {
            // The interval must hold a whole number of periods, at least two: 14400 / 10 passes,
            // 14400 / 7 and 10 / 10 throw.
            if (averagingPeriodSeconds >= timeIntervalSeconds)
            {
                throw new ArgumentException("Averaging period must be less than time interval.");
            }
            if ((timeIntervalSeconds % averagingPeriodSeconds) != 0)
            {
                throw new ArgumentException(" Time interval must be divisable by averaging period.");
            }
            // A private copy, so later changes to the caller's list do not affect the lookups.
            CycleResults = new List<CycleResult>(results);
            TimeIntervalSeconds = timeIntervalSeconds;
            AveragingPeriodSeconds = averagingPeriodSeconds;
            WeightDistribution = weightDistribution ?? new WeightDistribution(
                emptyWeightTonnage: 240,       // User configurable.
                loadedWeightTonnage: 600,      // User configurable.
                frontAxle: new DefaultFrontAxle(),
                rearAxle: new DefaultRearAxle(),
                extraAxles: new IAxle[0]);
            AmbientTemperature = ambientTemperature ?? new AmbientTemperature(
                startOfDayShiftSecondsSinceMidnight: 25200, 
                dayShiftMaximumAmbientTemperatureDegreesC: 38, 
                dayShiftAmbientTemperatureDegreesC: 38, 
                dayShiftAverageTemperatureDegreesC: 38, 
                startOfNightShiftSecondsSinceMidnight: 68400, 
                nightShiftMaximumAmbientTemperatureDegreesC: 20, 
                nightShiftAmbientTemperatureDegreesC: 20, 
                nightShiftAverageTemperatureDegreesC: 20);
            FrontAxleChannelName = Resources.MovingAverageFrontAxleTxPH;
            RearAxleChannelName = Resources.MovingAverageRearAxleTxPH;
            WeightChannel = weightChannel;
            // Left unset with no extra axles, because then no extra-axle channels are looked up or
            // written.
            if (WeightDistribution.ExtraAxles != null && WeightDistribution.ExtraAxles.Length != 0)
            {
                ExtraAxlesChannelName = Resources.MovingAverageExtraAxleTxPH;
            }
            if (tyres == null || tyres.Count == 0)
            {
                MichelinCorrectionRequired = false;
                BridgestoneTyres = new Tyre[0];
            }
            else
            {
                List<Tyre> outTyres = new List<Tyre>();
                // Brands are compared case-insensitively. A tyre that matches the first name only
                // sets the flag and is not kept, and tyres that match neither are ignored.
                foreach (var tyre in tyres)
                {
                    if (string.Equals(tyre.Brand, "Michelin", StringComparison.OrdinalIgnoreCase))
                    {
                        MichelinCorrectionRequired = true;
                    }
                    else
                    {
                        if (string.Equals(tyre.Brand, "Bridgestone", StringComparison.OrdinalIgnoreCase))
                        {
                            outTyres.Add(tyre);
                        }
                    }
                }
                BridgestoneTyres = outTyres.ToArray();
            }
            if (LogTxPhCalculationsPermission)
            {
                TxPHHelper.DeleteExistingFile(TxPHHelper.BridgestoneMovingAverageCorrectionsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.MichelinMovingAverageCorrectionsFile);
                TxPHHelper.DeleteExistingFile(TxPHHelper.AmbientTemperatureMovingAverageCalculationsFile);
            }
        }

        /// <summary>
        /// Opens a new averaging period at the current absolute time, but not before the first
        /// cycle starts. When setStartEndIntervalTimes is true, it first drops entries that fell
        /// out of the window and sets a new interval. It then sets the period end, clears every
        /// accumulator, and decides the load state at the start.
        /// </summary>
        private void InitialiseCurrentPeriod(Sample currentSample, double intervalEndTime, bool setStartEndIntervalTimes)
        {
            CurrentPeriodStartTime = CurrentTime + (DayCount * 24 * 60 * 60);
            if (CycleResults != null && CycleResults.Count > 0)
            {
                CurrentPeriodStartTime = Math.Max(
                    CurrentPeriodStartTime, 
                    (double)CycleResults[0].StartTime + (CycleResults[0].DayCount * 24 * 60 * 60));
            }
            if (setStartEndIntervalTimes)
            {
                // Entries are dropped while their start plus the interval is at or before now. For
                // example, with a 14400 s interval at time 14400, an entry that started at 0 goes
                // and one that started at 10 stays.
                while (TxPhResults.Count > 0)
                {
                    if ((CurrentTime + (DayCount * 24 * 60 * 60)) >= (TxPhResults.Peek().StartUtcTime + TimeIntervalSeconds))
                    {
                        TxPhResults.Dequeue();
                        if (LoadedData != null)
                        {
                            if (LoadedData.Count > 0)
                            {
                                LoadedData.Dequeue();
                            }
                            if (EmptyData.Count > 0)
                            {
                                EmptyData.Dequeue();
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // The new interval starts at the oldest remaining entry, so the window slides by
                // whole periods.
                IntervalStartTime = TxPhResults.Count > 0 ? TxPhResults.Peek().StartUtcTime : CurrentPeriodStartTime;
                IntervalEndTime = IntervalStartTime + TimeIntervalSeconds;
                intervalEndTime = IntervalEndTime;
            }
            // The period is clipped to the interval end. With a 10 s period starting at 14395 and
            // an interval end of 14400, it ends at 14400.
            CurrentPeriodEndTime = Math.Min(CurrentPeriodStartTime + AveragingPeriodSeconds, intervalEndTime);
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
            // The weight reading on this sample decides when the weight channel was found.
            // Otherwise the last cycle started by the period start decides: loaded if the period
            // starts before that cycle's dump time.
            if (WeightChannelIndex != -1)
            {
                CurrentPeriodIsLoadedAtStart = IsLoaded(currentSample);
            }
            else
            {
                CurrentPeriodIsLoadedAtStart = null;
                if (CycleResults != null && CycleResults.Count > 0)
                {
                    foreach (CycleResult cr in CycleResults.Where(r => CurrentPeriodStartTime >= ((double)r.StartTime + (r.DayCount * 24 * 60 * 60))))
                    {
                        CurrentPeriodIsLoadedAtStart = CurrentPeriodStartTime < ((double)cr.DumpTime + (cr.DumpDayCount * 24 * 60 * 60));
                    }
                }
                else
                {
                    CurrentPeriodIsLoadedAtStart = null;
                }
            }
        }

        /// <summary>
        /// Finds the weight channel by name the first time it is needed. It throws when the channel
        /// is absent, so callers reach it only when a weight channel was given.
        /// </summary>
        private bool IsLoaded(Sample sample)
        {
            if (WeightChannelIndex == -1)
            {
                WeightChannelIndex = sample.CanChannels.Channels.FindIndex(c => c.Name == WeightChannel.Name);
                if (WeightChannelIndex == -1)
                {
                    throw new ArgumentNullException("Cannot check IsLoaded without valid weight channel.");
                }
            }
            if (sample.CanChannels.Channels.Count < WeightChannelIndex)
            {
                throw new ArgumentNullException("Sample does not contain weight channel.");
            }
            // Loaded means more than 10 % above the empty weight; the default 240 t empty weight
            // gives a threshold of 264.
            return (sample.CanChannels.Channels[WeightChannelIndex].Value > (WeightDistribution.EmptyWeightTonne * 1.1));
        }

        /// <summary>
        /// Null until the first period closes; after that, the entry from the most recent closed
        /// period.
        /// </summary>
        private MovingAverageTxPhCalculationData? ResultFromEndOfLastAveragingPeriod
        {
            get => dd;
            set => dd = value;
        }
#endregion Private Methods
    }
}
