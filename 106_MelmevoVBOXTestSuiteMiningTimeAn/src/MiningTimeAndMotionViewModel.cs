namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.LapTiming;
    using Melmevo.TestConditions;
    using Melmevo.TestConditions.Mining;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.MiningTimeAndMotion.Properties;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;
    using Melmevo.WPF.Controls;

    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAV")]
    public class MiningTimeAndMotionViewModel : MultipleRunsTestViewModel<MiningTimeAndMotionTestResult, MiningTimeAndMotionLineResult>
    {
        public const string CycleColumnKey = "Column_Cycle";

        public const string DepartDumpColumnKey = "Column_DepartDump";

        public const string QueueTimeColumnKey = "Column_QueueTime";

        public const string LoadStartColumnKey = "Column_LoadStart";

        public const string QueueCountColumnKey = "Column_QueueCount";

        public const string DurationColumnKey = "Column_Duration";

        public const string QueueIfColumnKey = "QueueIf";

        internal Dictionary<double, List<MelmevoChannel>> PostProcessQueueData;

        private const string QueuingChannelName = "Queuing";

        public override string Title => Resources.Plugin_Title;

        public override string Description => Resources.Plugin_Description;
        
        public override Category PluginCategory => Category.Mining;

        public override bool Beta => true;

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void PluginLoaded()
        {
            base.PluginLoaded();
            base.ImportAreas();
        }
#endif

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        /// <summary>
        /// The report header uses the first session's data only.
        /// </summary>
        protected override ReportHeaderBase FetchReportHeader() => new MiningTimeAndMotionReportHeader(this.GetSessionDataList<MiningTimeAndMotionSessionData>().First().Value, () => Resources.Report_Title, this.MySetting as MiningTimeAndMotionSettings);
#endif

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override IEnumerable<ReportDataBase> GetReportDataSet(Type reportDataBaseType, ReportHeaderBase header)
        {
            if (reportDataBaseType != typeof(MiningTimeAndMotionReportData))
            {
                return base.GetReportDataSet(reportDataBaseType, header);
            }

            var reportData = new List<MiningTimeAndMotionReportData>();
            foreach (var result in this.SelectedGridArea.Results.Where(r => !r.IsAggregateRow && r.IsSelected))
            {
                foreach (var speedInfo in result.SpeedLimitValues)
                {
                    var dataItem = new MiningTimeAndMotionReportData(header)
                    {
                        Run = result.Run.ToString(),
                        Cycle = result.Cycle,
                        Duration = (double)result.Duration,
                        QueueDuration = (double)result.QueueTime,
                        MaximumSpeed = (double)result.MaximumSpeed,
                        Speed = Convert.ToDouble(speedInfo.Key.Replace(QueueIfColumnKey, string.Empty)),
                        Time = speedInfo.Value,
                        Waiting = speedInfo.Value < 0 ? 1 : 0
                    };

                    reportData.Add(dataItem);
                }
            }

            return reportData;
        }
#endif

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override List<ITestSetup> AllTestSetups(SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            var testSetups = new List<ITestSetup>();
            var settings = this.MySetting as MiningTimeAndMotionSettings;
            if (settings?.Areas != null)
            {
                var sites = new Dictionary<string, List<Site>>
                                {
                                    { "Break", new List<Site>() }, 
                                    { "Dump", new List<Site>() }, 
                                    { "Load", new List<Site>() }
                                };

                settings.Areas.ForEach(a =>
                    {
                        // CategoryKey must be Break, Dump or Load; any other key throws
                        // KeyNotFoundException from the dictionary indexer.
                        sites[a.CategoryKey].Add(
                            new Site(
                                a.CoOrds.Select(s => new System.Windows.Point(s.East, s.North)).ToArray(),
                                a.Caption));
                    });
                
                // Site GeoCentric from Reference Point
                if (sites["Load"].Any() && sites["Dump"].Any())
                {
                    // The geodetic reference comes from the first area that is not a Break area.
                    // Both load and dump areas exist at this point, so one is found.
                    var referenceArea = settings.Areas.Find(a => !string.Equals(a.CategoryKey, "Break"));
                    var geo = referenceArea.Reference;
                    // Degrees are multiplied by 60 to pass the base point in minutes.
                    BasePoint.Calculate((AngleConstants.ConvertToDefaultAngleUnit(geo.Latitude, AngleUnit.Degrees)) * 60, (AngleConstants.ConvertToDefaultAngleUnit(geo.Longitude, AngleUnit.Degrees) * 60));
                    var txPHOrigin = geo.ToEcef2();
                    
                    var loadArea = new SiteList(sites["Load"].Cast<IRegion>().ToArray());

                    var dumpArea = new SiteList(sites["Dump"].Cast<IRegion>().ToArray());
                    // Break areas are optional; null is passed when none are defined.
                    SiteList breakArea = sites["Break"].Any() ? new SiteList(sites["Break"].Cast<IRegion>().ToArray()) : null;

                    var weightDistribution = new WeightDistribution(
                        0,
                        0,
                        new DefaultFrontAxle(),
                        new DefaultRearAxle(),
                        Array.Empty<IAxle>());

                    var ambientTemp = new AmbientTemperature(
                        7 * 3600,
                        38.0,
                        38.0,
                        38.0,
                        19 * 3600,
                        20.0,
                        20.0,
                        20.0);

                    var timerConfig = new TxPHDefaultTimerConfiguration(
                        (uint)(settings.MinimumDumpTime ?? 0.0) * 1000,
                        (uint)(settings.MinimumLoadTime ?? 0.0) * 1000,
                        5);
                    
                    var minSpeedConfig = new TxPHDefaultMinimumSpeedConfiguration(settings.MinimumDumpSpeed ?? 0.0, settings.MinimumLoadSpeed ?? 0.0, 5);

                    var testSetup = new TxPHGetCycles(txPHOrigin, loadArea, dumpArea, breakArea, weightDistribution, ambientTemp, timerConfig, minSpeedConfig);
                    testSetups.Add(testSetup);
                }
            }

            return testSetups;
        }
#endif

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                if (!(this.MySetting is MiningTimeAndMotionSettings settings) || !(settings.SpeedLimits is IEnumerable<SpeedInfo> speedLimits))
                {
                    yield break;
                }

                // Duplicate speed limits produce a single column. The same ordering is used in
                // TestRunCompleted, so the keys match.
                foreach (var speedInfo in speedLimits.OrderByDescending(x => x.Speed).Distinct())
                {
                    var key = new ResourceMapper(typeof(Resources), "Column_QueueCaption", speedInfo.Speed.ToString("0"));
                    // The speed is padded to three digits, so 8 becomes QueueIf008.
                    // GetReportDataSet strips QueueIfColumnKey from this key to parse the speed
                    // back.
                    var propertyName = $"{QueueIfColumnKey}{speedInfo.Speed:000}";

                    yield return new TestConfigBasedColumnInfo(
                        propertyName,
                        ParameterUnitType.Time,
                        new ResultColumnAttribute(100 - Math.Floor(speedInfo.Speed)),
                        key,
                        isSortable: true,
                        isReadOnly: false);

                }
            }
        }

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunCompleted(string testSetupId, MiningTimeAndMotionTestResult testRunToBePopulated)
        {
            var settings = this.MySetting as MiningTimeAndMotionSettings;
            var sessionData = this.SelectedGridArea.SessionData as MiningTimeAndMotionSessionData;

            var loadAreaApproachSpeed = settings?.LoadAreaApproachSpeed ?? 8.0;
            // Converts km/h to metres per second; 8 km/h gives about 2.22.
            var loadAreaApproachSpeedKmPerSecond = (loadAreaApproachSpeed * 1000) / 3600;

            if (!(settings?.SpeedLimits is IEnumerable<SpeedInfo> speedLimits) || !speedLimits.Any())
            {
                return;
            }

            var speedLimitChecks = new List<SpeedItem>(speedLimits
                .OrderByDescending(x => x.Speed)
                .Distinct()
                .Select(x => new SpeedItem(
                    $"{QueueIfColumnKey}{x.Speed:000}",
                    x.Speed)));

            // The log rate serves as the time tolerance when matching the dump departure sample.
            var epsilon = this.LogRate ?? 0.1;

            var allSamples = testRunToBePopulated.GetSamplesInTestRange();
            // Matches the arrival time exactly, with no tolerance, unlike the departure match
            // below.
            var loadAreaEntered = allSamples.Find(s =>
                                                      Maths.Compare(
                                                          s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.LocalTimeSeconds).Value,
                                                          testRunToBePopulated.ArriveLoad.ToUtc()) == ValueIs.Equals);
            // The list starts at the load-area arrival sample and then drops samples still at or
            // above the approach speed. It therefore begins at the first sample below the approach
            // speed.
            var remainingSamples = allSamples
                                    .SkipWhile(s => s != loadAreaEntered)
                                    .SkipWhile(s => s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value >= loadAreaApproachSpeed)
                                    .ToList();
            // A run with no sample below the approach speed after load arrival gets no queue
            // figures.
            if (!remainingSamples.Any())
            {
                return;
            }

            Sample waitStart = null;
            Sample waitEnd = null;

            var queueCount = 0;
            // Each QueueEvent call resumes from the previous waitEnd. waitStart keeps the last
            // non-null stop start, so after the loop "end" marks where the final stop began. The
            // loop ends once no further move-off sample is found.
            do
            {
                QueueEvent(remainingSamples, settings.MinimumLoadSpeed ?? 5.0, out var queueEventStart, ref waitEnd);
                if (null != queueEventStart)
                {
                    waitStart = queueEventStart;
                }

                // Only stops lasting longer than MinimumLoadTime (20 s by default) count as a
                // queue event; shorter halts are walked past without being counted.
                if (null != waitEnd && ((double)waitEnd.GetUtcTimeIncludingDay().Value - (double)queueEventStart.GetUtcTimeIncludingDay().Value) > (settings.MinimumLoadTime ?? 20)) // Handle very short queues
                {
                    queueCount++;
                }
            }
            while (waitEnd != null);

            // Stored before the early return below, so the count is kept even when no stop start
            // was found.
            testRunToBePopulated.QueueCount = queueCount;

            var start = remainingSamples.First();
            var end = waitStart;
            if (end == null)
            {
                return;
            }

            // Every sample before the final stop is flagged Queuing = 1, keyed by UTC time
            // including day. A later run with the same epoch overwrites the entry.
            remainingSamples
                .TakeWhile(s => s != end)
                .ToList()
                .ForEach(s =>
                    {
                        var queuingChannel = new List<MelmevoChannel>
                                                                                     {
                                                                                         new MelmevoChannel(QueuingChannelName, 1.0)
                                                                                     };
                        var epoch = (double)(s.GetUtcTimeIncludingDay() ?? (TimeSeconds)0d);
                        if (!this.PostProcessQueueData.ContainsKey(epoch))
                        {
                            this.PostProcessQueueData.Add(
                                epoch,
                                queuingChannel);
                        }
                        else
                        {
                            this.PostProcessQueueData[epoch] = queuingChannel;
                        }
                    });

            testRunToBePopulated.LoadStart = new NegatingTimeSeconds(
                end.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.LocalTimeSeconds).Value,
                sessionData?.TimeZoneOffSetInSeconds,
                NegatingTimeSeconds.ClockType.TwentyFour);

            // NoQueueTime is the time to cover the approach distance at the approach speed, plus
            // the real time spent above that speed. QueueTime is what remains of the elapsed time.
            // For example, 120 s and 200 m with no samples over 8 km/h gives 200 / 2.22 = 90 s of
            // travel and 30 s of queue.
            var durationTotal = (double)end.GetUtcTimeIncludingDay().Value - (double)start.GetUtcTimeIncludingDay().Value;
            var distanceTotal = end.CalculatedChannels.Channels.Find(c => c.Name == "Distance").Value - start.CalculatedChannels.Channels.Find(c => c.Name == "Distance").Value;
            var distanceTime = this.CalculateDistanceTime(remainingSamples.GetRange(0, remainingSamples.IndexOf(end)), loadAreaApproachSpeed);
            distanceTotal -= distanceTime.Distance;
            testRunToBePopulated.NoQueueTime = (TimeAlwaysInMinutes)(distanceTotal / loadAreaApproachSpeedKmPerSecond + distanceTime.Duration);
            testRunToBePopulated.QueueTime = (TimeAlwaysInMinutes)(durationTotal - (double)testRunToBePopulated.NoQueueTime);

            var departDumpSample = allSamples
                                    .Find(s =>
                                          Maths.Compare(
                                              s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.LocalTimeSeconds).Value,
                                              testRunToBePopulated.DepartDump.ToUtc(),
                                              epsilon) == ValueIs.Equals);
            // The top speed covers only the stretch from dump departure up to the start of the
            // final stop.
            testRunToBePopulated.MaximumSpeed = (SpeedKilometresPerHour)allSamples
                .SkipWhile(s => s != departDumpSample)
                .TakeWhile(s => s != end)
                .Max(s => s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value);

            // These are the samples from dump departure up to the first slow sample after load
            // arrival, and they feed the per-speed-limit checks.
            var afterDumpSamples = allSamples.SkipWhile(s => s != departDumpSample).TakeWhile(s => s != start).ToList();
            testRunToBePopulated.Duration = (NegatingTimeSeconds)((double)end.GetUtcTimeIncludingDay().Value - (double)departDumpSample.GetUtcTimeIncludingDay().Value);

            foreach (var speedInfo in speedLimitChecks)
            {
                var distTime = this.CalculateDistanceTime(afterDumpSamples, speedInfo.Speed);

                // Adjusts the queue time by the extra time the over-limit driving since dump
                // departure would have taken at this speed limit.
                speedInfo.Value = (double)testRunToBePopulated.QueueTime - (distTime.Correction - distTime.Duration);
            }

            testRunToBePopulated.SpeedLimitValues = speedLimitChecks.Select(x => new KeyValuePair<string, double>(x.Key, x.Value)).ToList();
        }
#endif

        public void FindRunsToExcludeFromReport()
        {
            const double deviationMultiplier = 1;
            var setting = this.MySetting as MiningTimeAndMotionSettings;
            var deviation = setting?.ReportStandardDeviation ?? deviationMultiplier;
            foreach (var cycle in this.SelectedGridArea.Results.Where(r => !r.IsAggregateRow)
                .ToList().GroupBy(s => s.Cycle))
            {
                // Uses the population standard deviation scaled by ReportStandardDeviation (1 by
                // default). Rows within mean ± sigma are passed. For example, durations 100, 120
                // and 140 give a mean of 120 and sigma ≈ 16.3, so only the 120 row passes.
                double mean = cycle.Sum(r => (double)r.Duration) / cycle.Count();
                double sigma = Math.Sqrt(cycle.Sum(r => Math.Pow((double)r.Duration - mean, 2)) / cycle.Count())
                               * deviation;
                foreach (var result in cycle)
                {
                    result.MarkAsPassed(Math.Abs((double)result.Duration - mean) <= sigma);
                }
            }
        }

        protected override OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode => OfflineTestRunsCheckingMode.All;

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SessionInitiated(PluginLevelSessionInfo session)
        {
            base.SessionInitiated(session);
            // Queue flags are cleared for each new session so epochs from a previous session are
            // not reused.
            this.PostProcessQueueData = new Dictionary<double, List<MelmevoChannel>>();
        }
#endif

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SessionLoaded()
        {
            // Runs before base.SessionLoaded so pass marks are set before the base processing.
            this.FindRunsToExcludeFromReport();
            base.SessionLoaded();

            var setting = this.MySetting as MiningTimeAndMotionSettings;
            var minimumReportGroupSize = setting?.MinimumReportGroupSize ?? 2.0;

            // Cycle groups with fewer rows than MinimumReportGroupSize (2 by default) are
            // deselected and so left out of the report.
            IEnumerable<MiningTimeAndMotionTestResult> falseRows = this.SelectedGridArea.Results
                .Where(r => !r.IsAggregateRow)
                .GroupBy(s => s.Cycle)
                .Where(g => g.Count() < minimumReportGroupSize)
                .SelectMany(g => g);
            foreach (MiningTimeAndMotionTestResult falseRow in falseRows)
            {
                falseRow.IsSelected = false;
            }
        }
#endif

        /// <summary>
        /// queueStart is the first sample at or below the minimum GPS speed, searched from queueEnd
        /// when one is given. queueEnd is the first sample after that whose speed reaches
        /// minimumSpeed. Either comes back null when no such sample exists.
        /// </summary>
        private static void QueueEvent(List<Sample> samples, double minimumSpeed, out Sample queueStart, ref Sample queueEnd)
        {
            if (queueEnd != null)
            {
                var toFind = queueEnd;
                samples =
                    samples
                    .SkipWhile(s => s != toFind)
                    .ToList();
            }

            List<Sample> remainingSamples = samples
                .SkipWhile(s => Maths.Compare(s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value, (double)SpeedConstants.MinimumGpsSpeedKilometresPerHour) == ValueIs.GreaterThan)
                .ToList();
            queueStart = remainingSamples
                .FirstOrDefault();
            queueEnd = remainingSamples
                .SkipWhile(s => Maths.Compare(s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value, minimumSpeed) == ValueIs.LessThan)
                .ToList()
                .FirstOrDefault();
        }

        /// <summary>
        /// Each sample above the limit adds speed / 3.6 / rate metres, and Duration is the count of
        /// those samples divided by the rate. Correction is the time those metres would take at the
        /// limit. For example, at 10 Hz one 36 km/h sample adds 1 m and 0.1 s, and with an 18 km/h
        /// limit the correction is 0.2 s.
        /// </summary>
        private DistanceTime CalculateDistanceTime(List<Sample> samples, double speedLimit)
        {
            var sampleRate = this.LogRate ?? 1.0;

            var metres = 0.0;
            var seconds = 0.0;
            var correction = 0.0;
            var overSpeed = samples.Where(s => s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value > speedLimit).ToList();
            if (overSpeed.Any())
            {
                metres =
                    overSpeed.Sum(
                        s =>
                        s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value * 1000 / (3600 * sampleRate));
                seconds = (double)overSpeed.Count / sampleRate;
                correction = metres / (speedLimit * 1000) * 3600;
            }

            return new DistanceTime(metres, seconds, correction);
        }

        private class DistanceTime
        {
            public double Distance { get; }

            public double Duration { get; }

            public double Correction { get; }

            public DistanceTime(double metres, double seconds, double correction)
            {
                this.Distance = metres;
                this.Duration = seconds;
                this.Correction = correction;
            }
        }

        private class SpeedItem
        {
            public string Key { get; }

            public double Speed { get; }

            public double Value { get; set; }

            public SpeedItem(string key, double speed)
            {
                this.Key = key;
                this.Speed = speed;
                this.Value = 0.0;
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                yield return new PluginDefinedChannel(
                    new MelmevoChannel(QueuingChannelName, 0.0),
                    null,
                    false,
                    false,
                    true);
            }
        }

        // A hook of the earlier view-model generation: MiningTimeAndMotionService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override IEnumerable<Sample> AddTestResultBasedChannelsAfterSessionLoad(IEnumerable<Sample> samples)
        {
            if (samples == null || !samples.Any())
            {
                yield return null;
            }

            foreach (var sample in samples)
            {
                // Samples without a UTC time are looked up under epoch 0.
                if (this.PostProcessQueueData.TryGetValue((double)(sample.GetUtcTimeIncludingDay() ?? (TimeSeconds)0d), out var secs))
                {
                    // Copies the queue flag into the Queuing channel declared in
                    // ChannelsComputedByPlugin. Samples with no entry keep their default of 0.
                    sample.CanChannels.Channels.Find(c => string.Equals(c.Name, QueuingChannelName)).Value =
                        secs.Find(c => string.Equals(c.Name, QueuingChannelName)).Value;
                }
                yield return sample;
            }
        }
#endif
    }
}
