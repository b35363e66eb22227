using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R138Test.Properties;
using Melmevo.WPF.Controls;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using System.Runtime.Serialization;
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.R138Test
{
    /// <summary>
    /// This plugin ViewModel class defines the R138 test across multiple runs and its result columns. Therefore it has derived from MultipleRunsTestViewModel.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BXZ")]
    public class R138TestViewModel : MultipleRunsTestViewModel<R138TestResult, R138LineResult>
    {
        #region Constants

        /// <summary>
        /// The Lcrs 10 category.
        /// </summary>
        public const string CategoryLcrs10 = "Lcrs,10";

        /// <summary>
        /// The Lcrs 20 category.
        /// </summary>
        public const string CategoryLcrs20 = "Lcrs,20";

        /// <summary>
        /// The Lreverse category.
        /// </summary>
        public const string CategoryLreverse = "Lreverse";

        /// <summary>
        /// The Uncategorised category.
        /// </summary>
        public const string CategoryUncategorised = "Uncategorised";

        /// <summary>
        /// The heading channel name
        /// </summary>
        public const string HeadingChangeChannelName = "HeadingChange";

        /// <summary>
        /// Name of the plugin-computed channel that records the direction of motion.
        /// </summary>
        public const string DirectionOfMotionChannelName = "DirectionOfMotion";

        /// <summary>
        /// The microphone column 1 minimum
        /// </summary>
        public const string Column_Microphone1Minimum = "Column_Microphone1Minimum";

        /// <summary>
        /// The microphone column 1 maximum
        /// </summary>
        public const string Column_Microphone1Maximum = "Column_Microphone1Maximum";

        /// <summary>
        /// The microphone column 2 minimum
        /// </summary>
        public const string Column_Microphone2Minimum = "Column_Microphone2Minimum";

        /// <summary>
        /// The microphone column 2 maximum
        /// </summary>
        public const string Column_Microphone2Maximum = "Column_Microphone2Maximum";

        /// <summary>
        /// The column speed start
        /// </summary>
        public const string Column_SpeedStart = "Column_SpeedStart";

        /// <summary>
        /// The column speed end
        /// </summary>
        public const string Column_SpeedEnd = "Column_SpeedEnd";

        /// <summary>
        /// The column temperature minimum
        /// </summary>
        public const string Column_TemperatureMinimum = "Column_TemperatureMinimum";

        /// <summary>
        /// The column temperature maximum
        /// </summary>
        public const string Column_TemperatureMaximum = "Column_TemperatureMaximum";

        /// <summary>
        /// The column wind speed minimum
        /// </summary>
        public const string Column_WindSpeedMinimum = "Column_WindSpeedMinimum";

        /// <summary>
        /// The column wind speed maximum
        /// </summary>
        public const string Column_WindSpeedMaximum = "Column_WindSpeedMaximum";

        /// <summary>
        /// The column pass fail.
        /// </summary>
        public const string Column_PassFail = "Column_PassFail";

        #endregion

        #region Fields and Properties

        /// <summary>
        /// A flag used to record if the test should be reset.
        /// </summary>
        internal double ResetTestFlag
        {
            get;
            set;
        }

        /// <summary>
        /// The heading at start of the run (used for going off-track detection).
        /// </summary>
        internal double? HeadingAtStartOfTest
        {
            get;
            set;
        }

        /// <summary>
        /// The heading at end of the run (used for going off-track detection).
        /// </summary>
        internal double? HeadingAtEndOfTest
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the previous GPS record (used for going off-track detection).
        /// </summary>
        internal GNSSGroupChannelsRecord PreviousGPSRecord
        {
            get;
            set;
        }

        /// <summary>
        /// The direction of travel of the current run, kept with the other state used for going
        /// off-track detection.
        /// </summary>
        internal R138Helpers.TravelDirection TravelDirection
        {
            get;
            set;
        }

        #endregion

        #region PluginViewModelBase

        /// <summary>
        /// The title and description come from resources, so the displayed text can be localised
        /// without code changes.
        /// </summary>
        public override string Title { get { return Resources.Plugin_Title; } }

        /// <summary>
        /// Taken from the Plugin_Description resource.
        /// </summary>
        public override string Description { get { return Resources.Plugin_Description; } }

        /// <summary>
        /// Gets the Category for the plugin into which it falls.
        /// </summary>
        public override Category PluginCategory { get { return Category.DriveByNoise; } }

        #endregion

        #region MultipleRunsTestViewModel
        /// <summary>
        /// The categories used for classifying the graph (test) results in the report and the dashboard. The individual results are decorated with these categories.
        /// </summary>
        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get
            {
                // The first string of each category is the key stored on results, and the resource
                // name supplies the displayed text; renaming a category constant changes that key.
                yield return new ResultCategory(R138TestViewModel.CategoryLcrs10, new ResourceMapper(typeof(Properties.Resources), "Category_Lcrs10"));
                yield return new ResultCategory(R138TestViewModel.CategoryLcrs20, new ResourceMapper(typeof(Properties.Resources), "Category_Lcrs20"));
                yield return new ResultCategory(R138TestViewModel.CategoryLreverse, new ResourceMapper(typeof(Properties.Resources), "Category_Lreverse"));
                // Uncategorised is always offered, so a run can carry a category even when it fits
                // none of the others.
                yield return new ResultCategory(R138TestViewModel.CategoryUncategorised, new ResourceMapper(typeof(Properties.Resources), "Category_Uncategorised"));
            }
        }

        /// <summary>
        /// The Channel which is the default X Axis when plugin test graph/s are loaded.
        /// </summary>
        public override MelmevoChannel GraphDefaultXAxis { get { return new MelmevoChannel(ChannelNames.Distance, 0.0); } }

        /// <summary>
        /// The Channel (or list of Channels) that are to be selected by default as the Y Axis of the first graph that appears. 
        /// </summary>
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                SettingsBase mySettings = this.MySetting;

                // Settings of any other type yield no default Y axis channels, so the first graph
                // opens with only the distance X axis.
                if (mySettings is R138Settings settings)
                {
                    // Each microphone is added only when it is configured, so the first graph may
                    // show zero, one or two microphone channels.
                    if(settings.MicrophoneChannel1 != null && !settings.MicrophoneChannel1.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(settings.MicrophoneChannel1.Channel);
                    }

                    if(settings.MicrophoneChannel2 != null && !settings.MicrophoneChannel2.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(settings.MicrophoneChannel2.Channel);
                    }
                }
            }
        }

        /// <summary>
        /// This plugin relies on selection of required Microphones, so this property tells Test Suite to not show settings dialog while adding plugins in offline mode if multiple sessions are selected.
        /// </summary>
        protected override bool CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode { get { return false; } }

        /// <summary>
        /// Get the channel positions on the dashboard by default
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {              
                // Both gauges use an empty channel name and take their data from the VBOX speed
                // and accuracy virtual channels; the points place them side by side at the same
                // height.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed), new Point(0.1, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0.0, VBoxChannel.SpeedQuality), new Point(0.6, 0.3), DashboardDataMode.DisplayValue);
            }
        }

        /// <summary>
        /// This plugin works across multiple Sessions, so its overridden from this property.
        /// </summary>
        protected override bool ReportOnAllSessions { get { return true; } }

        /// <summary>
        /// Specify that in online testing, the plugin should accumulate the previous runs even after a Stop Test button is pushed.
        /// </summary>
        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode { get { return OnlineTestRunsCheckingMode.All; } }

        /// <summary>
        /// These represent the channels that are calculated within the plugin for use in test conditions and would be included in the graphs
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // These names must match the constants used when the plugin computes the values,
                // because graphs and test conditions look the channels up by name.
                yield return new PluginDefinedChannel(new MelmevoChannel(HeadingChangeChannelName, 0.0, "degrees"));
                // No unit is given here, unlike the heading change channel, which is in degrees.
                yield return new PluginDefinedChannel(new MelmevoChannel(DirectionOfMotionChannelName, 0.0));
            }
        }
        #endregion

        #region R138TestViewModel

        /// <summary>
        /// Define dynamic columns based on the channels selected in the test settings.
        /// </summary>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // Pass/fail takes column position 2 and the speeds take 4 and 5; the microphone,
                // temperature and wind columns start at 6, so new columns need positions that do
                // not collide with these.
                yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_PassFail, ParameterUnitType.None, new ResultColumnAttribute(2), new ResourceMapper(typeof(Properties.Resources), Column_PassFail));

                yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_SpeedStart, ParameterUnitType.Speed, new ResultColumnAttribute(4), new ResourceMapper(typeof(Properties.Resources), Column_SpeedStart));
                yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_SpeedEnd, ParameterUnitType.Speed, new ResultColumnAttribute(5), new ResourceMapper(typeof(Properties.Resources), Column_SpeedEnd));

                // The pass/fail and speed columns are yielded before the settings check, so they
                // appear even when the settings are not R138Settings; every column after this
                // point depends on a configured channel.
                SettingsBase mySettings = this.MySetting;

                // When the settings are missing or of another type the sequence ends here, leaving
                // only the pass/fail, start speed and end speed columns.
                if (!(mySettings is R138Settings settings))
                {
                    yield break;
                }

                // The "== false" comparison treats a null channel the same as an empty one,
                // because a null-conditional result of null is not equal to false; both skip the
                // microphone 1 columns.
                if (settings.MicrophoneChannel1?.IsEmpty == false)
                {
                    // Column positions 6 to 13 are fixed per channel pair, so an unconfigured
                    // channel leaves a gap in the numbering rather than shifting later columns
                    // forward.
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_Microphone1Minimum, ParameterUnitType.Sound, new ResultColumnAttribute(6), new ResourceMapper(typeof(Properties.Resources), Column_Microphone1Minimum));
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_Microphone1Maximum, ParameterUnitType.Sound, new ResultColumnAttribute(7), new ResourceMapper(typeof(Properties.Resources), Column_Microphone1Maximum));
                }


                if (settings.MicrophoneChannel2?.IsEmpty == false)
                {
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_Microphone2Minimum, ParameterUnitType.Sound, new ResultColumnAttribute(8), new ResourceMapper(typeof(Properties.Resources), Column_Microphone2Minimum));
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_Microphone2Maximum, ParameterUnitType.Sound, new ResultColumnAttribute(9), new ResourceMapper(typeof(Properties.Resources), Column_Microphone2Maximum));
                }

                // The temperature columns appear only when a temperature channel is chosen in the
                // settings; a null channel skips them as well.
                if (settings.Temperature?.IsEmpty == false)
                {
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_TemperatureMinimum, ParameterUnitType.Temperature, new ResultColumnAttribute(10), new ResourceMapper(typeof(Properties.Resources), Column_TemperatureMinimum));
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_TemperatureMaximum, ParameterUnitType.Temperature, new ResultColumnAttribute(11), new ResourceMapper(typeof(Properties.Resources), Column_TemperatureMaximum));
                }

                // The wind speed range uses the speed unit type, so it is shown in the same units
                // as the start and end speeds.
                if (settings.WindSpeed?.IsEmpty == false)
                {
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_WindSpeedMinimum, ParameterUnitType.Speed, new ResultColumnAttribute(12), new ResourceMapper(typeof(Properties.Resources), Column_WindSpeedMinimum));
                    yield return new TestConfigBasedColumnInfo(R138TestViewModel.Column_WindSpeedMaximum, ParameterUnitType.Speed, new ResultColumnAttribute(13), new ResourceMapper(typeof(Properties.Resources), Column_WindSpeedMaximum));
                }
            }
        }

        #endregion
    }
}
