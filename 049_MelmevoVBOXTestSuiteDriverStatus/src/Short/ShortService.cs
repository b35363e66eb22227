using System.Collections.Generic;
using System.Linq;
using System.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using MAPS = Melmevo.VBOXTestSuite.PluginBase.ResultModuleChannelName;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    /// <summary>
    /// This class provides code for analysing sessions and providing results
    /// </summary>
    public class ShortService : BaseService<ShortViewModel, ShortTestResult, ShortLineResult>
    {
        /// <summary>
        /// Executes when a new online connection is established.
        /// </summary>
        /// <param name="session">The newly added online session base instance that will be used by a plugin.</param>
        /// <param name="plugin">The plugin that launched this new <paramref name="session"/>.</param>
        protected override void OnOnlineConnection(OnlineEmptySession session, ShortViewModel plugin)
        {
            // Each lifecycle hook below resets the glance state so a stale marker or timer never
            // carries into the next session or run.
            base.OnOnlineConnection(session, plugin);
            this.SetInitialValues(plugin);
        }
        /// <summary>
        /// Executes when a session scan is initiated. Re-initialises view model and
        /// clears results.
        /// </summary>
        /// <param name="plugin">The plugin that launched this new scan.</param>
        /// <param name="sessionInfo">The info collection including the number of sessions.</param>
        protected override void OnSessionScanInitiated(ShortViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);

            this.SetInitialValues(plugin);
        }

        protected override void OnConfigurationChanged(ShortViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            this.SetInitialValues(plugin);
        }

        /// <summary>
        /// Remove session from views and clears session results.
        /// </summary>
        /// <param name="plugin">The plugin that launched this new scan.</param>
        /// <param name="session">The removed session.</param>
        /// <param name="removedForRescanning">This value specifies if the session is removed to prepare for rescanning the session with the new configuration settings.</param>
        /// <param name="resetMode">This value specifies if the <paramref name="session"/> was removed by the user performing a system reset operation.</param>
        protected override void OnSessionRemoved(ShortViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);

            this.SetInitialValues(plugin);
        }

        protected override void TestRunInitiated(ShortViewModel plugin, string testSetupId, ShortTestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupId, testRun, startLine);
            this.SetInitialValues(plugin);
        }

        /// <summary>
        /// Optional method.
        /// called when a test <paramref name="testRun"/> is completed to process the results.
        /// <para>
        /// If this override is overridden then <see cref="BaseService{TPlugin, TTestResult, TLineResult}.TestComplete"/> must be called for the
        ///  <paramref name="testRun" /> to be in a completed state.
        /// </para>
        /// </summary>
        /// <param name="plugin">The plugin that launched this new scan.</param>
        /// <param name="testSetupId">The id of the test setup context which <paramref name="testRun"/> belongs to.</param>
        /// <param name="testRun">The newly created instance of test run object.</param>
        protected override void TestRunCompleted(ShortViewModel plugin, string testSetupId, ShortTestResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);
            this.SetInitialValues(plugin);
        }

        protected override void TestRunWasReset(ShortViewModel plugin, ShortTestResult testRun)
        {
            base.TestRunWasReset(plugin, testRun);
            this.SetInitialValues(plugin);
        }

        private void ToggleLineResults(ShortViewModel plugin, bool hide)
        {
            this.ToggleLineResultsGrid(plugin, hide);
        }

        /// <summary>
        /// Gets a list of VBOX channels that would be used to compute the value of a custom gauge.
        /// Sometimes the PluginDefinedGaugeKey value may not required to generate a resulting key.
        /// <para>
        /// Note: This method will be called for any vbox gauge that has <c>SpecialValue" != "No"</c>
        /// and is not empty.
        /// </para>
        /// <para>
        /// Null may be returned if <see cref="GetCustomGaugeValue"/> returns <see cref="VBOXGaugeManager.NotSet"/>.
        /// </para>
        /// </summary>
        /// <param name="session">The session holding the channels.</param>
        /// <param name="plugin">The plugin that launched this.</param>
        /// <param name="pluginDefinedGaugeKey">The plugin defined gauge key from a settings file (gauge.vbox).</param>
        /// <returns>The collection of SessionChannelInfo objects.</returns>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedGauge(SessionBase session, ShortViewModel plugin, string pluginDefinedGaugeKey)
        {
            // Time-away gauge depends on the time-away channel, followed by any channels the base
            // class adds.
            if(string.Equals(pluginDefinedGaugeKey, "Gauge_TimeAway"))
            {
                yield return session.GetSessionChannelInfo(ShortViewModel.TimeAwayChannel, plugin);
            }

            var sessionChannelInfos = base.GetDependantChannelsForPluginDefinedGauge(session, plugin, pluginDefinedGaugeKey);
            foreach (var sessionChannelInfo in sessionChannelInfos)
            {
                yield return sessionChannelInfo;
            }
        }

        protected override void OnRecordReceivedPreProcess(ShortViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // **** Create these modified channels WITH THE SAME CHANNEL NAMES as the APP
            if (record.IsInSameGroupAsPluginDefinedChannel("Status", plugin, session))
            {
                // The status channel is rewritten from MarkerStatus so that the start and end
                // conditions see the plugin's own state.
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Status", (double)plugin.MarkerStatus), plugin, false);
            }

            var settings = plugin.MySetting as ShortSettings;

            if (settings == null)
            {
                return;
            }

            if (record.IsInSameGroupAsPluginDefinedChannel("Inactivity Detection Channel", plugin, session))
            {
                // Inactivity is raised when an open glance or a return has lasted longer than
                // InactivityTimeout, e.g. away at 100 s with a 5 s timeout flags from 105.01 s.
                var recordTime = record.GetUtcTimeIncludingDay();
                // A value of 1.0 or less means no event time is set, because the reset writes 0.
                var inActivityForRoad = plugin.LastRoadEventTime > 1.0 && recordTime - plugin.LastRoadEventTime > settings.InactivityTimeout ? 1.0 : 0.0;
                var inActivityForAway = plugin.LastAwayEventTime > 1.0 && recordTime - plugin.LastAwayEventTime > settings.InactivityTimeout ? 1.0 : 0.0;
                plugin.InactivityDetection = System.Math.Max(inActivityForRoad, inActivityForAway);
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Inactivity Detection Channel", plugin.InactivityDetection), plugin, false);
            }

            if (record.IsInSameGroupAsPluginDefinedChannel("Time Away Channel", plugin, session))
            {
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Time Away Channel", plugin.TimeAwayChannelValue), plugin, false);
            }
        }

        protected override void LineResultReceived(ShortViewModel plugin, ShortTestResult parentTest, ShortLineResult lineResult, string lineConditionSourceDescription)
        {
            // Start and end begin equal; SetDuration extends EndTime later, when the matching
            // event arrives.
            lineResult.StartTime = lineResult.EndTime = lineResult.GetUtcTimeIncludingDay();

            var settings = plugin.MySetting as ShortSettings;

            if (settings == null)
            {
                return;
            }

            // Marker 0 means no glance is open, so only then may a trigger open one (marker 1).
            if (plugin.MarkerStatus < 1)
            {
                if (this.CompareKey(lineResult, "Condition_Away") || this.CompareKey(lineResult, "Trigger"))
                {
                    plugin.MarkerStatus = 1;
                    this.SetDuration(parentTest, lineResult, settings);
                    lineResult.EventKey = "Condition_Away";
                    // Opening a glance clears the road time so inactivity is measured only from
                    // the away event.
                    plugin.LastRoadEventTime = 0;

                    // Only the first away time is kept, so repeated away lines do not restart the
                    // inactivity timer.
                    if (plugin.LastAwayEventTime < 1.0)
                    {
                        plugin.LastAwayEventTime = lineResult.EndTime;
                    }
                }
            }

            // IF StatusChannel reads anything other than 0 OR 1 this can happen.  If this does happen there is an issue in StatusChannel (set to 2).
            if (plugin.MarkerStatus < 2 && this.CompareKey(lineResult, "tAwayKey"))
            {
                if (plugin.MarkerStatus == 1)
                {
                    // mark last Condition_Away line as DISCARD
                    var shortLineResult1 = parentTest.LineResults.OfType<ShortLineResult>().LastOrDefault(r => string.Equals(r.EventKey, "Condition_Away"));
                    if (shortLineResult1 != null)
                    {
                        shortLineResult1.Status = "DISCARD";
                        shortLineResult1.Duration = 0.0;
                    }
                }

                plugin.MarkerStatus = 2;
                this.SetDuration(parentTest, lineResult, settings);
                lineResult.EventKey = "tAwayKey";
                plugin.LastRoadEventTime = 0;

                if (plugin.LastAwayEventTime < 1.0)
                {
                    plugin.LastAwayEventTime = lineResult.EndTime;
                }
            }

            // A return only closes a glance opened by the same source: Road needs marker 1 and
            // tRoadKey needs marker 2.
            if (this.CompareKey(lineResult, "Condition_Road") && plugin.MarkerStatus == 1)
            {
                lineResult.EventKey = "Condition_Road";
                // Duration is measured back to the last non-discarded line with the matching away
                // key.
                var timeAway = this.SetDuration(parentTest, lineResult, settings, "Condition_Away");
                plugin.MarkerStatus = 0;

                if (plugin.LastRoadEventTime < 1.0)
                {
                    plugin.LastRoadEventTime = lineResult.EndTime;
                }

                plugin.LastAwayEventTime = 0;
                // Adds the closed glance to the running total shown on the time-away gauge; it
                // adds nothing when no away line was found.
                plugin.TimeAwayChannelValue += timeAway ?? 0;
            }

            if (this.CompareKey(lineResult, "tRoadKey") && plugin.MarkerStatus == 2)
            {
                lineResult.EventKey = "tRoadKey";
                var timeAway = this.SetDuration(parentTest, lineResult, settings, "tAwayKey");
                plugin.MarkerStatus = 0;

                if (plugin.LastRoadEventTime < 1.0)
                {
                    plugin.LastRoadEventTime = lineResult.EndTime;
                }

                plugin.LastAwayEventTime = 0;
                plugin.TimeAwayChannelValue += timeAway ?? 0;
            }

            // Inactivity is recorded on the test result as Yes once and is never cleared here.
            if (lineResult.TestConditionLineResult.Description.Contains("InactivityKey"))
            {
                parentTest.InactivityTimeout = Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties.Resources.Yes;
            }
        }

        public override void OnPressingPluginSpecificCommand(ShortViewModel plugin, string commandKey)
        {
            base.OnPressingPluginSpecificCommand(plugin, commandKey);

            if (string.Equals(commandKey, "MetronomeKey"))
            {
                this.Metronome(plugin);
            }

            if (string.Equals(commandKey, "tSeekKey"))
            {
                this.MoveCursor(plugin);
            }

            if (string.Equals(commandKey, "ToggleLineResultsKey"))
            {
                var settings = plugin.MySetting as ShortSettings;

                if (settings == null)
                {
                    return;
                }

                // Flips and saves the grid visibility before applying it.
                settings.ToggleLineResultDisplay = !settings.ToggleLineResultDisplay;
                this.ToggleLineResults(plugin, settings.ToggleLineResultDisplay);
            }
        }

        /// <summary>
        /// Called when change in <see cref="PluginViewModelBase.MarkerPositionDetails"/> is detected with in OnExecution state to give access to outside world ie for logging etc.
        /// </summary>
        /// <param name="plugin">The plugin that launched this new scan.</param>
        /// <param name="args">The new value. Normally one item in the collection unless the graph selection changed resulting in multiple items.</param>
        protected override void OnMapOrGraphPositionChanged(PluginViewModelBase plugin, PositionsChangedEventArgs args)
        {
            base.OnMapOrGraphPositionChanged(plugin, args);
            var vm = plugin as ShortViewModel;
            if (vm != null)
            {
                // Only the first position is kept, even when a graph selection reports several.
                vm.LastKnownCursorPosition = args.Positions[0].Time;
            }
        }

        /// <summary>
        /// Method to get the value of a custom gauge based on keys specified in gauge.vbox
        /// If the key is not for the plugin, call the base value to continue processing.
        /// </summary>
        /// <param name="plugin">The plugin that launched this new scan.</param>
        /// <param name="key">The key for a custom gauge.</param>
        /// <param name="record">The record holding the channel values.</param>
        /// <param name="session">The session containing the <paramref name="record"/>.</param>
        /// <param name="currentTime">The current time being addressed in <paramref name="record"/>.</param>
        /// <param name="currentSpeed">The current speed based on <see cref="SessionBase.SpeedType"/> and other settings in the session.</param>
        /// <param name="isOffline">indicates whether operating in online (false) or offline (true) mode.</param>
        /// <param name="valueCategory">The category used by the value to assist in formatting the gauge.</param>
        /// <returns>Null to suppress the gauge or a string of the <paramref name="record"/>'s computed value.</returns>
        protected override object GetCustomGaugeValue(
            ShortViewModel plugin,
            string key,
            ChannelsRecord record,
            SessionBase session,
            TimeSeconds currentTime,
            SpeedKilometresPerHour currentSpeed,
            bool isOffline,
            out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            // default to none to avoid passing junk if there is an exception
            valueCategory = DashBoardDataEventArgs.ValueCategory.None;

            if (string.Equals(key, "Gauge_TimeAway", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return this.RetrieveChannelValue(record, plugin, "Time Away Channel");
            }

            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        private void MoveCursor(ShortViewModel plugin)
        {
            var sessionKey = plugin.SelectedGridArea.Session.Session.SessionKey;

            var currentTime = plugin.LastKnownCursorPosition;

            // Picks the result whose start time is nearest the last cursor position.
            var selectedTest = plugin.SelectedGridArea.Results.OrderBy(r => System.Math.Abs((double)r.StartTime - currentTime)).FirstOrDefault();

            if (selectedTest == null)
            {
                return;
            }

            // Positions 4 s before the result start so the lead-up is visible, e.g. 120 s gives
            // 116 s.
            var selectedTime = new TimeSeconds((double)selectedTest.StartTime - 4.0);

            this.SetPositionOnChartToDriveMapAndVideo(plugin, sessionKey, selectedTime);
        }

        /// <summary>
        /// Method to set the brake release Duration.
        /// </summary>
        /// <param name="shortTestResult">Brake release test result.</param>
        /// <param name="shortLineResult">Brake release line result.</param>
        /// <param name="shortSettings">Brake release settings.</param>
        /// <param name="eventToken">The token to replace.</param>
        /// <returns>Returns value of line duration.</returns>
        private double? SetDuration(ShortTestResult shortTestResult, ShortLineResult shortLineResult, ShortSettings shortSettings, string eventToken = null)
        {
            // With no token, the latest keyed, non-discarded line is used; otherwise the latest
            // line with exactly that key.
            var keyLineResult = shortTestResult.LineResults.OfType<ShortLineResult>().Where(r => !string.Equals(r.Status, "DISCARD")).LastOrDefault(r => string.IsNullOrEmpty(eventToken) ? !string.IsNullOrEmpty(r.EventKey) : string.Equals(r.EventKey, eventToken));

            if (keyLineResult == null)
            {
                return null;
            }

            // Duration runs from the key line's time to the current line's time, e.g. 12.0 s -
            // 10.5 s gives 1.5 s.
            var dur = shortLineResult.GetUtcTimeIncludingDay() - keyLineResult.GetUtcTimeIncludingDay();
            keyLineResult.Duration = dur;
            keyLineResult.EndTime = keyLineResult.StartTime + keyLineResult.Duration;

            // Passes when 0 < duration <= MaximumRoadDuration, or when the duration is zero within
            // 1e-11; a negative duration fails.
            var passed = (keyLineResult.Duration > 0 && keyLineResult.Duration <= shortSettings.MaximumRoadDuration) || Maths.Compare(keyLineResult.Duration, 0.0, 0.00000000001) == ValueIs.Equal;

            keyLineResult.Status = passed ? "PASS" : "FAIL";
            // The closing line itself always passes; only the key line is judged.
            shortLineResult.Status = "PASS";

            return dur;
        }

        private bool CompareKey(ShortLineResult shortLineResult, string keyToCompare)
        {
            return shortLineResult.TestConditionLineResult.Description.Contains(keyToCompare);
        }

        private void SetInitialValues(ShortViewModel shortViewModel)
        {
            shortViewModel.MarkerStatus = 0;
            shortViewModel.LastRoadEventTime = 0;
            shortViewModel.LastAwayEventTime = 0;
            shortViewModel.LastPassFailValue = "--";
            shortViewModel.TimeAwayChannelValue = 0.0;
            shortViewModel.InactivityDetection = 0.0;
        }
        private void Metronome(ShortViewModel shortViewModel)
        {
            shortViewModel.MetronomeOn = !shortViewModel.MetronomeOn;

            // Toggling off stops playback but keeps the player for reuse.
            if (!shortViewModel.MetronomeOn)
            {
                shortViewModel.ClickPlayer?.Stop();
                return;
            }

            if (shortViewModel.ClickPlayer == null)
            {
                shortViewModel.ClickPlayer = new SoundPlayer(Resources.bottle_click_track);
            }

            // The stream is rewound before each play because it is reused across toggles.
            shortViewModel.ClickPlayer.Stream.Position = 0;
            shortViewModel.ClickPlayer.PlayLooping();
        }
    }
}
