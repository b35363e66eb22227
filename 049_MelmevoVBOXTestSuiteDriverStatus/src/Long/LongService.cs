/*
 * Handles the plugin lifecycle for this test and derives the trigger-timeout channel that
 * LongCondition reads. Connection, configuration change, scan start, session removal and run reset
 * all clear the timeout state. TestInProgress is set only between run initiation and completion.
 * Before each record is processed, SetTriggerTimeoutChannel computes a 0 or 1 value from the
 * trigger channel, a rolling deadline and the warning values, and writes it into the record.
 * Plugin commands move the chart, map and video to the nearest t_Gaze event minus an offset chosen
 * by the command key.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
    public class LongService : BaseService<LongViewModel, LongTestResult, LongLineResult>
    {

        #region override methods
        /// <summary>
        /// Seconds subtracted from the nearest t_Gaze time when a plugin command with that key
        /// moves the cursor; a key not listed here throws KeyNotFoundException in MoveCursor.
        /// </summary>
        readonly Dictionary<string, double> seekOffsets = new Dictionary<string, double>
        {
        { "tGazeKey"  , 0.0  },
        { "tLizardKey", 0.16 },
        { "tOwlKey"   , 0.48 },
        { "tOneSecondKey"   , 1.0 }
         };

        protected override void OnOnlineConnection(OnlineEmptySession session, LongViewModel plugin)
        {
            base.OnOnlineConnection(session, plugin);
            SetInitialValues(plugin);
        }

        protected override void OnConfigurationChanged(LongViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            SetInitialValues(plugin);
        }

        protected override void OnSessionScanInitiated(LongViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            SetInitialValues(plugin);
        }

        protected override void OnSessionRemoved(LongViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
            SetInitialValues(plugin);
        }

        protected override void TestRunInitiated(LongViewModel plugin, string testSetupId, LongTestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupId, testRun, startLine);
            // Arms SetTriggerTimeoutChannel, which extends the deadline only while this flag is
            // true, until TestRunCompleted clears it.
            plugin.TestInProgress = true;
        }
        protected override void OnRecordReceivedPreProcess(LongViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            // Adds the derived trigger-timeout channel to each incoming record.
            SetTriggerTimeoutChannel(plugin, session, record);
        }

        protected override void LineResultReceived(LongViewModel plugin, LongTestResult parentTest, LongLineResult lineResult, string lineConditionSourceDescription)
        {
            base.LineResultReceived(plugin, parentTest, lineResult, lineConditionSourceDescription);
        }

        public override bool CanEnablePluginSpecificCommand(LongViewModel plugin, string commandKey)
        {
            // Every command key is enabled, but MoveCursor only accepts the keys in seekOffsets.
            return true;
        }

        public override void OnPressingPluginSpecificCommand(LongViewModel plugin, string commandKey)
        {
            base.OnPressingPluginSpecificCommand(plugin, commandKey);
            MoveCursor(plugin, commandKey);
        }
        protected override void OnMapOrGraphPositionChanged(PluginViewModelBase plugin, PositionsChangedEventArgs args)
        {
            base.OnMapOrGraphPositionChanged(plugin, args);
            if (plugin is LongViewModel model)
            {
                // Only the first position's time is kept, and GetClosestTGaze searches around it;
                // at least one position is expected.
                model.LastKnownCursorPosition = args.Positions[0].Time;
            }
        }
        protected override void TestRunCompleted(LongViewModel plugin, string testSetupId, LongTestResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);
            plugin.TestInProgress = false;
        }

        protected override void TestRunWasReset(LongViewModel plugin, LongTestResult testRun)
        {
            base.TestRunWasReset(plugin, testRun);
            SetInitialValues(plugin);
        }

        #endregion

        #region private men
        /// <summary>
        /// Clears the deadline and both flags, so records processed before the next run starts get
        /// their channel value from the warning values alone.
        /// </summary>
        private void SetInitialValues(LongViewModel longViewModel)
        {
            longViewModel.ResetTriggerTimeoutValue = false;
            longViewModel.TriggerTimeoutValue = 0;
            longViewModel.TestInProgress = false;
        }
        private void SetTriggerTimeoutChannel(LongViewModel longViewModel, SessionBase sessionBase, ChannelsRecord channelsRecord)
        {
            if (longViewModel.MySetting is not LongSettings setting)
            {
                return;
            }

            if (channelsRecord == null || setting.TriggerChannel == null)
            {
                return;
            }

            // Missing visual or audio values count as 0 in the channel computation below.
            var visualValue = RetrieveChannelValue(channelsRecord, longViewModel, "Visual Warning");
            var audioValue = RetrieveChannelValue(channelsRecord, longViewModel, "Audio Warning");
            var triggerValue = channelsRecord.GetChannelValue(setting.TriggerChannel, longViewModel);
            var utctime = channelsRecord.GetUtcTimeIncludingDay();

            // While a run is in progress, each sample with the trigger above 0 moves the deadline
            // to the sample time plus TriggerTimeoutDuration; otherwise an expired deadline is
            // cleared. Example: the trigger is last high at 100.0 and the duration is 2.0, so the
            // deadline is 102.0, and the channel stays at 1 until a sample arrives with a time
            // past 102.0.
            if (longViewModel.TestInProgress && triggerValue > 0 && !longViewModel.ResetTriggerTimeoutValue)
            {
                if (longViewModel.MySetting is LongSettings)
                {
                    longViewModel.TriggerTimeoutValue = utctime + setting.TriggerTimeoutDuration;
                }
            }
            else
            {
                if (longViewModel.TriggerTimeoutValue < utctime)
                {
                    longViewModel.TriggerTimeoutValue = 0;
                }
            }
            // The channel is 1 while a deadline is pending or either warning value equals 1 within
            // 1e-11, and 0 otherwise.
            var triggervalue = longViewModel.TriggerTimeoutValue > 0 || Maths.Compare(visualValue ?? 0, 1, 1e-11) == ValueIs.Equal || Maths.Compare(audioValue ?? 0, 1, 1e-11) == ValueIs.Equal ? 1 : 0;
            // TriggerTimeoutChannel is static on LongViewModel, so its Value is set first and then
            // written into this record.
            LongViewModel.TriggerTimeoutChannel.Value = triggervalue;
            channelsRecord.AddOrModifyChannelValue(sessionBase, LongViewModel.TriggerTimeoutChannel, longViewModel);
        }

        private TimeEvent GetClosestTGaze(LongViewModel plugin)
        {
            var current = plugin.LastKnownCursorPosition;
            // Picks the t_Gaze event closest in time to the last cursor position, before or after
            // it; a tie keeps event order because OrderBy is stable, and the result is null when
            // there are no such events. SelectedGridArea must be a ResultGridAreaViewModel.
            return ((ResultGridAreaViewModel)plugin.SelectedGridArea).Session.SessionData.TimeEvents
                                                    .Where(t => t.Caption.StartsWith("t_Gaze"))
                                                        .OrderBy(tt => Math.Abs(tt.UtcTime - current))
                                                            .ToList()
                                                               .FirstOrDefault();
        }

        private void MoveCursor(LongViewModel plugin, string commandKey)
        {
            var sessionKey = ((ResultGridAreaViewModel)plugin.SelectedGridArea).Session.Session.SessionKey;
            // An event at 100.0 with tLizardKey gives 99.84; with no t_Gaze event the base time is
            // 0, which gives a negative target such as -0.48 for tOwlKey.
            var targetTime = new TimeSeconds((double)(GetClosestTGaze(plugin)?.UtcTime ?? 0) - seekOffsets[commandKey]);
            SetPositionOnChartToDriveMapAndVideo(plugin, sessionKey, targetTime);
        }
        #endregion
    }
}
