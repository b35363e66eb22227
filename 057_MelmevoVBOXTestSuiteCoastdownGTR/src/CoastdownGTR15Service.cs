/*
 * Turns each configured speed range into a test setup per session. For every incoming record it
 * derives extra channels: heading deviation, the chosen longitudinal acceleration source and a
 * trigger on/off flag. It also tracks per-run state, such as the start heading and a sliding
 * window of speeds for the speed-quality check. After runs finish, it pairs forward and reverse
 * runs to compute statistical accuracy per speed break, and computes overlap-region forces per
 * session from the selected runs. Those results drive the category status, the dashboard gauges,
 * the report data sets and the CSV export. AllTestSetups must run for a session before
 * TestRunInitiated looks up its setups, and OverallTestSummary fills the force lists that
 * ValidateOverlappingRegion reads.
 */
namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.SessionManager;
    using Melmevo.TestConditions;
    using Melmevo.TestConditions.Coastdown;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.WPF.Controls;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Media;

    /// <summary>
    /// Defines the <see cref="CoastdownGTR15Service" />.
    /// </summary>
    public class CoastdownGTR15Service : TestServiceBase<CoastdownGTR15TestViewModel, CoastdownGTR15TestResult, CoastdownGTR15LineResult>
    {
        /// <inheritdoc/>
        protected override void OnPluginInitialise(CoastdownGTR15TestViewModel plugin)
        {
            base.OnPluginInitialise(plugin);
            // Both collections start empty. SpeedsInTimeRange is the window used by the
            // speed-quality check. TestSetups is indexed by session key in TestRunInitiated, so
            // AllTestSetups must fill the entry for a session before any run in it starts.
            plugin.SpeedsInTimeRange = new List<double>();
            plugin.TestSetups = new Dictionary<string, List<ITestSetup>>();
        }

        /// <inheritdoc/>
        protected override ResultCategoryMode GetResultCategoryMode(CoastdownGTR15TestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            // Status is decided per speed range. A category with no matching range gives None.
            // Selected runs where every speed break is within accuracy give Complete. Selected
            // runs that fail any break give Started.
            var settings = (CoastdownGTR15Settings)plugin.MySetting;
            var speedRange = settings.SpeedRanges.FirstOrDefault(c => c.CategoryID == categoryId);
            if (speedRange != null)
            {
                bool isOverlapOk = false;
                //Check for number of selection before proceeding
                bool hasOkSelection = sessionGrid.ResultItems.Count(c => c.IsSelected && c.IsAggregateRow == false) > 0;
                // isOverlapOk starts true only when at least one non-aggregate row is selected.
                // Any failing speed break below switches it off and ends the loop.
                if (hasOkSelection)
                {
                    isOverlapOk = true;
                    // Speed breaks are built here only when the range has none yet, using
                    // BreakeDownInterval. AllTestSetups, GetReportDataSet and CsvExportContent
                    // call BuildSpeedBreaks on every call instead.
                    if (speedRange.SpeedBreaks == null)
                    {
                        speedRange.BuildSpeedBreaks(((CoastdownGTR15Settings)plugin.MySetting).BreakeDownInterval, ((CoastdownGTR15Settings)plugin.MySetting).SpeedRanges);
                    }

                    // Each break needs a grid column whose PropertyName equals the break id. The
                    // active columns are searched first, then the stored dynamic columns of
                    // inactive categories, where breaks at another category's speeds may be kept.
                    foreach (var brk in speedRange.SpeedBreaks)
                    {
                        //In session level result, there is override method GridColumns() to populate data, hence static names are used
                        GridColumnInfo gridColumn = sessionGrid.GridColumns.FirstOrDefault(c => c.PropertyName == brk.Id);

                        //When the categories have different speeds for dynamic gridcolumns, then find the correct entry from other category columns
                        if (gridColumn == null)
                        {
                            foreach (var category in sessionGrid.InactiveCategoryDynamicColumns.Keys.ToList())
                            {
                                if (sessionGrid.InactiveCategoryDynamicColumns[category] != null)
                                {
                                    gridColumn = sessionGrid.InactiveCategoryDynamicColumns[category].FirstOrDefault(c => c.PropertyName == brk.Id);
                                    if (gridColumn != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        //If statistical accuracy for any category has failed, then we no need to check others
                        if (gridColumn == null)
                        {
                            // A break with no column anywhere has no accuracy to check, so the
                            // category cannot be Complete.
                            isOverlapOk = false;
                            break;
                        }

                        // Accuracy is taken over selected, non-aggregate runs only. A null result
                        // counts as a failure, just like a value above
                        // settings.StatisticalAccuracy. Example: with a limit of 2.0, breaks at
                        // 1.4 and 2.3 stop on the second break and give Started, not Complete.
                        double? accAverage = this.GetAccuracyValue(plugin, gridColumn, sessionGrid.ResultItems.Cast<CoastdownGTR15TestResult>().Where(c => c.IsSelected && c.IsAggregateRow == false), categoryId);
                        //If the category has test and it is not null and more than statistical accuracy then overlap is not ok
                        if (accAverage == null || Convert.ToDouble(accAverage) > settings.StatisticalAccuracy)
                        {
                            isOverlapOk = false;
                            break;
                        }
                    }
                }

                if (isOverlapOk)
                {
                    return ResultCategoryMode.Complete;
                }

                // Whether the result is Started or None depends only on whether any run is
                // selected, not on accuracy.
                return hasOkSelection ? ResultCategoryMode.Started : ResultCategoryMode.None;
            }

            return ResultCategoryMode.None;
        }

        /// <inheritdoc/>
        protected override (Brush col, string key, string title) GetResultCategoryConnectorInfo(CoastdownGTR15TestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            // The connector for a category compares its low-speed overlap force with the
            // high-speed force of the next range in SpeedRanges, because atLowSpeedRange is true.
            // No data gives a transparent connector, within tolerance gives green, and outside
            // tolerance gives red. The out values are not used here.
            var isWithInOverlappingRegionTolerence = this.ValidateOverlappingRegion(plugin, categoryId, true, sessionGrid, out double forceDifferenceValue, out double forceDifferencePercentage);
            if (isWithInOverlappingRegionTolerence == null)
            {
                return (Brushes.Transparent, string.Empty, string.Empty);
            }
            else if (isWithInOverlappingRegionTolerence == true)
            {
                return (Brushes.Green, string.Empty, Properties.Resources.OverlappingRegionToolTip);
            }
            else
            {
                return (Brushes.Red, string.Empty, Properties.Resources.OverlappingRegionToolTip);
            }
        }

        /// <summary>
        /// Validates the overlapping region.
        /// </summary>
        /// <param name="plugin">The Plugin view model.</param>
        /// <param name="categoryId">The categoryId.</param>
        /// <param name="atLowSpeedRange">true if at lowspeed range, otherwise false.</param>
        /// <param name="sessionGrid">The sessionGrid.</param>
        /// <param name="forceValueDifference">The force value difference.</param>
        /// <param name="forcePercentageDifference">The force percentage difference.</param>
        /// <returns>True if overlapping region tolerence is maintained.</returns>
        private bool? ValidateOverlappingRegion(CoastdownGTR15TestViewModel plugin, string categoryId, bool atLowSpeedRange, ResultGridAreaViewModel sessionGrid, out double forceValueDifference, out double forcePercentageDifference)
        {
            // The outputs start at zero, so callers that get null still read defined numbers.
            forceValueDifference = 0;
            forcePercentageDifference = 0;
            // Null is returned whenever the check cannot be made. That covers no grid, an empty
            // grid, missing or non-positive masses or CMmin, no neighbouring range, and no
            // computed force for either side.
            if (sessionGrid == null || sessionGrid.IsEmpty || this.HasNecessarySessionDataForOverlapCalculations(sessionGrid.SessionData as CoastdownGTR15SessionData) == false)
            {
                return null;
            }

            var settings = plugin.MySetting as CoastdownGTR15Settings;
            var sessionData = (CoastdownGTR15SessionData)sessionGrid.SessionData;
            SpeedRange currentRange = default;
            SpeedRange nextRange = default;

            // The pair compared is (currentRange, nextRange), with currentRange earlier in
            // SpeedRanges. atLowSpeedRange only decides whether categoryId names the earlier range
            // (paired with the following one) or the later range (paired with the preceding one).
            // categoryId must belong to a configured range, since First throws when nothing
            // matches.
            if (atLowSpeedRange)
            {
                currentRange = settings.SpeedRanges.First(c => c.CategoryID == categoryId);
                int index = settings.SpeedRanges.IndexOf(currentRange);

                //It is already last, so we cannot go further
                if (index + 1 >= settings.SpeedRanges.Count)
                {
                    return null;
                }

                nextRange = settings.SpeedRanges[index + 1];
            }
            else
            {
                nextRange = settings.SpeedRanges.First(c => c.CategoryID == categoryId);
                int index = settings.SpeedRanges.IndexOf(nextRange);

                //It is already first, so we cannot go ahead
                if (index <= 0)
                {
                    return null;
                }

                currentRange = settings.SpeedRanges[index - 1];
            }

            //Only if both low speed and high speed force is available, further processing is done
            if (sessionData.AverageLowSpeedForceInN.Any(c => c.Item1 == currentRange.Id) == false ||
                sessionData.AverageHighSpeedForceInN.Any(c => c.Item1 == nextRange.Id) == false)
            {
                // The forces come from OverallTestSummary: the low-speed force is keyed by the
                // earlier range id and the high-speed force by the later range id. A missing entry
                // means the selected runs had no matching forward and reverse overlap data for
                // that range.
                return null;
            }

            //Tolerance is minimum 10 or 5% of average force in first speed range
            var tolerance = Math.Max(sessionData.AverageLowSpeedForceInN.Find(c => c.Item1 == currentRange.Id).Item2 * 5 / 100, 10);
            // The difference is low-speed minus high-speed, so a negative value means the later
            // range's force is the larger one. The ForceDiff gauges show negative values as NotOK.
            forceValueDifference = sessionData.AverageLowSpeedForceInN.Find(c => c.Item1 == currentRange.Id).Item2 - sessionData.AverageHighSpeedForceInN.Find(c => c.Item1 == nextRange.Id).Item2;
            // The percentage is relative to the low-speed force. With a low-speed force of zero,
            // the double division yields infinity or NaN instead of throwing.
            forcePercentageDifference = forceValueDifference * 100 / sessionData.AverageLowSpeedForceInN.Find(c => c.Item1 == currentRange.Id).Item2;
            //tolerance is fixed as calculated above
            return Math.Abs(forceValueDifference) <= tolerance;
        }

        /// <inheritdoc/>
        protected override double? GetAccuracyValue(CoastdownGTR15TestViewModel plugin, GridColumnInfo col, IEnumerable<CoastdownGTR15TestResult> results, string resultCategory)
        {
            // Only time columns are scored; any other unit type returns null. Forward runs are
            // Direction 1 and reverse runs Direction 2. Runs whose TestTime is 0 are left out of
            // the paired path.
            int minimumSetsToConsider = ((CoastdownGTR15Settings)plugin.MySetting).MinimumSets;
            double accuracy;
            if (col.UnitType == ParameterUnitType.Time)
            {
                // Config-based columns skip the category filter. For the other columns, an empty
                // resultCategory keeps all categories.
                if (!col.TestConfigBasedColumn)
                {
                    results = results.Where(c => string.IsNullOrEmpty(resultCategory) || c.Category == resultCategory);
                }

                var readings = results;
                List<double> finals = new List<double>();
                // Each value goes through TimeAlwaysInSeconds and its string form, then is parsed
                // back with the invariant culture. The number used is therefore the one that
                // type's ToString produces, not the raw stored value. Null column values are
                // dropped. Category and run are kept so runs can be ordered below.
                var firstReadingsForward = readings.Where(c => c.Direction == 1 && c.TestTime.Value != 0).Select(f => new Tuple<string, int, object>(f.Category, f.Run, f.GetPropertyValue(col)))
                    .Where(g => g.Item3 != null).Select(d => new Tuple<string, int, double>(d.Item1, d.Item2, Convert.ToDouble(((TimeAlwaysInSeconds)Convert.ToDouble(d.Item3, CultureInfo.InvariantCulture)).ToString(), CultureInfo.InvariantCulture))).ToList();
                var firstReadingsReverse = readings.Where(c => c.Direction == 2 && c.TestTime.Value != 0).Select(f => new Tuple<string, int, object>(f.Category, f.Run, f.GetPropertyValue(col)))
                    .Where(g => g.Item3 != null).Select(d => new Tuple<string, int, double>(d.Item1, d.Item2, Convert.ToDouble(((TimeAlwaysInSeconds)Convert.ToDouble(d.Item3, CultureInfo.InvariantCulture)).ToString(), CultureInfo.InvariantCulture))).ToList();

                // When there are no forward or reverse readings at all, for example because every
                // TestTime is 0, all readings of the column are used without pairing. This list
                // can still be empty.
                if (firstReadingsForward.Count == 0 && firstReadingsReverse.Count == 0)
                {
                    finals = readings.Select(f => f.GetPropertyValue(col)).Where(g => g != null).Select(d => Convert.ToDouble(((TimeAlwaysInSeconds)Convert.ToDouble(d, CultureInfo.InvariantCulture)).ToString(), CultureInfo.InvariantCulture)).ToList();
                }
                else if (firstReadingsForward.Count >= minimumSetsToConsider && firstReadingsReverse.Count >= minimumSetsToConsider)
                {
                    // Pairing happens only when both directions have at least MinimumSets
                    // readings. Otherwise finals stays empty and the method returns null.
                    List<List<double>> groupsDirectionOne = new List<List<double>>();
                    List<List<double>> groupsDirectionTwo = new List<List<double>>();

                    string lastCatDetail = null;
                    int matchCount = 1;
                    // OrderBy is stable, so the second OrderBy sorts by category while keeping run
                    // order inside each category. The k-th run of every category goes into group
                    // k, and matchCount resets when the category changes. Example: forward runs
                    // A1, A3, B2, B4 give groups [A1, B2] and [A3, B4].
                    foreach (var item in firstReadingsForward.OrderBy(c => c.Item2).OrderBy(d => d.Item1))
                    {
                        if (lastCatDetail != null && lastCatDetail != item.Item1)
                        {
                            matchCount = 1;
                        }

                        if (matchCount > groupsDirectionOne.Count)
                        {
                            groupsDirectionOne.Add(new List<double>() { item.Item3 });
                        }
                        else
                        {
                            groupsDirectionOne[matchCount - 1].Add(item.Item3);
                        }

                        matchCount++;
                        lastCatDetail = item.Item1;
                    }

                    lastCatDetail = null;
                    matchCount = 1;
                    // Reverse readings are grouped the same way, so group k of each direction
                    // holds the k-th run of each category in that direction.
                    foreach (var item in firstReadingsReverse.OrderBy(c => c.Item2).OrderBy(d => d.Item1))
                    {
                        if (lastCatDetail != null && lastCatDetail != item.Item1)
                        {
                            matchCount = 1;
                        }

                        if (matchCount > groupsDirectionTwo.Count)
                        {
                            groupsDirectionTwo.Add(new List<double>() { item.Item3 });
                        }
                        else
                        {
                            groupsDirectionTwo[matchCount - 1].Add(item.Item3);
                        }

                        matchCount++;
                        lastCatDetail = item.Item1;
                    }

                    // Each group is reduced to its arithmetic mean. forward[k] and reverse[k] then
                    // form a pair, averaged harmonically or arithmetically as
                    // RunPairAverageMethodMethodForStatisticalAccuracy selects. At most 15 pairs
                    // are used, and unpaired extras are ignored. Example: forward means 10, 11, 12
                    // and reverse means 12, 13, 14 with arithmetic pairing give finals 11, 12, 13.
                    var forward = groupsDirectionOne.Select(c => c.Average()).ToList();
                    var reverse = groupsDirectionTwo.Select(c => c.Average()).ToList();
                    int differenceVal = Math.Min(Math.Min(forward.Count, reverse.Count), 15);
                    for (int index = 0; index < differenceVal; index++)
                    {
                        var pairValues = new List<double> { forward[index], reverse[index] };
                        finals.Add(plugin.RunPairAverageMethodMethodForStatisticalAccuracy == eMeanCalculationMethod.Harmonic ? pairValues.HarmonicAverage() : pairValues.Average());
                    }
                }

                // At least three values are needed; fewer yields null, which GetResultCategoryMode
                // treats as not accurate. The app setting CoastDownGTRUseOldAccuracyCoefficients,
                // compared with the exact string "true", and
                // FinalAverageMethodMethodForStatisticalAccuracy are passed to
                // CoastdownGtr15.StatisticalAccuracy. A null from it is passed on.
                if (finals.Count >= 3)
                {
                    bool oldCoefficient = System.Configuration.ConfigurationManager.AppSettings["CoastDownGTRUseOldAccuracyCoefficients"] == "true";
                    double? accuracyCalculated = CoastdownGtr15.StatisticalAccuracy(finals, finals.Count, oldCoefficient, plugin.FinalAverageMethodMethodForStatisticalAccuracy == eMeanCalculationMethod.Harmonic);
                    if (accuracyCalculated.HasValue)
                    {
                        accuracy = accuracyCalculated.Value;
                    }
                    else return null;
                }
                else return null;
            }
            else return null;

            return accuracy;
        }

        /// <inheritdoc/>
        protected override void OnSessionScanInitiated(CoastdownGTR15TestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            // The speed-quality window length is the time range times the session log rate,
            // rounded. Example: 2 s at 10 Hz gives 20 samples. A result of 0 makes
            // OnRecordReceivedAfterTestProcess skip the check.
            base.OnSessionScanInitiated(plugin, sessionInfo);
            CoastdownGTR15Settings settings = (CoastdownGTR15Settings)plugin.MySetting;
            plugin.SampleRangeLengthForSpeedQuality = (int)Math.Round(settings.SpeedQualityTimeRange * (double)sessionInfo.Session.LogRate);
            // With an IMU, the second IMU channel becomes the preferred source for
            // LongAccChannelUsed. Without one, LongAccelChannel keeps whatever value it already
            // had.
            if (sessionInfo.Session.HasImu == true)
            {
                plugin.LongAccelChannel = sessionInfo.Session.ImuChannels.Item2;
            }
        }

        /// <inheritdoc/>
        protected override void OnSessionScanFinished(CoastdownGTR15TestViewModel plugin, SessionBase session)
        {
            // Per-scan heading and run tracking are cleared, so the next scan starts with no
            // reference heading and no run in progress.
            base.OnSessionScanFinished(plugin, session);
            plugin.InitialTestHeading = null;
            plugin.LastRunInitiated = null;
            plugin.LastRunCompleted = null;

            //Always unselect incomplete runs
            if (!plugin.IsInOnlineMode)
            {
                // Offline, the selection is rebuilt per category. Valid runs that are not too
                // short are walked in grid order, and a repeat of the previous direction replaces
                // the earlier run. An odd leftover is then dropped so the runs form
                // forward/reverse pairs. Example: directions 1,1,2,1 on runs 3,4,5,6 give [3],
                // then [4], [4,5], [4,5,6], trimmed to [4,5].
                List<int> gridIndices = new List<int>();
                var resultGrid = plugin.ResultGridAreas.FirstOrDefault(c => c.SessionKey == session.SessionKey);
                if (resultGrid != null)
                {
                    foreach (var category in plugin.ResultCategoriesAvailable)
                    {
                        var indicesForGridIndices = new List<int>();
                        // lastDirection restarts at 0 for each category, so the first run of a
                        // category is never treated as a repeat.
                        int lastDirection = 0;
                        foreach (var item in resultGrid.ResultItems)
                        {
                            if (item.Category == category.Id && item.IsValid && item.IsTooShort == false)
                            {
                                //If the same direction is found for 2nd time, then consider 2nd only
                                if (item.Direction == lastDirection)
                                {
                                    if (indicesForGridIndices.Count > 0)
                                    {
                                        indicesForGridIndices.RemoveAt(indicesForGridIndices.Count - 1);
                                    }
                                }

                                indicesForGridIndices.Add(item.Run);
                                lastDirection = item.Direction;
                            }
                        }

                        //Remove last direction one, if both does not match
                        if (indicesForGridIndices.Count % 2 == 1)
                        {
                            indicesForGridIndices.RemoveAt(indicesForGridIndices.Count - 1);
                        }

                        gridIndices.AddRange(indicesForGridIndices);
                    }

                    // SelectRuns receives the run numbers of all categories in one list.
                    this.SelectRuns(plugin, gridIndices);
                }
            }
            else
            {
                // Online, existing selections are kept. Only the highest-numbered selected run of
                // a category with an odd count is deselected.
                var resultGrid = plugin.ResultGridAreas.FirstOrDefault(c => c.SessionKey == session.SessionKey);
                if (resultGrid != null)
                {
                    foreach (var cat in plugin.ResultCategoriesAvailable)
                    {
                        //Select Same category, backward and forward
                        List<TestRunResultBase> itemsInCategory = resultGrid.ResultItems.Where(c => c.IsSelected && c.Category == cat.Id).OrderBy(d => d.Run).ToList();

                        if (itemsInCategory.Count % 2 == 1)
                        {
                            itemsInCategory[itemsInCategory.Count - 1].IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        protected override void TestRunInitiated(CoastdownGTR15TestViewModel plugin, string testSetupID, CoastdownGTR15TestResult testRun, LineResult? startLine)
        {
            // The start heading comes from the latest processed GPS record. It is the reference
            // for DirectionDeviation and, when the run completes, one half of InitialTestHeading.
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);
            GNSSGroupChannelsRecord? record = this.GetCurrentProcessedGPSRecord(plugin, 0);
            if (record != null)
            {
                plugin.TestStartedHeading = (double?)record.GetGpsHeading(plugin);
            }
            else
            {
                plugin.TestStartedHeading = null;
            }

            // The speed window is emptied so this run's quality check never compares against
            // speeds from an earlier run.
            plugin.SpeedsInTimeRange.Clear();
            plugin.LastRunInitiated = testRun;
            // TestSetups must already hold this session key from AllTestSetups, because the
            // dictionary indexer throws otherwise. The setup is matched on the range id set there.
            var testsetup = plugin.TestSetups[testRun.SessionKey].FirstOrDefault(c => c.Id == testSetupID);
            if (testsetup != null)
            {
                testRun.OnResultInitiated(testsetup);
            }
        }

        /// <inheritdoc/>
        protected override void TestRunCompleted(CoastdownGTR15TestViewModel plugin, string testSetupId, CoastdownGTR15TestResult testRun)
        {
            // InitialTestHeading is set only by the first completed run that has headings at both
            // start and end, as the mean of the two: start 10° and end 14° give 12°. Later runs
            // leave it alone until OnSessionScanFinished clears it. It feeds
            // DirectionDifferenceFromFirstRun.
            if (plugin.InitialTestHeading == null)
            {
                if (plugin.TestStartedHeading != null)
                {
                    var gpsHeadingAtEnd = testRun.GetGPSHeadingAtEndOfTest();
                    if (gpsHeadingAtEnd != null)
                    {
                        plugin.InitialTestHeading = ((plugin.TestStartedHeading.Value + (double)gpsHeadingAtEnd.Value) / 2.0d);
                    }
                }
            }

            // The finished run becomes LastRunCompleted, which the online SpeedQuality gauge shows
            // when no run is in progress.
            plugin.TestStartedHeading = null;
            plugin.LastRunCompleted = plugin.LastRunInitiated;
            plugin.LastRunInitiated = null;
            plugin.SpeedsInTimeRange.Clear();
            base.TestRunCompleted(plugin, testSetupId, testRun);
        }

        /// <inheritdoc/>
        protected override void TestRunWasReset(CoastdownGTR15TestViewModel plugin, CoastdownGTR15TestResult testRun)
        {
            // A reset run drops its start heading and stops being the run in progress, so
            // speed-quality sampling pauses until the next run starts.
            base.TestRunWasReset(plugin, testRun);
            plugin.TestStartedHeading = null;
            plugin.LastRunInitiated = null;
        }

        /// <inheritdoc/>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, CoastdownGTR15TestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            // Lists the source channels each plugin-made channel is computed from. Channel names
            // not handled here yield nothing.
            switch (pluginChannel.Channel.Name)
            {
                case "LongAccChannelUsed":
                    bool hasImuChannel = false;
                    // When the session has an IMU channel that resolves, it is the only
                    // dependency. Otherwise the computed longitudinal acceleration is used,
                    // matching the fallback order in OnRecordReceivedPreProcess.
                    if (session.HasImu)
                    {
                        SessionChannelInfo sessionChannelResult = session.GetSessionChannelInfo(session.ImuChannels.Item2, plugin);
                        if (sessionChannelResult != null)
                        {
                            hasImuChannel = true;
                            yield return sessionChannelResult;
                        }
                    }

                    if (hasImuChannel)
                    {
                        yield break;
                    }

                    yield return session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
                    break;

                case "DirectionDeviation":
                case "DirectionDifferenceFromFirstRun":
                    // Both heading-difference channels depend only on the GPS heading.
                    yield return session.GetSessionChannelInfo(VBoxChannel.Heading, plugin);
                    break;

                case "TriggerChannelOnOff":
                    // With no trigger channel configured, this channel has no dependency.
                    CoastdownGTR15Settings settings = (CoastdownGTR15Settings)plugin.MySetting;
                    if (settings.TriggerChannel != null && !settings.TriggerChannel.IsEmpty)
                    {
                        SessionChannelInfo sessionChannelResult = session.GetSessionChannelInfo(settings.TriggerChannel.Channel, plugin);
                        if (sessionChannelResult != null)
                        {
                            yield return sessionChannelResult;
                        }
                    }

                    break;
            }
        }

        /// <inheritdoc/>
        protected override void OnRecordReceivedPreProcess(CoastdownGTR15TestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            // The heading channels are computed only on GNSS records. Both are written as 0 when
            // the reference heading or the current heading is missing.
            if (record is GNSSGroupChannelsRecord)
            {
                //Direction Deviation
                double difference = 0;
                if (plugin.TestStartedHeading.HasValue)
                {
                    var gpsHeadingAtStart = ((GNSSGroupChannelsRecord)record).GetGpsHeading(plugin);
                    if (gpsHeadingAtStart != null)
                    {
                        // The absolute difference is folded into 0..180 so a wrap past 360 counts
                        // correctly. Example: reference 350° and current 10° give 340, folded to
                        // 20.
                        difference = Math.Abs((double)gpsHeadingAtStart.Value - plugin.TestStartedHeading.Value);
                        if (difference > 180)
                        {
                            difference = 360 - difference;
                        }
                    }
                }

                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDeviation", difference, "degrees"), plugin);

                double finalDifference = 0;
                // The same fold is applied against InitialTestHeading. AllTestSetups treats values
                // of this channel at or below 15 or at or above 165 as matching or opposite
                // direction.
                if (plugin.InitialTestHeading.HasValue)
                {
                    var gpsHeadingAtEnd = ((GNSSGroupChannelsRecord)record).GetGpsHeading(plugin);
                    if (gpsHeadingAtEnd != null)
                    {
                        finalDifference = Math.Abs((double)gpsHeadingAtEnd.Value - plugin.InitialTestHeading.Value);
                        if (finalDifference > 180)
                        {
                            finalDifference = 360 - finalDifference;
                        }
                    }
                }

                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDifferenceFromFirstRun", finalDifference, "degrees"), plugin);
            }

            // LongAccChannelUsed prefers the plugin's LongAccelChannel read from this record. If
            // that gives nothing and the record is GNSS, the computed longitudinal acceleration is
            // used. With neither, no value is written for this record.
            if (record.IsInSameGroupAsPluginDefinedChannel("LongAccChannelUsed", plugin, session))
            {
                MelmevoChannel? usedResult = null;

                // Use the specified Long Accel Channel
                if (plugin.LongAccelChannel != null)
                {
                    usedResult = record.GetMelmevoChannelAndValue(session, plugin.LongAccelChannel.Name, plugin, true);
                }

                // Or try to fall back to the calculated Melmevo Longitudinal acceleration
                if (usedResult == null)
                {
                    if (record is GNSSGroupChannelsRecord)
                    {
                        usedResult = record.GetMelmevoChannelAndValue(session, ChannelNames.LongitudinalAcceleration, plugin);
                    }
                }

                if (usedResult != null)
                {
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("LongAccChannelUsed", usedResult.Value, usedResult.Units), plugin);
                }
            }

            if (record.IsInSameGroupAsPluginDefinedChannel("TriggerChannelOnOff", plugin, session))
            {
                CoastdownGTR15Settings settings = (CoastdownGTR15Settings)plugin.MySetting;
                // The flag is computed only when a trigger is required and a channel is set.
                // Otherwise TriggerChannelOnOff is not written and PrevRecord is left untouched.
                if (settings.RequiresTrigger && settings.TriggerChannel.IsEmpty == false)
                {
                    MelmevoChannel currentTriggerVal = record.GetMelmevoChannelAndValue(session, settings.TriggerChannel, plugin);
                    MelmevoChannel? prevTriggerVal = null;

                    // The previous value is read only for channels that are neither the standard
                    // channel 0x0400000000000000 nor integer channels. For those channels the flag
                    // depends on the current sample alone.
                    if ((long)settings.TriggerChannel.StandardChannel != 0x0400000000000000 &&
                        settings.TriggerChannel.Channel.IsIntegerChannel() == false &&
                        plugin.PrevRecord != null)
                    {
                        prevTriggerVal = plugin.PrevRecord.GetMelmevoChannelAndValue(session, settings.TriggerChannel, plugin);
                    }

                    bool resultVal = false;
                    // A missing current value gives 0. Without a previous value, the flag needs an
                    // exact match: 1 for the 0x0400000000000000 channel, TriggerChannelVal
                    // otherwise. With a previous value, the flag is also set when the value
                    // crossed TriggerChannelVal, compared in user units. Example: threshold 5,
                    // previous 4.2, current 5.6 gives 1; previous 5.6, current 5.8 gives 0.
                    if (currentTriggerVal != null)
                    {
                        var currentTriggerDisplayVal = CommonFunctions.Instance.ConvertToUserUnit(currentTriggerVal.Value, settings.TriggerChannel);
                        if (prevTriggerVal == null)
                        {
                            if ((long)currentTriggerVal.StandardChannel == 0x0400000000000000)
                            {
                                resultVal = currentTriggerDisplayVal == 1;
                            }
                            else
                            {
                                resultVal = currentTriggerDisplayVal == settings.TriggerChannelVal;
                            }
                        }
                        else
                        {
                            var prevTriggerDisplayVal = CommonFunctions.Instance.ConvertToUserUnit(prevTriggerVal.Value, settings.TriggerChannel);
                            if (currentTriggerDisplayVal == settings.TriggerChannelVal)
                            {
                                resultVal = true;
                            }
                            else if (prevTriggerDisplayVal < settings.TriggerChannelVal && currentTriggerDisplayVal > settings.TriggerChannelVal)
                            {
                                resultVal = true;
                            }
                            else if (prevTriggerDisplayVal > settings.TriggerChannelVal && currentTriggerDisplayVal < settings.TriggerChannelVal)
                            {
                                resultVal = true;
                            }
                        }
                    }

                    record.AddOrModifyChannelValue(session, new MelmevoChannel("TriggerChannelOnOff", resultVal ? 1 : 0), plugin);
                    // PrevRecord holds the last record of the trigger channel's group, so the next
                    // call can detect a crossing.
                    plugin.PrevRecord = record;
                }
            }

            base.OnRecordReceivedPreProcess(plugin, session, record);
        }

        /// <inheritdoc/>
        protected override void OnRecordReceivedAfterTestProcess(CoastdownGTR15TestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedAfterTestProcess(plugin, session, record);
            // Speed quality is sampled only on GNSS records, and only when a run is in progress
            // and not yet failed, the window length is positive and the check is enabled in
            // settings.
            if (record is GNSSGroupChannelsRecord)
            {
                if (plugin.LastRunInitiated != null && plugin.LastRunInitiated.SpeedQualityFailed == false)
                {
                    if (plugin.SampleRangeLengthForSpeedQuality > 0)
                    {
                        CoastdownGTR15Settings settings = (CoastdownGTR15Settings)plugin.MySetting;
                        if (settings.SpeedQualityCheck)
                        {
                            double currentSpeed = plugin.CurrentSpeed;

                            // The window holds the last SampleRangeLengthForSpeedQuality speeds.
                            // Once it is full, the current speed is compared with the oldest one
                            // before the oldest is removed. Example: with a 20-sample window at 10
                            // Hz, a change above the threshold over 2 s marks the run failed, and
                            // sampling stops for that run.
                            if (plugin.SpeedsInTimeRange.Count == plugin.SampleRangeLengthForSpeedQuality)
                            {
                                if (Math.Abs(plugin.CurrentSpeed - plugin.SpeedsInTimeRange[0]) > settings.SpeedQualitySpeedThreshold)
                                {
                                    plugin.LastRunInitiated.SpeedQualityFailed = true;
                                }

                                plugin.SpeedsInTimeRange.RemoveAt(0);
                            }

                            plugin.SpeedsInTimeRange.Add(currentSpeed);
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        protected override object GetCustomGaugeValue(CoastdownGTR15TestViewModel plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            // Gauges not set below keep the Default category.
            valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
            if (key == "Range")
            {
                // Ranges run downward (StartSpeed above EndSpeed), so the first range with
                // EndSpeed ≤ speed ≤ StartSpeed is shown. A change from the previously shown
                // category is flagged InProgress for that update. Speeds outside every range show
                // "--" and leave PreviousCategoryInGauge unchanged.
                var rng = ((CoastdownGTR15Settings)plugin.MySetting).SpeedRanges.FirstOrDefault(c => c.StartSpeed >= (double)currentSpeed && c.EndSpeed <= (double)currentSpeed);
                if (rng != null)
                {
                    if (!string.IsNullOrEmpty(plugin.PreviousCategoryInGauge) && plugin.PreviousCategoryInGauge != rng.CategoryID)
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
                    }

                    plugin.PreviousCategoryInGauge = rng.CategoryID;
                    return rng.CategoryDisplay;
                }
                else return "--";
            }
            else if (key == "Accuracy" && plugin.SelectedGridArea != null)
            {
                if (!string.IsNullOrEmpty(plugin.SelectedGridArea.SelectedCategory))
                {
                    // The selected category's status from GetResultCategoryMode is mapped as
                    // Started to NotOK, Complete to OK and None to NotStarted.
                    var val = this.GetResultCategoryMode(plugin, plugin.SelectedGridArea.SelectedCategory, plugin.SelectedGridArea);
                    if (val == ResultCategoryMode.Started)
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                        return Properties.Resources.AccuracyGaugeDisplayNotOK;
                    }
                    else if (val == ResultCategoryMode.Complete)
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                        return Properties.Resources.AccuracyGaugeDisplayOK;
                    }
                    else
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.NotStarted;
                        return Properties.Resources.AccuracyGaugeDisplayNotStarted;
                    }
                }
                else
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                    return "--";
                }
            }
            else if (key == "SpeedQuality")
            {
                if (((CoastdownGTR15Settings)plugin.MySetting).SpeedQualityCheck)
                {
                    CoastdownGTR15TestResult testRun;
                    // Online, the gauge follows the run in progress, or else the last finished
                    // run. Offline, it finds the run whose start and end times enclose the sample
                    // time. When no run is found, nothing is returned here and the base gauge
                    // handling takes over.
                    if (plugin.IsInOnlineMode == true)
                    {
                        testRun = plugin.LastRunInitiated ?? plugin.LastRunCompleted;
                    }
                    else
                    {
                        var utcTimeOfSample = record.GetUtcTimeIncludingDay();
                        testRun = plugin.SelectedGridArea?.ResultItems?.Find(c => c.StartTime <= utcTimeOfSample && utcTimeOfSample <= c.EndTime) as CoastdownGTR15TestResult;
                    }

                    if (testRun != null)
                    {
                        if (testRun.SpeedQualityFailed)
                        {
                            valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                            return Properties.Resources.SpeedQualityFail;
                        }
                        else
                        {
                            valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                            return Properties.Resources.SpeedQualityPass;
                        }
                    }
                }
                else
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                    return "--";
                }
            }
            else if (key == "ForceDiffValue" || key == "ForceDiffPercentage" || key == "ForceJudgement")
            {
                // The force gauges show "--" when no category is selected or when the overlap
                // check returns null.
                if (string.IsNullOrEmpty(plugin.SelectedGridArea?.SelectedCategory))
                {
                    return "--";
                }

                // The gauge passes false, so the selected category is the later range and is
                // compared with the range before it. The connector, by contrast, compares a
                // category with the range after it.
                var result = this.ValidateOverlappingRegion(plugin, plugin.SelectedGridArea?.SelectedCategory, false, plugin.SelectedGridArea, out double forceValueDifference, out double forcePercentageDifference);
                valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                if (result == null)
                {
                    return "--";
                }

                // The value and the percentage are NotOK when negative, meaning the later range's
                // high-speed force is the larger one. The judgement follows the tolerance result.
                // ForceDiffValue is returned as a double, the percentage as text with two
                // decimals.
                if (key == "ForceDiffValue")
                {
                    valueCategory = forceValueDifference < 0 ? DashBoardDataEventArgs.ValueCategory.NotOK : DashBoardDataEventArgs.ValueCategory.OK;
                    return forceValueDifference;
                }
                else if (key == "ForceDiffPercentage")
                {
                    valueCategory = forcePercentageDifference < 0 ? DashBoardDataEventArgs.ValueCategory.NotOK : DashBoardDataEventArgs.ValueCategory.OK;
                    return forcePercentageDifference.ToString("0.00");
                }
                else
                {
                    valueCategory = result == true ? DashBoardDataEventArgs.ValueCategory.OK : DashBoardDataEventArgs.ValueCategory.NotOK;
                    return result == false ? PluginBase.Properties.Resources.NotOK : PluginBase.Properties.Resources.OK;
                }
            }
            else if (plugin.MySetting != null && ((CoastdownGTR15Settings)plugin.MySetting).SpeedRanges != null)
            {
                // Keys of the form Run-{range id} count the selected non-aggregate runs in that
                // range's category, or 0 when no grid is selected.
                for (int i = 0; i < ((CoastdownGTR15Settings)plugin.MySetting).SpeedRanges.Count; i++)
                {
                    var rng = ((CoastdownGTR15Settings)plugin.MySetting).SpeedRanges[i];
                    if (key == $"Run-{rng.Id}")
                    {
                        return plugin.SelectedGridArea?.Results?.Count(c => c.IsAggregateRow == false && c.IsSelected && c.Category == rng.CategoryID) ?? 0;
                    }
                }
            }

            // Keys not handled above, and SpeedQuality with no matching run, go to the base class.
            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        /// <inheritdoc/>
        protected override List<ITestSetup> AllTestSetups(CoastdownGTR15TestViewModel plugin, SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            var allTestSetups = new List<ITestSetup>();
            var settings = (CoastdownGTR15Settings)plugin.MySetting;

            // Only ranges whose StartSpeed is above EndSpeed get a setup; other ranges are skipped
            // without notice.
            foreach (var range in settings.SpeedRanges)
            {
                if (range.StartSpeed > range.EndSpeed)
                {
                    var speedConds = new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>();
                    range.BuildSpeedBreaks(settings.BreakDownIntervalInBaseUnit, settings.SpeedRanges);
                    // Every speed break and both overlap speeds become speed conditions joined by
                    // OR, each tagged with its id in SourceDescription.
                    foreach (var brk in range.SpeedBreaks)
                    {
                        speedConds.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), brk.Speed, false, true) { SourceDescription = brk.Id });
                    }

                    if (range.OverlappingHighSpeedKmh != null)
                    {
                        speedConds.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), range.OverlappingHighSpeedKmh.Speed, false, true) { SourceDescription = range.OverlappingHighSpeedKmh.Id });
                    }

                    if (range.OverlappingLowSpeedKmh != null)
                    {
                        speedConds.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), range.OverlappingLowSpeedKmh.Speed, false, true) { SourceDescription = range.OverlappingLowSpeedKmh.Id });
                    }

                    var speedBreaks = new OrCondition(speedConds);

                    MelmevoChannel? usedChannel = null;
                    // When a trigger is required and set, the derived TriggerChannelOnOff channel
                    // replaces the heading checks in the conditions below.
                    if (settings.RequiresTrigger && settings.TriggerChannel.IsEmpty == false)
                    {
                        usedChannel = new MelmevoChannel("TriggerChannelOnOff", 0);
                    }

                    var speedChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                    var yawChannel = new MelmevoChannel("DirectionDifferenceFromFirstRun", 0, "degrees");
                    // lastSpeed holds when speed is at or below EndSpeed; firstSpeed holds when
                    // speed is above StartSpeed.
                    var lastSpeed = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean> { new TestCondition(speedChannel, TriggerCondition.LessThanOrEqual, range.EndSpeed, true) });
                    var firstSpeed = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean> { new TestCondition(speedChannel, TriggerCondition.GreaterThan, range.StartSpeed, true) });
                    AndCondition retraceCondition;
                    OrCondition runCondition;
                    if (usedChannel == null)
                    {
                        // Without a trigger, retraceCondition needs speed to cross StartSpeed and
                        // be at or below it, with DirectionDifferenceFromFirstRun at most 15° or
                        // at least 165°. runCondition holds when speed is above StartSpeed or the
                        // heading difference is strictly between 15° and 165°. Before any run sets
                        // InitialTestHeading, the difference channel reads 0, which passes the
                        // heading test.
                        retraceCondition = new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(speedChannel, TriggerCondition.ValueCrossed, range.StartSpeed, true),
                            new TestCondition(speedChannel, TriggerCondition.LessThanOrEqual, range.StartSpeed, true),
                            new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean> { new TestCondition(yawChannel, TriggerCondition.LessThanOrEqual, 15, true), new TestCondition(yawChannel, TriggerCondition.GreaterThanOrEqual, 165, true) }),
                        });

                        runCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(speedChannel, TriggerCondition.GreaterThan, range.StartSpeed, true),
                            new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean> { new TestCondition(yawChannel, TriggerCondition.GreaterThan, 15, true), new TestCondition(yawChannel, TriggerCondition.LessThan, 165, true), }),
                        });
                    }
                    else
                    {
                        // With a trigger, the heading terms are replaced by TriggerChannelOnOff
                        // equal to 1 in retraceCondition and equal to 0 in runCondition.
                        retraceCondition = new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(speedChannel, TriggerCondition.ValueCrossed, range.StartSpeed, true),
                            new TestCondition(speedChannel, TriggerCondition.LessThanOrEqual, range.StartSpeed, true),
                            new TestCondition(usedChannel, TriggerCondition.Equal, 1, true),
                        });

                        runCondition = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(speedChannel, TriggerCondition.GreaterThan, range.StartSpeed, true),
                            new TestCondition(usedChannel, TriggerCondition.Equal, 0, true),
                        });
                    }

                    // The setup id is the range id. TestRunInitiated finds setups by it, and
                    // OverallTestSummary keys its force lists on it.
                    TestSetup setup = session.PrepareBasicTestSetup(plugin, retraceCondition, lastSpeed, runCondition, (Condition)speedBreaks, firstSpeed, null, null, null, null);
                    setup.Id = range.Id;
                    allTestSetups.Add(setup);
                }
            }

            // The entry for this session is replaced on every call.
            plugin.TestSetups[session.SessionKey] = allTestSetups;
            return allTestSetups;
        }

        /// <inheritdoc/>
        protected override ReportHeaderBase FetchReportHeader(CoastdownGTR15TestViewModel plugin)
        {
            // The header receives a delegate that reads HeadingWithParametersToDisplay when
            // called, so it sees the value current at that time.
            return new CoastDownGTR15ReportHeader(GetSessionDataList<CoastdownGTR15SessionData>(plugin), (CoastdownGTR15Settings)plugin.MySetting, () => plugin.HeadingWithParametersToDisplay);
        }

        /// <inheritdoc/>
        protected override System.Windows.Size? GetReportAutoExportPdfSizeInInches(PluginViewModelBase plugin)
        {
            // Auto-exported PDF reports use a fixed page size of 16.5 by 11.75 inches.
            return new System.Windows.Size(16.5, 11.75);
        }

        /// <inheritdoc/>
        protected override string? ReportValidationErrorMessage(CoastdownGTR15TestViewModel plugin)
        {
            // A report is refused when any grid has a category whose counts of selected forward
            // (Direction 1) and reverse (Direction 2) runs differ. Null means valid.
            foreach (var grid in plugin.ResultGrids)
            {
                foreach (var cat in plugin.ResultCategoriesAvailable)
                {
                    if (grid.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 1) != grid.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 2))
                    {
                        return Properties.Resources.ReportValidation_EqualRuns;
                    }
                }
            }

            return null;
        }

        /// <inheritdoc/>
        protected override IEnumerable<ReportDataBase> GetReportDataSet(CoastdownGTR15TestViewModel plugin, Type? ReportDatabaseType, ReportHeaderBase header)
        {
            // Works on the selected grid's non-aggregate rows. UsedForReport is cleared first
            // because the custom layout marks rows as it consumes them.
            var settings = (CoastdownGTR15Settings)plugin.MySetting;
            var items = ((CoastdownGTR15TestViewModel)plugin).SelectedGridArea.ResultItems.Cast<CoastdownGTR15TestResult>().Where(c => c.IsAggregateRow == false).ToList();
            var hasNotes = items.Any(c => !string.IsNullOrEmpty(c.Notes));
            items.ForEach(c => c.UsedForReport = false);
            if (ReportDatabaseType == typeof(CoastDownCustomReportDataSet))
            {
                List<CoastDownCustomReportDataSet> finalReport = new List<CoastDownCustomReportDataSet>();
                // Each pass takes, for every speed range in order, the first unconsumed run of its
                // category and emits one row per speed break, highest index first. The loop ends
                // on the first pass that finds no run. Example: range A with 3 runs and range B
                // with 2 give passes A1 B1, A2 B2, A3, then stop. Unselected runs are included,
                // with IsSelected copied.
                while (true)
                {
                    var rowsForReport = new List<CoastDownCustomReportDataSet>();
                    bool hasUniqueRow = false;
                    for (int i = 0; i < settings.SpeedRanges.Count; i++)
                    {
                        SpeedRange range = settings.SpeedRanges[i];
                        var itemRow = items.FirstOrDefault(c => c.Category == range.CategoryID && !c.UsedForReport);
                        if (itemRow != null)
                        {
                            hasUniqueRow = true;
                            itemRow.UsedForReport = true;
                            range.BuildSpeedBreaks(settings.BreakDownIntervalInBaseUnit, settings.SpeedRanges);

                            var session = ((CoastDownGTR15ReportHeader)header).GetSessionData(itemRow.SessionKey);
                            for (int index = range.SpeedBreaks.Count - 1; index >= 0; index--)
                            {
                                var brk = range.SpeedBreaks[index];
                                var columnWiseRow = new CoastDownCustomReportDataSet(header);
                                columnWiseRow.IsSelected = itemRow.IsSelected;
                                columnWiseRow.Runs = itemRow.Run;
                                // Times are shifted by the session's time-zone offset. A run
                                // without CalculatedEndTime gets an empty end time.
                                columnWiseRow.StartTime = GetLocalTime(itemRow.StartTime, session.TimeZoneOffSetInSeconds);
                                columnWiseRow.EndTime = itemRow.CalculatedEndTime.HasValue ? GetLocalTime(itemRow.CalculatedEndTime.Value, session.TimeZoneOffSetInSeconds) : string.Empty;
                                columnWiseRow.IntervalCaption = itemRow.GetColumnCaptionWithUnit(brk.Id);
                                columnWiseRow.Interval = Convert.ToDouble(itemRow.GetPropertyValueForDynamicColumn(brk.Id));
                                columnWiseRow.Direction = itemRow.Direction;
                                columnWiseRow.Notes = itemRow.Notes;
                                columnWiseRow.HasNotes = hasNotes;
                                columnWiseRow.EndSpeedInUserUnit = CommonFunctions.Instance.ConvertToUserUnit(brk.Speed, ParameterUnitType.Speed);
                                columnWiseRow.BindingPropertyName = brk.Id;
                                rowsForReport.Add(columnWiseRow);
                            }
                        }
                    }

                    if (!hasUniqueRow)
                    {
                        break;
                    }
                    else
                    {
                        finalReport.AddRange(rowsForReport);
                    }
                }

                // Uses the SpeedBreaks already built for each range. Accuracy per break is
                // computed over the selected runs of the range's category and written to every row
                // of that break. When it is null or exactly 100, the rows keep their default.
                for (int i = 0; i < settings.SpeedRanges.Count; i++)
                {
                    SpeedRange range = settings.SpeedRanges[i];
                    for (int index = range.SpeedBreaks.Count - 1; index >= 0; index--)
                    {
                        var brk = range.SpeedBreaks[index];
                        // Add one accuracy row
                        var gridInfo = new GridColumnInfo((MultipleRunsTestViewModel)plugin, brk.Id, ParameterUnitType.Time, null, new ResultColumnAttribute(0), new ResourceMapper(brk.Caption), true);
                        IMelmevoData? cumulativeAccuracy = GetAccuracy(plugin, gridInfo, ((CoastdownGTR15TestViewModel)plugin).SelectedGridArea.ResultItems.Cast<CoastdownGTR15TestResult>().Where(c => c.IsSelected && c.IsAggregateRow == false), range.CategoryID);
                        string accuracyVal = cumulativeAccuracy?.ToString() ?? string.Empty;
                        if (cumulativeAccuracy != null && Convert.ToDouble(cumulativeAccuracy) != 100)
                        {
                            foreach (var row in finalReport.Where(c => c.BindingPropertyName == brk.Id))
                            {
                                row.Accuracy = accuracyVal.ToString();
                            }
                        }
                    }
                }

                foreach (var item in finalReport)
                {
                    yield return item;
                }
            }
            else
            {
                // In the per-run layout every row gets the same overall times: the earliest
                // StartTime and the latest CalculatedEndTime, with a missing end time counted as
                // 0.
                string startTime = string.Empty;
                string endTime = string.Empty;
                var sessionData = ((CoastdownGTR15TestViewModel)plugin).SelectedGridArea.SessionData;
                var results = items.ToList();
                if (results.Count != 0)
                {
                    startTime = GetLocalTime(results.Min(c => c.StartTime), sessionData.TimeZoneOffSetInSeconds);
                    endTime = GetLocalTime(results.Max(c => c.CalculatedEndTime ?? (TimeSeconds)0d), sessionData.TimeZoneOffSetInSeconds);
                }

                foreach (var testRun in items)
                {
                    var result = new CoastDownTestRunReportDataSet((ReportHeaderBase<CoastdownGTR15SessionData, CoastdownGTR15Settings>)header, testRun, null);
                    result.TestStartTime = startTime;
                    result.TestEndTime = endTime;
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Gets the local time.
        /// </summary>
        /// <param name="utcTime">The UTC time.</param>
        /// <param name="offsetInSeconds">The offset in seconds.</param>
        /// <returns>Time in user friendly format with local timezone.</returns>
        internal static string GetLocalTime(TimeSeconds utcTime, double? offsetInSeconds)
        {
            // The seconds value is added to today's midnight and shifted by the offset; only the
            // time of day is kept, so a result past midnight wraps. Example: 86000 s plus an
            // offset of 3600 s is 89600 s, shown as 3200 s. A null offset leaves the time
            // unshifted.
            DateTime combineDateTime = DateTime.Today.AddSeconds(utcTime);
            if (offsetInSeconds.HasValue)
            {
                combineDateTime = combineDateTime.AddSeconds(offsetInSeconds.Value);
            }

            TimeSeconds timeInDay = (TimeSeconds)(combineDateTime - combineDateTime.Date).TotalSeconds;
            return timeInDay.ToString();
        }

        /// <inheritdoc/>
        protected override string CsvExportContent(CoastdownGTR15TestViewModel plugin)
        {
            var gridItem = plugin.SelectedGridSession;
            var settings = (CoastdownGTR15Settings)plugin.MySetting;
            // The columns are the grid's non-config, non-notes columns in sorted order, followed
            // by one time column per speed break of every range. totalStaticColumns marks where
            // the break columns begin, and the accuracy row depends on that.
            List<GridColumnInfo> visibleColumns = plugin.SelectedGridArea.GridColumns.Where(c => !c.TestConfigBasedColumn && c.IsNotesColumn == false).ToList();
            GridColumnInfo? notesColumn = plugin.SelectedGridArea.GridColumns.FirstOrDefault(c => c.IsNotesColumn);
            visibleColumns.Sort();

            int totalStaticColumns = visibleColumns.Count;

            for (int i = 0; i < settings.SpeedRanges.Count; i++)
            {
                var range = settings.SpeedRanges[i];
                range.BuildSpeedBreaks(settings.BreakDownIntervalInBaseUnit, settings.SpeedRanges);
                // gridIndex restarts at totalStaticColumns + 1 for every range, so break columns
                // of different ranges share ResultColumnAttribute numbers. Their order in the
                // export is the order in which they are appended.
                int gridIndex = totalStaticColumns + 1;

                foreach (var brk in range.SpeedBreaks)
                {
                    var gridInfo = new GridColumnInfo((MultipleRunsTestViewModel)plugin, brk.Id, ParameterUnitType.Time, null, new ResultColumnAttribute(gridIndex), new ResourceMapper(brk.Caption), true);
                    gridInfo.RefreshGridColumn();
                    visibleColumns.Add(gridInfo);
                    gridIndex++;
                }
            }

            string csvContent = string.Empty;
            CoastdownGTR15SessionData session = (CoastdownGTR15SessionData)gridItem.SessionData;
            // The settings block comes first, one "label,value" line each. Values cast to
            // AccelerationG, SpeedKilometresPerHour and TimeAlwaysInSeconds take those types'
            // string form, with unit labels from FormatOptions.
            csvContent += Properties.Resources.TimeZone + "," + session.TimeZone + "\r\n";
            csvContent += Properties.Resources.TestDate + "," + (session.TestDate?.ToString("dd-MMM-yyyy") ?? string.Empty) + "\r\n";
            csvContent += Properties.Resources.Trigger + "\r\n";
            csvContent += Properties.Resources.RequiresTrigger + "," + (settings.RequiresTrigger ? Properties.Resources.On : Properties.Resources.Off) + "\r\n";
            csvContent += Properties.Resources.TriggerChannel + "," + ((settings.TriggerChannel != null && !settings.TriggerChannel.IsEmpty) ? settings.TriggerChannel.CaptionWithoutUnits : string.Empty) + "\r\n";
            csvContent += Properties.Resources.Accuracy + "\r\n";
            csvContent += Properties.Resources.StatisticalAccuracy + "," + settings.StatisticalAccuracy + "\r\n";
            csvContent += Properties.Resources.MinimumSets + "," + settings.MinimumSets + "\r\n";
            csvContent += Properties.Resources.RunPairAvgMethod + "," + settings.MeanCalculationMethod + "\r\n";
            csvContent += Properties.Resources.FinalAvgMethod + "," + settings.FinalAvgMethod + "\r\n";
            csvContent += Properties.Resources.Decel + "\r\n";
            csvContent += Properties.Resources.MaximumDeceleration + " (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")," + (AccelerationG)settings.MaximumDeceleration + "\r\n";
            csvContent += Properties.Resources.SmoothLevel + "," + settings.DecelChannelSmoothLevel + "\r\n";
            csvContent += Properties.Resources.SpeedQuality + "\r\n";
            csvContent += Properties.Resources.SpeedQualityCheck + "," + (settings.SpeedQualityCheck ? Properties.Resources.On : Properties.Resources.Off) + "\r\n";
            csvContent += Properties.Resources.SpeedQualitySpeedThreshold + " (" + FormatOptions.Instance.Speed.Units.LocalisedString() + ")," + (SpeedKilometresPerHour)settings.SpeedQualitySpeedThreshold + "\r\n";
            csvContent += Properties.Resources.SpeedQualityTimeRange + " (s)," + (TimeAlwaysInSeconds)settings.SpeedQualityTimeRange + "\r\n\r\n";

            // The main table has run use, a heading sign (+ for Direction 1, - otherwise), every
            // visible column and then notes. "s²" in captions becomes "s sq.". Only non-aggregate
            // rows that are valid or selected are written.
            csvContent += Properties.Resources.RunUse + "," + Properties.Resources.Heading + ",";
            for (int index = 0; index < visibleColumns.Count; index++)
            {
                csvContent += visibleColumns[index].Caption.Replace("s²", "s sq.") + ",";
            }

            csvContent += Properties.Resources.Notes + "\r\n";

            var visibleCalculatedValues = new Dictionary<int, List<double>>();
            foreach (var row in gridItem.ResultItems)
            {
                if (row.IsAggregateRow == false && (row.IsValid || row.IsSelected))
                {
                    csvContent += (row.IsSelected ? Properties.Resources.On : Properties.Resources.Off) + ",";
                    csvContent += (row.Direction == 1 ? "+" : "-") + ",";

                    for (int index = 0; index < visibleColumns.Count; index++)
                    {
                        var rowValue = row.GetPropertyValue(visibleColumns[index]);
                        var sValue = (rowValue ?? string.Empty).ToString();
                        // Numeric cells (double or IMelmevoData) are collected under their
                        // position in visibleColumns for the statistics rows below. Text cells are
                        // only written out.
                        if (rowValue is double || rowValue is IMelmevoData)
                        {
                            List<double> values;
                            if (visibleCalculatedValues.ContainsKey(index))
                            {
                                values = visibleCalculatedValues[index];
                            }
                            else
                            {
                                values = new List<double>();
                                visibleCalculatedValues.Add(index, values);
                            }

                            values.Add(Convert.ToDouble(rowValue));
                        }

                        csvContent += sValue + ",";
                    }

                    if (notesColumn != null)
                    {
                        var sValue = (row.GetPropertyValue(notesColumn) ?? string.Empty).ToString();
                        csvContent += sValue + "\r\n";
                    }
                    else
                    {
                        csvContent += "\r\n";
                    }
                }
            }

            // Average, Max and Min rows appear when any column has more than one numeric value,
            // and a column gets a number only when it has more than one. The loops start at index
            // 1 because the label takes the slot of column 0. Values are converted by
            // GetValueInDefaultUnit.
            if (visibleCalculatedValues.Values.Any(c => c.Count > 1))
            {
                csvContent += ",," + PluginBase.Properties.Resources.AverageRun + ",";
                for (int index = 1; index < visibleColumns.Count; index++)
                {
                    if (visibleCalculatedValues.ContainsKey(index))
                    {
                        if (visibleCalculatedValues[index].Count > 1)
                        {
                            var averageVal = visibleCalculatedValues[index].Average();
                            csvContent += CommonFunctions.Instance.GetValueInDefaultUnit(averageVal, visibleColumns[index].UnitType).ToString();
                        }
                    }

                    if (index == visibleColumns.Count - 1)
                    {
                        csvContent += "\r\n";
                    }
                    else
                    {
                        csvContent += ",";
                    }
                }

                csvContent += ",," + PluginBase.Properties.Resources.Max + ",";
                for (int index = 1; index < visibleColumns.Count; index++)
                {
                    if (visibleCalculatedValues.ContainsKey(index))
                    {
                        if (visibleCalculatedValues[index].Count > 1)
                        {
                            var averageVal = visibleCalculatedValues[index].Max();
                            csvContent += CommonFunctions.Instance.GetValueInDefaultUnit(averageVal, visibleColumns[index].UnitType).ToString();
                        }
                    }

                    if (index == visibleColumns.Count - 1)
                    {
                        csvContent += "\r\n";
                    }
                    else
                    {
                        csvContent += ",";
                    }
                }

                csvContent += ",," + PluginBase.Properties.Resources.Min + ",";
                for (int index = 1; index < visibleColumns.Count; index++)
                {
                    if (visibleCalculatedValues.ContainsKey(index))
                    {
                        if (visibleCalculatedValues[index].Count > 1)
                        {
                            var averageVal = visibleCalculatedValues[index].Min();
                            csvContent += CommonFunctions.Instance.GetValueInDefaultUnit(averageVal, visibleColumns[index].UnitType).ToString();
                        }
                    }

                    if (index == visibleColumns.Count - 1)
                    {
                        csvContent += "\r\n";
                    }
                    else
                    {
                        csvContent += ",";
                    }
                }
            }

            // Standard Deviation
            if (visibleCalculatedValues.Values.Any(c => c.Count > 2))
            {
                // The standard deviation row needs more than two values in some column, and a
                // column is filled only when it has more than two of its own.
                csvContent += ",," + PluginBase.Properties.Resources.StdDev + ",";
                for (int index = 1; index < visibleColumns.Count; index++)
                {
                    if (visibleCalculatedValues.ContainsKey(index))
                    {
                        if (visibleCalculatedValues[index].Count > 2)
                        {
                            var averageVal = visibleCalculatedValues[index].StdDev();
                            csvContent += CommonFunctions.Instance.GetValueInDefaultUnit(averageVal, visibleColumns[index].UnitType).ToString();
                        }
                    }

                    if (index == visibleColumns.Count - 1)
                    {
                        csvContent += "\r\n";
                    }
                    else
                    {
                        csvContent += ",";
                    }
                }
            }

            {
                // Only break columns (index ≥ totalStaticColumns) get an accuracy value.
                // Categories are tried in order, and the last result is kept unless a non-null
                // value other than 100 stops the search. Example: category A at 100 and B at 1.8
                // show 1.8; all null shows empty.
                csvContent += ",," + PluginBase.Properties.Resources.Accuracy + ",";
                for (int index = 1; index < visibleColumns.Count; index++)
                {
                    if (index >= totalStaticColumns)
                    {
                        string cumulativeAccuracy = string.Empty;
                        foreach (var cat in plugin.ResultCategoriesAvailable)
                        {
                            var calcAccuracy = this.GetAccuracy(plugin, visibleColumns[index], gridItem.ResultItems.Cast<CoastdownGTR15TestResult>().Where(c => c.IsSelected && c.IsAggregateRow == false), cat.Id);
                            cumulativeAccuracy = calcAccuracy?.ToString() ?? string.Empty;
                            if (calcAccuracy != null && Convert.ToDouble(calcAccuracy) != 100)
                            {
                                break;
                            }
                        }

                        csvContent += (cumulativeAccuracy?.ToString() ?? string.Empty);
                    }

                    if (index == visibleColumns.Count - 1)
                    {
                        csvContent += "\r\n";
                    }
                    else
                    {
                        csvContent += ",";
                    }
                }
            }

            // Two more tables follow with the same columns, first Direction 1 runs and then
            // Direction 2 runs. They use the same valid-or-selected filter but have no statistics
            // rows.
            csvContent += "\r\n\r\n" + Properties.Resources.RunUse + "," + Properties.Resources.Heading + ",";
            for (int index = 0; index < visibleColumns.Count; index++)
            {
                csvContent += visibleColumns[index].Caption.Replace("s²", "s sq.") + ",";
            }

            csvContent += Properties.Resources.Notes + "\r\n";
            foreach (var row in gridItem.ResultItems)
            {
                if (row.IsAggregateRow == false && row.Direction == 1 && (row.IsValid || row.IsSelected))
                {
                    csvContent += (row.IsSelected ? Properties.Resources.On : Properties.Resources.Off) + ",";
                    csvContent += "+" + ",";

                    for (int index = 0; index < visibleColumns.Count; index++)
                    {
                        var sValue = (row.GetPropertyValue(visibleColumns[index]) ?? string.Empty).ToString();
                        csvContent += sValue + ",";
                    }

                    if (notesColumn != null)
                    {
                        var sValue = (row.GetPropertyValue(notesColumn) ?? string.Empty).ToString();
                        csvContent += sValue + "\r\n";
                    }
                    else
                    {
                        csvContent += "\r\n";
                    }
                }
            }

            csvContent += "\r\n\r\n" + Properties.Resources.RunUse + "," + Properties.Resources.Heading + ",";
            for (int index = 0; index < visibleColumns.Count; index++)
            {
                csvContent += visibleColumns[index].Caption.Replace("s²", "s sq.") + ",";
            }

            csvContent += Properties.Resources.Notes + "\r\n";
            foreach (var row in gridItem.ResultItems)
            {
                if (row.IsAggregateRow == false && row.Direction == 2 && (row.IsValid || row.IsSelected))
                {
                    csvContent += (row.IsSelected ? Properties.Resources.On : Properties.Resources.Off) + ",";
                    csvContent += "-" + ",";

                    for (int index = 0; index < visibleColumns.Count; index++)
                    {
                        var sValue = (row.GetPropertyValue(visibleColumns[index]) ?? string.Empty).ToString();
                        csvContent += sValue + ",";
                    }

                    if (notesColumn != null)
                    {
                        var sValue = (row.GetPropertyValue(notesColumn) ?? string.Empty).ToString();
                        csvContent += sValue + "\r\n";
                    }
                    else
                    {
                        csvContent += "\r\n";
                    }
                }
            }

            // The whole export is one string with CRLF line endings.
            return csvContent;
        }

        /// <summary>
        /// Determines whether [has necessary session data for overlap calculations] [the specified session data].
        /// </summary>
        /// <param name="sessionData">The session Data.</param>
        /// <returns>true if data is available, otherwise false.</returns>
        private bool HasNecessarySessionDataForOverlapCalculations(CoastdownGTR15SessionData sessionData)
        {
            // All three values must be present and above zero: vehicle mass at start, vehicle mass
            // at end and CMmin.
            if (sessionData.VehicleMassAtStart.HasValue && sessionData.VehicleMassAtStart > 0)
            {
                if (sessionData.VehicleMassAtEnd.HasValue && sessionData.VehicleMassAtEnd > 0)
                {
                    if (sessionData.CMmin.HasValue && sessionData.CMmin > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc/>
        protected override string OverallTestSummary(CoastdownGTR15TestViewModel plugin, string sessionKey, SessionDataBase sessionData, List<CoastdownGTR15TestResult> allCompletedTests)
        {
            CoastdownGTR15SessionData session = (CoastdownGTR15SessionData)sessionData;
            // Both force lists are cleared on every summary, so they only hold forces from the
            // current selection. When the session data check fails they stay empty, and
            // ValidateOverlappingRegion returns null.
            session.AverageLowSpeedForceInN.Clear();
            session.AverageHighSpeedForceInN.Clear();

            //The overlapping region force calculation will be done only when the required data is available
            if (this.HasNecessarySessionDataForOverlapCalculations(sessionData as CoastdownGTR15SessionData))
            {
                // Only selected completed runs count. Their overlap data is grouped by overlap
                // category id, separately for each direction and for the low and high side.
                var allSelected = allCompletedTests.Where(c => c.IsSelected).ToList();
                if (allSelected.Count > 0)
                {
                    var settings = plugin.MySetting as CoastdownGTR15Settings;

                    //Create grouping of low speed overlaps, so that all runs in one direction under one group can be averaged
                    var lowSpeedOverlapsGrouping = allSelected.Where(d => d.LowSpeedOverlappingData != null && d.Direction == 1).Select(c => (c.LowSpeedOverlappingData.Value.overlapCatId, c.LowSpeedOverlappingData.Value.timeTaken, c.LowSpeedOverlappingData.Value.overlapStartSpeed, c.LowSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(c => c.overlapCatId).OrderBy(g => g.Key).ToList();
                    var lowSpeedOverlapsGroupingBackward = allSelected.Where(d => d.LowSpeedOverlappingData != null && d.Direction == 2).Select(c => (c.LowSpeedOverlappingData.Value.overlapCatId, c.LowSpeedOverlappingData.Value.timeTaken, c.LowSpeedOverlappingData.Value.overlapStartSpeed, c.LowSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(c => c.overlapCatId).OrderBy(g => g.Key).ToList();

                    //Create grouping of high speed overlaps, so that all runs in one direction under one group can be averaged
                    var highSpeedOverlapsGrouping = allSelected.Where(d => d.HighSpeedOverlappingData != null && d.Direction == 1).Select(c => (c.HighSpeedOverlappingData.Value.overlapCatId, c.HighSpeedOverlappingData.Value.timeTaken, c.HighSpeedOverlappingData.Value.overlapStartSpeed, c.HighSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(c => c.overlapCatId).OrderBy(g => g.Key).ToList();
                    var highSpeedOverlapsGroupingBackward = allSelected.Where(d => d.HighSpeedOverlappingData != null && d.Direction == 2).Select(c => (c.HighSpeedOverlappingData.Value.overlapCatId, c.HighSpeedOverlappingData.Value.timeTaken, c.HighSpeedOverlappingData.Value.overlapStartSpeed, c.HighSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(c => c.overlapCatId).OrderBy(g => g.Key).ToList();

                    // Each forward high-speed group needs a range whose StartSpeed and
                    // OverlappingHighSpeedKmh match the group's first entry within 0.001, and a
                    // reverse group with the same key. The force is then stored under that range's
                    // id. Empty keys, no matching range or no reverse partner give no force.
                    foreach (var highSpeedGroup1 in highSpeedOverlapsGrouping)
                    {
                        if (!string.IsNullOrEmpty(highSpeedGroup1.Key))
                        {
                            var speedRange = settings.SpeedRanges.FirstOrDefault(c => c.OverlappingHighSpeedKmh != null && Math.Abs(c.StartSpeed - highSpeedGroup1.First().overlapStartSpeed) < 0.001 && Math.Abs(c.OverlappingHighSpeedKmh.Speed - highSpeedGroup1.First().overlapEndSpeed) < 0.001);
                            if (speedRange != null)
                            {
                                //This range represents force opposite direction will match with same range, so that it can be used to form formula
                                var reverseMatchingRange = highSpeedOverlapsGroupingBackward.Find(c => c.Key == highSpeedGroup1.Key);
                                if (reverseMatchingRange != null)
                                {
                                    // The time taken in each direction is reduced to its harmonic
                                    // mean; for example, 4 s and 6 s give 4.8 s.
                                    var harmonicAvgOfTimeTakenInForward = highSpeedGroup1.Select(c => (double)c.timeTaken).ToList().HarmonicAverage();
                                    var harmonicAvgOfTimeTakenInBackward = reverseMatchingRange.Select(c => (double)c.timeTaken).ToList().HarmonicAverage();
                                    // CalculateForce rounds the mass term to a whole number: the
                                    // average of start and end mass plus (CMmin + 100) × 0.03. It
                                    // multiplies that by the speed drop converted with
                                    // SpeedConstants.KilometresPerHourToMetresPerSecond and
                                    // divides by the harmonic mean of the two direction times.
                                    // Example: masses 1500 and 1520 with CMmin 0 give 1513;
                                    // direction times 4 s and 6 s give 4.8 s.
                                    var finalForceValue = this.CalculateForce(session.VehicleMassAtStart.Value, session.VehicleMassAtEnd.Value, session.CMmin.Value, highSpeedGroup1.First().overlapStartSpeed, highSpeedGroup1.First().overlapEndSpeed, harmonicAvgOfTimeTakenInForward, harmonicAvgOfTimeTakenInBackward);
                                    session.AverageHighSpeedForceInN.Add((speedRange.Id, finalForceValue));
                                }
                            }
                        }
                    }

                    // Low-speed groups follow the same steps, matching on OverlappingLowSpeedKmh
                    // and EndSpeed instead.
                    foreach (var lowSpeedGroup1 in lowSpeedOverlapsGrouping)
                    {
                        if (!string.IsNullOrEmpty(lowSpeedGroup1.Key))
                        {
                            var speedRange = settings.SpeedRanges.FirstOrDefault(c => c.OverlappingLowSpeedKmh != null && Math.Abs(c.OverlappingLowSpeedKmh.Speed - lowSpeedGroup1.First().overlapStartSpeed) < 0.001 && Math.Abs(c.EndSpeed - lowSpeedGroup1.First().overlapEndSpeed) < 0.001);
                            if (speedRange != null)
                            {
                                //This range represents force opposite direction will match with same range, so that it can be used to form formula
                                var reverseMatchingRange = lowSpeedOverlapsGroupingBackward.Find(c => c.Key == lowSpeedGroup1.Key);
                                if (reverseMatchingRange != null)
                                {
                                    var harmonicAvgOfTimeTakenInForward = lowSpeedGroup1.Select(c => (double)c.timeTaken).ToList().HarmonicAverage();
                                    var harmonicAvgOfTimeTakenInBackward = reverseMatchingRange.Select(c => (double)c.timeTaken).ToList().HarmonicAverage();
                                    var finalForceValue = this.CalculateForce(session.VehicleMassAtStart.Value, session.VehicleMassAtEnd.Value, session.CMmin.Value, lowSpeedGroup1.First().overlapStartSpeed, lowSpeedGroup1.First().overlapEndSpeed, harmonicAvgOfTimeTakenInForward, harmonicAvgOfTimeTakenInBackward);
                                    session.AverageLowSpeedForceInN.Add((speedRange.Id, finalForceValue));
                                }
                            }
                        }
                    }
                }
            }

            // The base summary runs only after the force lists are filled.
            return base.OverallTestSummary(plugin, sessionKey, sessionData, allCompletedTests);
        }

        /// <summary>
        /// Calculate force using new formula.
        /// </summary>
        /// <param name="vehicleMassAtStart">Start Mass.</param>
        /// <param name="vehicleMassAtEnd">End mass.</param>
        /// <param name="cmmin">Cmmin value.</param>
        /// <param name="overlapStartSpeed">StartSpeed.</param>
        /// <param name="overlapEndSpeed">EndSpeed.</param>
        /// <param name="harmonicAvgOfTimeTakenInOverlapDirection1">Time taken for instant 1.</param>
        /// <param name="harmonicAvgOfTimeTakenInOverlapDirection2">Time taken for instance 2.</param>
        /// <returns>Force Value.</returns>
        private double CalculateForce(double vehicleMassAtStart, double vehicleMassAtEnd, double cmmin, SpeedKilometresPerHour overlapStartSpeed, SpeedKilometresPerHour overlapEndSpeed, double harmonicAvgOfTimeTakenInOverlapDirection1, double harmonicAvgOfTimeTakenInOverlapDirection2)
        {
            //Formula ( (AL + BL) / 2 + (CMmin + 100) * 0.03 ) * (A1 - A2) / t1)
            return Math.Round((vehicleMassAtStart + vehicleMassAtEnd) / 2 + (cmmin + 100) * 0.03, 0) * (Math.Abs((double)overlapEndSpeed - (double)overlapStartSpeed) * SpeedConstants.KilometresPerHourToMetresPerSecond / (2 / ((1 / harmonicAvgOfTimeTakenInOverlapDirection1) + (1 / harmonicAvgOfTimeTakenInOverlapDirection2))));
        }
    }
}
