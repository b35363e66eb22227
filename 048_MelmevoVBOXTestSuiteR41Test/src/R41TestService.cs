/*
 * Runs the R41 test plugin's session and record hooks, and decides whether a report may be
 * produced. The plugin's LastHeading is cleared when a session scan starts and set from each
 * completed run's start heading. Each GNSS record is then flagged through a "HeadingResetChannel"
 * value that compares its heading with that stored heading. Microphone records gain "_Corrected"
 * channels, and plugin-defined channels depend on the microphones whose names they begin with. The
 * settings' available channels are refreshed after a scan finishes or a session is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R41Test.Properties;

namespace Melmevo.VBOXTestSuite.R41Test
{
    public class R41TestService : TestServiceBase<R41TestViewModel, R41TestResult, R41LineResult>
    {
        #region Protected Methods

        protected override void OnDeserialized(R41TestViewModel plugin, StreamingContext context)
        { 
            base.OnDeserialized(plugin, context);
            R41Settings settings = plugin.MySetting as R41Settings;
            // A stored test speed of zero is treated as unset and replaced by 50.
            if (settings.TestSpeed == 0)
            {
                settings.TestSpeed = 50;
            }
        }

        protected override void OnSessionScanFinished(R41TestViewModel plugin, SessionBase session)
        {
            // The channel lists in the settings are rebuilt once the scan is complete, so the
            // microphone choices match the scanned sessions.
            base.OnSessionScanFinished(plugin, session);
            (plugin.MySetting as R41Settings).RefreshAvailableChannels();
        }

        /// <summary>
        /// Returns all channels needed for the sound channels of the plugin defined channel to work.
        /// </summary>
        /// <param name="session">The completed session.</param>
        /// <param name="plugin">The plugin the channel is associated to.</param>
        /// <param name="pluginChannel">The plugin defined channel to handle.</param>
        /// <returns>The list of required channels.</returns>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(
            SessionBase session, R41TestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            R41Settings settings = (R41Settings)plugin.MySetting;
            // The match is by name prefix. For example, a plugin channel "Mic1_Corrected" starts
            // with the selected microphone "Mic1", so that microphone is returned as its source. A
            // null or empty selection is skipped, and if both microphone names are prefixes, both
            // are returned.
            if ((settings.MicrophoneChannel1 != null) && !settings.MicrophoneChannel1.IsEmpty &&
                (pluginChannel.Channel.Name.StartsWith(settings.MicrophoneChannel1.ChannelName)))
            {
                yield return session.GetSessionChannelInfo(settings.MicrophoneChannel1.ChannelName, plugin);
            }
            if ((settings.MicrophoneChannel2 != null) && !settings.MicrophoneChannel2.IsEmpty &&
                (pluginChannel.Channel.Name.StartsWith(settings.MicrophoneChannel2.ChannelName)))
            {
                yield return session.GetSessionChannelInfo(settings.MicrophoneChannel2.ChannelName, plugin);
            }
        }

        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session,
            R41TestViewModel plugin)
        {
            // The heading channel is the only channel required for data. IsRunHeadingValid reads
            // it from every GNSS record.
            yield return session.GetBestHeadingChannel();
        }

        protected override void OnSessionScanInitiated(R41TestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            // Clearing the heading after the base call makes the heading check pass for every
            // record until a run completes in the new scan.
            base.OnSessionScanInitiated(plugin, sessionInfo);

            //To hold heading in the last test
            plugin.LastHeading = null;
        }

        protected override void OnSessionRemoved(R41TestViewModel plugin, SessionBase session,
            bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
            (plugin.MySetting as R41Settings).RefreshAvailableChannels();
        }

        protected override void OnRecordReceivedPreProcess(R41TestViewModel plugin,
            SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // The flag is 0 when the heading check passes and 1 when it fails.
            if (record is GNSSGroupChannelsRecord gnss)
            {
                record.AddOrModifyChannelValue(session, 
                    new MelmevoChannel("HeadingResetChannel", IsRunHeadingValid(gnss, plugin, session) ? 0d : 1d),
                    plugin, false);
            }

            R41Settings settings = (R41Settings)plugin.MySetting;

            // Each microphone is checked on its own, so one record can receive corrected channels
            // for both.
            if (record.IsInSameGroupAsChannel(settings.MicrophoneChannel1, plugin, session))
            {
                record.SetMicrophoneChannel(settings.MicrophoneChannel1, "_Corrected", plugin, session);
            }

            if (record.IsInSameGroupAsChannel(settings.MicrophoneChannel2, plugin, session))
            {
                record.SetMicrophoneChannel(settings.MicrophoneChannel2, "_Corrected", plugin, session); 
            }
        }

        protected override void TestRunCompleted(R41TestViewModel plugin, string testSetupId, R41TestResult testRun)
        {
            // The stored start heading is what IsRunHeadingValid compares against for records of
            // the following run.
            base.TestRunCompleted(plugin, testSetupId, testRun);

            //Getting heading to judge next test
            plugin.LastHeading = testRun.GetHeadingAtStartOfTest();
        }

        protected override string ReportValidationErrorMessage(R41TestViewModel plugin)
        {
            // Only areas whose OnlineEmptySession is false are checked. Each must have at least
            // one selected, non-aggregate row in the WOT category and one in the SteadySpeed
            // category. The first area missing either one returns the formatted message.
            foreach (var results in plugin.ResultGridAreas)
            {
                if (results.OnlineEmptySession == false)
                {
                    var hasSelectedWOTResult = results.ResultItems.Any(c => (c.IsSelected && c.Category == "WOT" && c.IsAggregateRow == false));
                    var hasSelectedSteadySpeedResult = results.ResultItems.Any(c => (c.IsSelected && c.Category == "SteadySpeed" && c.IsAggregateRow == false));

                    if (!hasSelectedWOTResult || !hasSelectedSteadySpeedResult)
                    {
                        return string.Format(Resources.ReportValidation, Resources.WOTResultCategory, Resources.SteadySpeedResultCategory);
                    }
                }
            }
            // Null means no validation error, which is also the result when there are no result
            // areas.
            return null;
        }

        protected override ReportHeaderBase FetchReportHeader(R41TestViewModel plugin)
        {
            return new R41ReportHeader(GetSessionDataList<R41SessionData>(plugin), () => Resources.ReportTitle, (R41Settings)plugin.MySetting);
        }

        #endregion

        #region Private Methods

        private bool IsRunHeadingValid(GNSSGroupChannelsRecord record, R41TestViewModel plugin, SessionBase session)
        {
            // Because && binds tighter than ||, the check is skipped when StartOn is a channel,
            // when exactly one gate is set, or when no previous heading exists.
            if ((plugin.MySetting is R41Settings setting) && 
                ((setting.StartOn?.IsChannel() == true) || ((setting.Gates != null) && (setting.Gates.Count == 1) || (plugin.LastHeading == null))))
            {
                // we don't need to check the heading reset if it is an start on channel, because it will stop the test at an alternative condition.
                return true;
            }

            var value = record.GetChannelValueFromAnyGroup(session.GetBestHeadingChannel(), true);

            // Missing values fall back to 0 through GetValueOrDefault. The run counts as valid
            // only when the difference between the two headings exceeds 10 degrees, so a heading
            // within 10 degrees of the last run's start heading sets the reset flag.
            return AngleDegrees.DifferenceBetween(value.GetValueOrDefault(), plugin.LastHeading.GetValueOrDefault(), true) > 10;
        }

        #endregion
    }
}
