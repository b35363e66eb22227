/*
 * Derives status channels for a door-opening test from the source channels the user picks in
 * DooringSettings, and turns them into dashboard gauge text, numbers and categories.
 * OnRecordReceivedPreProcess runs for each record and writes the derived channels, such as
 * HandleStatusChannel, back into that record. GetCustomGaugeValue later reads those derived
 * channels by name. The two GetDependantChannels overrides tell the base which channels each gauge
 * or derived channel depends on. The view model holds the shared state: TestInProgress,
 * PreviousHandleChannelValue, PreviousWarningChannelValue and LastPassFailValue. Every lifecycle
 * hook here except OnSessionScanFinished resets the last three through SetInitialValues.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DooringTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    /// <summary>
    /// This class is the extention of TestServiceBase
    /// </summary>
    public class DooringTestService : TestServiceBase<DooringTestViewModel, DooringTestResult, DooringLineResult>
    {
        #region Protected Methods
        /// <summary>
        ///  On Online Connection
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="plugin">The plugin.</param>
        protected override void OnOnlineConnection(OnlineEmptySession session, DooringTestViewModel plugin)
        {
            // The base runs first, then the state is reset, so the handle and visual-warning state
            // machines start from 0 for the new connection.
            base.OnOnlineConnection(session, plugin);
            SetInitialValues(plugin);
        }

        /// <summary>
        /// On Session Scan Initiated
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="sessionInfo">The session information.</param>
        protected override void OnSessionScanInitiated(DooringTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            // Rescanning replays records from the start, so the carried handle, warning and
            // pass/fail state is cleared before any record is processed.
            base.OnSessionScanInitiated(plugin, sessionInfo);
            SetInitialValues(plugin);
        }

        /// <summary>
        /// On Session Scan Finished
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="session">The session.</param>
        protected override void OnSessionScanFinished(DooringTestViewModel plugin, SessionBase session)
        {
            // Once a scan finishes, the settings refresh their channel list so the selectable
            // source channels match the channels now found in the sessions.
            base.OnSessionScanFinished(plugin, session);
            (plugin.MySetting as DooringSettings)?.RefreshAvailableChannels();
        }

        /// <summary>
        /// On configuration change
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        protected override void OnConfigurationChanged(DooringTestViewModel plugin)
        {
            // New settings can change bounds or source channels, so states latched under the old
            // configuration are dropped.
            base.OnConfigurationChanged(plugin);
            SetInitialValues(plugin);
        }

        /// <summary>
        /// On Session Removed
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="session">The session.</param>
        /// <param name="removedForRescanning">if set to <c>true</c> [removed for rescanning].</param>
        /// <param name="resetMode">if set to <c>true</c> [reset mode].</param>
        protected override void OnSessionRemoved(DooringTestViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            // The state is reset and the channel list refreshed, because channels from the removed
            // session may no longer exist.
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
            SetInitialValues(plugin);
            (plugin.MySetting as DooringSettings)?.RefreshAvailableChannels();
        }

        /// <summary>
        /// Test Run Initiated
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="testSetupId">The test setup identifier.</param>
        /// <param name="testRun">The test run.</param>
        /// <param name="startLine">The start line.</param>
        protected override void TestRunInitiated(DooringTestViewModel plugin, string testSetupId, DooringTestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupId, testRun, startLine);
            // The reset comes before TestInProgress is set, so the new run's handle latching and
            // warning sequence start from state 0.
            SetInitialValues(plugin);
            // TestInProgress turns on the per-record state tracking in SetChannelHandle and
            // SetChannelVisualWarning. Outside a run those helpers do not advance their stored
            // state.
            plugin.TestInProgress = true;
        }

        /// <summary>
        /// Test Run Completed
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="testSetupId">The test setup identifier.</param>
        /// <param name="testRun">The test run.</param>
        protected override void TestRunCompleted(DooringTestViewModel plugin, string testSetupId, DooringTestResult testRun)
        {
            // The plugin is checked before the base call, so a null plugin throws before the base
            // does any completion work.
            if (plugin == null) { throw new ArgumentNullException(nameof(plugin)); }

            base.TestRunCompleted(plugin, testSetupId, testRun);
            // Clearing the state after completion sets LastPassFailValue back to "--", so the
            // pass/fail gauge does not carry this run's value forward by itself.
            SetInitialValues(plugin);
        }

        /// <summary>
        /// Test Run Was Reset
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="testRun">The test run.</param>
        protected override void TestRunWasReset(DooringTestViewModel plugin, DooringTestResult testRun)
        {
            // After a reset, the run's latched handle and warning states are discarded, like at
            // the start of a run.
            base.TestRunWasReset(plugin, testRun);
            SetInitialValues(plugin);
        }

        /// <summary>
        /// Gets the dependant channels for plugin defined gauge.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="plugin">The plugin.</param>
        /// <param name="pluginDefinedGaugeKey">The plugin defined gauge key.</param>
        /// <returns>plugin gauge defined dependant channel</returns>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedGauge(SessionBase session, DooringTestViewModel plugin, string pluginDefinedGaugeKey)
        {
            // Maps a gauge key to the derived channel that the gauge reads, and only when the
            // matching source channel is selected. The keys are compared with case-sensitive
            // string.Equals, so each key can match at most one branch and the sequence has zero or
            // one item. Gauge_PassFail and any unknown key yield nothing.
            SettingsBase plgSetting = plugin.MySetting;
            DooringSettings settings = plgSetting as DooringSettings;
            if (settings == null)
            {
                // Without DooringSettings the sequence is empty, so the gauge reports no
                // dependencies.
                yield break;
            }

            // For example, key "Gauge_HandleAlert" with a handle channel selected yields the
            // session info of HandleStatusChannel, which SetChannelHandle fills.
            if (string.Equals(pluginDefinedGaugeKey, "Gauge_HandleAlert") && (settings.HandleChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("HandleStatusChannel"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_DoorAlert") && (settings.DoorChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("DoorStatusChannel"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_VisualInformation") && (settings.VisualInformationChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("VisualInformationStatusChannel"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_VisualWarning") && (settings.VisualWarningChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("VisualWarningStatusChannel"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_AudioAlert") && (settings.AudioChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("AudioStatusChannel"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_HapticAlert") && (settings.HapticChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("HapticStatusChannel"), plugin);
            }

            // The four numeric gauges depend on derived channels that are plain copies of their
            // source channels, made by SetChannel.
            if (string.Equals(pluginDefinedGaugeKey, "Gauge_TargetSpeed") && (settings.TargetSpeedChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("TargetSpeed"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_TargetLongitudinalRange") && (settings.TargetLongitudinalRangeChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("LongitudinalRange"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_TargetLateralRange") && (settings.TargetLateralRangeChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("LateralRange"), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_TimeToCollision") && (settings.TimeToCollisionChannel != null))
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("TimeToCollision"), plugin);
            }
        }

        /// <summary>
        /// Gets the dependant channels for plugin defined Channel
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="plugin">The plugin.</param>
        /// <param name="pluginChannel">The plugin channel.</param>
        /// <returns>plugin Defined dependant channel Information</returns>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, DooringTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            // Works in the opposite direction from the gauge method: for a derived channel it
            // yields the user-selected source channel it is computed from, then appends whatever
            // the base reports.
            SettingsBase plgSetting = plugin.MySetting;
            DooringSettings settings = plgSetting as DooringSettings;
            if (settings is null)
            {
                yield break;
            }

            // Resolves the selected source channel, not the derived name, to session channel info.
            SessionChannelInfo GetSessionInfo(ChannelInfo sourceChannel) => session.GetSessionChannelInfo(sourceChannel.Channel, plugin);

            // Match needs the derived channel's name to equal the expected name and the source
            // channel to be non-null and non-empty. This is stricter than the null-only check in
            // the gauge method.
            bool Match(string gaugeChannelName, ChannelInfo sourceChannel) => string.Equals(pluginChannel.Channel.Name, gaugeChannelName) && sourceChannel != null && !sourceChannel.IsEmpty;

            if (Match("LongitudinalRange", settings.TargetLongitudinalRangeChannel))
            {
                yield return GetSessionInfo(settings.TargetLongitudinalRangeChannel);
            }

            if (Match("LateralRange", settings.TargetLateralRangeChannel))
            {
                yield return GetSessionInfo(settings.TargetLateralRangeChannel);
            }

            if (Match("TimeToCollision", settings.TimeToCollisionChannel))
            {
                yield return GetSessionInfo(settings.TimeToCollisionChannel);
            }

            if (Match("TargetSpeed", settings.TargetSpeedChannel))
            {
                yield return GetSessionInfo(settings.TargetSpeedChannel);
            }

            if (Match("HandleStatusChannel", settings.HandleChannel))
            {
                yield return GetSessionInfo(settings.HandleChannel);
            }

            if (Match("DoorStatusChannel", settings.DoorChannel))
            {
                yield return GetSessionInfo(settings.DoorChannel);
            }

            if (Match("VisualInformationStatusChannel", settings.VisualInformationChannel))
            {
                yield return GetSessionInfo(settings.VisualInformationChannel);
            }

            if (Match("VisualWarningStatusChannel", settings.VisualWarningChannel))
            {
                yield return GetSessionInfo(settings.VisualWarningChannel);
            }

            if (Match("AudioStatusChannel", settings.AudioChannel))
            {
                yield return GetSessionInfo(settings.AudioChannel);
            }

            if (Match("HapticStatusChannel", settings.HapticChannel))
            {
                yield return GetSessionInfo(settings.HapticChannel);
            }

            // Base dependencies come after the plugin's own. A null result from the base is
            // tolerated and adds nothing.
            var otherChecks = base.GetDependantChannelsForPluginDefinedChannel(session, plugin, pluginChannel);
            if (otherChecks != null)
            {
                foreach (SessionChannelInfo remainingDependantChannel in otherChecks)
                {
                    yield return remainingDependantChannel;
                }
            }
        }

        /// <summary>
        /// Called when the record received pre process.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="session">The session.</param>
        /// <param name="record">The record.</param>
        protected override void OnRecordReceivedPreProcess(DooringTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            // Reads the source directly when it belongs to the record's group. Otherwise only a
            // GNSS group record can look in other groups, and any other record type gives NaN. A
            // missing value also becomes NaN.
            double RetrieveChannelValue(ChannelInfo channelInfo)
            {
                if (record.GroupId == channelInfo.GroupId)
                {
                    return record.GetChannelValue(channelInfo.Channel, plugin) ?? double.NaN;
                }

                return (record as GNSSGroupChannelsRecord)?.GetChannelValueFromAnyGroup(channelInfo.Channel, plugin) ?? double.NaN;
            }

            void SetChannel(ChannelInfo channelInfo, string destinationChannelName)
            {
                if (channelInfo == null || string.IsNullOrEmpty(destinationChannelName))
                {
                    return;
                }

                // The derived channel keeps the source's raw value under the new name.
                var value = RetrieveChannelValue(channelInfo);

                // On NaN nothing is written, so the derived channel is absent from this record
                // instead of being set to 0.
                if (double.IsNaN(value))
                {
                    return;
                }

                MelmevoChannel destinationChannel = new MelmevoChannel(destinationChannelName, value);
                record.AddOrModifyChannelValue(session, destinationChannel, plugin);
            }

            // The settings are captured here for the SetChannelHandle closure. The null check
            // comes later, but it still runs before any of these local functions is called.
            SettingsBase plgSetting = plugin.MySetting;
            DooringSettings settings = plgSetting as DooringSettings;
            void SetChannelWithThreshold(ChannelInfo sourceChannel, string destinationChannelName, double thresholdValue)
            {
                if (sourceChannel == null || string.IsNullOrEmpty(destinationChannelName))
                {
                    return;
                }

                var value = RetrieveChannelValue(sourceChannel);

                if (double.IsNaN(value))
                {
                    return;
                }

                // Only a value strictly above the bound gives 1. For example, with a bound of 2.5,
                // a value of 2.6 gives 1 and a value of 2.5 or 2.4 gives 0.
                int convertedValue = value.Compare(thresholdValue) == ValueIs.Greater ? 1 : 0;

                MelmevoChannel destinationChannel = new MelmevoChannel(destinationChannelName, convertedValue);
                record.AddOrModifyChannelValue(session, destinationChannel, plugin);
            }

            // During a run the stored warning state moves 0→1 when the value goes above the
            // threshold, 1→2 when it drops below, and 2→3 when it goes above again. The output is
            // 1 only at state 3. For threshold 0.5, readings 0, 1, 0, 1 give states 0, 1, 2, 3 and
            // outputs 0, 0, 0, 1. State 3 has no way out until SetInitialValues.
            void SetChannelVisualWarning(ChannelInfo sourceChannel, string visualWarningChannelName, double thresholdValue)
            {
                if (plugin.TestInProgress)
                {
                    // Once state 3 is reached, 1 is written before the source checks. The warning
                    // therefore stays on even for records where the source is missing or NaN.
                    if (plugin.PreviousWarningChannelValue.Compare(3) == ValueIs.Equal)
                    {
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(visualWarningChannelName, 1), plugin);
                    }

                    if (sourceChannel == null || string.IsNullOrEmpty(visualWarningChannelName))
                    {
                        return;
                    }

                    var value = RetrieveChannelValue(sourceChannel);
                    if (double.IsNaN(value))
                    {
                        return;
                    }

                    // A value exactly equal to the threshold advances no transition in either
                    // direction.
                    if (plugin.PreviousWarningChannelValue.Compare(0) == ValueIs.Equal && value.Compare(thresholdValue) == ValueIs.Greater)
                    {
                        plugin.PreviousWarningChannelValue = 1;
                    }
                    else if (plugin.PreviousWarningChannelValue.Compare(1) == ValueIs.Equal && value.Compare(thresholdValue) == ValueIs.Less)
                    {
                        plugin.PreviousWarningChannelValue = 2;
                    }
                    else if (plugin.PreviousWarningChannelValue.Compare(2) == ValueIs.Equal && value.Compare(thresholdValue) == ValueIs.Greater)
                    {
                        plugin.PreviousWarningChannelValue = 3;
                    }
                }

                // Outside a run this writes 0 or 1 from the stored state without reading the
                // source. Inside a run it is reached only when the source value was valid.
                MelmevoChannel destinationChannel = new MelmevoChannel(visualWarningChannelName, plugin.PreviousWarningChannelValue.Compare(3) == ValueIs.Equal ? 1 : 0);
                record.AddOrModifyChannelValue(session, destinationChannel, plugin);
            }

            // Maps a raw handle reading onto a 0–3 state. The later checks overwrite the earlier
            // ones, so the highest bound reached wins. The latch and open stages count only when
            // their Validate flags are set.
            void SetChannelHandle(ChannelInfo sourceChannel, string destinationChannelName)
            {
                if (sourceChannel == null || string.IsNullOrEmpty(destinationChannelName))
                {
                    return;
                }

                var value = RetrieveChannelValue(sourceChannel);
                if (double.IsNaN(value))
                {
                    return;
                }

                // For example, with bounds of 1 for operate, 2 for latch and 3 for open, a reading
                // of 2.5 gives 2 when ValidateTlatch is set and 1 when it is not. A reading of 0.5
                // stays 0.
                double convertedValue = 0;

                //Possible Readings : 0 -closed, 1 -Operate, 2-Latch, 3 Open
                if (value >= settings.HandleOperateLowerBound)
                {
                    convertedValue = 1;
                }

                if (value >= settings.HandleLatchLowerBound && settings.ValidateTlatch)
                {
                    convertedValue = 2;
                }

                if (value >= settings.HandleOpenLowerBound && settings.ValidateTopen)
                {
                    convertedValue = 3;
                }

                // During a run a nonzero state can never drop: a lower nonzero state is replaced
                // by the stored one. A state of 0, or one at or above the stored state, is kept
                // and stored. For example, with 3 stored, a state of 1 outputs 3, while a state of
                // 0 outputs 0 and resets the stored value to 0.
                if (plugin.TestInProgress)
                {
                    if (convertedValue.Compare(plugin.PreviousHandleChannelValue) == ValueIs.Less && convertedValue != 0)
                    {
                        convertedValue = plugin.PreviousHandleChannelValue;
                    }
                    else
                    {
                        plugin.PreviousHandleChannelValue = convertedValue;
                    }
                }

                MelmevoChannel destinationChannel = new MelmevoChannel(destinationChannelName, convertedValue);
                record.AddOrModifyChannelValue(session, destinationChannel, plugin);
            }

            // Without DooringSettings no derived channels are written, so every gauge that reads
            // them sees NaN.
            if (settings == null)
            {
                return;
            }

            // The four numeric channels are copied unchanged. The alert channels that follow are
            // converted into states.
            SetChannel(settings.TimeToCollisionChannel, "TimeToCollision");
            SetChannel(settings.TargetSpeedChannel, "TargetSpeed");
            SetChannel(settings.TargetLateralRangeChannel, "LateralRange");
            SetChannel(settings.TargetLongitudinalRangeChannel, "LongitudinalRange");

            // Handle readings become the 0–3 staged state that the handle gauge decodes.
            SetChannelHandle(settings.HandleChannel, "HandleStatusChannel");
            SetChannelWithThreshold(settings.VisualInformationChannel, "VisualInformationStatusChannel", settings.VisualInformationChannelLowerBound);
            // The visual warning uses the crossing sequence rather than a single threshold. The
            // other alert channels use SetChannelWithThreshold and give 0 or 1 per record.
            SetChannelVisualWarning(settings.VisualWarningChannel, "VisualWarningStatusChannel", settings.VisualWarningChannelLowerBound);
            SetChannelWithThreshold(settings.DoorChannel, "DoorStatusChannel", settings.DoorLowerBound);
            SetChannelWithThreshold(settings.AudioChannel, "AudioStatusChannel", settings.AudioLowerBound);
            SetChannelWithThreshold(settings.HapticChannel, "HapticStatusChannel", settings.HapticLowerBound);
        }

        /// <summary>
        /// Gets the custom gauge value.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="key">The key.</param>
        /// <param name="record">The record.</param>
        /// <param name="session">The session.</param>
        /// <param name="currentTime">The current time.</param>
        /// <param name="currentSpeed">The current speed.</param>
        /// <param name="isOffline">if set to <c>true</c> [is offline].</param>
        /// <param name="valueCategory">The value category.</param>
        /// <returns>
        /// the custom value depending on different condition for gauge
        /// </returns>
        protected override object GetCustomGaugeValue(DooringTestViewModel plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            //Gets Resource Mapper of string
            static string GetResource(string resourceName) => new ResourceMapper(typeof(Resources), resourceName).Text;

            //Retrieve Channel Value from channel Name independent of Source channel
            double? RetrieveChannelValue(string channelName)
            {
                // Reads a derived channel by name. GNSS group records search every group. A
                // missing value becomes NaN, so the nullable result is never null, and the later
                // value.Value calls rely on that.
                MelmevoChannel channel = new MelmevoChannel(channelName);
                double? value;

                if (record is GNSSGroupChannelsRecord gnssRecord)
                {
                    value = gnssRecord.GetChannelValueFromAnyGroup(channel, plugin) ?? double.NaN;
                }
                else
                {
                    value = record.GetChannelValue(channel, plugin) ?? double.NaN;
                }

                return value;
            }

            // The category starts as Default. Branches that do not set it leave it that way, and
            // the base call at the end overwrites it through its out parameter.
            valueCategory = DashBoardDataEventArgs.ValueCategory.Default;
            DooringSettings dooringSettings = plugin.MySetting as DooringSettings;

            if (dooringSettings == null)
            {
                // Without DooringSettings every gauge gets a null value.
                return null;
            }

            //General
            string answer;
            double? value;

            //For Handle Gauge
            if (string.Equals(key, "Gauge_HandleAlert", StringComparison.InvariantCultureIgnoreCase))
            {
                //Retrieve Channel
                value = RetrieveChannelValue("HandleStatusChannel");

                // Closed is the fallback. A NaN value fails every >= test and also shows Closed
                // with the Default category. Open and Latch count as OK, and Operation counts as
                // InProgress.
                answer = GetResource("HandleStateClosed");

                if (value >= 3)
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                    answer = GetResource("HandleStateOpen");
                }
                else if (value >= 2)
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                    answer = GetResource("HandleStateLatch");
                }
                else if (value >= 1)
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
                    answer = GetResource("HandleStateOperation");
                }

                return answer;
            }

            /*For TTC*/
            if (string.Equals(key, "Gauge_TimeToCollision", StringComparison.CurrentCultureIgnoreCase))
            {
                return RetrieveChannelValue("TimeToCollision");
            }

            /*For Target Lateral Distance*/
            if (string.Equals(key, "Gauge_TargetLateralRange", StringComparison.CurrentCultureIgnoreCase))
            {
                return RetrieveChannelValue("LateralRange");
            }

            /*For Target Longitudinal Distance*/
            if (string.Equals(key, "Gauge_TargetLongitudinalRange", StringComparison.CurrentCultureIgnoreCase))
            {
                return RetrieveChannelValue("LongitudinalRange");
            }

            if (string.Equals(key, "Gauge_DoorAlert", StringComparison.InvariantCultureIgnoreCase))
            {
                value = RetrieveChannelValue("DoorStatusChannel");

                // The door channel holds the thresholded 0 or 1. Anything other than 1 shows
                // Closed.
                if (value.Value.Compare(1) != ValueIs.Equal)
                {
                    return GetResource("DoorStateClosed");
                }

                return GetResource("DoorStateOpen");
            }

            if (string.Equals(key, "Gauge_AudioAlert", StringComparison.InvariantCultureIgnoreCase))
            {
                value = RetrieveChannelValue("AudioStatusChannel");

                // Same as the door gauge: only 1 shows On, and every other value shows Off.
                if (value.Value.Compare(1) != ValueIs.Equal)
                {
                    return GetResource("StateOff");
                }

                return GetResource("StateOn");
            }

            if (string.Equals(key, "Gauge_HapticAlert", StringComparison.InvariantCultureIgnoreCase))
            {
                value = RetrieveChannelValue("HapticStatusChannel");

                // Like the other alert gauges, this compares the already-thresholded 0 or 1
                // status against 1.
                if (value.Value.Compare(1) == ValueIs.Equal)
                {
                    return GetResource("StateOn");
                }

                return GetResource("StateOff");
            }

            if (string.Equals(key, "Gauge_VisualInformation", StringComparison.InvariantCultureIgnoreCase))
            {
                value = RetrieveChannelValue("VisualInformationStatusChannel");

                // Visual information follows the same 0/1 rule as the other thresholded alerts.
                if (value.Value.Compare(1) != ValueIs.Equal)
                {
                    return GetResource("StateOff");
                }

                return GetResource("StateOn");
            }

            if (string.Equals(key, "Gauge_VisualWarning", StringComparison.InvariantCultureIgnoreCase))
            {
                value = RetrieveChannelValue("VisualWarningStatusChannel");

                // The warning channel is 1 only once SetChannelVisualWarning has reached state 3,
                // so this shows Yes only after the full above-below-above sequence.
                if (value.Value.Compare(1) != ValueIs.Equal)
                {
                    return GetResource("No");
                }

                return GetResource("Yes");
            }

            /*For PassFail*/
            if (string.Equals(key, "Gauge_PassFail", StringComparison.InvariantCultureIgnoreCase))
            {
                //Retrieve Value Of Pass Or Fail
                //If Last Run Was Pass or Fail return Same Value
                double? dateTime = record?.GetUtcTimeIncludingDay();
                // The previous gauge value is carried forward unless it is empty or "--", or the
                // record is null. In those cases the value starts as "--".
                string passOrFail = (string.IsNullOrEmpty(plugin.LastPassFailValue) || string.Equals(plugin.LastPassFailValue, "--") || record == null) ? "--" : plugin.LastPassFailValue;

                DooringTestResult latestRun;
                if (plugin.IsInOnlineMode == false)
                {
                    // Offline, the run is the one whose start-to-end span contains the record's
                    // UTC time. A null record gives a null time, every comparison fails, and no
                    // run is found.
                    latestRun = plugin.SelectedGridArea?.ResultItems.OfType<DooringTestResult>().FirstOrDefault(r => r.StartTime <= dateTime && dateTime <= r.EndTime);
                }
                else
                {
                    // Online, the last completed run in the selected grid area is used, whatever
                    // the record's time.
                    latestRun = plugin.SelectedGridArea?.ResultItems.OfType<DooringTestResult>().LastOrDefault(r => r.RunComplete);
                }

                if (latestRun != null)
                {
                    // Pass maps to OK and Fail maps to NotOK. Any other result keeps the Default
                    // category, and the value text stays as carried.
                    valueCategory = string.Equals(latestRun.PassOrFail, Resources.Pass) ? DashBoardDataEventArgs.ValueCategory.OK : (string.Equals(latestRun.PassOrFail, Resources.Fail) ? DashBoardDataEventArgs.ValueCategory.NotOK : DashBoardDataEventArgs.ValueCategory.Default);

                    if (string.Equals(latestRun.PassOrFail, Resources.Pass) || string.Equals(latestRun.PassOrFail, Resources.Fail))
                    {
                        passOrFail = latestRun.PassOrFail;
                    }
                }
                else
                {
                    // Online with no completed run, the carried value stays, so a shown result
                    // survives until a reset. Offline, no matching run means "--".
                    if (plugin.IsInOnlineMode == false)
                    {
                        passOrFail = "--";
                    }
                }

                // The value is stored so the next call can carry it forward. The lifecycle hooks
                // reset it to "--" through SetInitialValues.
                plugin.LastPassFailValue = passOrFail;
                return passOrFail;
            }

            if (string.Equals(key, "Gauge_TargetSpeed", StringComparison.InvariantCultureIgnoreCase))
            {
                value = RetrieveChannelValue("TargetSpeed");

                double tolerance = dooringSettings.TargetSpeedTolerance;
                double targetSpeed = dooringSettings.TargetSpeed;

                // The band is inclusive on both sides. For example, with a target of 20 and a
                // tolerance of 2, speeds from 18 to 22 are Default and 17.9 is NotOK. A NaN speed
                // fails both comparisons and is NotOK.
                valueCategory = (value >= targetSpeed - tolerance && value <= targetSpeed + tolerance)
                    ? DashBoardDataEventArgs.ValueCategory.Default : DashBoardDataEventArgs.ValueCategory.NotOK;

                return value;
            }

            // Any key not handled above, in any case, is passed to the base, which also sets the
            // category.
            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        #endregion

        #region Private Method
        /// <summary>
        /// Sets the initial values.
        /// </summary>
        /// <param name="dooringTestViewModel">The dooring test view model.</param>
        private void SetInitialValues(DooringTestViewModel dooringTestViewModel)
        {
            // Zero is the start state for both the handle latch and the visual-warning sequence,
            // and "--" marks that no pass/fail result is carried.
            dooringTestViewModel.PreviousHandleChannelValue = 0;
            dooringTestViewModel.PreviousWarningChannelValue = 0;
            dooringTestViewModel.LastPassFailValue = "--";
        }
        #endregion
    }
}
