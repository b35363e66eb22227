using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DooringTest.Interface;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.ResultComputationTools;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    [DataContract()]
    [PluginViewModel(ProductIdentifier = "BBD")]
    public class DooringTestViewModel : MultipleRunsTestViewModel<DooringTestResult, DooringLineResult>
    {
        /// <summary>
        /// Title to display to the user
        /// </summary>
        public override string Title { get { return Properties.Resources.Title; } }

        /// <summary>
        /// The description to display to the user
        /// </summary>
        public override string Description { get { return Properties.Resources.Description; } }

        /// <summary>
        /// Category of the plugin
        /// </summary>
        public override PluginViewModelBase.Category PluginCategory { get { return Category.ADAS; } }

        /// <summary>
        /// Indicates that the plugin is a beta version
        /// </summary>
        public override bool Beta { get { return true; } }

        /// <summary>
        /// Channel name for audio alert status channel
        /// </summary>
        public const string AUDIO_CHANNEL_NAME = "AudioStatusChannel";

        /// <summary>
        /// Channel name for door status channel
        /// </summary>
        public const string DOOR_CHANNEL_NAME = "DoorStatusChannel";

        /// <summary>
        /// Channel name for handle status channel
        /// </summary>
        public const string HANDLE_CHANNEL_NAME = "HandleStatusChannel";

        /// <summary>
        /// Channel name for haptic alert status channel
        /// </summary>
        public const string HAPTIC_CHANNEL_NAME = "HapticStatusChannel";

        /// <summary>
        /// Channel name for target Lateral displacement channel
        /// </summary>
        public const string TARGET_LATERAL_RANGE_CHANNEL_NAME = "LateralRange";

        /// <summary>
        /// Channel name for target longitudinal distance channel
        /// </summary>
        public const string TARGET_LONGITUDINAL_RANGE_CHANNEL_NAME = "LongitudinalRange";

        /// <summary>
        /// Channel name for target speed channel
        /// </summary>
        public const string TARGET_SPEED_CHANNEL_NAME = "TargetSpeed";

        /// <summary>
        /// Channel name for time to collision computed channel
        /// </summary>
        public const string TIME_TO_COLLISION_CHANNEL_NAME = "TimeToCollision";

        /// <summary>
        /// Channel name for visual information channel
        /// </summary>
        public const string VISUAL_INFORMATION_CHANNEL_NAME = "VisualInformationStatusChannel";

        /// <summary>
        /// Channel name for visual warning channel
        /// </summary>
        public const string VISUAL_WARNING_CHANNEL_NAME = "VisualWarningStatusChannel";

        /// <summary>
        /// Gauge key for Target Lateral Displacement 
        /// </summary>
        public const string TARGET_LATERAL_RANGE_GAUGE_KEY = "Gauge_TargetLateralRange";

        /// <summary>
        /// Gauge key for Target longitudinal range
        /// </summary>
        public const string TARGET_LONGITUDINAL_RANGE_GAUGE_KEY = "Gauge_TargetLongitudinalRange";

        /// <summary>
        /// Gauge key for Time to Collision channel
        /// </summary>
        public const string TIME_TO_COLLISION_GAUGE_KEY = "Gauge_TimeToCollision";

        /// <summary>
        /// Condition key for visual information
        /// </summary>
        public const string CONDITION_VISUAL_INFORMATION = "Condition_VisualInformation";

        /// <summary>
        /// Condition key for visual warning 
        /// </summary>
        public const string CONDITION_VISUAL_WARNING = "Condition_VisualWarning";

        /// <summary>
        /// Condition key for Handle
        /// </summary>
        public const string CONDITION_HANDLE_OPERATE = "Condition_Handle_Toperate";

        /// <summary>
        /// Condition key for Handle latch
        /// </summary>
        public const string CONDITION_HANDLE_LATCH = "Condition_Handle_Tlatch";

        /// <summary>
        /// Condition key for Handle open
        /// </summary>
        public const string CONDITION_HANDLE_OPEN = "Condition_Handle_Topen";

        /// <summary>
        /// Condition key for Door
        /// </summary>
        public const string CONDITION_DOOR = "Condition_Door";

        /// <summary>
        /// Condition key for Audio
        /// </summary>
        public const string CONDITION_AUDIO = "Condition_Audio";

        /// <summary>
        /// Condition key for Haptic
        /// </summary>
        public const string CONDITION_HAPTIC = "Condition_Haptic";

        /// <summary>
        /// Gauge key for Handle Alert channel
        /// </summary>
        public const string HANDLE_ALERT_GAUGE_KEY = "Gauge_HandleAlert";

        /// <summary>
        /// Gauge key for Door Alert channel
        /// </summary>
        public const string DOOR_ALERT_GAUGE_KEY = "Gauge_DoorAlert";

        /// <summary>
        /// Gauge key for Visual information channel
        /// </summary>
        public const string VISUAL_INFORMATION_GAUGE_KEY = "Gauge_VisualInformation";

        /// <summary>
        /// Gauge key for Visual warning channel
        /// </summary>
        public const string VISUAL_WARNING_GAUGE_KEY = "Gauge_VisualWarning";

        /// <summary>
        /// Gauge key for Audio alert channel
        /// </summary>
        public const string AUDIO_ALERT_GAUGE_KEY = "Gauge_AudioAlert";

        /// <summary>
        /// Gauge key for Haptic alert channel
        /// </summary>
        public const string HAPTIC_ALERT_GAUGE_KEY = "Gauge_HapticAlert";

        /// <summary>
        /// Gauge key for pass or fail indicator
        /// </summary>
        public const string PASS_FAIL_GAUGE_KEY = "Gauge_PassFail";

        /// <summary>
        /// Gauge key for Target Vehicle Speed
        /// </summary>
        public const string TARGET_SPEED_GAUGE_KEY = "Gauge_TargetSpeed";

        /// <summary>
        /// Indicates whether the internal channels are visible to the user
        /// </summary>
        private const bool INTERNAL_CHANNELS_VISIBLE_TO_USER = false;

        /// <summary>
        /// Defines a value to be show while indicating there is no Value to show
        /// </summary>
        public const string NO_VALUE = "--";

        /// <summary>
        /// Gets default gauge layout for the gauges equipping the plugin specific gauge layout
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // The first gauge is the built-in time channel rather than a plugin gauge key, so
                // it needs no matching entry in PluginSpecificCustomGauges. The empty name and
                // zero index are passed as they stand.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), new Point(0, 0), WPF.Controls.DashboardDataMode.Digital);

                // Positions are fractions of the dashboard: X steps by 0.2 across four columns (0,
                // 0.2, 0.4, 0.6) and Y by 0.25 down three rows (0, 0.25, 0.5). Two gauges given
                // the same point would be placed on top of each other.
                yield return new DefaultGaugeLayout(TARGET_SPEED_GAUGE_KEY,
                  new Point(0.2, 0), WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(TARGET_LONGITUDINAL_RANGE_GAUGE_KEY,
                   new Point(0.40, 0), WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(TARGET_LATERAL_RANGE_GAUGE_KEY,
               new Point(0.60, 0), WPF.Controls.DashboardDataMode.Digital);

                // Each key used here should also be declared in PluginSpecificCustomGauges; a key
                // with no declared gauge has nothing to lay out.
                yield return new DefaultGaugeLayout(HANDLE_ALERT_GAUGE_KEY, new Point(0, 0.25),
                                 WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(DOOR_ALERT_GAUGE_KEY,
                          new Point(0.2, 0.25), WPF.Controls.DashboardDataMode.Digital);

                // The pass/fail gauge sits in the middle row between the door alert and time to
                // collision gauges, which puts it in the centre of the dashboard.
                yield return new DefaultGaugeLayout(PASS_FAIL_GAUGE_KEY,
                         new Point(0.4, 0.25), WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(TIME_TO_COLLISION_GAUGE_KEY,
                     new Point(0.6, 0.25), WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(VISUAL_INFORMATION_GAUGE_KEY, new Point(0, 0.5),
                                  WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(VISUAL_WARNING_GAUGE_KEY,
                           new Point(0.2, 0.5), WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(AUDIO_ALERT_GAUGE_KEY,
                          new Point(0.40, 0.5), WPF.Controls.DashboardDataMode.Digital);

                yield return new DefaultGaugeLayout(HAPTIC_ALERT_GAUGE_KEY,
                new Point(0.60, 0.5), WPF.Controls.DashboardDataMode.Digital);
            }
        }

        /// <summary>
        /// Gets the custom gauges specific to this plugin
        /// </summary>
        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                // Only target speed is given a unit type, with the trailing false argument, so it
                // is shown in the speed units. All other gauges use the two-argument overload and
                // keep its defaults.
                yield return GetGauge(TARGET_SPEED_GAUGE_KEY, TARGET_SPEED_CHANNEL_NAME, DataSource.ParameterUnitType.Speed);

                // The second argument is a resource name for the label, not a channel name. It
                // must match a key in Properties.Resources, so it can differ from the channel
                // constant, as it does here and on the next line.
                yield return GetGauge(TARGET_LONGITUDINAL_RANGE_GAUGE_KEY, "TargetLongitudinalRange");

                yield return GetGauge(TARGET_LATERAL_RANGE_GAUGE_KEY, "TargetLatitudinalRange");

                yield return GetGauge(TIME_TO_COLLISION_GAUGE_KEY, TIME_TO_COLLISION_CHANNEL_NAME);

                yield return GetGauge(HANDLE_ALERT_GAUGE_KEY, "HandleAlert");

                yield return GetGauge(DOOR_ALERT_GAUGE_KEY, "DoorAlert");

                yield return GetGauge(VISUAL_INFORMATION_GAUGE_KEY, "VisualInformation");

                yield return GetGauge(VISUAL_WARNING_GAUGE_KEY, "VisualWarning");

                yield return GetGauge(AUDIO_ALERT_GAUGE_KEY, "AudioAlert");

                yield return GetGauge(HAPTIC_ALERT_GAUGE_KEY, "HapticAlert");

                yield return GetGauge(PASS_FAIL_GAUGE_KEY, "PassFail");
            }
        }

        /// <summary>
        /// Builds a gauge whose display name is read from this plugin's resources and whose value
        /// is shown in the given unit type.
        /// </summary>
        private static CustomGaugeInfo GetGauge(string gaugeKey, string resourceName, DataSource.ParameterUnitType unitType)
        {
            return new CustomGaugeInfo(gaugeKey, new ResourceMapper(typeof(Properties.Resources), resourceName), unitType, false);
        }

        /// <summary>
        /// Builds a gauge with a resource-based display name and no unit type.
        /// </summary>
        private static CustomGaugeInfo GetGauge(string gaugeKey, string resourceName)
        {
            return new CustomGaugeInfo(gaugeKey, new ResourceMapper(typeof(Properties.Resources), resourceName));
        }

        /// <summary>
        /// Channel to be compute by plugin
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // These names must stay in step with the constants that the computation reads and
                // writes. Renaming one here without the other leaves a declared channel with no
                // data.
                yield return GetChannel(TIME_TO_COLLISION_CHANNEL_NAME);
                yield return GetChannel(TARGET_SPEED_CHANNEL_NAME);
                yield return GetChannel(TARGET_LONGITUDINAL_RANGE_CHANNEL_NAME);
                yield return GetChannel(TARGET_LATERAL_RANGE_CHANNEL_NAME);
                yield return GetChannel(HANDLE_CHANNEL_NAME);
                yield return GetChannel(DOOR_CHANNEL_NAME);
                yield return GetChannel(VISUAL_INFORMATION_CHANNEL_NAME);
                yield return GetChannel(VISUAL_WARNING_CHANNEL_NAME);
                yield return GetChannel(AUDIO_CHANNEL_NAME);
                yield return GetChannel(HAPTIC_CHANNEL_NAME);

                // Plugin-specific channels are yielded first and base channels after them. The
                // null check keeps the enumeration from failing when the base class declares none.
                if (base.ChannelsComputedByPlugin != null)
                {
                    foreach (var item in base.ChannelsComputedByPlugin)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of channel to be auto defaulted to the y axis
        /// </summary>
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                // When no settings are loaded, or they are not DooringSettings, the sequence is
                // empty and no default Y axis channels are offered.
                var settings = MySetting as DooringSettings;
                if (settings != null)
                {
                    // Each channel is added only if it has been configured, so an unset channel is
                    // skipped instead of being dereferenced. The yield order sets the order of the
                    // axes.
                    if (settings.TimeToCollisionChannel != null)
                        yield return new DefaultYAxisChannel(settings.TimeToCollisionChannel.Channel);
                    if (settings.TargetSpeedChannel != null)
                        yield return new DefaultYAxisChannel(settings.TargetSpeedChannel.Channel);
                    if (settings.TargetLongitudinalRangeChannel != null)
                        yield return new DefaultYAxisChannel(settings.TargetLongitudinalRangeChannel.Channel);
                    if (settings.TargetLateralRangeChannel != null)
                        yield return new DefaultYAxisChannel(settings.TargetLateralRangeChannel.Channel);
                    if (settings.HandleChannel != null)
                        yield return new DefaultYAxisChannel(settings.HandleChannel.Channel);
                    if (settings.DoorChannel != null)
                        yield return new DefaultYAxisChannel(settings.DoorChannel.Channel);
                    if (settings.VisualInformationChannel != null)
                        yield return new DefaultYAxisChannel(settings.VisualInformationChannel.Channel);
                    if (settings.VisualWarningChannel != null)
                        yield return new DefaultYAxisChannel(settings.VisualWarningChannel.Channel);
                    if (settings.AudioChannel != null)
                        yield return new DefaultYAxisChannel(settings.AudioChannel.Channel);
                    if (settings.HapticChannel != null)
                        yield return new DefaultYAxisChannel(settings.HapticChannel.Channel);
                }
            }
        }

        /// <summary>
        ///  Gets the result Categories available for the plugin to put its result in
        /// </summary>
        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get
            {
                // Building informative category
                yield return new ResultCategory(InformationCategoryKey,
                    new ResourceMapper(typeof(Melmevo.VBOXTestSuite.DooringTest.Properties.Resources), "Information"));

                // Building Retention Category                 
                yield return new ResultCategory(RetentionCategoryKey,
                     new ResourceMapper(typeof(Melmevo.VBOXTestSuite.DooringTest.Properties.Resources), "Retention"));
            }
        }

        /// <summary>
        /// Key for information category
        /// </summary>
        public const string InformationCategoryKey = "Category_Information";

        /// <summary>
        /// Key for retention category
        /// </summary>
        public const string RetentionCategoryKey = "Category_Retention";

        /// <summary>
        /// Define and channel we need to declare which the DataProvider will computed internally
        /// </summary>
        /// <param name="channelName">Name of the channel</param>
        /// <returns> Returns the PluginDefinedChannel </returns>
        private static PluginDefinedChannel GetChannel(string channelName)
        {
            // A plugin-computed channel declared only by name, with null as the second argument.
            // The values are filled in internally, not taken from a logged source.
            return new PluginDefinedChannel(new MelmevoChannel(channelName), null);
        }

        /// <summary>
        /// Holds the last pass fail value
        /// </summary>
        private string lastPassFailValueBackingField;

        /// <summary>
        /// Handle Channel value on the previous cycle
        /// </summary>
        public double PreviousHandleChannelValue
        {
            get => previousHandleChannelValueBackingField;
            // Raises change notification on every set, even when the value is unchanged, so bound
            // views always refresh.
            set
            {
                // The value from the previous cycle is kept so the current handle value can be
                // compared with it, for example to spot a change of state between samples.
                previousHandleChannelValueBackingField = value;
                OnPropertyChanged(nameof(PreviousHandleChannelValue));
            }
        }

        /// <summary>
        /// Warning Channel value on the previous cycle
        /// </summary>
        public double PreviousWarningChannelValue
        {
            get => previousWarningChannelValueBackingField;
            set
            {
                // Kept between cycles like the handle value. It starts at zero until the first
                // cycle sets it.
                previousWarningChannelValueBackingField = value;
                OnPropertyChanged(nameof(PreviousWarningChannelValue));
            }
        }

        /// <summary>
        /// Property to hold the last pass fail value of run
        /// </summary>
        public string LastPassFailValue
        {
            get => lastPassFailValueBackingField;
            set
            {
                // Holds the last run's pass/fail text. It is null until the first assignment, so
                // readers must handle that before a value is stored; NO_VALUE is defined for
                // showing an absent value.
                lastPassFailValueBackingField = value;
                OnPropertyChanged(nameof(LastPassFailValue));
            }
        }

        /// <summary>
        /// Hold the latest value of handle status
        /// </summary>
        private double previousHandleChannelValueBackingField;

        /// <summary>
        /// Hold the latest value of warning status
        /// </summary>
        private double previousWarningChannelValueBackingField;
    }
}
