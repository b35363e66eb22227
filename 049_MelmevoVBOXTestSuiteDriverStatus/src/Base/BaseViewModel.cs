/*
 * Shared view model for the driver status tests. It fixes the channel objects, gauge keys, channel
 * names and condition keys that BaseCondition, BaseTestResult and the dashboard look up, and adds
 * plugin gauges and plugin-computed channels. ChannelsComputedByPlugin reads the current settings
 * and yields channels only when they are BaseSettings. The remaining properties are
 * change-notifying UI state.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager.AbortableBackgroundWorker;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DisplayOptions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base
{
    /// <summary>
    /// Base view model for the driver status monitoring tests.
    /// </summary>
    [DataContract]
    public abstract class BaseViewModel<TTestResult, TLineResult> : MultipleRunsTestViewModel<TTestResult, TLineResult>
        where TTestResult : TestRunResultBase
        where TLineResult : TestRunLineResultBase
    {
        protected const string IMAGE_PATH = "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/";

        /// <summary>
        /// As a static field of a generic class, this exists once per closed type, so
        /// BaseViewModel&lt;A, B&gt; and BaseViewModel&lt;A, C&gt; each hold their own object with
        /// the same name.
        /// </summary>
        public static readonly MelmevoChannel CustomBrakeTriggerChannel =
            new MelmevoChannel("Custom Brake Trigger Channel", 0, VBoxChannel.None);

        /// <summary>
        /// Empty names: these channels are identified by their standard channel, and TimeChannel
        /// also serves as the default graph X axis.
        /// </summary>
        public static readonly MelmevoChannel TimeChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Time);
        public static readonly MelmevoChannel SpeedChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);

        /// <summary>
        /// Keys passed to GetGauge for the four plugin gauges.
        /// </summary>
        public const string VISUAL_WARNING_GAUGE_KEY = "Gauge_VisualWarning";
        public const string AUDIO_WARNING_GAUGE_KEY = "Gauge_AudioWarning";
        public const string PASS_FAIL_GAUGE_KEY = "Gauge_PassFail";

        public const string TRIGGER_GAUGE_KEY = "Gauge_Trigger";

        /// <summary>
        /// Names of the computed channels yielded by ChannelsComputedByPlugin.
        /// </summary>
        public const string AUDIO_WARNING_CHANNEL_NAME = "Audio Warning";
        public const string VISUAL_WARNING_CHANNEL_NAME = "Visual Warning";
        public const string TRIGGER_GAUGE_CHANNEL_NAME = "Trigger Channel";

        public const string CUSTOM_BRAKE_TRIGGER_CHANNEL_NAME = "Custom Brake Trigger Channel";

        /// <summary>
        /// Line results are matched by their Description containing these keys, so a description
        /// holding either text is taken for that warning.
        /// </summary>
        public const string CONDITION_AUDIO = "Condition_Audio";
        public const string CONDITION_VISUAL = "Condition_Visual";

        public const string NO_VALUE = "--";
        private string lastPassFailValueBackingField;

        /// <inheritdoc />
        public override bool Beta => true;

        /// <inheritdoc />
        public override bool HideGatesFromRibbon => true;

        /// <inheritdoc />
        public override PluginViewModelBase.Category PluginCategory => PluginViewModelBase.Category.ADAS;

        /// <inheritdoc />
        public override MelmevoChannel GraphDefaultXAxis => TimeChannel;

        /// <inheritdoc />
        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                // Only the pass/fail gauge is test based; the others take the default false.
                yield return GetGauge(VISUAL_WARNING_GAUGE_KEY, nameof(Properties.Resources.VisualWarning));
                yield return GetGauge(AUDIO_WARNING_GAUGE_KEY, nameof(Properties.Resources.AudibleWarning));
                yield return GetGauge(TRIGGER_GAUGE_KEY, nameof(Properties.Resources.Trigger));
                yield return GetGauge(PASS_FAIL_GAUGE_KEY, nameof(Properties.Resources.PassFail), true);
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // The as cast gives null for other settings types, and the iterator then yields no
                // channels.
                var baseSettings = this.MySetting as BaseSettings;

                if (baseSettings is not null)
                {
                    // A null settings channel still yields the computed channel, with empty units;
                    // for example, an unset AudibleWarningChannel gives Audio Warning with units
                    // string.Empty.
                    yield return GetChannel(AUDIO_WARNING_CHANNEL_NAME, baseSettings.AudibleWarningChannel);
                    yield return GetChannel(VISUAL_WARNING_CHANNEL_NAME, baseSettings.VisualWarningChannel);
                    yield return GetChannel(TRIGGER_GAUGE_CHANNEL_NAME, baseSettings.TriggerChannel);
                    // The brake trigger channel is not editable and does not set isAddedToGraph,
                    // unlike the three channels above, which are added to the graph.
                    yield return new PluginDefinedChannel(CustomBrakeTriggerChannel, isEditable: false);
                }
            }
        }

        protected static CustomGaugeInfo GetGauge(string gaugeKey, string resourceName, bool isTestBased = false)
        {
            // resourceName is a property name of Properties.Resources, resolved through
            // ResourceMapper; the third argument is fixed at false.
            return new CustomGaugeInfo(gaugeKey,
                                       new ResourceMapper(typeof(Properties.Resources),
                                                                      resourceName), false, isTestBased);
        }

        private static PluginDefinedChannel GetChannel(string channelName, IExpressionBuilderChannelItem channelInfo)
        {
            // A new channel is created on each call with VBoxChannel.None and 0 as second
            // argument; only its units come from the settings channel.
            return new PluginDefinedChannel(
                new MelmevoChannel(channelName, 0, VBoxChannel.None, channelInfo?.Units ?? string.Empty), isAddedToGraph: true);
        }

        public string LastPassFailValue
        {
            get => this.lastPassFailValueBackingField;
            set
            {
                this.lastPassFailValueBackingField = value;
                this.OnPropertyChanged();
            }
        }

        private bool dashboardLayoutStateBackingField;

        private bool videoLayoutStateBackingField;

        public bool DashboardLayoutState
        {
            get => this.dashboardLayoutStateBackingField;
            set
            {
                this.dashboardLayoutStateBackingField = value;
                this.OnPropertyChanged();
            }
        }

        public bool VideoLayoutState
        {
            get => this.videoLayoutStateBackingField;
            set
            {
                this.videoLayoutStateBackingField = value;
                this.OnPropertyChanged();
            }
        }
    }
}
