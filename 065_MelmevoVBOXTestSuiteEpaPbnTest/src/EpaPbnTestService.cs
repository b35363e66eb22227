/*
 * Extends the plugin's test service base so that each incoming GNSS record gets a WOT countdown
 * channel, recent records are buffered during a run, and RPM and throttle are read from just
 * before the end distance when a run completes. OnRecordReceivedPreProcess gets the countdown from
 * GetWotCountdownValue, which fills alert distances through CalculateWotAlertDistances. It then
 * writes the value into the record, queues the record with SaveRecords and keeps it as the
 * previous record. TestRunInitiated arms the alert calculation and creates the queue, and
 * TestRunWasReset drops the queue. When a completed run ends at a non-zero distance, a dynamic
 * test condition is registered; its result is matched by ID and passed to the stored run result.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.EpaPbnTest.Properties;
using Melmevo.VBOXTestSuite.EpaPbnTest.Serialization;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    public class EpaPbnTestService : TestServiceBase<EpaPbnTestViewModel, EpaPbnTestRunResult, EpaPbnTestRunLineResult>
    {
        protected override void OnPluginInitialise(EpaPbnTestViewModel plugin)
        {
            base.OnPluginInitialise(plugin);
            // Holds four alert distances in metres, filled by CalculateWotAlertDistances and
            // zeroed one at a time by GetWotCountdownValue as each is passed; all zero means no
            // countdown is armed.
            plugin.WotCountdownValues = new double[4];
        }
        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, EpaPbnTestViewModel plugin)
        {
            var settings = plugin.MySetting as EpaPbnTestSettings;
            // Each channel is requested only when one is chosen and not empty, so neither has to
            // be configured.
            if (settings.RpmChannel != null && (settings.RpmChannel.IsEmpty == false))
            {
                yield return session.GetSessionChannelInfo(settings.RpmChannel.Channel, plugin);
            }
            if (settings.ThrottleChannel != null && (settings.ThrottleChannel.IsEmpty == false))
            {
                yield return session.GetSessionChannelInfo(settings.ThrottleChannel.Channel, plugin);
            }
        }

        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, EpaPbnTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            // The countdown channel is derived from distance, so the distance channel must be
            // delivered for it to be computed.
            if (pluginChannel.Channel.Name == EpaPbnTestViewModel.WotCountdownChannelName)
            {
                yield return session.GetSessionChannelInfo(ChannelNames.Distance);
            }
        }

        protected override void OnSessionScanFinished(EpaPbnTestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);

            if (!(plugin.MySetting is EpaPbnTestSettings settings)) { return; }

            // The available channels change when sessions are scanned or removed, so the settings'
            // channel lists are rebuilt after each.
            settings.RefreshAvailableChannels();
        }

        protected override void OnSessionRemoved(EpaPbnTestViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
            if (!(plugin.MySetting is EpaPbnTestSettings settings)) { return; }

            settings.RefreshAvailableChannels();
        }

        protected override void OnRecordReceivedPreProcess(EpaPbnTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // Only GNSS group records carry the distance used for the countdown; other records
            // pass through unchanged.
            if (!(record is GNSSGroupChannelsRecord gnssRecord)) { return; }

            // Computed before PreviousGNSSRecord is replaced, because GetWotCountdownValue falls
            // back to the countdown stored on the previous record.
            var woCountDownValue = GetWotCountdownValue(plugin, gnssRecord);

            gnssRecord.AddOrModifyChannelValue(session, new MelmevoChannel(EpaPbnTestViewModel.WotCountdownChannelName, woCountDownValue), plugin);

            // Queued after the countdown channel is added, so buffered records carry it;
            // SaveRecords does nothing outside a run.
            SaveRecords(plugin, gnssRecord);

            plugin.PreviousGNSSRecord = gnssRecord;
        }

        protected override ReportHeaderBase FetchReportHeader(EpaPbnTestViewModel plugin)
        {
            return new EpaPbnTestReportHeader(GetSessionDataList<EpaPbnTestSessionData>(plugin), plugin.MySetting as EpaPbnTestSettings, () => { return Resources.Report_Title; });
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(EpaPbnTestViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            // Returns null when the report type differs, no grid area is selected or it has no
            // results, or the settings or session data have another type.
            if (!(ReportDatabaseType == typeof(EpaPbnTestReportData)) || plugin.SelectedGridArea == null || !plugin.SelectedGridArea.Results.Any() || !(plugin.MySetting is EpaPbnTestSettings settings) || !(plugin.SelectedGridArea.SessionData is EpaPbnTestSessionData data))
            {
                return null;
            }

            var runs = plugin.SelectedGridArea?.Results.Where(x => !x.IsAggregateRow && x.IsSelected).ToList();
            if (!runs.Any())
            {
                return null;
            }
            // Builds one report data object per selected non-aggregate row, through the
            // constructor that takes the header, the row and a null third argument.
            plugin.ReportDataset = new List<EpaPbnTestReportData>(runs.Select(x => (EpaPbnTestReportData)Activator.CreateInstance(ReportDatabaseType, header, x, null)));

            SendToExternalReport(plugin.ReportDataset, false);

            return plugin.ReportDataset;
        }
        protected override void TestRunInitiated(EpaPbnTestViewModel plugin, string testSetupID, EpaPbnTestRunResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);
            // Makes the next GNSS record recompute the alert distances from its speed and
            // distance.
            plugin.CalculateWotAlertDistances = true;
            // A fresh queue starts buffering records for this run.
            plugin.GNSSRecordsQueue = new List<GNSSGroupChannelsRecord>();
        }

        protected override void TestRunWasReset(EpaPbnTestViewModel plugin, EpaPbnTestRunResult testRun)
        {
            base.TestRunWasReset(plugin, testRun);
            // With no queue, SaveRecords stops buffering until the next run starts.
            plugin.GNSSRecordsQueue = null;
        }

        protected override void TestRunCompleted(EpaPbnTestViewModel plugin, string testSetupId, EpaPbnTestRunResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);

            if (!(plugin.MySetting is EpaPbnTestSettings settings)) { return; }

            // A missing end distance counts as 0, which skips the post-run condition.
            var distance = testRun.TestConditionResult.EndOfTest.RequiredChannels.GetChannelValue(ChannelNames.Distance) ?? 0;
            if (Maths.Compare(distance, 0, 1e-11) != ValueIs.EQUAL)
            {
                plugin.CurrentTestResult = testRun;
                SetAfterRunCondition(plugin, testRun.Session);
            }
            // Takes the last buffered record that is more than 1 m short of the end distance. For
            // example, with an end at 100.0 m and records at 98.7, 98.95 and 99.4 m, the 98.95 m
            // record is used.
            var gNSSGroupChannelsRecord = plugin.GNSSRecordsQueue.LastOrDefault(s => s.GetChannelValue(ChannelNames.Distance, plugin) < (distance - 1));
            // A missing record or channel yields 0 for RPM and throttle.
            var rpmValue = gNSSGroupChannelsRecord?.GetChannelValueFromAnyGroup(settings.RpmChannel?.ChannelName, plugin) ?? 0;
            var throttleValue = gNSSGroupChannelsRecord?.GetChannelValueFromAnyGroup(settings.ThrottleChannel?.ChannelName, plugin) ?? 0;
            plugin.CurrentTestResult?.TestResultReceived(rpmValue, throttleValue);
        }

        protected override void AdditionalConditionTestResultReceived(EpaPbnTestViewModel plugin, string ConditionID, EpaPbnTestRunResult testResult)
        {
            base.AdditionalConditionTestResultReceived(plugin, ConditionID, testResult);
            // Only the result of the condition registered by SetAfterRunCondition is forwarded;
            // other conditions, and calls with no pending run result, are ignored.
            if (!string.Equals(ConditionID, plugin.DynamicTestConditionTestId) || plugin.CurrentTestResult == null)
            {
                return;
            }

            plugin.CurrentTestResult.PostTestResultReceived(testResult);
            // Clearing both makes a repeated result for the same condition a no-op.
            plugin.DynamicTestConditionTestId = string.Empty;
            plugin.CurrentTestResult = null;
        }

        protected override object GetCustomGaugeValue(EpaPbnTestViewModel plugin, string gaugeKey, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            // Handles the countdown gauge key, compared case-insensitively, only when the record
            // is in the countdown channel's group; everything else goes to the base.
            if (record.IsInSameGroupAsPluginDefinedChannel(EpaPbnTestViewModel.WotCountdownChannelName, plugin, session) && string.Equals(gaugeKey, EpaPbnTestViewModel.WotCountdownGaugeKey, StringComparison.InvariantCultureIgnoreCase))
            {
                var value = record.GetChannelValue(EpaPbnTestViewModel.WotCountdownChannelName, plugin);
                // A negative value means no alert yet and shows "--", and so does a missing value.
                // A positive alert index shows as "... 3 ..." and so on, and 0, the last alert,
                // shows the go text.
                valueCategory = (value < 0) ? DashBoardDataEventArgs.ValueCategory.None : (value > 0) ? DashBoardDataEventArgs.ValueCategory.High : DashBoardDataEventArgs.ValueCategory.OK;
                return ((value ?? -1) < 0) ? "--" : (value > 0) ? $"... {value} ..." : "GO! GO! GO!";
            }

            return base.GetCustomGaugeValue(plugin, gaugeKey, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }


        /// <summary>
        /// Writes report data into an RDL file that starts as a copy of a template.
        /// </summary>
        private void SendToExternalReport(IEnumerable<ReportDataBase> reportData, bool performAction, string sourceFilename = "", string destinationFilename = "", bool append = false)
        {
            // Nothing is written unless performAction is set.
            if (!performAction)
            {
                return;
            }

            // Empty file names default to files in the user's Personal folder.
            if (string.IsNullOrEmpty(sourceFilename))
            {
                sourceFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"EpaPbn-master.rdl");
            }

            if (string.IsNullOrEmpty(destinationFilename))
            {
                destinationFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"EpaPbn-Report.rdl");
            }

            // Without the source template nothing is written.
            if (!File.Exists(sourceFilename))
            {
                return;
            }

            // The copy and write run on a thread-pool thread, so the caller returns before the
            // file is written.
            ThreadPool.QueueUserWorkItem(x =>
            {
                // An existing destination is kept; the template is copied only when the
                // destination does not exist yet.
                if (!File.Exists(destinationFilename))
                {
                    File.Copy(sourceFilename, destinationFilename);
                }

                // When append is false, the serializer's data sources are reset before writing.
                ReportDataSerializer.Instance.ResetDataSources = !append;
                ReportDataSerializer.Instance.WriteToRdl(reportData, destinationFilename);
            });
        }

        /// <summary>
        /// Registers a dynamic test condition after a completed run, and stores its ID for matching
        /// its result later.
        /// </summary>
        private void SetAfterRunCondition(EpaPbnTestViewModel plugin, SessionBase session)
        {
            // The begin part triggers immediately on the time channel.
            var beginCondition = new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), TriggerCondition.Immediately, true)
                });

            // Triggers when engine RPM crosses 1, rising or falling.
            var NearEngineRpm = new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.EngineRpm), TriggerCondition.ValueGreaterThanAndIncreasing, 1, true),
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.EngineRpm), TriggerCondition.ValueLessThanAndDecreasing, 1, true)
                });

            // Triggers when throttle crosses 40, rising or falling.
            var NearEngineThrottle = new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Throttle), TriggerCondition.ValueGreaterThanAndIncreasing, 40, true),
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Throttle), TriggerCondition.ValueLessThanAndDecreasing, 40, true)
                });

            var postTestConditionTestRun = new DynamicTestCondition(null, beginCondition, null, NearEngineRpm, NearEngineThrottle, null, null, null, null);

            // The ID is stored before the condition is added, so
            // AdditionalConditionTestResultReceived can match its result.
            plugin.DynamicTestConditionTestId = postTestConditionTestRun.Id;
            AddDynamicTestCondition(plugin, session, postTestConditionTestRun);
        }

        private void SaveRecords(EpaPbnTestViewModel plugin, GNSSGroupChannelsRecord record)
        {
            // The queue exists only from TestRunInitiated until a reset.
            if (plugin.GNSSRecordsQueue == null) { return; }

            // A missing current distance becomes -1, so no records are dropped.
            var currentDistance = record.GetChannelValue(ChannelNames.Distance) ?? -1;
            // Drops records from the head while they are more than 3 m behind the current one. At
            // 100 m, for example, a head record at 96.5 m goes and one at 97.2 m stays; a head
            // record without distance counts as 0.
            while (plugin.GNSSRecordsQueue.Any() && currentDistance - (plugin.GNSSRecordsQueue[0].GetChannelValue(ChannelNames.Distance) ?? 0) > 3)
            {
                plugin.GNSSRecordsQueue.RemoveAt(0);
            }

            plugin.GNSSRecordsQueue.Add(record);
        }

        /// <summary>
        /// Returns the countdown index for a record and beeps when an alert distance is reached.
        /// </summary>
        private int GetWotCountdownValue(EpaPbnTestViewModel plugin, GNSSGroupChannelsRecord record)
        {
            var wotDistance = record.GetChannelValue(ChannelNames.Distance) ?? -1;
            // The flag stays set until CalculateWotAlertDistances sees non-zero speed and a
            // non-zero start-line offset.
            if (plugin.CalculateWotAlertDistances)
            {
                CalculateWotAlertDistances(plugin, (SpeedKilometresPerHour)(record.GetChannelValue(VBoxChannel.Speed, plugin) ?? 0), (DistanceMetres)wotDistance);
            }
            // Zeroed alerts are dropped and the rest are indexed. Alerts are zeroed from the last
            // slot backwards, so the last remaining entry is the next alert and its index matches
            // its slot.
            var adjustedWotCountDownValues = plugin.WotCountdownValues.Where(x => Maths.Compare(x, 0, 1e-11) != ValueIs.EQUAL).Select((x, i) => (x, i)).ToList();
            double wotCountDown;
            int currentIndex;
            if (adjustedWotCountDownValues.Any())
            {
                (wotCountDown, currentIndex) = adjustedWotCountDownValues.Last();
            }
            else
            {
                wotCountDown = -1;
                currentIndex = -1;
            }
            // The check wotCountDown > -1 excludes the case with no alerts left. Reaching an alert
            // beeps, zeroes that slot and returns its index: 3 on the first record after arming,
            // since alert4 equals that distance, then 2, 1 and 0 as the other distances are
            // reached.
            if (wotCountDown > -1 && wotDistance >= wotCountDown)
            {
                System.Media.SystemSounds.Beep.Play();
                plugin.WotCountdownValues[currentIndex] = 0;
            }
            else
            {
                // Between alerts the value stored on the previous GNSS record is carried forward,
                // so the gauge holds 3, 2, 1 or 0. It is -1 before any alert, or when there is no
                // previous record.
                currentIndex = (int)(plugin.PreviousGNSSRecord?.GetChannelValue(EpaPbnTestViewModel.WotCountdownChannelName, plugin) ?? -1);
            }

            return currentIndex;
        }

        /// <summary>
        /// Fills the four alert distances once per run, from the first record that has speed.
        /// </summary>
        private void CalculateWotAlertDistances(EpaPbnTestViewModel plugin, SpeedKilometresPerHour currentSpeed, DistanceMetres currentDistance)
        {
            // With zero speed or a zero offset the flag stays set, so the next record tries again.
            if (!(plugin.MySetting is EpaPbnTestSettings settings) || (Maths.Compare(currentSpeed, 0, 1e-11) == ValueIs.EQUAL || Maths.Compare(settings.StartLineOffset, 0, 1e-11) == ValueIs.EQUAL))
            {
                return;
            }

            // Cleared so the distances are fixed once per run.
            plugin.CalculateWotAlertDistances = false;

            // Distance covered during the reaction delay. For example, 36 km/h is 10 m/s, which
            // with a ReactionDelay of 0.5 gives 5 m.
            var reactionDeltaDistance = (currentSpeed * SpeedConstants.KilometresPerHourToMetresPerSecond * settings.ReactionDelay);

            // These ref locals write straight into the plugin's array.
            ref double alert1 = ref plugin.WotCountdownValues[0];
            ref double alert2 = ref plugin.WotCountdownValues[1];
            ref double alert3 = ref plugin.WotCountdownValues[2];
            ref double alert4 = ref plugin.WotCountdownValues[3];

            // Alerts sit at the full, 0.666 and 0.333 of the start-line offset ahead, each moved
            // earlier by the reaction distance, plus one at the current distance. For example, at
            // 200 m with an offset of 90 and a 5 m reaction distance, they are 285, 254.94, 224.97
            // and 200.
            alert1 = (currentDistance + settings.StartLineOffset) - reactionDeltaDistance;
            alert2 = (currentDistance + (settings.StartLineOffset * 0.666)) - reactionDeltaDistance;
            alert3 = (currentDistance + (settings.StartLineOffset * 0.333)) - reactionDeltaDistance;
            alert4 = currentDistance;
        }
    }
}
