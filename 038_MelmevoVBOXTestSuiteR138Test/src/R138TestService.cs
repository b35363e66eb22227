/*
 * Feeds incoming session data to the test plugin. For each GNSS record it writes two derived
 * channels, DirectionOfMotion and HeadingChange, and both depend on the speed channel and the best
 * heading channel. Heading state lives on the view model: TestRunInitiated stores the heading of
 * the previous GPS record as the start heading, and completing or resetting a run moves it to
 * HeadingAtEndOfTest. The pre-process step compares each new heading against HeadingAtEndOfTest to
 * set the HeadingChange flag. Session scans and configuration changes clear this state, while the
 * end of a scan and the removal of a session refresh the settings' channel list.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R138Test
{
    public class R138TestService : TestServiceBase<R138TestViewModel, R138TestResult, R138LineResult>
    {
        /// <summary>
        /// Clearing the heading state stops a new scan from comparing against a run from an earlier
        /// scan.
        /// </summary>
        protected override void OnSessionScanInitiated(R138TestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            plugin.HeadingAtStartOfTest = null;
            plugin.HeadingAtEndOfTest = null;
            plugin.ResetTestFlag = 0;
            plugin.PreviousGPSRecord = null;
        }

        /// <summary>
        /// Speed is the main dependency of both derived channels; any other plugin channel has
        /// none.
        /// </summary>
        protected override SessionChannelInfo GetMainDependantChannelOfPluginDefinedChannel(SessionBase session, R138TestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            if (pluginChannel.Channel.Name == "DirectionOfMotion"
                || pluginChannel.Channel.Name == "HeadingChange")
            {
                return session.GetSessionChannelInfo(VBoxChannel.Speed);
            }
            return null;
        }


        /// <summary>
        /// Only the best heading channel is required.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, R138TestViewModel plugin)
        {
            // This plugin Requires a heading channel.
            yield return session.GetBestHeadingChannel();
        }

        /// <summary>
        /// Other plugin channels yield nothing.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, R138TestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            if (pluginChannel.Channel.Name == "DirectionOfMotion"
                || pluginChannel.Channel.Name == "HeadingChange")
            {
                yield return session.GetSessionChannelInfo(VBoxChannel.Speed);
                yield return session.GetBestHeadingChannel();
            }
        }

        protected override void OnSessionScanFinished(R138TestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);
            (plugin.MySetting as R138Settings)?.RefreshAvailableChannels();
        }

        protected override void OnSessionRemoved(R138TestViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
            (plugin.MySetting as R138Settings)?.RefreshAvailableChannels();
        }

        /// <summary>
        /// This performs the same reset as the start of a session scan, so a changed configuration
        /// starts without a reference heading.
        /// </summary>
        protected override void OnConfigurationChanged(R138TestViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            plugin.HeadingAtStartOfTest = null;
            plugin.HeadingAtEndOfTest = null;
            plugin.ResetTestFlag = 0;
            plugin.PreviousGPSRecord = null;
        }

        protected override void OnRecordReceivedPreProcess(R138TestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // Records that are not GNSS group records pass through unchanged.
            if (record is GNSSGroupChannelsRecord gpsRecord)
            {
                // Setting up the channel that is used to interpret the Direction of travel (Forwards or Backwards)
                // The value is inserted to the DataPoint stream for evidend/logging purposes

                plugin.TravelDirection = R138Helpers.Instance.GetDirectionOfTravel(gpsRecord, session);

                // The enum is stored as a number; R138TestResult reads it back at the start of the
                // test and casts it to the enum again.
                double channelValue = Convert.ToDouble(plugin.TravelDirection);
                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionOfMotion", channelValue), plugin, false);


                // 120 deg 119 deg = 1 deg
                // 120 deg 185 deg = 65 deg
                // 280 deg 279 deg = 1 deg
                // 10 deg  5 deg   = 5 deg

                double? currentHeading = (double?)gpsRecord.GetGpsHeading();
                var referenceHeading = plugin.HeadingAtEndOfTest;
                // When either heading is unknown, the difference is taken as 180, which keeps the
                // flag at 0.
                var headingDifference = currentHeading == null || referenceHeading == null ? 180 : AngleDegrees.DifferenceBetween(referenceHeading.Value, currentHeading.Value, true);

                // For example, a reference of 120 with a current heading of 140 gives 20, below
                // 30, so the flag is 1; a current heading of 185 gives 65, so the flag is 0.
                plugin.ResetTestFlag = headingDifference < 30 ? 1.0 : 0.0;
                record.AddOrModifyChannelValue(session, new MelmevoChannel("HeadingChange", plugin.ResetTestFlag), plugin, false); //Set the ResetTestFlag value to 1 when a test is completed so the next test will be not be triggered by the movement of the car roundabout

                // Kept so that TestRunInitiated can take the heading of the record seen just
                // before the run started.
                plugin.PreviousGPSRecord = gpsRecord;
            }
        }

        protected override void TestRunInitiated(R138TestViewModel plugin, string testSetupID, R138TestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);

            // The start heading is recorded only when both the settings and the session data are
            // the R138 types.
            if (!(plugin.MySetting is R138Settings) || !(testRun.SessionData is R138SessionData sessionData))
                return;

            plugin.HeadingAtStartOfTest = (double?)plugin.PreviousGPSRecord.GetGpsHeading();
        }

        //To have a heading reset pre-start-trigger with wrap-around
        protected override void TestRunCompleted(R138TestViewModel plugin, string testSetupId, R138TestResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);
            // The start heading becomes the reference for the next HeadingChange comparisons, and
            // it is cleared so the next run records its own.
            plugin.HeadingAtEndOfTest = plugin.HeadingAtStartOfTest;
            plugin.HeadingAtStartOfTest = null;
        }

        protected override void TestRunWasReset(R138TestViewModel plugin, R138TestResult testRun)
        {
            base.TestRunWasReset(plugin, testRun);
            // A reset run is handled like a completed one, so its start heading also becomes the
            // reference.
            plugin.HeadingAtEndOfTest = plugin.HeadingAtStartOfTest;
            plugin.HeadingAtStartOfTest = null;
        }

        protected override ReportHeaderBase FetchReportHeader(R138TestViewModel plugin)
        {
            // The header is built from the R138 session data of every session; the title is passed
            // as a delegate, so it is read when the header asks for it.
            return new R138ReportHeader(GetSessionDataList<R138SessionData>(plugin), () => Properties.Resources.Report_Title, plugin.MySetting as R138Settings);
        }
    }
}
