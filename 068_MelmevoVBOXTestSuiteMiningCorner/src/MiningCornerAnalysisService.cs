/*
 * Analyses vehicle runs through corners from GNSS records. While a session is scanned, each record
 * gets extra channels written into it: the heading change since the run started, plus smoothed
 * radius-of-turn and lateral acceleration values. When a run completes, these channels are read
 * back over the run's range to fill in the result: corner name, speeds, radius, lateral
 * acceleration, turn direction, per-sample custom report rows, and superelevation figures from the
 * shared CornerCalculations instance. After the scan, each run is marked Loaded or Unloaded from a
 * vehicle weight channel that an earlier plugin in the host wrote. Run state lives on the view
 * model and on two static smoothers, which TestRunInitiated resets before a run's records arrive.
 */
namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Melmevo.Core;
    using Melmevo.Core.Filters;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.SessionManager;
    using Melmevo.TestConditions;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Serialization;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    /// <summary>
    /// The MiningCornerAnalysis service implementation
    /// </summary>
    public class MiningCornerAnalysisService : TestServiceBase<MiningCornerAnalysisViewModel, MiningCornerAnalysisTestResult, MiningCornerAnalysisLineResult>
    {
        /// <summary>
        /// Gets the required channels for data.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="plugin">The plugin.</param>
        /// <returns>Channels which should be displayed to the user</returns>
        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, MiningCornerAnalysisViewModel plugin)
        {
            // The plugin asks for every heading channel in the session, since the heading-change
            // logic in record pre-processing depends on heading.
            return session.GetAllHeadingChannels();
        }

        /// <summary>
        /// Called when session scan initiated
        /// </summary>
        /// <param name="plugin">The plugin instance</param>
        /// <param name="sessionInfo">The session information.</param>
        protected override void OnSessionScanInitiated(MiningCornerAnalysisViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            // Clearing both report collections makes the first run completed in this scan create
            // CustomReportData afresh, so rows from an earlier scan are not mixed in.
            plugin.ReportDataSet = null;
            plugin.CustomReportData = null;
        }

        /// <summary>
        /// Called when record received pre process.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="session">The session.</param>
        /// <param name="record">The record.</param>
        protected override void OnRecordReceivedPreProcess(MiningCornerAnalysisViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // Only GNSS group records carry heading and the other channels read below; every other
            // record type passes through unchanged.
            if (!(record is GNSSGroupChannelsRecord MiningCornerAnalysisGNSSRecord))
            {
                return;
            }

            // The heading may be null for a record, so it is null-checked before any difference is
            // taken.
            double? heading = MiningCornerAnalysisGNSSRecord.GetBestHeadingValue(session);
            if (plugin.TestStarted)
            {
                // The first record of a run that has a heading fixes StartHeading;
                // TestRunInitiated and TestRunWasReset clear it to null so that each run sets its
                // own reference.
                if (plugin.StartHeading == null)
                {
                    plugin.StartHeading = heading;
                    plugin.HeadingChange = 0;
                }

                if (plugin.StartHeading != null && heading != null)
                {
                    // HeadingChange only ever grows during a run, because it keeps the largest
                    // difference from the start heading seen so far. For example, differences of
                    // 5, 12 and 8 give 5, 12 and then 12.
                    double difference = AngleDegrees.DifferenceBetween(plugin.StartHeading.Value, heading.Value, true);
                    plugin.HeadingChange = difference > plugin.HeadingChange ? difference : plugin.HeadingChange;
                }
            }
            else
            {
                // Outside a run, the written channel holds -1.
                plugin.HeadingChange = -1;
            }

            // The value is written even when this record had no heading, so it repeats the last
            // maximum or -1.
            MiningCornerAnalysisGNSSRecord.AddOrModifyChannelValue(session, new MelmevoChannel("CornerAnalysisHeadingChange", plugin.HeadingChange), plugin);

            plugin.RadiusOfTurnChannel = MiningCornerAnalysisGNSSRecord.GetChannelValue(ChannelNames.ROTCalculatedChannelName, plugin);
            if (plugin.RadiusOfTurnChannel.HasValue)
            {
                // The smoother is static and created lazily, so its window size is read from the
                // settings only once per run; TestRunInitiated nulls it. Without settings the
                // window level is 1. When GetNextValue returns null, the raw radius is written
                // instead.
                MiningCornerAnalysisViewModel.RadiusOfTurnSmoother ??= new WindowsmoothFilter((plugin.MySetting as MiningCornerAnalysisSettings)?.RadiusOfTurnSmoothingLevel ?? 1);
                MiningCornerAnalysisGNSSRecord.AddOrModifyChannelValue(session, new MelmevoChannel("Smoothed Radius of Turn", MiningCornerAnalysisViewModel.RadiusOfTurnSmoother.GetNextValue(plugin.RadiusOfTurnChannel) ?? plugin.RadiusOfTurnChannel.Value), plugin);
            }

            plugin.LateralAccelerationChannel = MiningCornerAnalysisGNSSRecord.GetChannelValue(ChannelNames.LateralAcceleration, plugin);
            if (plugin.LateralAccelerationChannel.HasValue)
            {
                // This follows the same lazy, per-run pattern as the radius smoother, using the
                // lateral acceleration smoothing level.
                MiningCornerAnalysisViewModel.LateralAccelerationSmoother ??= new WindowsmoothFilter((plugin.MySetting as MiningCornerAnalysisSettings)?.LateralAccelerationSmoothingLevel ?? 1);
                MiningCornerAnalysisGNSSRecord.AddOrModifyChannelValue(session, new MelmevoChannel("Smoothed Lateral Acceleration", MiningCornerAnalysisViewModel.LateralAccelerationSmoother.GetNextValue(plugin.LateralAccelerationChannel) ?? plugin.LateralAccelerationChannel.Value), plugin);
            }
        }

        /// <summary>
        /// Called when record received after test process.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="session">The session.</param>
        /// <param name="record">The record.</param>
        protected override void OnRecordReceivedAfterTestProcess(MiningCornerAnalysisViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            // This adds nothing beyond the base behaviour.
            base.OnRecordReceivedAfterTestProcess(plugin, session, record);
        }

        /// <summary>
        /// Test Run Initiated
        /// </summary>
        /// <param name="plugin">The plugin instance</param>
        /// <param name="testSetupID">The test setup ID</param>
        /// <param name="testRun">The test run.</param>
        /// <param name="startLine">The start gate line</param>
        protected override void TestRunInitiated(MiningCornerAnalysisViewModel plugin, string testSetupID, MiningCornerAnalysisTestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);
            // TestStarted switches record pre-processing from writing -1 to tracking heading
            // change.
            plugin.TestStarted = true;
            plugin.StartHeading = null;
            // Only this channel's name and unit are used in this file: OnSessionScanFinished
            // matches on its key to find the weight data. Its unit follows the imperial setting.
            plugin.VehicleWeightChannel = new MelmevoChannel("VehicleWeight", 0, MiningCornerAnalysisViewModel.HasImperialUnit ? MassUnit.Pounds.LocalisedString() : MassUnit.Kilogram.LocalisedString());
            // Nulling both static smoothers makes the next records rebuild them, so no smoothing
            // window carries over from the previous run.
            MiningCornerAnalysisViewModel.RadiusOfTurnSmoother = null;
            MiningCornerAnalysisViewModel.LateralAccelerationSmoother = null;
        }

        /// <summary>
        /// Test Run Was Reset to its initial state
        /// </summary>
        /// <param name="plugin">The plugin instance</param>
        /// <param name="testRun">The test run result that was reset</param>
        protected override void TestRunWasReset(MiningCornerAnalysisViewModel plugin, MiningCornerAnalysisTestResult testRun)
        {
            // Clearing the flags before the base call stops the records that follow from adding to
            // a heading change that has been abandoned.
            plugin.TestStarted = false;
            plugin.StartHeading = null;
            base.TestRunWasReset(plugin, testRun);
        }

        /// <summary>
        /// Called when the session scan is finished
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="session">The session that was scanned.</param>
        protected override void OnSessionScanFinished(MiningCornerAnalysisViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);

            // The grid may be missing for this session, so sessionData is read with
            // null-propagation.
            var grid = plugin.ResultGridAreas.FirstOrDefault(c => c.SessionKey == session.SessionKey);
            var previousPlugin = plugin.GetPreviousPluginInHost();
            var sessionData = grid?.SessionData as MiningCornerAnalysisSessionData;

            // Starting with the plugin just before this one, the code walks back through the host
            // until it finds a plugin whose context-based channels include the vehicle weight key.
            // The loop ends either with that channel found or with previousPlugin null.
            var sessionChanel = previousPlugin == null || plugin?.VehicleWeightChannel == null ? null :
                session.GetContextBasedChannels(previousPlugin.ContentID).FirstOrDefault(c => c.GetChannelKeyWithoutContext() == plugin.VehicleWeightChannel.GetVbbChannelKey());
            while (previousPlugin != null && plugin?.VehicleWeightChannel != null && sessionChanel == null)
            {
                previousPlugin = previousPlugin?.GetPreviousPluginInHost();
                sessionChanel = previousPlugin != null ? session.GetContextBasedChannels(previousPlugin.ContentID).FirstOrDefault(c => c.GetChannelKeyWithoutContext() == plugin.VehicleWeightChannel.GetVbbChannelKey()) : null;
            }

            // When no earlier plugin supplies the weight channel, every run in the grid gets the
            // Unloaded state.
            if (previousPlugin != null)
            {
                foreach (MiningCornerAnalysisTestResult result in grid.Results)
                {
                    // The maximum weight over the run's records is what gets compared. When no
                    // sample has a value, the maximum is null, the comparison below is false, and
                    // the run counts as Unloaded.
                    var samples = result.GetRecordsInTestRange(new List<MelmevoChannel> { sessionChanel.ToMelmevoChannel() });

                    double? dropDownSamples = samples.Max(c => c.GetChannelValue(sessionChanel));

                    // Bulking condition.
                    if (sessionData != null &&
                        sessionData.EmptyVehicleWeight != null &&
                        (dropDownSamples > (sessionData.EmptyVehicleWeight.Value * 1.1)))
                    {
                        result.State = "Loaded";
                    }
                    else
                    {
                        result.State = "Unloaded";
                    }
                }
            }
            else
            {
                grid.Results.ForEach(r => r.State = "Unloaded");
            }
        }

        /// <summary>
        /// Test run completed, the last sample of the test result is passed down to compute additional properties
        /// </summary>
        /// <param name="plugin">The plugin instance</param>
        /// <param name="testSetupId">the testSetupId of the result</param>
        /// <param name="testRunToBePopulated">The test result that was externally completed</param>
        protected override void TestRunCompleted(MiningCornerAnalysisViewModel plugin, string testSetupId, MiningCornerAnalysisTestResult testRunToBePopulated)
        {
            // Takes the text between the first pair of parentheses and strips the corner prefix
            // from it. "Gate (Corner_3)" splits into "Gate ", "Corner_3" and an empty string,
            // which gives "3". A description with no parenthesis is returned unchanged.
            static string GetGateName(string input)
            {
                string[] splittedDescription = input.Split('(', ')');
                return splittedDescription.Length > 1 ? splittedDescription[1].Replace("Corner" + "_", string.Empty) : input;
            }

            MiningCornerAnalysisSettings settings = plugin.MySetting as MiningCornerAnalysisSettings;
            _ = plugin.ResultGridAreas[plugin.ResultGridAreas.Count - 1].SessionData;
            // Clearing TestStarted here makes records after the end gate write -1 as the heading
            // change.
            plugin.TestStarted = false;

            // The limits are ordered from highest to lowest acceleration and copied into a
            // separate list. That list is passed by ref to the violation calculation and then
            // becomes AccelerationLimitValues, or an empty list when there are no settings.
            List<AccelerationItem> accelerationLimits = settings != null ? new List<AccelerationItem>(settings.AccelerationLimits.ToList().OrderByDescending(x => x.Acceleration).Distinct().Select(x => new AccelerationItem(x.Key, x.Acceleration))) : new List<AccelerationItem>();

            // Joining the start and end gate names gives corner names such as "3-4".
            testRunToBePopulated.Corner = GetGateName(testRunToBePopulated.TestConditionResult.StartOfTest.Description) + "-" + GetGateName(testRunToBePopulated.TestConditionResult.EndOfTest.Description);
            // This is the gate speed. It is replaced below by the speed at the first selected turn
            // sample when a turn section is found.
            testRunToBePopulated.StartSpeed = testRunToBePopulated.TestConditionResult.StartOfTest.SpeedKmh;
            // The channel flags are combined with a bitwise OR. The smoothed channels are
            // requested by their context keys for this plugin's ContentID, matching the names
            // written during record pre-processing.
            var turnSamples = testRunToBePopulated.GetGNSSRecordsInTestRange(VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Heading, new List<string> { ChannelNames.LongitudinalAcceleration, new MelmevoChannel("Smoothed Lateral Acceleration", 0).GetContextBasedChannelKey(plugin.ContentID), new MelmevoChannel("Smoothed Radius of Turn", 0).GetContextBasedChannelKey(plugin.ContentID) });

            // Min and Max on an empty sequence would throw, so the longitudinal extremes are only
            // set when there is at least one sample.
            if (turnSamples.Count != 0)
            {
                testRunToBePopulated.MinimumLongitudinalAcceleration = (AccelerationG)turnSamples.Min(x => x.GetChannelValue(ChannelNames.LongitudinalAcceleration).Value);
                testRunToBePopulated.MaximumLongitudinalAcceleration = (AccelerationG)turnSamples.Max(x => x.GetChannelValue(ChannelNames.LongitudinalAcceleration).Value);
            }

            // The turn analysis runs only when the range holds five or more samples; with fewer,
            // only the longitudinal figures and the acceleration limits are filled in.
            if (turnSamples.Count >= 5)
            {
                double turnStartHeading = turnSamples.First().GetChannelValue(VBoxChannel.Heading, plugin).Value;
                double turnFinishHeading = turnSamples.Last().GetChannelValue(VBoxChannel.Heading, plugin).Value;

                // The turn starts at the first sample whose heading differs from the run's first
                // heading by more than the deviation setting, which defaults to 5 degrees. With
                // headings 0, 2, 7 and so on, it starts at the sample with 7.
                int startOfTurnIndex = turnSamples.FindIndex(s => AngleDegrees.DifferenceBetween(s.GetChannelValue(VBoxChannel.Heading, plugin).Value, turnStartHeading, true) > (settings?.StartOfCornerDeviation ?? 5));
                // The turn ends at the last sample that still differs from the run's final heading
                // by more than the same deviation.
                int endOfTurnIndex = turnSamples.FindLastIndex(s => AngleDegrees.DifferenceBetween(s.GetChannelValue(VBoxChannel.Heading, plugin).Value, turnFinishHeading, true) > (settings?.StartOfCornerDeviation ?? 5));

                // Samples are taken from the start index up to and including the end index, by
                // position. If no sample deviates from the start heading, FindIndex gives -1 and
                // Skip starts at the first sample. If no sample deviates from the final heading,
                // the end index is -1 and nothing is selected.
                var selectedTurnSamples = turnSamples.Skip(startOfTurnIndex).TakeWhile(s => turnSamples.IndexOf(s) <= endOfTurnIndex).ToList();

                // Determine Turn Direction
                if (selectedTurnSamples.Any())
                {
                    // Positive smoothed lateral acceleration is counted as a left turn and
                    // negative as a right turn; zero counts as neither. The larger count decides,
                    // and equal counts leave the direction as Unknown.
                    int turnLeftCount = selectedTurnSamples.Count(s => s.GetChannelValue("Smoothed Lateral Acceleration", plugin).Value > 0);
                    int turnRightCount = selectedTurnSamples.Count(s => s.GetChannelValue("Smoothed Lateral Acceleration", plugin).Value < 0);

                    TurnDirection turnDirection = TurnDirection.Unknown;
                    if (turnLeftCount > turnRightCount)
                    {
                        turnDirection = TurnDirection.Left;
                    }
                    else if (turnRightCount > turnLeftCount)
                    {
                        turnDirection = TurnDirection.Right;
                    }

                    // Start and end speed now come from the edges of the selected turn rather than
                    // from the gates.
                    testRunToBePopulated.StartSpeed = (SpeedKilometresPerHour)selectedTurnSamples.First().GetChannelValue(VBoxChannel.Speed, plugin).Value;
                    testRunToBePopulated.EndSpeed = (SpeedKilometresPerHour)selectedTurnSamples.Last().GetChannelValue(VBoxChannel.Speed, plugin).Value;

                    var speedChannels = selectedTurnSamples.Select(x => new SpeedKilometresPerHour(x.GetChannelValue(VBoxChannel.Speed, plugin).Value)).ToList();

                    testRunToBePopulated.MinimumSpeed = speedChannels.Min();
                    testRunToBePopulated.MaximumSpeed = speedChannels.Max();
                    // The average is taken over the doubles and cast back to a speed.
                    testRunToBePopulated.AverageSpeed = (SpeedKilometresPerHour)speedChannels.Average(x => (double)x);

                    int sampleCount = selectedTurnSamples.Count;
                    double sumOfTimeDifference = 0;
                    // Each gap between neighbouring samples is rounded to three decimals before it
                    // is summed. Samples at 0.00, 0.10 and 0.20 seconds sum to 0.2, giving an
                    // average gap of 0.1, which the violation calculation receives.
                    for (int i = 1; i < sampleCount; ++i)
                    {
                        sumOfTimeDifference += Math.Round(selectedTurnSamples[i].GetUtcTime() - selectedTurnSamples[i - 1].GetUtcTime(), 3);
                    }

                    double averageTimeDifference = sumOfTimeDifference / (sampleCount - 1);
                    // Only positive radii are kept. If none are positive, the radius values are
                    // left unset.
                    var roturnValues = selectedTurnSamples.Select(s => s.GetChannelValue("Smoothed Radius of Turn", plugin)).Where(x => x.Value > 0);
                    // The radius figures stay at their earlier values when no sample has a
                    // positive radius, and the minimum-radius speed is skipped when that minimum
                    // compares equal to zero.
                    if (roturnValues.Any())
                    {
                        testRunToBePopulated.AverageRadiusOfTurn = (DistanceMetres)roturnValues.Average(x => x.Value);
                        testRunToBePopulated.MinimumRadiusOfTurn = (DistanceMetres)roturnValues.Min(x => x.Value);
                        testRunToBePopulated.MaximumRadiusOfTurn = (DistanceMetres)roturnValues.Max(x => x.Value);
                    }

                    GNSSGroupChannelsRecord selectedRecord = null;
                    double maxValue = double.MinValue;

                    // This scans for the sample with the largest absolute smoothed lateral
                    // acceleration. Samples with no value are skipped, and because the test is
                    // strictly greater than, the first sample wins a tie.
                    foreach (var i in selectedTurnSamples)
                    {
                        var value = i.GetChannelValue("Smoothed Lateral Acceleration", plugin);
                        if (value == null)
                        {
                            continue;
                        }

                        var absoluteValue = Math.Abs(value.Value);
                        if (absoluteValue > maxValue)
                        {
                            maxValue = absoluteValue;
                            selectedRecord = i;
                        }
                    }

                    testRunToBePopulated.SpeedAtMaxmimumLateralAcceleration = (SpeedKilometresPerHour)(selectedRecord?.GetChannelValue(VBoxChannel.Speed, plugin).Value ?? 0.0);
                    // The stored maximum keeps the sign from the chosen sample, so a right turn
                    // gives a negative value. When no sample had a value, it falls back to 0.
                    testRunToBePopulated.MaximumLateralAcceleration = (AccelerationG)(selectedRecord?.GetChannelValue("Smoothed Lateral Acceleration", plugin).Value ?? 0);

                    var acc = selectedTurnSamples.Select(s => s.GetChannelValue("Smoothed Lateral Acceleration", plugin));
                    // This is the signed mean over all selected samples, so left and right
                    // readings can cancel each other.
                    testRunToBePopulated.AverageLateralAcceleration = (AccelerationG)acc.Average(x => x.Value);

                    testRunToBePopulated.TurnDirection = turnDirection == TurnDirection.Right ? Properties.Resources.Results_TurnRight : Properties.Resources.Results_TurnLeft;

                    GNSSGroupChannelsRecord minROTRecord = null;
                    if (Maths.Compare((double)testRunToBePopulated.MinimumRadiusOfTurn, 0) != ValueIs.Same)
                    {
                        // The first sample whose smoothed radius compares equal to the minimum
                        // gives the speed at minimum radius. That record's existence later gates
                        // the maximum-speed calculations.
                        minROTRecord = selectedTurnSamples.First(s => Maths.Compare(s.GetChannelValue("Smoothed Radius of Turn", plugin).Value, (double)testRunToBePopulated.MinimumRadiusOfTurn) == ValueIs.Same);
                        testRunToBePopulated.MinimumRadiusOfTurnSpeed = (SpeedKilometresPerHour)minROTRecord.GetChannelValue(VBoxChannel.Speed, plugin).Value;
                    }

                    // CustomReportData is created on the first completed run after the scan
                    // started and then grows with each run; ReportFirst is set at the same point.
                    if (plugin.CustomReportData == null)
                    {
                        plugin.ReportFirst = typeof(MiningCornerAnalysisReportData);
                        plugin.CustomReportData = new List<MiningCornerAnalysisCustomReportData>();
                    }

                    // One custom report row is added for each selected turn sample. Longitude and
                    // latitude are divided by 60 and then passed through the conversion helper at
                    // the end of this class.
                    plugin.CustomReportData.AddRange(
                        selectedTurnSamples.Select(i =>
                            new MiningCornerAnalysisCustomReportData(
                                new ReportHeaderBase<MiningCornerAnalysisSessionData, MiningCornerAnalysisSettings>(plugin.SelectedGridArea.SessionData as MiningCornerAnalysisSessionData, plugin.MySetting as MiningCornerAnalysisSettings, () => "Acceleration"),
                            selectedTurnSamples[selectedTurnSamples.IndexOf(i)].GetChannelValue("Smoothed Lateral Acceleration", plugin).Value,
                            selectedTurnSamples[selectedTurnSamples.IndexOf(i)].GetChannelValue(ChannelNames.LongitudinalAcceleration, plugin).Value,
                            ConvertYawRateDecimalMinutesToDecimalDegree((selectedTurnSamples[selectedTurnSamples.IndexOf(i)].GetChannelValue(VBoxChannel.Longitude).Value / 60.0)),
                            ConvertYawRateDecimalMinutesToDecimalDegree((selectedTurnSamples[selectedTurnSamples.IndexOf(i)].GetChannelValue(VBoxChannel.Latitude).Value / 60.0)),
                            testRunToBePopulated.GroupingKey,
                            testRunToBePopulated.TurnDirection,
                            testRunToBePopulated.Run,
                            settings?.MinimumRunsForReporting ?? 2)));

                    if (settings != null)
                    {
                        // CornerCalculations is a shared instance, so its tyre data and
                        // speed/radius entries are set from the current settings right before each
                        // calculation that uses them.
                        CornerCalculations.Instance.UnbankedCornerInfo = settings.TyreInfos.ToList();
                        // The limit list is passed by ref, and the version returned after this
                        // call is what AccelerationLimitValues is built from at the end of the
                        // method.
                        CornerCalculations.Instance.CalculateAccelerationViolations(plugin, selectedTurnSamples, ref accelerationLimits, "Smoothed Lateral Acceleration", averageTimeDifference);

                        // Only do this calculation if there are samples above the limit. It doesn't make much sense to calculate otherwise
                        if (CornerCalculations.Instance.CountSamplesAboveLimit(plugin, selectedTurnSamples, "Smoothed Lateral Acceleration", averageTimeDifference) > 0)
                        { 
                            // Make sure the Speed/Radius entries are those from the settings
                            CornerCalculations.Instance.SpeedRadiusEntries = settings.SpeedRadiusEntries;

                            // The superelevation is calculated from the speed and radius at the
                            // tightest point and stored as text with two decimals; it is an empty
                            // string when no sample exceeds the limit.
                            testRunToBePopulated.CalculatedSuperelevation = CornerCalculations.Instance
                                .CalculateSuperelevationForSpeedAndRadius((double)testRunToBePopulated.MinimumRadiusOfTurnSpeed, (double)testRunToBePopulated.MinimumRadiusOfTurn)
                                .ToString("F2");
                        }
                        else
                        {
                            testRunToBePopulated.CalculatedSuperelevation = string.Empty;
                        }

                        if (minROTRecord != null)
                        {
                            // Both maximum speeds use the minimum radius. The second also uses the
                            // site's maximum superelevation from the settings.
                            testRunToBePopulated.MaxSpeedAt0 = (SpeedKilometresPerHour)(CornerCalculations.Instance.CalculateSpeedForRadius((double)testRunToBePopulated.MinimumRadiusOfTurn));
                            testRunToBePopulated.MaxSpeedAtX = (SpeedKilometresPerHour)(CornerCalculations.Instance.CalculateSpeedFromSuperelevationAndRadius(settings.MaximumSiteSuperelevation, (double)testRunToBePopulated.MinimumRadiusOfTurn));
                        }
                    }
                }
            }

            // This runs on every path, including runs with too few samples, so each completed run
            // carries a limits list.
            testRunToBePopulated.AccelerationLimitValues = new List<KeyValuePair<string, double>>(accelerationLimits.Select(x => new KeyValuePair<string, double>(x.Key, x.Value)));
            // The base call comes last so that it receives the fully populated result.
            base.TestRunCompleted(plugin, testSetupId, testRunToBePopulated);
        }

        /// <summary>
        /// Fetches the report header.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <returns>Report Header</returns>
        protected override ReportHeaderBase FetchReportHeader(MiningCornerAnalysisViewModel plugin)
        {
            MiningCornerAnalysisSettings settings = plugin.MySetting as MiningCornerAnalysisSettings;

            // The header gathers the session data from across the plugin's grids, together with
            // the current settings.
            return new MiningCornerAnalysisReportHeader(
                GetSessionDataList<MiningCornerAnalysisSessionData>(plugin),
                () => Properties.Resources.Report_Title,
                settings);
        }

        /// <summary>
        /// Gets the report data set.
        /// </summary>
        /// <param name="plugin">The plugin instance.</param>
        /// <param name="ReportDatabaseType">Type of the report database.</param>
        /// <param name="header">Report Header</param>
        /// <returns>
        /// The Type of data to write to the DataSet.
        /// </returns>
        protected override IEnumerable<ReportDataBase> GetReportDataSet(MiningCornerAnalysisViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            MiningCornerAnalysisSettings miningCornerAnalysisSettings = plugin.MySetting as MiningCornerAnalysisSettings;
            // A group appears in a report only if it has at least this many distinct runs; the
            // default is 2.
            int groupSize = miningCornerAnalysisSettings?.MinimumRunsForReporting ?? 2;

            // The primary report rebuilds ReportDataSet. Every other type builds the secondary
            // report, which reads the ReportDataSet left by the last primary call.
            if (ReportDatabaseType == typeof(MiningCornerAnalysisReportData))
            {
                plugin.ReportDataSet = new List<MiningCornerAnalysisReportData>();
                // When there is no grid or it has no results, the primary report is an empty list,
                // which also leaves the secondary report with no image map.
                if (plugin.SelectedGridArea == null || !plugin.SelectedGridArea.Results.Any())
                {
                    return plugin.ReportDataSet;
                }

                // Selected rows are used when any are selected; otherwise every row that is not an
                // aggregate row is used.
                IEnumerable<Melmevo.VBOXTestSuite.MiningCornerAnalysis.MiningCornerAnalysisTestResult> results =
                    plugin.SelectedGridArea.Results.Any(r => !r.IsAggregateRow && r.IsSelected)
                    ? plugin.SelectedGridArea.Results.Where(r => !r.IsAggregateRow && r.IsSelected)
                    : plugin.SelectedGridArea.Results.Where(r => !r.IsAggregateRow);

                // Each row is built through reflection, so the report type needs a constructor
                // that takes a header, a result and one further argument, here null.
                plugin.ReportDataSet.AddRange(results.Select(result =>
                    (MiningCornerAnalysisReportData)Activator.CreateInstance(ReportDatabaseType, new object[] { header, result, null })));

                // Rows are grouped by grouping key plus turn direction, and a group is kept only
                // if it has at least groupSize distinct runs. With groupSize 2, a key whose rows
                // all come from run 1 is dropped.
                var groupedReportData = plugin.ReportDataSet.GroupBy(r => r.GroupingKey + r.TurnDirection).Where(p => p.Select(c => c.Run).Distinct().Count() >= groupSize).ToList();
                plugin.ReportDataSet.RemoveAll(d => !groupedReportData.Select(g => g.Key).ToList().Contains(d.GroupingKey + d.TurnDirection));

                header.ChildrenReportDataRowList.AddRange(plugin.ReportDataSet);
                // The log rate is shown as text, for example 10 becomes "10Hz".
                plugin.ReportDataSet.ForEach(x => x.LogRate = $"{x.Session.Session.LogRate}Hz");
                // With performAction false, SendToExternalReport returns at once and writes no
                // file.
                this.SendToExternalReport(plugin.ReportDataSet, false);
                return plugin.ReportDataSet;
            }

            // Secondary report
            List<MiningCornerAnalysisCustomReportData> validCustomReportData;
            // Custom rows are filtered by the run numbers of the selected rows; with nothing
            // selected, every custom row is used.
            if (plugin.SelectedGridArea.Results.Any(r => !r.IsAggregateRow && r.IsSelected))
            {
                var selectedRuns = plugin.SelectedGridArea.Results.Where(r => !r.IsAggregateRow && r.IsSelected).Select(r => r.Run).ToList();
                validCustomReportData = plugin.CustomReportData.Where(c => selectedRuns.Contains(c.Run)).ToList();
            }
            else
            {
                validCustomReportData = plugin.CustomReportData;
            }

            List<MiningCornerAnalysisCustomReportData> secondaryReportData = new List<MiningCornerAnalysisCustomReportData>();
            // Secondary groups use grouping key plus load state and the same distinct-run
            // threshold.
            var groupedSecondaryReportData = validCustomReportData.GroupBy(i => i.GroupingKey + i.State).Where(p => p.Select(c => c.Run).Distinct().Count() >= groupSize).ToList();

            // Secondary rows are added only when the primary report produced rows, because the run
            // images come from it; otherwise an empty list is returned.
            if (plugin.ReportDataSet != null && plugin.ReportDataSet.Any())
            {
                Dictionary<string, string> mapImages = new Dictionary<string, string>();

                var groupReport = plugin.ReportDataSet.GroupBy(r => r.GroupingKey).ToList();
                // Each grouping key is mapped to the RunImage of the first row in its primary
                // group.
                groupReport.Select(g => g.Key).ToList().ForEach(k => mapImages.Add(k, string.Empty));
                groupReport.ForEach(x => mapImages[x.Key] = x.Distinct().First().RunImage);

                groupedSecondaryReportData.ForEach(secondaryReportData.AddRange);
                // A custom row whose key has no primary group gets an empty image.
                secondaryReportData.ForEach(x => x.RunImage = mapImages.TryGetValue(x.GroupingKey, out var image) ? image : string.Empty);
            }

            this.SendToExternalReport(secondaryReportData.AsEnumerable(), false, append: true);
            return secondaryReportData;
        }

        /// <summary>
        /// Sends to external report.
        /// </summary>
        /// <param name="reportData">The report data.</param>
        /// <param name="performAction">Based on the user settings to send the data to external report.</param>
        /// <param name="sourceFilename">The source filename.</param>
        /// <param name="destinationFilename">The destination filename.</param>
        /// <param name="append">If true the data is appended to the already existing report and retains historic data, if false the existing report is overwritten.</param>
        private void SendToExternalReport(IEnumerable<ReportDataBase> reportData, bool performAction, string sourceFilename = "", string destinationFilename = "", bool append = false)
        {
            if (!performAction)
            {
                return;
            }

            // Blank file names default to fixed file names in the user's personal documents
            // folder.
            if (string.IsNullOrEmpty(sourceFilename))
            {
                sourceFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "raw-rdlc.rdl");
            }

            if (string.IsNullOrEmpty(destinationFilename))
            {
                destinationFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MiningCornerAnalysis.rdl");
            }

            // Runs on a thread-pool thread. The template file is copied only when the destination
            // does not exist yet. The serializer instance is shared and told to reset its data
            // sources unless the call is appending.
            void CreateReport(object x)
            {
                if (!File.Exists(destinationFilename))
                {
                    File.Copy(sourceFilename, destinationFilename);
                }

                ReportDataSerializer.Instance.ResetDataSources = !append;
                ReportDataSerializer.Instance.WriteToRdl(reportData, destinationFilename);
            }

            // Queuing the work returns at once, so the report file is written after this method
            // has returned.
            _ = ThreadPool.QueueUserWorkItem(CreateReport);
        }

        /// <summary>
        /// Takes the fractional part of the value scaled by 100 and returns it scaled by 100, rounded to four decimals.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value.</returns>
        internal static double ConvertYawRateDecimalMinutesToDecimalDegree(double value)
        {
            // Only the fractional part of the scaled value survives. For 1.23456, scaling gives
            // 123.456 and a fraction of 0.456, which returns 45.6. A negative input keeps its sign
            // because Truncate rounds toward zero.
            value *= 100;
            return Math.Round((value - Math.Truncate(value)) * 100, 4);
        }
    }
}
