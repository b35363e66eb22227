/*
 * Derives two plugin-defined 0/1 channels, "Audio Alert" and "Optical Alert", from user-chosen
 * source channels as records arrive. It also shows them on dashboard gauges and exports the
 * selected results to CSV. Each record in a source channel's group goes through an edge detector.
 * The detector compares the record with the previous one stored on the view model and flips the
 * state when a configured threshold is crossed in the configured direction. The states and
 * previous records live on the view model and are reset when an online connection opens or a
 * session scan starts. The settings' channel lists are refreshed whenever a session is removed or
 * a scan finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
    public class R79CsfTestService : R79TestServiceBase<R79CsfTestViewModel, R79CsfTestResult, R79CsfLineResult>
    {
        protected override void OnOnlineConnection(OnlineEmptySession session, R79CsfTestViewModel plugin)
        {
            base.OnOnlineConnection(session, plugin);
            // Both alerts start off for a new online session.
            plugin.AudioAlertState = 0;
            plugin.OpticalAlertState = 0;
        }
        /// <summary>
        /// Reports the real session channels each plugin-defined channel is computed from, so an
        /// alert channel depends on its configured source channel. The base dependencies are
        /// appended after these for every channel name, including names not handled here.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, R79CsfTestViewModel plugin, PluginBase.PluginDefinedChannel pluginChannel)
        {
            var pluginSettings = plugin.MySetting as R79CsfSettings;
            switch (pluginChannel.Channel.Name)
            {
                case "Audio Alert":
                    // An unset or empty source yields no dependency of its own, but the base
                    // channels are still yielded afterwards.
                    if (pluginSettings.AudioAlertChannel == null || pluginSettings.AudioAlertChannel.IsEmpty)
                        break;
                    yield return session.GetSessionChannelInfo(pluginSettings.AudioAlertChannel.Channel, plugin);
                    break;

                case "Optical Alert":
                    if (pluginSettings.OpticalAlertChannel != null && !pluginSettings.OpticalAlertChannel.IsEmpty)
                        yield return session.GetSessionChannelInfo(pluginSettings.OpticalAlertChannel.Channel, plugin);
                    break;
            }
            var baseChannel = base.GetDependantChannelsForPluginDefinedChannel(session, plugin, pluginChannel);
            if (baseChannel != null)
                foreach (var cOut in baseChannel)
                    yield return cOut;
        }
        protected override void OnSessionScanInitiated(R79CsfTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            // The previous records are cleared as well, so the first record of a new scan cannot
            // form an edge against data from an earlier scan.
            plugin.AudioAlertState = 0;
            plugin.OpticalAlertState = 0;
            plugin.PreviousAudioAlertRecord = null;
            plugin.PreviousOpticalAlertRecord = null;
        }
        protected override void OnSessionRemoved(R79CsfTestViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
            var settings = plugin.MySetting as R79CsfSettings;
            if (settings == null)
                return;
            // Keeps the selectable source channels in line with the sessions that remain.
            settings.RefreshAvailableChannels();
        }
        protected override void OnSessionScanFinished(R79CsfTestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);
            var settings = plugin.MySetting as R79CsfSettings;
            if (settings == null)
                return;
            settings.RefreshAvailableChannels();
        }
        protected override void OnRecordReceivedPreProcess(R79CsfTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            // Records in the trigger group get a "Custom Trigger" channel that copies the start
            // frame counter, or -1 when that value is absent.
            if (record.IsTriggerChannelGroup())
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Custom Trigger", record.GetChannelValue(VBox.General.StartFrameCounterChannel) ?? -1), plugin);
            var settings = (R79CsfSettings)plugin.MySetting;
            // The alert channels are computed only for records in the source channel's group. As a
            // result, the stored previous record always comes from that same group, and each such
            // record advances the detector exactly once.
            if (record.IsInSameGroupAsChannel(settings.AudioAlertChannel,plugin, session))
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Audio Alert", this.ProcessAudioAlert(plugin, record)), plugin);
            if (record.IsInSameGroupAsChannel(settings.OpticalAlertChannel, plugin, session))
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Optical Alert", this.ProcessOpticalAlert(plugin, record)), plugin);
        }
        protected override object GetCustomGaugeValue(R79CsfTestViewModel plugin, string gaugeKey, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out WPF.Controls.DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            // The gauge reads On with category OK when the derived value equals 1 within 1e-11.
            // Any other value, including a missing one (treated as 0), reads Off with category
            // NotOK. Unmatched keys go to the base.
            if (string.Equals(gaugeKey, "Gauge_AudioAlert", StringComparison.InvariantCultureIgnoreCase) && record.IsInSameGroupAsPluginDefinedChannel("Audio Alert", plugin, session))
            {
                var channelValue = record.GetChannelValue("Audio Alert", plugin);
                valueCategory = (Maths.Compare(channelValue ?? 0, 1, 1e-11) == ValueIs.Equal) ? WPF.Controls.DashBoardDataEventArgs.ValueCategory.OK : WPF.Controls.DashBoardDataEventArgs.ValueCategory.NotOK;
                if (Maths.Compare(channelValue ?? 0, 1, 1e-11) != ValueIs.Equal)
                    return new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_Off)).Text;
                return new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_On)).Text;
            }
            if (string.Equals(gaugeKey, "Gauge_OpticalAlert", StringComparison.InvariantCultureIgnoreCase) && record.IsInSameGroupAsPluginDefinedChannel("Optical Alert", plugin, session))
            {
                var channelValue = record.GetChannelValue("Optical Alert", plugin);
                valueCategory = (Maths.Compare(channelValue ?? 0, 1, 1e-11) == ValueIs.Equal) ? WPF.Controls.DashBoardDataEventArgs.ValueCategory.OK : WPF.Controls.DashBoardDataEventArgs.ValueCategory.NotOK;
                if (Maths.Compare(channelValue ?? 0, 1, 1e-11) != ValueIs.Equal)
                    return new ResourceMapper(typeof(Properties.Resources),nameof(Properties.Resources.Caption_Off)).Text;
                return new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.Caption_On)).Text;
            }
            return base.GetCustomGaugeValue(plugin,gaugeKey,record,session,currentTime,currentSpeed,isOffline,out valueCategory);
        }
        protected override string CsvExportContent(R79CsfTestViewModel plugin)
        {
            var listSeparator = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ListSeparator;
            // Keeps the grid columns bound to Run plus the user-added channel-based aggregate
            // columns, identified by caption.
            var resultColumns = plugin.SelectedGridArea.GridColumns.Where(g => string.Equals(g.PropertyName, nameof(R79CsfTestResult.Run)) || g.UserAddedChannelBasedAggregateColumn).Select(g => g.Caption).ToList();  //Get the columns which results have the corrospongin properties as run and sequenceNumber. This used because the aggregated one will not have those col
            var lineResultColumns = plugin.LineResultGridColumns.Select(x => x.Caption).ToList();
            // The header joins the result captions and the line-result captions; Union drops any
            // caption that appears twice.
            StringBuilder stringBuilder = new StringBuilder($"{String.Join(listSeparator, resultColumns.Union(lineResultColumns))}{Environment.NewLine}");
            // Only selected, non-aggregate rows are exported, in run order.
            foreach (var testResult in plugin.SelectedGridArea.Results.Where(r => !r.IsAggregateRow && r.IsSelected).OrderBy(r => r.Run))
            {
                // Empty values become blank fields, and values containing the list separator are
                // wrapped in quotes so they stay in a single field.
                var testResultValues = plugin.SelectedGridArea.GridColumns.Where(gc => resultColumns.Contains(gc.Caption)).Select(gc => testResult.GetPropertyValue(gc).ToString()).Select(v => string.IsNullOrEmpty(v) ? string.Empty : v.Contains(listSeparator) ? $"\"{v}\"" : v).ToArray();
                // The first row of each run pairs the result values with the first silent line
                // result. SilentLineResults must hold at least one entry, because First throws on
                // an empty sequence.
                stringBuilder.AppendLine(string.Join(listSeparator, testResultValues.Concat(getLineResultValues(testResult.SilentLineResults.First()))));
                // Each line result gets its own row, with one blank per result column so its
                // values line up under their headers. For example, with ";" as the separator and
                // three result columns, a row reads ";;;v1;v2".
                testResult.LineResults.Select(lr => string.Join(listSeparator, testResultValues.Select(trv => string.Empty).Concat(getLineResultValues(lr)))).ToList().ForEach(x => stringBuilder.AppendLine(x));
            }
            return stringBuilder.ToString();
            // Applies the same blank-and-quote rule as the result values.
            List<String> getLineResultValues(IGridResultRow lineResult) => plugin.LineResultGridColumns.Select(gc => lineResult.GetPropertyValue(gc).ToString()).Select(v => string.IsNullOrEmpty(v) ? string.Empty : v.Contains(listSeparator) ? $"\"{v}\"" : v).ToList();
        }
        /// <summary>
        /// Edge detector for the audio alert. When the state is 0, it turns on only if the value
        /// moves from strictly before AudioOnValue to at or past it in the configured direction.
        /// When the state is 1, it turns off the same way using AudioOffValue. For example, with a
        /// rising on-threshold of 5, a previous value of 4 and a current value of 6 switch the
        /// state from 0 to 1. A previous value of 5 would not.
        /// </summary>
        private double ProcessAudioAlert(R79CsfTestViewModel plugin, ChannelsRecord currentRecord)
        {
            try
            {
                var settings = plugin.MySetting as R79CsfSettings;
                // Each early return leaves the state unchanged, but the finally block still
                // records the current record as the previous one.
                if (settings == null || settings.AudioAlertChannel == null || settings.AudioAlertChannel.IsEmpty || currentRecord == null) return plugin.AudioAlertState;
                var currentValue = currentRecord.GetChannelValue(settings.AudioAlertChannel, plugin);
                // The first record after a reset only becomes the previous record, so it returns
                // the current state.
                if (currentValue == null || plugin.PreviousAudioAlertRecord == null) return plugin.AudioAlertState;
                var previousValue = plugin.PreviousAudioAlertRecord.GetChannelValue(settings.AudioAlertChannel, plugin);
                if (previousValue == null) return plugin.AudioAlertState;
                if (plugin.AudioAlertState == 1)
                {
                    // The comparisons use lifted nullable operators, so a null source value can
                    // never satisfy them.
                    if ((settings.AudioOffRising && currentValue >= settings.AudioOffValue && settings.AudioOffValue > previousValue) || (!settings.AudioOffRising && currentValue <= settings.AudioOffValue && settings.AudioOffValue < previousValue)) plugin.AudioAlertState = 0;
                }
                else
                {
                    if ((settings.AudioOnRising && currentValue >= settings.AudioOnValue && settings.AudioOnValue > previousValue) || (!settings.AudioOnRising && currentValue <= settings.AudioOnValue && settings.AudioOnValue < previousValue)) plugin.AudioAlertState = 1;
                }
                return (plugin.AudioAlertState);
            }
            finally
            {
                // Runs on every return path, so the previous record always advances by one record
                // per call.
                plugin.PreviousAudioAlertRecord = currentRecord;
            }
        }
        /// <summary>
        /// Same detector as the audio alert, using the optical settings and the optical state
        /// fields, so the two alerts change independently.
        /// </summary>
        private double ProcessOpticalAlert(R79CsfTestViewModel plugin, ChannelsRecord currentRecord)
        {
            try
            {
                var settings = plugin.MySetting as R79CsfSettings;
                if (settings == null || settings.OpticalAlertChannel == null || settings.OpticalAlertChannel.IsEmpty || currentRecord == null) return plugin.OpticalAlertState;
                var currentValue = currentRecord.GetChannelValue(settings.OpticalAlertChannel, plugin);
                if (currentValue == null || plugin.PreviousOpticalAlertRecord == null) return plugin.OpticalAlertState;
                var previousValue = plugin.PreviousOpticalAlertRecord.GetChannelValue(settings.OpticalAlertChannel, plugin);
                if (previousValue == null) return plugin.OpticalAlertState;
                if (plugin.OpticalAlertState == 1)
                {
                    if ((settings.OpticalOffRising && currentValue >= settings.OpticalOffValue && settings.OpticalOffValue > previousValue) || (!settings.OpticalOffRising && currentValue <= settings.OpticalOffValue && settings.OpticalOffValue < previousValue)) plugin.OpticalAlertState = 0;
                }
                else
                {
                    if ((settings.OpticalOnRising && currentValue >= settings.OpticalOnValue && settings.OpticalOnValue > previousValue) || (!settings.OpticalOnRising && currentValue <= settings.OpticalOnValue && settings.OpticalOnValue < previousValue)) plugin.OpticalAlertState = 1;
                }
                return (plugin.OpticalAlertState);
            }
            finally
            {
                plugin.PreviousOpticalAlertRecord = currentRecord;
            }
        }
    }
}
