/*
 * Turns mining haul logs into per-cycle queue measurements and report rows. AllTestSetups builds
 * the cycle-detection test from the configured Load, Dump and Break areas. As each run completes,
 * TestRunCompleted measures queuing at the load area, stores a queue value for each speed limit,
 * and records the UTC times of queuing samples in the plugin's PostProcessQueueData, which
 * OnSessionScanInitiated resets for each scan. OnRecordsReceivedForSecondIteration reads that
 * dictionary to stamp a Queuing channel onto matching records. At scan end, runs are passed or
 * failed by how their durations spread within each cycle, small cycles are deselected, and
 * GetReportDataSet emits rows only for selected runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.LapTiming;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Mining;
using Melmevo.VBOXTestSuite.MiningTimeAndMotion.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    /// <summary>
    /// Hooks the mining calculations into the base test service through overrides; the service has
    /// no fields, so all per-scan state lives on the view model.
    /// </summary>
    public class MiningTimeAndMotionService : TestServiceBase<MiningTimeAndMotionViewModel, MiningTimeAndMotionTestResult, MiningTimeAndMotionLineResult>
    {
        /// <summary>
        /// Pairs a speed limit with its report key and holds the queue time computed for that
        /// limit.
        /// </summary>
        private class SpeedItem
        {
            public string Key
            {
                get;
            }

            public double Speed
            {
                get;
            }

            /// <summary>
            /// Only writable member; it starts at 0 and is set for each limit in TestRunCompleted.
            /// </summary>
            public double Value
            {
                get; set;
            }

            public SpeedItem(string key, double speed)
            {
                Key = key;
                Speed = speed;
                Value = 0;
            }
        }

        /// <summary>
        /// Result of CalculateDistanceTime: the metres and seconds spent above a speed, plus the
        /// seconds those same metres would take at exactly that speed.
        /// </summary>
        private class DistanceTime
        {
            public double Distance 
            {
                get;
            }

            public double Duration
            {
                get;
            }

            public double Correction
            {
                get;
            }

            public DistanceTime(double metres, double seconds, double correction)
            {
                Distance = metres;
                Duration = seconds;
                Correction = correction;
            }
        }

        protected override void PluginLoaded(MiningTimeAndMotionViewModel plugin)
        {
            base.PluginLoaded(plugin);
            ImportAreasFromOtherActivePlugins(plugin);
        }

        protected override void OnSessionScanInitiated(MiningTimeAndMotionViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            // A fresh dictionary per scan stops queue flags from an earlier scan being stamped
            // onto this scan's records.
            plugin.PostProcessQueueData = new Dictionary<double, List<MelmevoChannel>>();
        }

        protected override void OnSessionScanFinished(MiningTimeAndMotionViewModel plugin, SessionBase session)
        {
            FindRunsToExcludeFromReport(plugin);
            base.OnSessionScanFinished(plugin, session);

            var mySettings = plugin.MySetting as MiningTimeAndMotionSettings;

            // With the default of 2, a cycle with a single run is deselected from the report.
            var minimumReportGroupSize = mySettings?.MinimumReportGroupSize ?? 2;
            // Group size counts every non-aggregate run in the cycle, whether it passed or failed.
            foreach (var run in plugin.SelectedGridArea.Results
                .Where(r => !r.IsAggregateRow)
                .GroupBy(s => s.Cycle)
                .Where(g => g.Count() < minimumReportGroupSize)
                .SelectMany(g => g)
            )
            {
                run.IsSelected = false;
            }
        }

        protected override IEnumerable<ChannelsRecord> OnRecordsReceivedForSecondIteration(MiningTimeAndMotionViewModel plugin, SessionBase session, IEnumerable<ChannelsRecord> recordsProcessed)
        {
            // A null or empty batch yields one null element rather than an empty sequence.
            if (recordsProcessed == null || !recordsProcessed.Any())
            {
                yield return null;
                yield break;
            }

            foreach (var record in recordsProcessed)
            {
                // Keys are the exact UTC doubles stored in TestRunCompleted, so only records with
                // an identical time get the channel.
                if (plugin.PostProcessQueueData.TryGetValue(record.GetUtcTimeIncludingDay(), out var channels))
                {
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("Queuing", channels.Find(c => string.Equals(c.Name, "Queuing")).Value), plugin);
                }

                yield return record;
            }
        }

        protected override ReportHeaderBase FetchReportHeader(MiningTimeAndMotionViewModel plugin)
        {
            // The header takes only the first session data entry; if there is none, First throws.
            return new MiningTimeAndMotionReportHeader(GetSessionDataList<MiningTimeAndMotionSessionData>(plugin).First().Value, () => Resources.Report_Title, plugin.MySetting as MiningTimeAndMotionSettings);
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(MiningTimeAndMotionViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            if (ReportDatabaseType != typeof(MiningTimeAndMotionReportData))
            {
                return base.GetReportDataSet(plugin, ReportDatabaseType, header);
            }

            var reportValues = new List<MiningTimeAndMotionReportData>();
            // Only selected runs contribute rows, and runs without computed limit values are
            // skipped.
            foreach (var result in plugin.SelectedGridArea.Results.Where(r => !r.IsAggregateRow && r.IsSelected))
            {
                if (result.SpeedLimitValues == null)
                {
                    continue;
                }

                foreach (var item in result.SpeedLimitValues)
                {
                    var row = new MiningTimeAndMotionReportData(header)
                    {
                        Run = result.Run.ToString(),
                        Cycle = result.Cycle,
                        Duration = result.Duration,
                        QueueDuration = result.QueueTime,
                        MaximumSpeed = result.MaximumSpeed,
                        Speed = Convert.ToDouble(item.Key.Replace("QueueIf", string.Empty)),
                        Time = item.Value,
                        Waiting = (item.Value < 0) ? 1 : 0
                    };

                    reportValues.Add(row);
                }
            }

            return reportValues;
        }

        protected override List<ITestSetup> AllTestSetups(MiningTimeAndMotionViewModel plugin, SessionBase session, SessionDataBase sessionData, List<PluginBase.TestConditionBase> conditionsUsed)
        {
            const string Break = nameof(Break);
            const string Dump = nameof(Dump);
            const string Load = nameof(Load);

            var testSetups = new List<ITestSetup>();

            var areas = (plugin.MySetting as MiningTimeAndMotionSettings)?.Areas;
            if (areas == null)
            {
                return testSetups;
            }

            var sites = new Dictionary<string, List<Site>>
            {
                { Break, new List<Site>() },
                { Dump, new List<Site>() },
                { Load, new List<Site>() }
            };

            // Each area's corners become East/North points. An area whose CategoryKey is not
            // Break, Dump or Load makes the dictionary indexer throw.
            areas.ForEach(a => sites[a.CategoryKey].Add(new Site(a.CoOrds.Select(s => new System.Windows.Point(s.East, s.North)).ToArray(), a.Caption)));

            // Cycle detection needs both a load and a dump region. Break regions are optional and
            // are passed as null when there are none.
            if (!sites[Load].Any() || !sites[Dump].Any())
            {
                return testSetups;
            }

            // The first non-Break area always exists here, because load and dump areas are
            // present. Its reference point anchors both BasePoint and the ECEF origin.
            var armtraclReferencePoint = areas.Find(a => !string.Equals(a.CategoryKey, Break)).Reference.Value;

            BasePoint.Calculate(AngleConstants.ConvertToDefaultAngleUnit(armtraclReferencePoint.Latitude, AngleUnit.Degrees) * 60.0, AngleConstants.ConvertToDefaultAngleUnit(armtraclReferencePoint.Longitude, AngleUnit.Degrees) * 60);

            // Minimum dump and load times are multiplied by 1000, so a setting of 30 becomes 30000
            // in the timer configuration. Missing settings become 0.
            var getCyclesTest = new TxPHGetCycles((DataSource.Ecef)armtraclReferencePoint.ToEcef(), new SiteList(sites[Load].Cast<IRegion>().ToArray()), new SiteList(sites[Dump].Cast<IRegion>().ToArray()), sites[Break].Any() ? new SiteList(sites[Break].Cast<IRegion>().ToArray()) : null, new WeightDistribution(0, 0, new DefaultFrontAxle(), new DefaultRearAxle(), Array.Empty<IAxle>()), new AmbientTemperature(25200.0, 38, 38, 38, 68400.0, 20, 20, 20), new TxPHDefaultTimerConfiguration(((uint?)(plugin.MySetting as MiningTimeAndMotionSettings)?.MinimumDumpTime ?? 0) * 1000u, ((uint?)(plugin.MySetting as MiningTimeAndMotionSettings)?.MinimumLoadTime ?? 0) * 1000u, 5u), new TxPHDefaultMinimumSpeedConfiguration((plugin.MySetting as MiningTimeAndMotionSettings)?.MinimumDumpSpeed ?? 0, (plugin.MySetting as MiningTimeAndMotionSettings)?.MinimumLoadSpeed ?? 0, 5), null, false);
            testSetups.Add(getCyclesTest);

            return testSetups;
        }

        protected override void TestRunCompleted(MiningTimeAndMotionViewModel plugin, string testSetupId, MiningTimeAndMotionTestResult testRunToBePopulated)
        {
            MiningTimeAndMotionSettings mySettings = plugin.MySetting as MiningTimeAndMotionSettings;
            var sessionData = plugin.SelectedGridArea.SessionData as MiningTimeAndMotionSessionData;

            const VBoxChannel ArmTracToEnable = VBoxChannel.Speed;
            string Distance = ChannelNames.Distance;
            var loadAreaApproachSpeed = mySettings?.LoadAreaApproachSpeed ?? 8.0;
            // Converts the approach speed from km/h to m/s: the default of 8 gives about 2.22 m/s.
            var consideredMetresPerSecond = loadAreaApproachSpeed * 1000 / 3600;

            if(mySettings?.SpeedLimits == null || !mySettings.SpeedLimits.Any())
            {
                return;
            }

            // Limits are sorted in descending order, then passed through Distinct. Keys are
            // zero-padded to three digits, so 5 becomes QueueIf005.
            var speedLimits = new List<SpeedItem>(mySettings.SpeedLimits.OrderByDescending(x => x.Speed).Distinct().Select(x => new SpeedItem($"{"QueueIf"}{x.Speed:000}", x.Speed)));

            // Half a sample period: at 10 Hz, a departure time matches a record within 0.05 s.
            var epsilon = 0.5 / testRunToBePopulated.Session.LogRate;
            var recordsInTestRange = testRunToBePopulated.GetGNSSRecordsInTestRange(ArmTracToEnable, new List<string> { Distance });
            // Arrival at the load area must match a record time almost exactly. If no record
            // matches, the null start makes the next SkipWhile discard everything, and the method
            // returns.
            GNSSGroupChannelsRecord loadAreaEntered = recordsInTestRange.Find(s => s.GetUtcTimeIncludingDay().Compare(testRunToBePopulated.ArriveLoad.ToUtc(), 1e-11) == ValueIs.Equal);
            // The subset begins at the first sample after arrival that is slower than the approach
            // speed.
            var subSet = recordsInTestRange
                .SkipWhile(s => s != loadAreaEntered)
                .SkipWhile(s => s.GetChannelValue(ArmTracToEnable, plugin).Value >= loadAreaApproachSpeed)
                .ToList();

            if (!subSet.Any())
            {
                return;
            }

            GNSSGroupChannelsRecord queueStart = null, queueEnd = null;
            int queueCount = 0;
            // Each pass resumes at the previous queue end and looks for the next stop followed by
            // a return to the minimum load speed. The loop ends when no further departure is
            // found.
            do
            {
                QueueEvent(plugin, subSet, mySettings.MinimumLoadSpeed ?? 5, out var start, ref queueEnd);

                // queueStart keeps the most recent stop found, so after the loop it is the last
                // stop, which is taken as the start of loading.
                if (start != null)
                {
                    queueStart = start;
                }

                // A stop counts as a queue only when it lasts longer than the minimum load time
                // (20 s by default).
                if (queueEnd != null && queueEnd.GetUtcTimeIncludingDay() - start.GetUtcTimeIncludingDay() > (mySettings.MinimumLoadTime ?? 20))
                {
                    queueCount++;
                }
            }
            while (queueEnd != null);

            testRunToBePopulated.QueueCount = queueCount;
            var first = subSet.First();
            var last = queueStart;

            if (last == null)
            {
                return;
            }

            // Every sample from the slowdown up to the final stop is flagged as queuing for the
            // second pass. A repeated time overwrites the earlier entry.
            subSet.TakeWhile(s => s != last)
                .ToList()
                .ForEach(s =>
                {
                    var channels = new List<MelmevoChannel> { new MelmevoChannel("Queuing", 1) };
                    var key = s.GetUtcTimeIncludingDay();

                    if (!plugin.PostProcessQueueData.ContainsKey(key))
                    {
                        plugin.PostProcessQueueData.Add(key, channels);
                    }
                    else
                    {
                        plugin.PostProcessQueueData[key] = channels;
                    }
                });

            testRunToBePopulated.LoadStart = new NegatingTimeSeconds(last.GetUtcTime(), sessionData?.TimeZoneOffSetInSeconds, NegatingTimeSeconds.ClockType.TwentyFour);
            var durationAtLoad = last.GetUtcTimeIncludingDay() - first.GetUtcTimeIncludingDay();
            var metres = last.GetChannelValue(Distance).Value - first.GetChannelValue(Distance).Value;
            DistanceTime approach = CalculateDistanceTime(subSet.GetRange(0, subSet.IndexOf(last)), plugin, loadAreaApproachSpeed, testRunToBePopulated.Session.LogRate);
            metres -= approach.Distance;
            // Samples above the approach speed keep their actual time, and the remaining metres
            // are timed at the approach speed. Example: 120 s at the load area covering 100 m, of
            // which 20 m took 5 s above 8 km/h, gives 80/2.22 + 5 = 41 s without queuing, so queue
            // time is 79 s.
            testRunToBePopulated.NoQueueTime = metres/ consideredMetresPerSecond + approach.Duration;
            testRunToBePopulated.QueueTime = durationAtLoad - testRunToBePopulated.NoQueueTime;

            // Dump departure is matched with the looser half-sample tolerance instead of 1e-11.
            var departDumpSample = recordsInTestRange.Find(s => s.GetUtcTimeIncludingDay().Compare(testRunToBePopulated.DepartDump.ToUtc(), epsilon) == ValueIs.Equal);
            // Maximum speed covers the haul from dump departure up to, but not including, the
            // final stop.
            testRunToBePopulated.MaximumSpeed = (recordsInTestRange
                .SkipWhile(s => s != departDumpSample)
                .TakeWhile(s => s != last)
                .Max(s => s.GetChannelValue(ArmTracToEnable, plugin).Value));

            // The final phase is the haul from dump departure up to the first slow sample at the
            // load area.
            List<GNSSGroupChannelsRecord> finalPhase = recordsInTestRange
                .SkipWhile(s => s != departDumpSample)
                .TakeWhile(s => s != first)
                .ToList();
            testRunToBePopulated.Duration = (last.GetUtcTimeIncludingDay() - departDumpSample.GetUtcTimeIncludingDay());

            foreach (var speedLimit in speedLimits)
            {
                DistanceTime distTime = CalculateDistanceTime(finalPhase, plugin, speedLimit.Speed, testRunToBePopulated.Session.LogRate);
                // Correction minus Duration is the extra time the final phase would take if capped
                // at this limit, and it is subtracted from queue time. Example at 10 Hz: 100
                // samples at 36 km/h cover 100 m in 10 s; that distance takes 18 s at 20 km/h, so
                // the value is queue time minus 8 s.
                speedLimit.Value = testRunToBePopulated.QueueTime - (distTime.Correction - distTime.Duration);
            }

            testRunToBePopulated.SpeedLimitValues = speedLimits.Select(x => new KeyValuePair<string, double>(x.Key, x.Value)).ToList();
        }

        /// <summary>
        /// Searches records from the given queueEnd onward, inclusive. queueStart is the first
        /// sample at or below the minimum GPS speed, and the new queueEnd is the first sample from
        /// there at or above minimumSpeed. Either is null when no such sample exists.
        /// </summary>
        private static void QueueEvent(MiningTimeAndMotionViewModel plugin, List<GNSSGroupChannelsRecord> records, double minimumSpeed, out GNSSGroupChannelsRecord queueStart, ref GNSSGroupChannelsRecord queueEnd)
        {
            const VBoxChannel MotionMode = VBoxChannel.Speed;

            if (queueEnd != null)
            {
                var toFind = queueEnd;
                records = records.SkipWhile(s => s != toFind).ToList();

            }

            var recordsToDurationWhereSpeedIsGreaterThanMinimum = records.SkipWhile(s => s.GetChannelValue(MotionMode, plugin).Value.Compare(SpeedConstants.MinimumGpsSpeedKilometresPerHour, 1e-11) == ValueIs.Greater).ToList();
            queueStart = recordsToDurationWhereSpeedIsGreaterThanMinimum.FirstOrDefault();

            queueEnd = recordsToDurationWhereSpeedIsGreaterThanMinimum.SkipWhile(s => s.GetChannelValue(MotionMode, plugin).Value.Compare(minimumSpeed, 1e-11) == ValueIs.Less)
                .ToList().FirstOrDefault();
        }

        /// <summary>
        /// Treats each sample above speedLimit as covering speed×1000/(3600×rate) metres, e.g. 1 m
        /// for 36 km/h at 10 Hz. With no such samples, all three values are zero.
        /// </summary>
        private DistanceTime CalculateDistanceTime(List<GNSSGroupChannelsRecord> records, MiningTimeAndMotionViewModel plugin, double speedLimit, double samplesPerSecond)
        {
            const VBoxChannel MotionMode = VBoxChannel.Speed;

            double consideredMetres = 0.0;
            double consideredSeconds = 0.0;
            double consideredSecondsSpeedCorrection = 0.0;

            var greaterThanLimit = records
                .Where(s => s.GetChannelValue(MotionMode, plugin).Value > speedLimit)
                .ToList();

            if (greaterThanLimit.Any())
            {
                consideredMetres = greaterThanLimit
                    .Sum(s => s.GetChannelValue(MotionMode, plugin).Value * 1000d / (3600 * samplesPerSecond));

                consideredSeconds = greaterThanLimit.Count / samplesPerSecond;
                // Seconds the same distance would take at exactly the limit: metres divided by
                // (limit×1000) gives hours, then times 3600.
                consideredSecondsSpeedCorrection = (consideredMetres / (speedLimit * 1000) * 3600);
            }

            return new DistanceTime(consideredMetres, consideredSeconds, consideredSecondsSpeedCorrection);
        }

        /// <summary>
        /// Within each cycle, a run passes when its duration lies within the chosen multiple
        /// (default 1) of the population standard deviation of that cycle's durations. Example:
        /// 100, 110 and 120 s give a mean of 110 and a sigma of 8.16, so only the 110 s run passes.
        /// </summary>
        private void FindRunsToExcludeFromReport(MiningTimeAndMotionViewModel plugin)
        {
            var standardDeviations = (plugin.MySetting as MiningTimeAndMotionSettings)?.ReportStandardDeviation ?? 1;
            foreach (var grouping in plugin.SelectedGridArea.Results.Where(r => !r.IsAggregateRow).ToList().GroupBy(s => s.Cycle).ToList())
            {
                var mean = grouping.Sum(r => r.Duration) / grouping.Count();
                // A cycle with one run has sigma 0, and its run passes because its deviation is
                // also 0.
                var sigma = Math.Sqrt(grouping.Sum(r => Math.Pow(r.Duration - mean, 2)) / grouping.Count()) * standardDeviations;
                
                foreach (var item in grouping)
                {
                    item.MarkAsPassed(Math.Abs(item.Duration - mean) <= sigma);
                }
            }
        }
    }
}
