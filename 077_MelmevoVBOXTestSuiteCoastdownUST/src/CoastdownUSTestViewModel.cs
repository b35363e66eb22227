using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// The product identifier ties this view model to its plugin registration; changing it detaches
    /// the plugin from its host entry.
    /// </summary>
    [Melmevo.VBOXTestSuite.PluginBase.PluginViewModel(ProductIdentifier = "BAF")]
    [DataContract]
    public class CoastdownUSTestViewModel
        : MultipleRunsTestViewModel<CoastDownTestResult, CoastDownLineResult>
    {
        #region <<<<<<<<<  Public Properties  >>>>>>>>>

        internal CoastDownTestResult LastRunInitiated { get; set; }
        internal CoastDownTestResult LastRunCompleted { get; set; }
        internal List<double> SpeedsInTimeRange { get; set; }
        internal int SampleRangeLengthForSpeedQuality { get; set; }
        internal double? TestStartedHeading { get; set; }
        internal double? InitialTestHeading { get; set; }

        internal ChannelsRecord PrevRecord { get; set; }

        #endregion

        #region <<<<<<<<<  Overidden Properties  >>>>>>>>>
        /// <summary>
        /// One result category per configured coast-down condition; yields nothing when the
        /// settings are not CoastDownSettings or hold no conditions.
        /// </summary>
        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            [DebuggerStepThrough]
            get
            {
                CoastDownSettings settings = MySetting as CoastDownSettings;
                if (settings != null && settings.CoastDownConditions != null)
                {
                    foreach (var condition in settings.CoastDownConditions)
                    {
                        yield return new ResultCategory(condition.CategoryID, new ResourceMapper(condition.CategoryDisplay));
                    }
                }
            }
        }
        #endregion

        #region <<<<<<<<<  Static properties  >>>>>>>>>
        /// <summary>
        /// Relative folder under the common application data path, kept so that files stay readable
        /// by the J2263 console program.
        /// </summary>
        internal const string VB6ProgrammeCompatibleDataRelativePathWithCommonAppData = @"\Melmevo\VBOXTestSuite\SaeJ2263";//Relative path to VB6 implimentation.
        internal const string SpeedQualityGaugeKey = "SpeedQuality";
        internal const string TemperatureMinDynPropertyName = "TemperatureMin";
        internal const string TemperatureMaxDynPropertyName = "TemperatureMax";
        internal const string ForceChannelName = "Force";
        internal const string DirectionDeviationChannelName = "DirectionDeviation";
        internal const string DirectionDeviationFromFirstRunChannelName = "DirectionDifferenceFromFirstRun";
        /// <summary>
        /// Heading tolerance, in degrees, used when splitting relative wind into head and cross
        /// components.
        /// </summary>
        internal const double AngleDeviationToleranceInDegree = 15;//We want to calculate the headwind and crosswind with an rough precision of 15 deg 

        internal const string TriggerChannelUsedForTest = "TriggerChannelOnOff";
        internal const string RelativeWindSpeedChannelName = "Relative_WindSpeed";
        internal const string HeadWindChannelName = "HeadWind";
        internal const string CrossWindChannelName = "CrossWind";

        /// <summary>
        /// The report needs at least this many complete pairs of runs.
        /// </summary>
        internal const int PairOfRunsRequiredForReport = 1;//J2263 report can be generated only for pair of runs.
        /// <summary>
        /// Appended to a wind channel's name to form its calibrated counterpart, so "WindSpeed"
        /// becomes "WindSpeed_Calibrated".
        /// </summary>
        internal const string CalibratedChannelCustomPostFix = "_Calibrated";
        #endregion
        #region <<<<<<<<<  Public Static Properties  >>>>>>>>>
        private static string vb6ConsoleAppPath;
        /// <summary>
        /// Gets or sets the path of the J2263 console application. It migth be useful for test.
        /// </summary>
        public static string Vb6ConsoleAppPath
        {
            [DebuggerStepThrough]
            get
            {
                // The lookup is retried on every get until the console program is found; an empty
                // string means it is not beside the entry assembly.
                if (string.IsNullOrEmpty(vb6ConsoleAppPath))
                {
                    // GetEntryAssembly returns null when hosted from unmanaged code, for example
                    // under some test runners, so that case yields empty.
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly == null)
                    {
                        return string.Empty;
                    }
                    string entryLocation = Path.GetDirectoryName(entryAssembly.Location);
                    if (string.IsNullOrEmpty(entryLocation))
                    {
                        return string.Empty;
                    }
                    string consoleAppPath = Path.Combine(entryLocation, "J2263Console.exe");
                    if (!File.Exists(consoleAppPath))
                    {
                        return string.Empty;
                    }
                    // Only a path that exists is cached; a value assigned through the setter
                    // bypasses the existence check.
                    vb6ConsoleAppPath = consoleAppPath;
                }
                return vb6ConsoleAppPath;

            }
            [DebuggerStepThrough]
            set
            {
                vb6ConsoleAppPath = value;
            }
        }


        #endregion

        #region Protected Overrides

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // Six fixed columns already occupy indices 1 to 6; pre-increment places the first
                // dynamic column at 7.
                int definedColumnsCount = 6;//Constant columns, added just before  this getter is executed
                CoastDownSettings settings = MySetting as CoastDownSettings;
                // The settings are cast without a null check, so MySetting must be a
                // CoastDownSettings here.
                if (settings.TemperatureChannel != null && settings.TemperatureChannel.IsEmpty == false)
                {
                    //Temparture channel is defined. Updating the TemperatureMin and TemperatureMax
                    yield return new TestConfigBasedColumnInfo(TemperatureMaxDynPropertyName, ParameterUnitType.None, new ResultColumnAttribute(++definedColumnsCount), new ResourceMapper(typeof(Properties.Resources), TemperatureMaxDynPropertyName));
                    yield return new TestConfigBasedColumnInfo(TemperatureMinDynPropertyName, ParameterUnitType.None, new ResultColumnAttribute(++definedColumnsCount), new ResourceMapper(typeof(Properties.Resources), TemperatureMinDynPropertyName));
                }
                // The speed-quality column follows the temperature columns, so its index is 7 or 9
                // depending on whether a temperature channel is set.
                if (settings.SpeedQualityCheck)
                {
                    yield return new TestConfigBasedColumnInfo(SpeedQualityGaugeKey, ParameterUnitType.None, new ResultColumnAttribute(++definedColumnsCount), new ResourceMapper(typeof(Properties.Resources), SpeedQualityGaugeKey));
                }
                if (settings.PassConditions != null && settings.PassConditions.Any())
                {
                    // Each pass condition adds a Min column and then a Max column, after the
                    // last index already given: with temperature and speed quality enabled, the
                    // speed-quality column is 9 and the first pass-condition Min column is 10.
                    foreach (PassCondition passCondition in settings.PassConditions)
                    {
                        ChannelInfo channelInfo = passCondition.Channel;
                        yield return new TestConfigBasedColumnInfo(channelInfo, new ResultColumnAttribute(++definedColumnsCount), eAggregateMode.Minimum);
                        channelInfo = passCondition.Channel;
                        yield return new TestConfigBasedColumnInfo(channelInfo, new ResultColumnAttribute(++definedColumnsCount), eAggregateMode.Maximum);
                    }
                }
            }
        }


        #endregion


        #region Overidden Properties

        /// <summary>
        /// Gets the description of the test.
        /// </summary>
        /// <remarks>This property will return the description of the test.
        ///</remarks>
        public override string Description
        {
            [DebuggerStepThrough]
            get
            {
                return Properties.Resources.Description;
            }
        }
        /// <summary>
        /// Gets the dashboard data to be displayed on the default layout if plugin specific dashboard defined is set to this plugin.
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            [DebuggerStepThrough]
            get
            {
                //Position gauge at top left hand side
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Latitude | VBoxChannel.Longitude)
                    , new Rect(new Point(0.1, 0.2), new Point(0.5, 0.8))
                    , DashboardDataMode.Analogue | DashboardDataMode.DisplayValue);

                //Time text box on top right hand side
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time)
                    , new Point(0.6, 0.1)
                    , DashboardDataMode.DisplayValue);

                //Speed text box
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed)
                    , new Point(0.6, 0.6)
                    , DashboardDataMode.DisplayValue);
                
            }
        }

        /// <summary>
        /// Sort position of this plugin among the plugins in its category.
        /// </summary>
        public override int? PluginOrder
        {
            [DebuggerStepThrough]
            get
            {
                return 2;
            }
        }

        public override PluginViewModelBase.Category PluginCategory
        {
            [DebuggerStepThrough]
            get
            {
                return PluginViewModelBase.Category.CoastDown;
            }
        }

        /// <summary>
        /// Gets or sets the title of this object
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            [DebuggerStepThrough]
            get
            {
                return Properties.Resources.Title;
            }
        }
        /// <summary>
        /// Gets the ordered list of required calibrations. This will be used for calibrating multiple calibrations. 
        /// This must define the order in which these calibrations to be applied on one dependent on another like CAN calibration depeninding on other calibration
        /// </summary>
        /// <value>
        /// The calibration types.
        /// </value>
        public override IEnumerable<Type> CalibrationTypes
        {
            [DebuggerStepThrough]
            get
            {
                // The order matters: the speed offset calibration is applied before the wind speed
                // calibration that may depend on it.
                yield return typeof(ConstantSpeedOffsetAverageValueCalibration);
                yield return typeof(CoastdownSaeJ2263WindSpeedCalibration);
            }
        }

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            [DebuggerStepThrough]
            get
            {
                //Speed quality gauge only needed
                yield return new CustomGaugeInfo(SpeedQualityGaugeKey, new ResourceMapper(typeof(Melmevo.VBOXTestSuite.CoastdownUSTest.Properties.Resources), SpeedQualityGaugeKey));
            }
        }

        /// <summary>
        /// Which channels are yielded follows the settings, so the channel set can change when the
        /// settings change. Head wind, cross wind and relative wind speed need both the wind speed
        /// and wind direction channels.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            [DebuggerStepThrough]
            get
            {
                CoastDownSettings setting = MySetting as CoastDownSettings;
                // The settings are cast without a null check, so MySetting must be a
                // CoastDownSettings.
                if (setting.RequiresTrigger)
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel(TriggerChannelUsedForTest, 0));
                }
                yield return new PluginDefinedChannel(new MelmevoChannel(ForceChannelName, 0, units: "N"), hideFromChannelList: true);
                if (setting.RelativeWindSpeedChannel != null)
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel(setting.RelativeWindSpeedChannel.Channel.Name + CalibratedChannelCustomPostFix, 0, units: "kmh"), hideFromChannelList: true);
                }
                if (setting.RelativeWindDirectionChannel != null)
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel(setting.RelativeWindDirectionChannel.Channel.Name + CalibratedChannelCustomPostFix, 0, units: "Degree"), hideFromChannelList: true);
                }
                if ((setting.RelativeWindSpeedChannel != null) && (setting.RelativeWindDirectionChannel != null))
                {
                    yield return new PluginDefinedChannel(new MelmevoChannel(HeadWindChannelName, 0, units: "kmh"), hideFromChannelList: true);
                    yield return new PluginDefinedChannel(new MelmevoChannel(CrossWindChannelName, 0, units: "kmh"), hideFromChannelList: true);
                    yield return new PluginDefinedChannel(new MelmevoChannel(RelativeWindSpeedChannelName, 0, units: "kmh"), hideFromChannelList: true);
                }
                yield return new PluginDefinedChannel(new MelmevoChannel(DirectionDeviationChannelName, 0, units: "degrees"));
                yield return new PluginDefinedChannel(new MelmevoChannel(DirectionDeviationFromFirstRunChannelName, 0, units: "degrees"));

            }
        }

        /// <summary>
        /// Gets value to be mentioned as target log rate.
        /// </summary>
        /// <remarks>Gets value to be mentioned as target log rate. Traget log rate will be used to validate the sample count in range. 
        /// If this is not returned , then a default value for target log rate will be evaluated.</remarks>
        protected override int? TargetLogRate
        {
            [DebuggerStepThrough]
            get
            {
                // Legacy mode fixes the log rate at 5 so that sample-count checks match the older
                // data format; otherwise the base class default applies.
                if (((CoastDownSettings)MySetting).LegacyMode)
                {
                    return 5;
                }
                return base.TargetLogRate;
            }
        }

        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode
        {
            [DebuggerStepThrough]
            get { return OnlineTestRunsCheckingMode.LastOne; }
        }

        protected override string TargetLogRateCustomValidationMessageInOnlineMode
        {
            [DebuggerStepThrough]
            get
            {
                return Properties.Resources.TargetLogRateOnlineValidationMessage;
            }
        }

        protected override string TargetLogRateCustomValidationMessageInOfflineModeWhenSessionAlreadyExists
        {
            [DebuggerStepThrough]
            get
            {
                // All returns true for an empty list, so with no sessions the VBO-specific message
                // is shown.
                if (SessionInfoList.All(c => c.Session is VboSession))
                {
                    return Properties.Resources.TargetLogRateOfflineValidationMessageInPersistence;
                }
                else
                {
                    return Properties.Resources.TargetLogRateOfflineValidationMessageInPersistenceNonVbo;
                }
            }
        }
        #endregion

        public override bool CanShowReport
        {
            [DebuggerStepThrough]
            get
            {
                // A report can only be shown when the selected grid area holds at least one result
                // row.
                return (SelectedGridArea != null && SelectedGridArea.Results.Count > 0);
            }
        }
    }
}
