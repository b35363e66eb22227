/*
 * Runs an ABNT NBR coast-down test: it builds one test setup per descending speed range, adds
 * derived channels to each incoming record, checks speed steadiness during a run, pairs runs by
 * direction, and fits F0/F2 coefficients to judge their spread. Per-plugin state lives on the view
 * model and is shared across hooks. OnPluginInitialise creates the dictionaries. AllTestSetups
 * fills TestSetups, which TestRunInitiated reads. OnSessionScanInitiated sizes the speed-quality
 * window that OnRecordReceivedAfterTestProcess fills. TestRunCompleted sets the first-run heading
 * that OnRecordReceivedPreProcess compares against. OverallTestSummary stores the F0/F2 accuracies
 * that the gauges and the report header read, and the rest turns the results into gauges, reports
 * and CSV text.
 */
#region Imports

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#endregion Imports

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    public class CoastDownABNT_NBRService : TestServiceBase<CoastDownABNT_NBRTestViewModel, CoastDownABNT_NBRTestResult, CoastDownABNT_NBRLineResult>

    {
        #region Overrides of TestServiceBase<CoastDownABNT_NBRTestViewModel,CoastDownABNT_NBRTestResult,CoastDownABNT_NBRLineResult>

        /// <summary>
        /// Creates the collections the other hooks index into without null checks, such as
        /// TestSetups in TestRunInitiated and SpeedsInTimeRange in the run hooks, so this must run
        /// before any session is scanned.
        /// </summary>
        protected override void OnPluginInitialise(CoastDownABNT_NBRTestViewModel plugin)
        {
            base.OnPluginInitialise(plugin);
            plugin.LatestF0s = new Dictionary<string, double>();
            plugin.LatestF2s = new Dictionary<string, double>();
            plugin.SpeedsInTimeRange = new List<double>();
            plugin.TestSetups = new Dictionary<string, List<ITestSetup>>();
        }

        /// <summary>
        /// Returns Complete only when selected rows exist and every speed break of the matching
        /// range has a column whose accuracy value is present and not above StatisticalAccuracy. It
        /// returns Started when rows are selected but some break fails, and None when nothing is
        /// selected or no range has this category id. Example: with a threshold of 0.02 and break
        /// accuracies of 0.01 and 0.03, the second break breaks the loop and the result is Started.
        /// </summary>
        protected override ResultCategoryMode GetResultCategoryMode(CoastDownABNT_NBRTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            CoastDownABNT_NBRSettings setting = (CoastDownABNT_NBRSettings)plugin.MySetting;
            SpeedRange range = setting.SpeedRanges.FirstOrDefault(c => c.CategoryID == categoryId);

            if (range != null)
            {
                bool anySelected = false;
                // Counts selected non-aggregate rows across the whole grid, with no filter on
                // category.
                bool anyResult = sessionGrid.ResultItems.Count(c => c.IsSelected && !c.IsAggregateRow) > 0;

                if (anyResult)
                {
                    anySelected = true;
                    // Breaks are built here only when they are missing, using BreakeDownInterval.
                    // AllTestSetups, the report and the CSV export rebuild them with
                    // BreakDownIntervalInBaseUnit.
                    if (range.SpeedBreaks == null)
                    {
                        range.BuildSpeedBreaks(((CoastDownABNT_NBRSettings)plugin.MySetting).BreakeDownInterval, ((CoastDownABNT_NBRSettings)plugin.MySetting).SpeedRanges);
                    }
                    foreach (SpeedBreak brk in range.SpeedBreaks)
                    {
                        GridColumnInfo brkColumn = sessionGrid.GridColumns.FirstOrDefault(c => c.PropertyName == brk.Id);

                        //Try again with the InactiveCategoryDynamicColumns. Otherwise, when session has not been scanned, the value will not be available to calculate the result mode of the category.
                        if (brkColumn == null)
                        {
                            //Try every other categories dynamic columns until one is found to have the column accurity.
                            foreach (string cat in sessionGrid.InactiveCategoryDynamicColumns.Keys.ToList())
                            {
                                if (sessionGrid.InactiveCategoryDynamicColumns[cat] != null)
                                {
                                    brkColumn = sessionGrid.InactiveCategoryDynamicColumns[cat].FirstOrDefault(c => c.PropertyName == brk.Id);
                                    if (brkColumn != null)
                                        break;
                                }
                            }
                        }

                        // A break with no column in the active or inactive sets cannot be judged,
                        // so the category cannot be Complete.
                        if (brkColumn == null)
                        {
                            anySelected = false;
                            break;
                        }

                        // Passes every selected non-aggregate row together with the category id. A
                        // null result or a value above the threshold stops the loop, which leaves
                        // the category at Started.
                        var accuracyValue = GetAccuracyValue(plugin, brkColumn, sessionGrid.ResultItems.Cast<CoastDownABNT_NBRTestResult>().Where(c => c.IsSelected && !c.IsAggregateRow), categoryId);
                        if (!accuracyValue.HasValue || Convert.ToDouble(accuracyValue) > setting.StatisticalAccuracy)
                        {
                            anySelected = false;
                            break;
                        }
                    }
                }

                if (anySelected)
                    return ResultCategoryMode.Complete;
                else if (anyResult)
                    return ResultCategoryMode.Started;
                else
                    return ResultCategoryMode.None;
            }
            else
            {
                return ResultCategoryMode.None;
            }
        }

        protected override void OnSessionScanInitiated(CoastDownABNT_NBRTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            CoastDownABNT_NBRSettings setting = (CoastDownABNT_NBRSettings)plugin.MySetting;
            // Converts the time window to a sample count by multiplying seconds by the log rate
            // and rounding. Example: 2 s at 20 Hz gives 40 samples. A result of 0 disables the
            // speed-quality check, which requires a value above 0.
            plugin.SampleRangeLengthForSpeedQuality = (int)Math.Round(setting.SpeedQualityTimeRange * sessionInfo.Session.LogRate);
            if (sessionInfo.Session.HasImu)
            {
                // Stores the IMU longitudinal-acceleration channel so pre-processing prefers it
                // over GPS. Without an IMU, the field is left as it was.
                plugin.LongAccelChannel = sessionInfo.Session.ImuChannels.Item2;
            }
        }

        protected override void OnSessionScanFinished(CoastDownABNT_NBRTestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);
            // Clears the heading and run state so the next scan starts over. The next completed
            // run will set InitialTestHeading again.
            plugin.InitialTestHeading = null;
            plugin.LastRunInitiated = null;
            plugin.LastRunCompleted = null;

            // Offline, this picks the runs to select for each category so that directions
            // alternate and the count is even. A run in the same direction as the previous one
            // replaces it. Example: valid runs with directions 1,1,2,1,2 give [run2, run3, run4,
            // run5]. Directions 1,2,1 give three runs, and the trailing one is then dropped.
            if (!plugin.IsInOnlineMode)
            {
                List<int> runsToSelect = new List<int>();
                var resultGridArea = plugin.ResultGridAreas.FirstOrDefault(c => c.SessionKey == session.SessionKey);

                if (resultGridArea != null)
                {
                    foreach (var cat in plugin.ResultCategoriesAvailable)
                    {
                        List<int> runsForCategory = new List<int>();
                        int lastDirection = 0;
                        foreach (var result in resultGridArea.ResultItems)
                        {
                            if (result.Category == cat.Id && result.IsValid && !result.IsTooShort)
                            {
                                // lastDirection starts at 0, and the Count check ensures only a
                                // real predecessor is replaced. The later of two same-direction
                                // runs is kept.
                                if (result.Direction == lastDirection && runsForCategory.Count > 0)
                                {
                                    runsForCategory.RemoveAt(runsForCategory.Count - 1);
                                }

                                runsForCategory.Add(result.Run);
                                lastDirection = result.Direction;
                            }
                        }

                        // Drops a trailing unpaired run so each category contributes whole pairs.
                        if (runsForCategory.Count % 2 == 1)
                        {
                            runsForCategory.RemoveAt(runsForCategory.Count - 1);
                        }

                        runsToSelect.AddRange(runsForCategory);
                    }

                    this.SelectRuns(plugin, runsToSelect);
                }
            }
            else
            {
                // Online, no runs are reselected. Only the highest-numbered selected run of a
                // category with an odd count is deselected.
                var resultGridArea = plugin.ResultGridAreas.FirstOrDefault(c => c.SessionKey == session.SessionKey);

                if (resultGridArea != null)
                {
                    foreach (var cat in plugin.ResultCategoriesAvailable)
                    {
                        var categoryResults = resultGridArea.ResultItems.Where(c => c.IsSelected && c.Category == cat.Id).OrderBy(d => d.Run).ToList();
                        if (categoryResults.Count % 2 == 1)
                        {
                            categoryResults[categoryResults.Count - 1].IsSelected = false;
                        }
                    }
                }
            }
        }

        protected override void TestRunInitiated(CoastDownABNT_NBRTestViewModel plugin, string testSetupID, CoastDownABNT_NBRTestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);
            // Captures the heading at the start of the run from the first processed GPS record.
            // When that heading is null, DirectionDeviation stays 0 for the whole run.
            GNSSGroupChannelsRecord firstRecord = base.GetCurrentProcessedGPSRecord(plugin, 0);
            if (firstRecord != null)
            {
                plugin.TestStartedHeading = (double?)firstRecord.GetGpsHeading(plugin);
            }
            else
            {
                plugin.TestStartedHeading = null;
            }

            // Empties the speed window so the steadiness check measures only this run.
            // LastRunInitiated is the result that OnRecordReceivedAfterTestProcess may mark as
            // failed.
            plugin.SpeedsInTimeRange.Clear();
            plugin.LastRunInitiated = testRun;
            // Uses the dictionary indexer, so AllTestSetups must already have stored setups for
            // this session key. The setup is matched by the range Id that AllTestSetups assigned.
            ITestSetup setup = plugin.TestSetups[testRun.SessionKey].FirstOrDefault(c => c.Id == testSetupID);

            if (setup != null)
            {
                testRun.OnResultInitiated(setup);
            }
        }

        protected override void TestRunCompleted(CoastDownABNT_NBRTestViewModel plugin, string testSetupId, CoastDownABNT_NBRTestResult testRun)
        {
            // Only the first run that has both a start heading and an end heading defines the
            // reference heading, as the plain mean of the two. Example: a start of 10° and an end
            // of 14° give 12°. Later runs are compared with this value through
            // DirectionDifferenceFromFirstRun.
            if (plugin.InitialTestHeading == null)
            {
                // the average of the start plus end of the 1st run's heading if the 1st run has been scanned
                if (plugin.TestStartedHeading.HasValue)
                {
                    var gpsHeadingEnd = testRun.GetGPSHeadingAtEndOfTest();
                    if (gpsHeadingEnd.HasValue)
                    {
                        plugin.InitialTestHeading = (plugin.TestStartedHeading.Value + (double)gpsHeadingEnd.Value) / 2;
                    }
                }
            }

            plugin.TestStartedHeading = null;
            // Moves the current run to LastRunCompleted before clearing it. The online
            // SpeedQuality gauge falls back to LastRunCompleted between runs.
            plugin.LastRunCompleted = plugin.LastRunInitiated;
            plugin.LastRunInitiated = null;
            plugin.SpeedsInTimeRange.Clear();
            base.TestRunCompleted(plugin, testSetupId, testRun);
        }

        protected override void TestRunWasReset(CoastDownABNT_NBRTestViewModel plugin, CoastDownABNT_NBRTestResult testRun)
        {
            // A reset forgets the start heading and the current run. InitialTestHeading and
            // LastRunCompleted are kept.
            base.TestRunWasReset(plugin, testRun);
            plugin.TestStartedHeading = null;
            plugin.LastRunInitiated = null;
        }

        /// <summary>
        /// Yields the session channels that each plugin-defined channel is computed from, matching
        /// what OnRecordReceivedPreProcess reads for that channel.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, CoastDownABNT_NBRTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            switch (pluginChannel.Channel.Name)
            {
                // When the session has an IMU and its channel info is found, only that channel is
                // yielded, and yield break skips the GPS fallback. Otherwise the GPS longitudinal
                // acceleration is yielded.
                case "LongAccChannelUsed":
                    bool hasImuChannel = false;
                    if (session.HasImu)
                    {
                        var imuLongAccChannel = session.GetSessionChannelInfo(session.ImuChannels.Item2, plugin);
                        if (imuLongAccChannel != null)
                        {
                            hasImuChannel = true;
                            yield return imuLongAccChannel;
                        }
                    }

                    if (hasImuChannel)
                    {
                        yield break;
                    }

                    //GPS based longAcc
                    yield return session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
                    break;
                case "DirectionDeviation":
                case "DirectionDifferenceFromFirstRun":
                    yield return session.GetSessionChannelInfo(VBoxChannel.Heading, plugin);
                    break;
                // Yields nothing when the trigger channel is unset or empty, or when the session
                // lacks it.
                case "TriggerChannelOnOff":
                    CoastDownABNT_NBRSettings coastDownABNT_NBRSettings = (CoastDownABNT_NBRSettings)plugin.MySetting;
                    if (coastDownABNT_NBRSettings.TriggerChannel != null && !coastDownABNT_NBRSettings.TriggerChannel.IsEmpty)
                    {
                        var triggerChannelInfo = session.GetSessionChannelInfo(coastDownABNT_NBRSettings.TriggerChannel.Channel, plugin);
                        if (triggerChannelInfo != null)
                        {
                            yield return triggerChannelInfo;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds the derived channels to the record before the base processing runs, so that the
        /// test conditions built in AllTestSetups can find them on the same record.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(CoastDownABNT_NBRTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            var gpsRecord = record as GNSSGroupChannelsRecord;
            if (gpsRecord != null)
            {
                double directionDeviation = 0;
                if (plugin.TestStartedHeading != null)
                {
                    var heading = gpsRecord.GetGpsHeading(plugin);
                    if (heading != null)
                    {
                        // Takes the absolute heading difference and folds it into the range
                        // 0–180°. Example: a heading of 350° against a start of 10° gives 340°,
                        // which becomes 20°.
                        directionDeviation = Math.Abs((double)heading.Value - plugin.TestStartedHeading.Value);
                        if (directionDeviation > 180) directionDeviation = 360 - directionDeviation;
                    }
                }
                // Written on every GPS record. The value is 0 when no run has started or the
                // record has no heading.
                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDeviation", directionDeviation, "degrees"), plugin);
                double directionDifferenceFromFirstRun = 0;
                if (plugin.InitialTestHeading != null)
                {
                    var heading = gpsRecord.GetGpsHeading(plugin);
                    if (heading != null)
                    {
                        directionDifferenceFromFirstRun = Math.Abs((double)heading.Value - plugin.InitialTestHeading.Value);
                        if (directionDifferenceFromFirstRun > 180) directionDifferenceFromFirstRun = 360 - directionDifferenceFromFirstRun;
                    }
                }
                // Uses the same folding against the first run's heading, so a run in the opposite
                // direction reads near 180°.
                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDifferenceFromFirstRun", directionDifferenceFromFirstRun, "degrees"), plugin);
            }

            // Prefers the IMU value, falls back to GPS acceleration only on GPS records, and
            // writes nothing when neither is present.
            if (record.IsInSameGroupAsPluginDefinedChannel("LongAccChannelUsed", plugin, session))
            {
                MelmevoChannel longAcc = null;
                if (plugin.LongAccelChannel != null)
                {
                    longAcc = record.GetMelmevoChannelAndValue(session, plugin.LongAccelChannel.Name, plugin, true);
                }

                //Use Gps based longAcc if IMU based not available
                if (longAcc == null && record is GNSSGroupChannelsRecord)
                {
                    longAcc = record.GetMelmevoChannelAndValue(session, ChannelNames.LongitudinalAcceleration, plugin, false);
                }

                if (longAcc != null)
                {
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("LongAccChannelUsed", longAcc.Value, longAcc.Units), plugin);
                }
            }

            if (record.IsInSameGroupAsPluginDefinedChannel("TriggerChannelOnOff", plugin, session))
            {
                CoastDownABNT_NBRSettings setting = (CoastDownABNT_NBRSettings)plugin.MySetting;
                if (setting.RequiresTrigger && !setting.TriggerChannel.IsEmpty)
                {
                    MelmevoChannel prevChannel = null;
                    MelmevoChannel currChannel = record.GetMelmevoChannelAndValue(session, setting.TriggerChannel, plugin);
                    // The previous value is used only for non-integer channels other than
                    // GpsValid. Integer channels and GpsValid are judged on the current sample
                    // alone.
                    if ((long)setting.TriggerChannel.StandardChannel != (long)VBoxChannel.GpsValid && !setting.TriggerChannel.Channel.IsIntegerChannel() && plugin.PrevRecord != null)
                    {
                        prevChannel = plugin.PrevRecord.GetMelmevoChannelAndValue(session, setting.TriggerChannel, plugin);
                    }

                    bool triggerCondition = false;
                    if (currChannel != null)
                    {
                        /* We need to convert to user units for comparison. We can
                         * keep the value and unit in Melmevo channel as it is, but
                         * generate new channel with value in user unit for the
                         * comparison. */
                        var currValue = CommonFunctions.Instance.ConvertToUserUnit(currChannel.Value, setting.TriggerChannel, false);
                        // With no previous value, GpsValid must equal 1 and other channels must
                        // equal TriggerChannelVal. With a previous value, the trigger also fires
                        // when the value crosses TriggerChannelVal in either direction between
                        // samples. Example: with a trigger value of 5, a previous value of 4.2 and
                        // a current value of 5.6, the result is 1.
                        if (prevChannel == null)
                        {
                            if ((long)currChannel.StandardChannel == (long)VBoxChannel.GpsValid)
                            {
                                triggerCondition = currValue == 1;
                            }
                            else
                            {
                                triggerCondition = currValue == setting.TriggerChannelVal;
                            }
                        }
                        else
                        {
                            var prevValue = CommonFunctions.Instance.ConvertToUserUnit(prevChannel.Value, setting.TriggerChannel, false);
                            if (currValue == setting.TriggerChannelVal)
                            {
                                triggerCondition = true;
                            }
                            else if (prevValue < setting.TriggerChannelVal && currValue > setting.TriggerChannelVal)
                            {
                                triggerCondition = true;
                            }
                            else if (prevValue > setting.TriggerChannelVal && currValue < setting.TriggerChannelVal)
                            {
                                triggerCondition = true;
                            }
                        }
                    }

                    // Written as 1 or 0 on every record of the trigger group, and a missing
                    // current value gives 0. The setups compare this channel with 1 and 0.
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("TriggerChannelOnOff", triggerCondition ? 1 : 0), plugin);
                    // Updated only while a trigger is required and the record belongs to the
                    // trigger group, so it always holds the previous sample of that group.
                    plugin.PrevRecord = record;
                }
            }

            base.OnRecordReceivedPreProcess(plugin, session, record);
        }

        protected override void OnRecordReceivedAfterTestProcess(CoastDownABNT_NBRTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedAfterTestProcess(plugin, session, record);
            // Keeps a sliding window of the last N GPS speeds. Once the window is full, the
            // current speed is compared with the oldest one, N samples back. Example: with N of 40
            // and a threshold of 0.5, an oldest speed of 80.0 and a current speed of 80.7 differ
            // by 0.7, so the run fails. After a failure, the run is no longer checked.
            if (record is GNSSGroupChannelsRecord && plugin.LastRunInitiated != null && !plugin.LastRunInitiated.SpeedQualityFailed && plugin.SampleRangeLengthForSpeedQuality > 0)
            {
                CoastDownABNT_NBRSettings setting = (CoastDownABNT_NBRSettings)plugin.MySetting;

                if (setting.SpeedQualityCheck)
                {
                    double currSpeed = plugin.CurrentSpeed;

                    if (plugin.SpeedsInTimeRange.Count == plugin.SampleRangeLengthForSpeedQuality)
                    {
                        if (Math.Abs(plugin.CurrentSpeed - plugin.SpeedsInTimeRange[0]) > setting.SpeedQualitySpeedThreshold)
                        {
                            plugin.LastRunInitiated.SpeedQualityFailed = true;
                        }

                        // Drops the oldest sample before the current one is added, so the window
                        // never exceeds N entries.
                        plugin.SpeedsInTimeRange.RemoveAt(0);
                    }

                    plugin.SpeedsInTimeRange.Add(currSpeed);
                }
            }
        }

        #region Get Custom Gauge Value

        protected override object GetCustomGaugeValue(CoastDownABNT_NBRTestViewModel plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            string selectedSessionKey = plugin.SelectedGridSession?.SessionKey;
            valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
            if (key == "Range")
            {
                // Ranges descend, so a speed matches when it lies between EndSpeed and StartSpeed
                // inclusive. The value is flagged InProgress when the category differs from the
                // one shown on the previous call.
                SpeedRange range = ((CoastDownABNT_NBRSettings)plugin.MySetting).SpeedRanges.FirstOrDefault(c => c.StartSpeed >= (double)currentSpeed && c.EndSpeed <= (double)currentSpeed);
                if (range != null)
                {
                    if (!string.IsNullOrEmpty(plugin.PreviousCategoryInGauge) && plugin.PreviousCategoryInGauge != range.CategoryID)
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
                    }

                    plugin.PreviousCategoryInGauge = range.CategoryID;
                    return range.CategoryDisplay;
                }
                else
                {
                    return "--";
                }
            }
            else if (key == "F0")
            {
                if (!string.IsNullOrEmpty(selectedSessionKey) && plugin.LatestF0s.ContainsKey(selectedSessionKey))
                {
                    // Shows the F0 accuracy ratio stored by OverallTestSummary. Values below 0.1
                    // are OK. "P1" formats 0.0312 as about 3.1 %, and the exact form depends on
                    // the culture.
                    valueCategory = plugin.LatestF0s[selectedSessionKey] < 0.1 ? DashBoardDataEventArgs.ValueCategory.OK : DashBoardDataEventArgs.ValueCategory.NotOK;
                    return plugin.LatestF0s[selectedSessionKey].ToString("P1");
                }
                else
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                    return "--";
                }
            }
            else if (key == "F2")
            {
                if (!string.IsNullOrEmpty(selectedSessionKey) && plugin.LatestF2s.ContainsKey(selectedSessionKey))
                {
                    valueCategory = plugin.LatestF2s[selectedSessionKey] < 0.1 ? DashBoardDataEventArgs.ValueCategory.OK : DashBoardDataEventArgs.ValueCategory.NotOK;
                    return plugin.LatestF2s[selectedSessionKey].ToString("P1");
                }
                else
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                    return "--";
                }
            }
            else if (key == "SpeedQuality")
            {
                if (((CoastDownABNT_NBRSettings)plugin.MySetting).SpeedQualityCheck)
                {
                    CoastDownABNT_NBRTestResult resultRangeHit;
                    // Online, this uses the running result, or else the last completed one.
                    // Offline, it uses the grid result whose start and end times contain this
                    // sample's UTC time.
                    if (plugin.IsInOnlineMode)
                    {
                        resultRangeHit = plugin.LastRunInitiated ?? plugin.LastRunCompleted;
                    }
                    else
                    {
                        var utcTimeOfSample = record.GetUtcTimeIncludingDay();
                        resultRangeHit = plugin.SelectedGridArea?.ResultItems?.Find((c) => c.StartTime <= utcTimeOfSample && utcTimeOfSample <= c.EndTime) as CoastDownABNT_NBRTestResult;
                    }
                    if (resultRangeHit != null)
                    {
                        if (resultRangeHit.SpeedQualityFailed)
                        {
                            valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                            return Resources.SpeedQualityFail;
                        }
                        else
                        {
                            valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                            return Resources.SpeedQualityPass;
                        }
                    }
                    else
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                        return "--";
                    }
                }
                else
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                    return "--";
                }
            }
            else
            {
                // Other keys of the form "Run-<range Id>" count the selected non-aggregate rows in
                // that range's category. Unmatched keys fall through to the base class.
                if (plugin.MySetting != null && ((CoastDownABNT_NBRSettings)plugin.MySetting).SpeedRanges != null)
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
                    for (int i = 0; i < ((CoastDownABNT_NBRSettings)plugin.MySetting).SpeedRanges.Count; i++)
                    {
                        var rng = ((CoastDownABNT_NBRSettings)plugin.MySetting).SpeedRanges[i];
                        if (key == "Run-" + rng.Id.ToString())
                        {
                            return plugin.SelectedGridArea?.Results?.Count(c => !c.IsAggregateRow && c.IsSelected && c.Category == rng.CategoryID) ?? 0;
                        }
                    }
                }

                return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
            }
        }

        #endregion Get Custom Gauge Value

        /// <summary>
        /// Pairs runs into sweeps. For each direction, a sweep takes the lowest-numbered unused
        /// selected run of every category, in category order, and joins them into one speed–time
        /// curve. DetermineCoEfficients fits each curve to F0 and F2. The spread of all fits, as
        /// standard deviation over mean, is stored for the gauges and returned as the summary text.
        /// </summary>
        protected override string OverallTestSummary(CoastDownABNT_NBRTestViewModel plugin, string sessionKey, SessionDataBase sessionData, List<CoastDownABNT_NBRTestResult> allCompletedTests)
        {
            List<int> runsUsed = new List<int>();
            List<double> f0s = new List<double>();
            List<double> f1s = new List<double>();
            List<double> f2s = new List<double>();
            List<double> f3s = new List<double>();
            double f0 = 0;
            double f2 = 0;

            // Repeats while some selected run with a nonzero direction in an available category
            // remains unused.
            while (allCompletedTests.Any(c => c.IsSelected && !runsUsed.Contains(c.Run) && c.Direction != 0 && plugin.ResultCategoriesAvailable.Any(d => d.Id == c.Category)))
            {
                for (int direction = 1; direction <= 2; direction++)
                {
                    // Each point is a pair of speed and time since the sweep started. The first
                    // point is the start speed of the first run, rounded to a whole number, at
                    // time 0.
                    List<Tuple<double, double>> coastDownSpeedsAndTimes = new List<Tuple<double, double>>();
                    bool IsValid = true;
                    double accumulatedtime = 0;

                    foreach (var category in plugin.ResultCategoriesAvailable)
                    {
                        CoastDownABNT_NBRTestResult testResult = allCompletedTests.OrderBy(d => d.Run).FirstOrDefault(c => c.IsSelected && c.Direction == direction && c.Category == category.Id && !runsUsed.Contains(c.Run));
                        if (testResult != null)
                        {
                            // A run is marked used even after the sweep has become invalid, so it
                            // is not picked up by a later sweep.
                            runsUsed.Add(testResult.Run);
                            if (IsValid)
                            {
                                if (coastDownSpeedsAndTimes.Count == 0)
                                {
                                    coastDownSpeedsAndTimes.Add(new Tuple<double, double>(Math.Round(testResult.GetValueAtStartOfTest(VBoxChannel.Speed).Value), accumulatedtime));
                                }

                                foreach (CoastDownABNT_NBRLineResult line in testResult.LineResults)
                                {
                                    var spd = Math.Round(line.TestConditionLineResult.SpeedKmh, (int)FormatOptions.Instance.Speed.DecimalPlaces);
                                    // Speeds are rounded to the display precision, and a repeated
                                    // speed keeps its first time. Without this, the end of one
                                    // category and the start of the next would add the same speed
                                    // twice.
                                    if (!coastDownSpeedsAndTimes.Any(c => c.Item1 == spd))
                                    {
                                        coastDownSpeedsAndTimes.Add(new Tuple<double, double>(spd, accumulatedtime + line.TestConditionLineResult.TestTime));
                                    }
                                }

                                var endofTestSpeed = Math.Round(testResult.TestConditionResult.EndOfTest.SpeedKmh, (int)FormatOptions.Instance.Speed.DecimalPlaces);
                                if (!coastDownSpeedsAndTimes.Any(c => c.Item1 == endofTestSpeed))
                                {
                                    coastDownSpeedsAndTimes.Add(new Tuple<double, double>(endofTestSpeed, accumulatedtime + testResult.Time.Value));
                                }

                                // Later categories continue the same time axis. Example: after a
                                // 30 s first run, a line at 5 s in the second run is placed at 35
                                // s.
                                accumulatedtime += testResult.Time.Value;
                            }
                        }
                        else
                        {
                            // A category with no run in this direction makes the whole sweep
                            // invalid, so no fit is added for it.
                            IsValid = false;
                        }
                    }

                    if (IsValid)
                    {
                        CoastDownABNT_NBR.DetermineCoEfficients(coastDownSpeedsAndTimes, ((CoastDownABNT_NBRSessionData)sessionData).EffectiveWeight, out f0, out f2);
                        // Direction 1 fills f0s and f1s, and direction 2 fills f2s and f3s. f1s
                        // and f3s hold the fitted F2 value.
                        if (direction == 1) { f0s.Add(f0); f1s.Add(f2); } else { f2s.Add(f0); f3s.Add(f2); }
                    }
                }
            }

            // These four trims make both directions contribute the same number of fits. Example:
            // three direction-1 fits and two direction-2 fits are cut to two each.
            if (f0s.Count < f2s.Count)
            {
                f2s.RemoveRange(f0s.Count, f2s.Count - f0s.Count);
            }

            if (f1s.Count < f3s.Count)
            {
                f3s.RemoveRange(f1s.Count, f3s.Count - f1s.Count);
            }

            //Due to extra f0i and f2i values when doing single categoried runs,
            //there can be more f0i and f2i values than there should be for a GTR15.
            if (f2s.Count < f0s.Count)
            {
                f0s.RemoveRange(f2s.Count, f0s.Count - f2s.Count);
            }

            if (f3s.Count < f1s.Count)
            {
                f1s.RemoveRange(f3s.Count, f1s.Count - f3s.Count);
            }

            List<double> allF0 = new List<double>();
            List<double> allF2 = new List<double>();
            allF0.AddRange(f0s);
            allF0.AddRange(f2s);
            allF2.AddRange(f1s);
            allF2.AddRange(f3s);
            // Both directions' F0 values are pooled, and likewise for F2. Accuracy is the standard
            // deviation divided by the mean, so a smaller ratio means closer repeat fits.
            if (allF0.Count > 0)
            {
                double meanF0 = allF0.Average();
                double meanF2 = allF2.Average();
                double stdDevF0 = allF0.StdDev();
                double stdDevF2 = allF2.StdDev();
                double f0Accuracy = stdDevF0 / meanF0;
                double f2Accuracy = stdDevF2 / meanF2;

                //Add values to dictionary for Gauge values of F0 and F2
                if (plugin.LatestF0s != null)
                {
                    if (plugin.LatestF0s.ContainsKey(sessionKey))
                        plugin.LatestF0s[sessionKey] = f0Accuracy;
                    else
                        plugin.LatestF0s.Add(sessionKey, f0Accuracy);
                }

                if (plugin.LatestF2s != null)
                {
                    if (plugin.LatestF2s.ContainsKey(sessionKey))
                        plugin.LatestF2s[sessionKey] = f2Accuracy;
                    else
                        plugin.LatestF2s.Add(sessionKey, f2Accuracy);
                }

                return string.Format(Resources.TestSummary, ((DataWithoutUnit)f0Accuracy).ToString("P1"), ((DataWithoutUnit)f2Accuracy).ToString("P1"));
            }
            else
            {
                // With no fits, the stored values are removed so the gauges fall back to "--", and
                // null is returned.
                if (plugin.LatestF0s != null && plugin.LatestF0s.ContainsKey(sessionKey))
                    plugin.LatestF0s.Remove(sessionKey);

                if (plugin.LatestF2s != null && plugin.LatestF2s.ContainsKey(sessionKey))
                    plugin.LatestF2s.Remove(sessionKey);
            }

            return null;
        }

        /// <summary>
        /// Builds one setup for each range whose StartSpeed is above EndSpeed. Other ranges get no
        /// setup. The list replaces any earlier list stored for this session.
        /// </summary>
        protected override List<ITestSetup> AllTestSetups(CoastDownABNT_NBRTestViewModel plugin, SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            List<ITestSetup> allTestSetups = new List<ITestSetup>();
            var setting = (CoastDownABNT_NBRSettings)plugin.MySetting;

            foreach (var cat in setting.SpeedRanges)
            {
                if (cat.StartSpeed > cat.EndSpeed)
                {
                    Collection<IEvaluatesToBoolean> speedBreakConditions = new Collection<IEvaluatesToBoolean>();
                    // The breaks are rebuilt with the base-unit interval, so each break speed
                    // matches the Speed channel it is tested against.
                    cat.BuildSpeedBreaks(setting.BreakDownIntervalInBaseUnit, setting.SpeedRanges);
                    foreach (var brk in cat.SpeedBreaks)
                    {
                        // Each break becomes a speed test tagged with the break Id. The Id is also
                        // the grid column PropertyName that GetResultCategoryMode and the reports
                        // look up.
                        speedBreakConditions.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), brk.Speed, false, true) { SourceDescription = brk.Id });
                    }

                    OrCondition startConditionCoast = new OrCondition(speedBreakConditions);
                    MelmevoChannel triggerChannel = null;
                    if (setting.RequiresTrigger && !setting.TriggerChannel.IsEmpty)
                    {
                        //Start the test on a rising (or no prior value and 1..) of the trigger channel if it requires a trigger
                        triggerChannel = new MelmevoChannel("TriggerChannelOnOff", 0);
                    }

                    // Built on the Speed channel, so every condition that uses it compares vehicle
                    // speed with the range limits.
                    MelmevoChannel directionDeviationChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                    MelmevoChannel directionDifferenceFromInitial = new MelmevoChannel("DirectionDifferenceFromFirstRun", 0, "degrees");

                    Condition conditionForFalling = new OrCondition(new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(directionDeviationChannel, TriggerCondition.LessThanOrEqual, cat.EndSpeed, true)
                    });

                    Condition conditionForRising = new OrCondition(new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(directionDeviationChannel,TriggerCondition.GreaterThanOrEqual, cat.StartSpeed, true)
                    });

                    Condition conditionEnd;
                    Condition conditionRestart;
                    // Without a trigger, conditionEnd also requires the heading to be within 15°
                    // of the first run, or beyond 165°, which allows the reverse direction.
                    // conditionRestart fires on speed at or above StartSpeed, or on a heading
                    // between 15° and 165°. Example: 170° passes, 90° restarts. With a trigger,
                    // the heading is ignored and the trigger value decides instead, 1 in
                    // conditionEnd and 0 in conditionRestart.
                    if (triggerChannel == null)
                    {
                        conditionEnd = new AndCondition(new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(directionDeviationChannel, TriggerCondition.ValueGreaterThanOrEqualAndIncreasing, cat.StartSpeed, true),
                        new TestCondition(directionDeviationChannel, TriggerCondition.LessThanOrEqual, cat.StartSpeed, true),
                        new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(directionDifferenceFromInitial, TriggerCondition.LessThanOrEqual, 15, true),
                            new TestCondition(directionDifferenceFromInitial, TriggerCondition.GreaterThan, 180-15, true),
                        })
                    });
                        conditionRestart = new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(directionDeviationChannel, TriggerCondition.GreaterThanOrEqual, cat.StartSpeed, true),
                            new AndCondition(new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(directionDifferenceFromInitial, TriggerCondition.GreaterThanOrEqual, 15, true),
                            new TestCondition(directionDifferenceFromInitial, TriggerCondition.LessThan, 180-15, true),
                        })
                        });
                    }
                    else
                    {
                        //We have no flags on the channel generated, so add all conditions at top level
                        conditionEnd = new AndCondition(new Collection<IEvaluatesToBoolean>()
                        {
                        new TestCondition(directionDeviationChannel, TriggerCondition.ValueGreaterThanOrEqualAndIncreasing, cat.StartSpeed, true),
                        new TestCondition(directionDeviationChannel, TriggerCondition.LessThanOrEqual, cat.StartSpeed, true),
                        new TestCondition(triggerChannel, TriggerCondition.Equal, 1, true),
                        });

                        conditionRestart = new OrCondition(new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(directionDeviationChannel, TriggerCondition.GreaterThanOrEqual, cat.StartSpeed, true),
                            new TestCondition(triggerChannel, TriggerCondition.Equal, 0, true),
                        });
                    }

                    var newSetup = session.PrepareBasicTestSetup(plugin, conditionEnd, conditionForFalling, conditionRestart, startConditionCoast, conditionForRising, null, null, null, null, false, null);
                    // The range Id becomes the setup Id, which TestRunInitiated uses to find the
                    // setup.
                    newSetup.Id = cat.Id;
                    allTestSetups.Add(newSetup);
                }
            }

            plugin.TestSetups[session.SessionKey] = allTestSetups;
            return allTestSetups;
        }

        protected override ReportHeaderBase FetchReportHeader(CoastDownABNT_NBRTestViewModel plugin)
        {
            // Passes the plugin's F0 and F2 dictionaries themselves, and a delegate that reads the
            // heading text when it is called.
            return new CoastDownABNT_NBRReportHeader(GetSessionDataList<CoastDownABNT_NBRSessionData>(plugin), (CoastDownABNT_NBRSettings)plugin.MySetting, () => plugin.HeadingWithParametersToDisplay, plugin.LatestF0s, plugin.LatestF2s);
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(CoastDownABNT_NBRTestViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            var setting = (CoastDownABNT_NBRSettings)plugin.MySetting;
            // Clears UsedForReport on every row so the round-robin below can claim each result
            // once.
            var testResults = plugin.SelectedGridArea.ResultItems.Cast<CoastDownABNT_NBRTestResult>().Where(c => !c.IsAggregateRow).ToList();
            testResults.ForEach(c => c.UsedForReport = false);
            bool hasNotes = testResults.Any(c => !string.IsNullOrEmpty(c.Notes));

            if (ReportDatabaseType == typeof(CoastDownCustomReportDataSet))
            {
                List<CoastDownCustomReportDataSet> dataSetForResult = new List<CoastDownCustomReportDataSet>();
                // Each pass takes the first unclaimed result of every range, in settings order,
                // and emits one row per break from the last break to the first. The loop ends on a
                // pass that finds nothing. Example: ranges A and B with two results and one result
                // give A1 and B1, then A2, then a pass that stops.
                while (true)
                {
                    List<CoastDownCustomReportDataSet> newDataAdd = new List<CoastDownCustomReportDataSet>();
                    bool anySpeedRangeLeft = false;
                    for (int catcount = 0; catcount < setting.SpeedRanges.Count; catcount++)
                    {
                        var range = setting.SpeedRanges[catcount];
                        var result = testResults.FirstOrDefault(c => c.Category == range.CategoryID && !c.UsedForReport);
                        if (result != null)
                        {
                            anySpeedRangeLeft = true;
                            result.UsedForReport = true;
                            range.BuildSpeedBreaks(setting.BreakDownIntervalInBaseUnit, setting.SpeedRanges);
                            CoastDownABNT_NBRSessionData data = ((CoastDownABNT_NBRReportHeader)header).GetSessionData(result.SessionKey);
                            for (int count = range.SpeedBreaks.Count - 1; count >= 0; count--)
                            {
                                var brk = range.SpeedBreaks[count];
                                CoastDownCustomReportDataSet dataSet = new CoastDownCustomReportDataSet(header);
                                dataSet.IsSelected = result.IsSelected;
                                dataSet.Runs = result.Run;
                                // Adds the start seconds to today's midnight, shifts by the
                                // time-zone offset, and keeps only the time of day, so values past
                                // midnight wrap around. Example: 86000 s plus 3600 s gives 89600
                                // s, which becomes 3200 s. The fraction is then cut at the first
                                // '.'.
                                DateTime period = DateTime.Today.AddSeconds((double)result.StartTime);
                                if (data.TimeZoneOffSetInSeconds != null)
                                    period = period.AddSeconds(data.TimeZoneOffSetInSeconds.Value);
                                TimeSeconds time = (TimeSeconds)(period - period.Date).TotalSeconds;
                                string formattedTime = time.ToString();
                                int decimalPlacesIndex = formattedTime.IndexOf(".");
                                if (decimalPlacesIndex != -1)
                                {
                                    formattedTime = formattedTime.Substring(0, decimalPlacesIndex);
                                }

                                dataSet.StartTime = formattedTime;
                                dataSet.IntervalCaption = result.GetColumnCaptionWithUnit(brk.Id);
                                dataSet.Interval = Convert.ToDouble(result.GetPropertyValueForDynamicColumn(brk.Id));
                                dataSet.Direction = result.Direction;
                                dataSet.Notes = result.Notes;
                                dataSet.HasNotes = hasNotes;
                                dataSet.EndSpeedInUserUnit = CommonFunctions.Instance.ConvertToUserUnit(brk.Speed, ParameterUnitType.Speed, false);
                                newDataAdd.Add(dataSet);
                            }
                        }
                    }

                    if (!anySpeedRangeLeft)
                        break;
                    else
                        dataSetForResult.AddRange(newDataAdd);
                }

                foreach (var data in dataSetForResult)
                {
                    yield return data;
                }
            }
            else
            {
                // The other report type gets one row per non-aggregate result, in grid order.
                foreach (CoastDownABNT_NBRTestResult result in testResults)
                {
                    yield return new CoastDownTestRunReportDataSet((ReportHeaderBase<CoastDownABNT_NBRSessionData, CoastDownABNT_NBRSettings>)header, result, null);
                }
            }
        }

        /// <summary>
        /// Returns the equal-runs message for the first category in any grid whose selected
        /// direction-1 and direction-2 counts differ. Example: 2 and 2 pass, while 3 and 2 fail.
        /// </summary>
        protected override string ReportValidationErrorMessage(CoastDownABNT_NBRTestViewModel plugin)
        {
            foreach (ResultGridAreaViewModel sessionGrid in plugin.ResultGrids)
            {
                //check session has even number of runs and at least 2 comparible runs
                foreach (var cat in plugin.ResultCategoriesAvailable)
                {
                    if (sessionGrid.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 1) !=
                        sessionGrid.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 2))
                    {
                        return Resources.ReportValidation_EqualRuns;
                    }
                }
            }

            return null;
        }

        protected override string CsvExportContent(CoastDownABNT_NBRTestViewModel plugin)
        {
            var session = plugin.SelectedGridSession;
            CoastDownABNT_NBRSettings setting = (CoastDownABNT_NBRSettings)plugin.MySetting;

            // First get all columns and set up the report data object
            List<GridColumnInfo> displayColumns = new List<GridColumnInfo>(plugin.SelectedGridArea.GridColumns.Where(c => !c.TestConfigBasedColumn && !c.IsNotesColumn));
            var notesColumn = plugin.SelectedGridArea.GridColumns.FirstOrDefault(c => c.IsNotesColumn);

            // Sorts the grid columns first. Break columns are appended afterwards, range by range
            // in break order, with attribute indexes restarting at pluginInt + 1 for each range.
            displayColumns.Sort();
            var pluginInt = displayColumns.Count;
            foreach (var range in setting.SpeedRanges)
            {
                range.BuildSpeedBreaks(setting.BreakDownIntervalInBaseUnit, setting.SpeedRanges);
                int index = pluginInt + 1;
                foreach (var brk in range.SpeedBreaks)
                {
                    var resultColumn = new GridColumnInfo(plugin, brk.Id, ParameterUnitType.Time, null, new ResultColumnAttribute(index, null, false), new ResourceMapper(brk.Caption), true);
                    displayColumns.Add(resultColumn);
                    index++;
                }
            }

            var content = string.Empty;
            CoastDownABNT_NBRSessionData data = (CoastDownABNT_NBRSessionData)session.SessionData;
            // Writes a header of "label,value" lines, each ended by CRLF, for the session and the
            // trigger, deceleration and speed-quality settings.
            content += Resources.TimeZone + "," + data.TimeZone + "\r\n";
            content += Resources.TestDate + "," + (data.TestDate.HasValue ? data.TestDate.Value.ToString("dd-MMM-yyyy") : string.Empty) + "\r\n";

            content += Resources.Trigger + "\r\n";
            content += Resources.RequiresTrigger + "," + (setting.RequiresTrigger ? Resources.On : Resources.Off) + "\r\n";
            content += Resources.TriggerChannel + "," + (setting.TriggerChannel != null && !setting.TriggerChannel.IsEmpty ? setting.TriggerChannel.CaptionWithoutUnits : string.Empty) + "\r\n";

            content += Resources.Decel + "\r\n";
            content += Resources.MaximumDeceleration + " (" + Melmevo.Core.Extensions.LocalisedString(FormatOptions.Instance.Acceleration.Units) + ")," + ((AccelerationG)setting.MaximumDeceleration).ToString() + "\r\n";
            content += Resources.SmoothLevel + "," + setting.DecelChannelSmoothLevel.ToString() + "\r\n";

            content += Resources.SpeedQuality + "\r\n";
            content += Resources.SpeedQualityCheck + "," + (setting.SpeedQualityCheck ? Resources.On : Resources.Off) + "\r\n";
            content += Resources.SpeedQualitySpeedThreshold + " (" + Melmevo.Core.Extensions.LocalisedString(FormatOptions.Instance.Speed.Units) + ")," + ((SpeedKilometresPerHour)setting.SpeedQualitySpeedThreshold).ToString() + "\r\n";
            content += Resources.SpeedQualityTimeRange + " (s)," + ((TimeAlwaysInSeconds)setting.SpeedQualityTimeRange).ToString() + "\r\n";

            content += "\r\n" + Resources.RunUse + "," + Resources.Heading + ",";
            for (int counter = 0; counter < displayColumns.Count; counter++)
            {
                // Each caption has "s²" rewritten as "s sq.".
                content += displayColumns[counter].Caption.Replace("s²", "s sq.") + ",";
            }

            content += Resources.Notes + "\r\n";

            // Averages are keyed by column index. A column collects a list only where a row's
            // value is a double or an IMelmevoData.
            var valuesForAverage = new Dictionary<int, List<double>>();
            // Includes rows that are valid or selected. Direction 1 is written as "+" and any
            // other direction as "-".
            foreach (CoastDownABNT_NBRTestResult testResult in session.ResultItems)
            {
                if (!testResult.IsAggregateRow && (testResult.IsValid || testResult.IsSelected))
                {
                    content += (testResult.IsSelected ? Resources.On : Resources.Off) + ",";
                    content += (testResult.Direction == 1 ? "+" : "-") + ",";
                    for (int counter = 0; counter < displayColumns.Count; counter++)
                    {
                        var val = testResult.GetPropertyValue(displayColumns[counter]);
                        string strVal = (val ?? string.Empty).ToString();
                        if (val is double || val is IMelmevoData)
                        {
                            List<double> addTo;
                            if (valuesForAverage.ContainsKey(counter))
                            {
                                addTo = valuesForAverage[counter];
                            }
                            else
                            {
                                addTo = new List<double>();
                                valuesForAverage.Add(counter, addTo);
                            }

                            addTo.Add(Convert.ToDouble(val));
                        }
                        content += strVal + ",";
                    }

                    if (notesColumn != null)
                    {
                        string notesValue = (testResult.GetPropertyValue(notesColumn) ?? string.Empty).ToString();
                        content += notesValue + "\r\n";
                    }
                    else
                        content += "\r\n";
                }
            }

            // Average, max and min rows appear when some column has more than one value, and the
            // std-dev row needs more than two. The label sits in the cell of the first display
            // column, so the loops start at column 1. Columns with too few values get empty cells.
            if (valuesForAverage.Values.Any(c => c.Count > 1))
            {
                content += ",," + Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.AverageRun + ",";
                for (int counter = 1; counter < displayColumns.Count; counter++)
                {
                    if (valuesForAverage.ContainsKey(counter) && valuesForAverage[counter].Count > 1)
                    {
                        var average = valuesForAverage[counter].Average();
                        // The statistic is converted with GetValueInDefaultUnit according to the
                        // column's unit type before it is written.
                        content += CommonFunctions.Instance.GetValueInDefaultUnit(average, displayColumns[counter].UnitType).ToString();
                    }

                    if (counter == displayColumns.Count - 1)
                        content += "\r\n";
                    else
                        content += ",";
                }

                content += ",," + Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Max + ",";
                for (int counter = 1; counter < displayColumns.Count; counter++)
                {
                    if (valuesForAverage.ContainsKey(counter) && valuesForAverage[counter].Count > 1)
                    {
                        var average = valuesForAverage[counter].Max();
                        content += CommonFunctions.Instance.GetValueInDefaultUnit(average, displayColumns[counter].UnitType).ToString();
                    }

                    if (counter == displayColumns.Count - 1)
                        content += "\r\n";
                    else
                        content += ",";
                }

                content += ",," + Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Min + ",";
                for (int counter = 1; counter < displayColumns.Count; counter++)
                {
                    if (valuesForAverage.ContainsKey(counter) && valuesForAverage[counter].Count > 1)
                    {
                        var average = valuesForAverage[counter].Min();
                        content += CommonFunctions.Instance.GetValueInDefaultUnit(average, displayColumns[counter].UnitType).ToString();
                    }

                    if (counter == displayColumns.Count - 1)
                        content += "\r\n";
                    else
                        content += ",";
                }
            }

            if (valuesForAverage.Values.Any(c => c.Count > 2))
            {
                content += ",," + Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.StdDev + ",";
                for (int counter = 1; counter < displayColumns.Count; counter++)
                {
                    if (valuesForAverage.ContainsKey(counter) && valuesForAverage[counter].Count > 2)
                    {
                        var average = valuesForAverage[counter].StdDev();
                        content += CommonFunctions.Instance.GetValueInDefaultUnit(average, displayColumns[counter].UnitType).ToString();
                    }

                    if (counter == displayColumns.Count - 1)
                        content += "\r\n";
                    else
                        content += ",";
                }
            }

            // A second table lists only direction-1 rows. Rows with any direction other than 1 or
            // 2 appear only in the first table.
            content += "\r\n\r\n" + Resources.RunUse + "," + Resources.Heading + ",";
            for (int counter = 0; counter < displayColumns.Count; counter++)
            {
                content += displayColumns[counter].Caption.Replace("s²", "s sq.") + ",";
            }

            content += Resources.Notes + "\r\n";
            foreach (CoastDownABNT_NBRTestResult testResult in session.ResultItems)
            {
                if (!testResult.IsAggregateRow && (testResult.IsValid || testResult.IsSelected))
                {
                    if (testResult.Direction == 1)
                    {
                        content += (testResult.IsSelected ? Resources.On : Resources.Off) + ",";
                        content += "+,";
                        for (int counter = 0; counter < displayColumns.Count; counter++)
                        {
                            var val = testResult.GetPropertyValue(displayColumns[counter]);
                            string strVal = (val ?? string.Empty).ToString();
                            content += strVal + ",";
                        }

                        if (notesColumn != null)
                        {
                            string notesValue = (testResult.GetPropertyValue(notesColumn) ?? string.Empty).ToString();
                            content += notesValue + "\r\n";
                        }
                        else
                            content += "\r\n";
                    }
                }
            }

            // A third table lists only direction-2 rows, with the same columns and notes.
            content += "\r\n\r\n" + Resources.RunUse + "," + Resources.Heading + ",";
            for (int counter = 0; counter < displayColumns.Count; counter++)
            {
                content += displayColumns[counter].Caption.Replace("s²", "s sq.") + ",";
            }

            content += Resources.Notes + "\r\n";
            foreach (CoastDownABNT_NBRTestResult testResult in session.ResultItems)
            {
                if (!testResult.IsAggregateRow && (testResult.IsValid || testResult.IsSelected))
                {
                    if (testResult.Direction == 2)
                    {
                        content += (testResult.IsSelected ? Resources.On : Resources.Off) + ",";
                        content += "-,";
                        for (int counter = 0; counter < displayColumns.Count; counter++)
                        {
                            var val = testResult.GetPropertyValue(displayColumns[counter]);
                            string strVal = (val ?? string.Empty).ToString();
                            content += strVal + ",";
                        }

                        if (notesColumn != null)
                        {
                            string notesValue = (testResult.GetPropertyValue(notesColumn) ?? string.Empty).ToString();
                            content += notesValue + "\r\n";
                        }
                        else
                            content += "\r\n";
                    }
                }
            }

            // The text is returned whole, with rows separated by CRLF and cells by commas, and no
            // quoting of values.
            return content;
        }

        #endregion Overrides of TestServiceBase<CoastDownABNT_NBRTestViewModel,CoastDownABNT_NBRTestResult,CoastDownABNT_NBRLineResult>
    }
}
