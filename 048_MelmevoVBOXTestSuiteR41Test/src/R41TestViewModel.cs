using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.R41Test
{
    /// <summary>
    /// View model for the drive-by noise test, keyed to the same product identifier as R41TestView
    /// so the host pairs them.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAQ")]
    public partial class R41TestViewModel : MultipleRunsTestViewModel<R41TestResult, R41LineResult>
    {
        #region Constants

        /// <summary>
        /// Degrees of heading change needed before a run counts as a new direction; differences at
        /// or below this are flagged.
        /// </summary>
        internal const double HeadingDifferenceTolerance = 10;
        /// <summary>
        /// Appended to a microphone channel name to form its corrected channel; must match what
        /// SampleReceivedPreProcess writes and ChannelsComputedByPlugin declares.
        /// </summary>
        internal const string CorrectedMicChannelSuffix = "_Corrected";
        internal const string SteadySpeedResultCategoryKey = "SteadySpeed";
        internal const string WOTResultCategoryKey = "WOT";
        internal const string ASEPResultCategoryKey = "ASEP";
        internal const string Mic1AtLineColumnKey = "Mic1Line";
        internal const string Mic2AtLineColumnKey = "Mic2Line";
        internal const string Mic1MaxColumnKey = "Mic1Max";
        internal const string Mic2MaxColumnKey = "Mic2Max";
        internal const string RPMAtStartColumnKey = "RPMStart";
        internal const string RPMAtEndColumnKey = "RPMEnd";
        internal const string RPMAtLineColumnKey = "RPMLine";
        /// <summary>
        /// The key string is used as it stands; changing it would break stored column lookups that
        /// use this key.
        /// </summary>
        internal const string VelAtStartColumnKey = "Veltart";
        internal const string VelAtEndColumnKey = "VelEnd";
        internal const string VelAtLineColumnKey = "VelLine";
        internal const string GearColumnKey = "Gear";
        internal const string NoiseColumnKey = "Noise";
        internal const string AccelColumnKey = "Accel";
        internal const string LineAtMicrophoneKey = "LineAtMicrophone";
        internal const string MinimumTemperatureColumnKey = "MinimumTemperature";
        internal const string MaximumTemperatureColumnKey = "MaximumTemperature";
        /// <summary>
        /// Plugin-computed channel: 0 when the run heading is accepted, 1 when it matches the
        /// previous run's heading within tolerance.
        /// </summary>
        internal const string HeadingResetChannelName = "HeadingResetChannel";

        #endregion

        #region Fields

        /// <summary>
        /// Heading at the start of the last completed run; null until a run completes in the
        /// current session.
        /// </summary>
        private double? lastHeading;

        #endregion Fields

        #region Properties

        public override string Description => Properties.Resources.Description;

        public override PluginViewModelBase.Category PluginCategory => PluginViewModelBase.Category.DriveByNoise;

        public override string Title => Properties.Resources.Title;

        #endregion

        #region Methods

        // The hooks of the earlier view-model generation: R41TestService does this work in this one (see README, left out).
#if EARLIER_VIEWMODEL_HOOKS
        /// <summary>
        /// Channel lists depend on the loaded sessions, so the settings are refreshed after each
        /// load.
        /// </summary>
        protected override void SessionLoaded()
        {
            base.SessionLoaded();
            ((R41Settings)this.MySetting).RefreshAvailableChannels();
        }

        /// <summary>
        /// Sessions can be removed and re-added, so the channel list is rebuilt each time to drop
        /// channels that are no longer available.
        /// </summary>
        protected override void OnSessionRemoved(string sessionName, bool removedToAddBackImmedietly = false, bool resetMode = false)
        {
            base.OnSessionRemoved(sessionName, removedToAddBackImmedietly, resetMode);
            ((R41Settings)this.MySetting).RefreshAvailableChannels();
        }

        /// <summary>
        /// Runs on every incoming sample before the base processing uses it; writes the heading
        /// flag and both corrected microphone channels.
        /// </summary>
        protected override void SampleReceivedPreProcess(Sample sample)
        {
            base.SampleReceivedPreProcess(sample);
            sample.SetCanChannel(HeadingResetChannelName, IsRunHeadingValid(sample) ? 0 : 1, string.Empty);
            R41Settings settings = (R41Settings)this.MySetting;
            sample.SetMicrophoneChannel(settings.MicrophoneChannel1, CorrectedMicChannelSuffix);
            sample.SetMicrophoneChannel(settings.MicrophoneChannel2, CorrectedMicChannelSuffix);
        }

        /// <summary>
        /// Returns true when the heading check does not apply: start triggered by a channel,
        /// exactly one gate, or no previous run yet. Otherwise the run is valid only if its heading
        /// differs from the last run's by more than the tolerance.
        /// </summary>
        private bool IsRunHeadingValid(Sample sample)
        {
            if (this.MySetting is R41Settings setting
                && (setting.StartOn?.IsChannel() == true || (setting.Gates?.Count == 1) || !this.lastHeading.HasValue))
            {
                return true;
            }

            // A missing heading is treated as 0 degrees. For example, a last heading of 355 and a
            // sample heading of 3 give a difference of 8, which is not above 10, so the sample is
            // flagged.
            return AngleDegrees.DifferenceBetween((double?)sample.GetHeading() ?? 0, this.lastHeading ?? 0, true) > HeadingDifferenceTolerance;
        }

        /// <summary>
        /// Stores the start heading of the finished run so the next run's samples are compared
        /// against it.
        /// </summary>
        protected override void TestRunCompleted(string testSetupId, R41TestResult testRun)
        {
            base.TestRunCompleted(testSetupId, testRun);
            this.lastHeading = (double?)testRun.TestConditionResult.StartOfTest.GetHeading();
        }

        /// <summary>
        /// A new session clears the stored heading, so its first run is always accepted.
        /// </summary>
        protected override void SessionInitiated(PluginLevelSessionInfo session)
        {
            base.SessionInitiated(session);
            this.lastHeading = null;
        }
#endif

        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => OnlineTestRunsCheckingMode.All;

        protected override OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode => OfflineTestRunsCheckingMode.All;

        public override MelmevoChannel GraphDefaultXAxis
        {
            get { return new MelmevoChannel("Distance", 0); }
        }

        /// <summary>
        /// Graphs each configured microphone channel as it is recorded; channels that are missing
        /// or empty are skipped.
        /// </summary>
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                R41Settings settings = (R41Settings)MySetting;
                if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
                {
                    yield return new DefaultYAxisChannel(settings.MicrophoneChannel1.Channel);
                }

                if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
                {
                    yield return new DefaultYAxisChannel(settings.MicrophoneChannel2.Channel);
                }
            }
        }

        /// <summary>
        /// Declares the channels this plugin writes: corrected copies of each configured
        /// microphone, in the same units, plus the heading flag, which is always declared.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                R41Settings settings = (R41Settings)MySetting;
                if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel(
                        settings.MicrophoneChannel1.ChannelName + CorrectedMicChannelSuffix,
                        0,
                        settings.MicrophoneChannel1.Units));
                }

                if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel(
                        settings.MicrophoneChannel2.ChannelName + CorrectedMicChannelSuffix,
                        0,
                        settings.MicrophoneChannel2.Units));
                }

                yield return new PluginDefinedChannel(new MelmevoChannel(HeadingResetChannelName, 0));
            }
        }

        // The hooks of the earlier view-model generation: R41TestService does this work in this one (see README, left out).
#if EARLIER_VIEWMODEL_HOOKS
        /// <summary>
        /// Blocks the report unless every non-empty result grid has at least one selected
        /// full-throttle run and one selected steady-speed run; aggregate rows do not count.
        /// Returns null when the report may proceed.
        /// </summary>
        protected override string ReportValidationErrorMessage()
        {
            foreach (ResultGridAreaViewModel grid in this.ResultGridAreas)
            {
                if (!grid.OnlineEmptySession)
                {
                    bool wotPresent = grid.ResultItems.Any(c => c.IsSelected && c.Category == WOTResultCategoryKey && !c.IsAggregateRow);
                    bool steadySpeedPresent = grid.ResultItems.Any(c => c.IsSelected && c.Category == SteadySpeedResultCategoryKey && !c.IsAggregateRow);
                    if (!wotPresent || !steadySpeedPresent)
                    {
                        return string.Format(Properties.Resources.ReportValidation, Properties.Resources.WOTResultCategory, Properties.Resources.SteadySpeedResultCategory);
                    }
                }
            }

            return null;
        }

        protected override ReportHeaderBase FetchReportHeader()
        {
            return new R41ReportHeader(
                this.GetSessionDataList<R41SessionData>(),
                () => Properties.Resources.ReportTitle,
                (R41Settings)MySetting);
        }
#endif

        /// <summary>
        /// The report covers every session, not only the active one.
        /// </summary>
        protected override bool ReportOnAllSessions => true;

        #endregion

        #region DashBoard

        public override IEnumerable<PluginBase.DashBoard.DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                yield return new PluginBase.DashBoard.DefaultGaugeLayout(
                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                    new System.Windows.Point(0.1, 0.3),
                    WPF.Controls.DashboardDataMode.DisplayValue);
                yield return new PluginBase.DashBoard.DefaultGaugeLayout(
                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Cadrpm),
                    new System.Windows.Point(0.6, 0.3),
                    WPF.Controls.DashboardDataMode.DisplayValue);
            }
        }

        #endregion

        #region Result

        /// <summary>
        /// Category keys here must match the strings checked in ReportValidationErrorMessage.
        /// </summary>
        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get
            {
                yield return new ResultCategory(WOTResultCategoryKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.WOTResultCategory)));
                yield return new ResultCategory(SteadySpeedResultCategoryKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.SteadySpeedResultCategory)));
                yield return new ResultCategory(ASEPResultCategoryKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.ASEPResultCategory)));
            }
        }

        protected override bool CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode => false;

        /// <summary>
        /// Column order follows the ResultColumnAttribute index. Microphone, RPM, gear, temperature
        /// and wind columns appear only when their channel is configured, so some indices may be
        /// skipped.
        /// </summary>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                R41Settings settings = (R41Settings)MySetting;

                yield return new TestConfigBasedColumnInfo(
                    VelAtStartColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(2),
                    new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.VelocityAtStart)),
                    false, false, null, null, null);
                yield return new TestConfigBasedColumnInfo(
                    VelAtLineColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(3),
                    new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.VelocityAtMid)),
                    false, false, null, null, null);
                yield return new TestConfigBasedColumnInfo(
                    VelAtEndColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(4),
                    new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.VelocityAtEnd)),
                    false, false, null, null, null);

                if (settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(
                        Mic1MaxColumnKey,
                        ParameterUnitType.Sound,
                        new ResultColumnAttribute(5),
                        new ResourceMapper(typeof(Properties.Resources), Mic1MaxColumnKey),
                        false, false, null, null, null);
                }

                if (settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(
                        Mic2MaxColumnKey,
                        ParameterUnitType.Sound,
                        new ResultColumnAttribute(6),
                        new ResourceMapper(typeof(Properties.Resources), Mic2MaxColumnKey),
                        false, false, null, null, null);
                }

                if (settings.RPMChannel != null && !settings.RPMChannel.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(
                        RPMAtStartColumnKey,
                        ParameterUnitType.Speed,
                        new ResultColumnAttribute(7),
                        new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.RPMAtStart)),
                        false, false, null, null, null);
                    yield return new TestConfigBasedColumnInfo(
                        RPMAtLineColumnKey,
                        ParameterUnitType.Speed,
                        new ResultColumnAttribute(8),
                        new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.RPMAtMid)),
                        false, false, null, null, null);
                    yield return new TestConfigBasedColumnInfo(
                        RPMAtEndColumnKey,
                        ParameterUnitType.Speed,
                        new ResultColumnAttribute(9),
                        new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.RPMAtEnd)),
                        false, false, null, null, null);
                }

                if (settings.Gear != null && !settings.Gear.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(
                        GearColumnKey,
                        ParameterUnitType.None,
                        new ResultColumnAttribute(10),
                        new ResourceMapper(typeof(Properties.Resources), GearColumnKey),
                        false, false, null, null, null);
                }

                yield return new TestConfigBasedColumnInfo(
                    AccelColumnKey,
                    ParameterUnitType.Acceleration,
                    new ResultColumnAttribute(11),
                    new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.AccelerationColumnCaption)),
                    false, false, null, null, null);

                yield return new TestConfigBasedColumnInfo(
                    NoiseColumnKey,
                    ParameterUnitType.None,
                    new ResultColumnAttribute(12),
                    new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.NoiseColumnCaption)),
                    false, false, null, null, null);

                if (settings.Temperature != null && !settings.Temperature.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(
                        MinimumTemperatureColumnKey,
                        ParameterUnitType.Temperature,
                        new ResultColumnAttribute(13),
                        new ResourceMapper(typeof(Properties.Resources), MinimumTemperatureColumnKey),
                        false, false, null, null, null);
                    yield return new TestConfigBasedColumnInfo(
                        MaximumTemperatureColumnKey,
                        ParameterUnitType.Temperature,
                        new ResultColumnAttribute(14),
                        new ResourceMapper(typeof(Properties.Resources), MaximumTemperatureColumnKey),
                        false, false, null, null, null);
                }

                // Wind speed is aggregated with eAggregateMode.Maximum.
                if (settings.WindSpeed != null && !settings.WindSpeed.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(
                        settings.WindSpeed,
                        new ResultColumnAttribute(15), eAggregateMode.Maximum, false, false);
                }
            }
        }

        #endregion
    }
}
