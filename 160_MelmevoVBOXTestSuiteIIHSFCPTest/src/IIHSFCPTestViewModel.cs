/*
 * Configures a multiple-run forward-collision test plugin for its base view model. It supplies
 * result tabs for 50, 60 and 70 km/h plus an uncategorised bucket, default graph axes, a
 * seven-gauge dashboard, custom and countdown gauges, two plugin-computed filtered channels, and
 * result columns that depend on the configured test mode. Every sequence is a lazy iterator, so it
 * is rebuilt on each enumeration and picks up the current unit options and settings then. The
 * internal properties hold per-session sample lists, filters and flags; nothing in this class
 * reads or writes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Animation;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.Core.ISO8855;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.IIHSFCPTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using Melmevo.WPF.xaml.DashBoard;
using Melmevo.WPF.xaml.Themes;
using static Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.MultipleRunsTestViewModel<Melmevo.VBOXTestSuite.IIHSFCPTest.IIHSFCPTestResult, Melmevo.VBOXTestSuite.IIHSFCPTest.IIHSFCPLineResult>;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    /// <summary>
    /// View Model to handle the user interaction for the whole plugin.
    /// </summary>
    [PluginViewModel(ProductIdentifier = "BBE")]
    [DataContract]
    public class IIHSFCPTestViewModel : MultipleRunsTestViewModel<IIHSFCPTestResult, IIHSFCPLineResult>
    {
        #region Public properties

        public override bool SupportsIsoMmeExport => true;

        #endregion

        #region Internal category keys

        /// <summary>
        /// Category keys are plain strings that ResultCategoriesAvailable pairs with labels built
        /// from the matching TestSpeed constants.
        /// </summary>
        internal const string Category50Key = "50";

        internal const string Category60Key = "60";

        internal const string Category70Key = "70";

        internal const string CategoryUncategorisedKey = "Uncategorised";

        /// <summary>
        /// Given in km/h, the same unit as the TestSpeed constants below.
        /// </summary>
        internal const double CategorySpeedTolerance = 1.0; // km/h

        /// <summary>
        /// These gauge keys must match exactly between DefaultGaugeLayouts and
        /// PluginSpecificCustomGauges, or a layout entry would point at a gauge that is not
        /// defined.
        /// </summary>
        internal const string TestStatusGaugeKey = "IIHS_TestStatus";

        internal const string FCWWarningGaugeKey = "IIHS_FCWWarning";

        internal const string TTCGaugeKey = "IIHS_TTC";

        internal const double TestSpeed50Kmh = 50.0;

        internal const double TestSpeed60Kmh = 60.0;

        internal const double TestSpeed70Kmh = 70.0;

        internal const double YawDifferenceAlignmentTolerance = 10;

        internal bool TestJustCompleted { get; set; }

        /// <summary>
        /// Nullable, so null can mean no previous TTC is held, which a zero TTC could not express.
        /// </summary>
        internal double? PreviousTtcValue { get; set; }

        internal ButterworthFilter AccelFilter { get; set; }

        internal ButterworthFilter YawRateFilter { get; set; }

        /// <summary>
        /// Nullable so that an unset state stays distinct from a definite false.
        /// </summary>
        internal bool? HasImu { get; set; }

        /// <summary>
        /// Raw sample values are each kept beside their own list of UTC times. Yaw rate, speed and
        /// lateral deviation follow the same value-and-time pattern below.
        /// </summary>
        internal List<double> RawAccelValues { get; set; }

        internal List<double> AccelRecordUtcTimes { get; set; }

        internal List<double> RawYawRateValues { get; set; }

        internal List<double> YawRateRecordUtcTimes { get; set; }

        internal double SessionLogRate { get; set; }

        internal List<ChannelsRecord> AccelRecords { get; set; }

        internal List<ChannelsRecord> YawRateRecords { get; set; }

        internal List<double> SpeedValues { get; set; }

        internal List<double> SpeedRecordUtcTimes { get; set; }

        internal List<double> LatDevValues { get; set; }

        internal List<double> LatDevRecordUtcTimes { get; set; }

        #endregion

        /// <summary>
        /// Selects the base class's SinceLastCompletedRun mode for time and distance tracking.
        /// </summary>
        protected override eTimeAndDstanceSinceMode TimeAndDistanceSinceMode => eTimeAndDstanceSinceMode.SinceLastCompletedRun;

        public override string Title => Resources.IIHSFCPTitle;

        public override string Description => Resources.IIHSFCPDescription;

        public override PluginViewModelBase.Category PluginCategory => Category.ADAS;

        protected override double ResultCategoryTabButtonWidth => 160;

        /// <summary>
        /// Yields the four tabs in a fixed order: 50, 60, 70, then uncategorised. Speed labels are
        /// formatted again on every enumeration, so a change of speed unit shows on the next read.
        /// </summary>
        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get
            {
                yield return new ResultCategory(Category50Key, new ResourceMapper(FormatSpeedCategory(TestSpeed50Kmh)));
                yield return new ResultCategory(Category60Key, new ResourceMapper(FormatSpeedCategory(TestSpeed60Kmh)));
                yield return new ResultCategory(Category70Key, new ResourceMapper(FormatSpeedCategory(TestSpeed70Kmh)));
                yield return new ResultCategory(CategoryUncategorisedKey, new ResourceMapper(typeof(Resources), nameof(Resources.CategoryUncategorised)));
            }
        }

        /// <summary>
        /// Converts the km/h figure to the user's speed unit, rounds it, and appends a space and
        /// the unit's localised name. For example, with mph and 0 decimal places, 60 km/h gives
        /// 37.28, which rounds to 37 and produces "37" plus the unit name. Math.Round uses banker's
        /// rounding at midpoints, and the number is turned into a string with the current culture.
        /// </summary>
        private static string FormatSpeedCategory(double speedKmh)
        {
            double converted = SpeedConstants.ConvertFromDefaultSpeedUnit(speedKmh, FormatOptions.Instance.Speed.Units);
            return Math.Round(converted, (int)FormatOptions.Instance.Speed.DecimalPlaces) + " " + FormatOptions.Instance.Speed.Units.LocalisedString(false);
        }

        /// <summary>
        /// The two filtered channel names here must match those declared in
        /// ChannelsComputedByPlugin so the graph finds the plugin's computed data.
        /// </summary>
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                yield return new DefaultYAxisChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
                yield return new DefaultYAxisChannel(new MelmevoChannel("IIHS_FilteredLngAccel", 0, "g"));
                yield return new DefaultYAxisChannel(new MelmevoChannel("IIHS_FilteredYawRate", 0, "deg/s"));
                yield return new DefaultYAxisChannel(new MelmevoChannel("LatRtg-st1", 0, "m"));
            }
        }

        /// <summary>
        /// Rect values are fractions between 0 and 1. The top row holds four gauges 0.22 wide at
        /// 0.24 steps, ending at 0.96. The bottom row holds three gauges 0.30 wide at 0.33 steps,
        /// ending at 0.98. Both rows are 0.46 high.
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), new Rect(0.02, 0.02, 0.22, 0.46), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Rect(0.26, 0.02, 0.22, 0.46), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel("LngRtg-st1", 0, "m"), new Rect(0.50, 0.02, 0.22, 0.46), DashboardDataMode.DisplayValue);
                // The last three top and bottom entries name gauges by key string rather than by
                // channel, using the custom gauge keys defined above plus "TimeSinceTestEnd".
                yield return new DefaultGaugeLayout(TTCGaugeKey, new Rect(0.74, 0.02, 0.22, 0.46), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("TimeSinceTestEnd", new Rect(0.02, 0.52, 0.30, 0.46), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(TestStatusGaugeKey, new Rect(0.35, 0.52, 0.30, 0.46), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(FCWWarningGaugeKey, new Rect(0.68, 0.52, 0.30, 0.46), DashboardDataMode.DisplayValue);
            }
        }

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                yield return new CustomGaugeInfo(
                    TestStatusGaugeKey,
                    new ResourceMapper(typeof(Resources), nameof(Resources.GaugeTestStatus)));

                yield return new CustomGaugeInfo(
                    FCWWarningGaugeKey,
                    new ResourceMapper(typeof(Resources), nameof(Resources.GaugeFCWWarning)));

                // Unlike the first two gauges, TTC is given the Time unit type, so its value is
                // formatted as a time.
                yield return new CustomGaugeInfo(
                    TTCGaugeKey,
                    new ResourceMapper(typeof(Resources), nameof(Resources.GaugeTTC)),
                    ParameterUnitType.Time,
                    false);


                // The base gauges are appended after this plugin's own gauges. The base getter is
                // read twice, once for the null check and once to enumerate.
                if (base.PluginSpecificCustomGauges != null)
                {
                    foreach (CustomGaugeInfo g in base.PluginSpecificCustomGauges)
                        yield return g;
                }
            }
        }

        protected override IEnumerable<CountDownGaugeInfo> PluginSpecificCountDownOnRunGauges
        {
            get
            {
                // Counts down on the LngRtg-st1 range channel toward a target of 0 m.
                yield return new CountDownGaugeInfo(
                    new CountDownChannel(new MelmevoChannel("LngRtg-st1", 0, "m"), 0),
                    new ResourceMapper(typeof(Resources), nameof(Resources.GaugeDistanceToTarget)));
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // Declares the filtered acceleration and yaw-rate channels, which the graph
                // defaults above refer to by the same names and units.
                yield return new PluginDefinedChannel(new MelmevoChannel("IIHS_FilteredLngAccel", 0, "g"), null, false, false, false, 0, false);
                yield return new PluginDefinedChannel(new MelmevoChannel("IIHS_FilteredYawRate", 0, "deg/s"), null, false, false, false, 0, false);
            }
        }

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // The cast runs at the first MoveNext, not when the property is read. It throws
                // InvalidCastException during enumeration if MySetting is of another type.
                IIHSFCPSettings setting = (IIHSFCPSettings)MySetting;

                // This column is always present. The numbers passed to ResultColumnAttribute are 8
                // here and 20 to 24 for the columns below.
                yield return new TestConfigBasedColumnInfo(
                    "TimeSinceLastRun",
                    ParameterUnitType.Time,
                    new ResultColumnAttribute(8),
                    new ResourceMapper(typeof(Resources), nameof(Resources.TimeSinceLastRunCaption)));

                // The comparison with "AEB" is exact and case-sensitive. Any other mode, including
                // null, yields only the TimeSinceLastRun column.
                if (setting.TestMode == "AEB")
                {
                    yield return new TestConfigBasedColumnInfo(
                        "PreFCPSpeed",
                        ParameterUnitType.Speed,
                        new ResultColumnAttribute(20),
                        new ResourceMapper(typeof(Resources), nameof(Resources.PreFCPSpeedCaption)));

                    yield return new TestConfigBasedColumnInfo(
                        "ImpactSpeed",
                        ParameterUnitType.Speed,
                        new ResultColumnAttribute(21),
                        new ResourceMapper(typeof(Resources), nameof(Resources.ImpactSpeedCaption)));

                    yield return new TestConfigBasedColumnInfo(
                        "SpeedReduction",
                        ParameterUnitType.Speed,
                        new ResultColumnAttribute(22),
                        new ResourceMapper(typeof(Resources), nameof(Resources.SpeedReductionCaption)));

                    yield return new TestConfigBasedColumnInfo(
                        "AEBTTC",
                        ParameterUnitType.Time,
                        new ResultColumnAttribute(23),
                        new ResourceMapper(typeof(Resources), nameof(Resources.AEBTTCCaption)));

                    yield return new TestConfigBasedColumnInfo(
                        "AESTTC",
                        ParameterUnitType.Time,
                        new ResultColumnAttribute(24),
                        new ResourceMapper(typeof(Resources), nameof(Resources.AESTTCCaption)));
                }
            }
        }
    }
}
