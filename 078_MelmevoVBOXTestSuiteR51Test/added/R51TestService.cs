using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.R51Test.Properties;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// The service of the R51 test (the view model's hooks of the earlier generation come here):
    /// it writes the heading reset channel on each satellite record (1 while the heading has not
    /// turned since the previous run, which resets the run) and the microphones' corrected
    /// channels, keeps the heading at the start of the last run, checks that the report has WOT
    /// and steady speed runs, and makes the report's header and graph data.
    /// </summary>
    public class R51TestService : TestServiceBase<R51TestViewModel, R51TestResult, R51LineResult>
    {
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, R51TestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            R51Settings settings = (R51Settings)plugin.MySetting;
            if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty && pluginChannel.Channel.Name.StartsWith(settings.MicrophoneChannel1.ChannelName))
            {
                yield return session.GetSessionChannelInfo(settings.MicrophoneChannel1.ChannelName, plugin);
            }

            if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty && pluginChannel.Channel.Name.StartsWith(settings.MicrophoneChannel2.ChannelName))
            {
                yield return session.GetSessionChannelInfo(settings.MicrophoneChannel2.ChannelName, plugin);
            }
        }

        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, R51TestViewModel plugin)
        {
            yield return session.GetBestHeadingChannel();
        }

        protected override void OnSessionScanInitiated(R51TestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            plugin.LastHeading = null;
        }

        protected override void OnRecordReceivedPreProcess(R51TestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            if (record is GNSSGroupChannelsRecord gnss)
            {
                record.AddOrModifyChannelValue(session,
                    new MelmevoChannel(R51TestViewModel.HeadingResetChannelName, IsRunHeadingValid(gnss, plugin, session) ? 0d : 1d),
                    plugin, false);
            }

            R51Settings settings = (R51Settings)plugin.MySetting;
            if (record.IsInSameGroupAsChannel(settings.MicrophoneChannel1, plugin, session))
            {
                record.SetMicrophoneChannel(settings.MicrophoneChannel1, R51TestViewModel.CorrectedMicChannelSuffix, plugin, session);
            }

            if (record.IsInSameGroupAsChannel(settings.MicrophoneChannel2, plugin, session))
            {
                record.SetMicrophoneChannel(settings.MicrophoneChannel2, R51TestViewModel.CorrectedMicChannelSuffix, plugin, session);
            }
        }

        protected override void TestRunCompleted(R51TestViewModel plugin, string testSetupId, R51TestResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);
            plugin.LastHeading = testRun.GetHeadingAtStartOfTest();
        }

        protected override string ReportValidationErrorMessage(R51TestViewModel plugin)
        {
            foreach (var results in plugin.ResultGridAreas.Where(r => r.OnlineEmptySession == false))
            {
                bool hasWot = results.ResultItems.Any(c => c.IsSelected && c.Category == R51TestViewModel.WotResultCategoryKey && !c.IsAggregateRow);
                bool hasSteadySpeed = results.ResultItems.Any(c => c.IsSelected && c.Category == R51TestViewModel.SteadySpeedResultCategoryKey && !c.IsAggregateRow);
                if (!hasWot || !hasSteadySpeed)
                {
                    return string.Format(Resources.ReportValidation, Resources.WOTResultCategory, Resources.SteadySpeedResultCategory);
                }
            }

            return null;
        }

        protected override ReportHeaderBase FetchReportHeader(R51TestViewModel plugin)
        {
            return new R51ReportHeader(GetSessionDataList<R51SessionData>(plugin), () => Resources.ReportTitle, (R51Settings)plugin.MySetting);
        }

        /// <summary>The graph data set is made of the selected runs' points; the other sets as the base makes them.</summary>
        protected override IEnumerable<ReportDataBase> GetReportDataSet(R51TestViewModel plugin, System.Type ReportDatabaseType, ReportHeaderBase header)
        {
            if (ReportDatabaseType == typeof(R51ReportGraphData))
            {
                plugin.ReportGraphData = R51ReportGraphData.FromResults(header, plugin.ResultGridAreas.SelectMany(r => r.ResultItems).OfType<R51TestResult>().Where(r => r.IsSelected && !r.IsAggregateRow));
                return plugin.ReportGraphData;
            }

            return base.GetReportDataSet(plugin, ReportDatabaseType, header);
        }

        /// <summary>
        /// The heading is not checked when a channel starts the run, with a single gate, or before
        /// the first run; else a run is valid when its heading differs from the previous run's by
        /// more than HeadingDifferenceTolerance (runs alternate in direction).
        /// </summary>
        private static bool IsRunHeadingValid(GNSSGroupChannelsRecord record, R51TestViewModel plugin, SessionBase session)
        {
            if (plugin.MySetting is R51Settings settings &&
                ((settings.StartOn?.IsChannel() == true) || (settings.Gates != null && settings.Gates.Count == 1) || plugin.LastHeading == null))
            {
                return true;
            }

            var value = record.GetChannelValueFromAnyGroup(session.GetBestHeadingChannel(), true);
            return AngleDegrees.DifferenceBetween(value.GetValueOrDefault(), plugin.LastHeading.GetValueOrDefault(), true) > R51TestViewModel.HeadingDifferenceTolerance;
        }
    }
}
