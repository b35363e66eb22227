/*
 * Defines the multiple-run coast-down test plugin and what it offers the host: the result
 * categories, the channels the plugin computes itself, the dashboard gauges and their default
 * layout, and the result-grid columns that depend on the test settings. Most members read the
 * current test settings by casting MySetting to the coast-down settings type, so the speed ranges
 * configured there drive the categories, the per-range run-count gauges and the speed-break
 * columns. The enumerable members use yield, so they are rebuilt from the current settings and
 * grid selection each time they are enumerated. The internal properties and constants hold keys
 * and run state shared with other code in the plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Resources;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAT")]
    public class CoastDownABNT_NBRTestViewModel : MultipleRunsTestViewModel<CoastDownABNT_NBRTestResult,
            CoastDownABNT_NBRLineResult>
    {
        /// <summary>
        /// Gauge and column keys. Other members look these up by string, so renaming a value
        /// changes which gauge or column matches.
        /// </summary>
        internal const string F0CoefcientGaugeKey = "F0";
        internal const string F2CoefcientGaugeKey = "F2";

        /// <summary>
        /// Prefix joined to each speed range Id to form that range's run-count gauge key, for
        /// example "Run-" plus Id 2 gives "Run-2".
        /// </summary>
        internal const string RunsInRangeKeyPrefix = "Run-";

        internal const string RangeGaugeKey = "Range";
        internal const string SpeedQualityGaugeKey = "SpeedQuality";

        internal const string DirectionDeviationChannelName = "DirectionDeviation";
        internal const string DirectionDeviationFromFirstRunChannelName = "DirectionDifferenceFromFirstRun";
        /// <summary>
        /// Allowed heading deviation, in degrees. The deviation channels declared below are
        /// reported in the same unit.
        /// </summary>
        internal const double AngleDeviationToleranceInDegree = 15;

        internal const string LongAccChannelUsedName = "LongAccChannelUsed";

        private CoastDownABNT_NBRTestResult lastRunInitiated;
        private CoastDownABNT_NBRTestResult lastRunCompleted;
        private Dictionary<string, List<ITestSetup>> testSetups;

        internal CoastDownABNT_NBRTestResult LastRunInitiated { get; set; }

        internal CoastDownABNT_NBRTestResult LastRunCompleted { get; set; }

        internal Dictionary<string, List<ITestSetup>> TestSetups { get; set; }


        internal List<double> SpeedsInTimeRange { get; set; }

        internal Dictionary<string, double> LatestF0s { get; set; }

        internal Dictionary<string, double> LatestF2s { get; set; }

        internal double? TestStartedHeading { get; set; }

        internal double? InitialTestHeading { get; set; }

        internal MelmevoChannel LongAccelChannel { get; set; }
        internal const string TriggerChannelUsedForTest = "TriggerChannelOnOff";
        /// <summary>
        /// 0.1. DefaultGaugeLayouts also uses this value as the vertical position of the top row of
        /// gauges.
        /// </summary>
        internal const double MaximumAllowedCoEfficient = 0.1;

        internal ChannelsRecord PrevRecord { get; set; }

        internal int SampleRangeLengthForSpeedQuality { get; set; }

        internal string PreviousCategoryInGauge { get; set; }

        public override string Description
        {
            get { return Resources.Description; }
        }

        public override Category PluginCategory
        {
            get { return Category.CoastDown; }
        }

        public override string Title
        {
            get { return Resources.Title; }
        }

        public override int? PluginOrder => 3;

        protected override OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode
        {
            get { return OfflineTestRunsCheckingMode.AllValid; }
        }

        protected override double ResultCategoryTabButtonWidth
        {
            get { return 160; }
        }

        /// <summary>
        /// Produces one category per configured speed range, in settings order. It yields nothing
        /// when the settings or their speed range list are null.
        /// </summary>
        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get
            {
                var testSettings = (CoastDownABNT_NBRSettings)MySetting;
                if (testSettings?.SpeedRanges != null)
                {
                    foreach (var speedRange in testSettings.SpeedRanges)
                    {
                        yield return new ResultCategory(speedRange.CategoryID,
                            new ResourceMapper(speedRange.CategoryDisplay));
                    }
                }
            }
        }

        protected override bool ReportOnAllSessions => true;

        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode
        {
            get { return OnlineTestRunsCheckingMode.AllValid; }
        }

        /// <summary>
        /// Declares five computed channels. LongAccChannelUsedName appears twice, first without
        /// smoothing and then with the settings' DecelChannelSmoothLevel. The trigger channel and
        /// both direction channels are marked so their result aggregation can be toggled.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                yield return new PluginDefinedChannel(new MelmevoChannel(LongAccChannelUsedName, 0, "g"));
                yield return new PluginDefinedChannel(new MelmevoChannel(LongAccChannelUsedName, 0, "g"),
                    ((CoastDownABNT_NBRSettings)MySetting).DecelChannelSmoothLevel);
                yield return new PluginDefinedChannel(new MelmevoChannel(TriggerChannelUsedForTest, 0, string.Empty),
                    resultAggregatationToggelable: true);
                yield return new PluginDefinedChannel(
                    new MelmevoChannel(DirectionDeviationChannelName, 0, "degrees"),
                    resultAggregatationToggelable: true);
                yield return new PluginDefinedChannel(
                    new MelmevoChannel(DirectionDeviationFromFirstRunChannelName, 0, "degrees"),
                    resultAggregatationToggelable: true);


            }
        }

        public override bool HasTxtExport => false;

        /// <summary>
        /// Places six gauges in two rows. The x positions are 0.075, 0.375 and 0.675 in both rows,
        /// and the y position is 0.1 for the top row of VBOX acceleration, deceleration and
        /// coasting-quality channels and 0.6 for the bottom row of the Range, F0 and F2 custom
        /// gauges.
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                yield return new DefaultGaugeLayout(
                    new MelmevoChannel(string.Empty, 0,
                        VBoxChannel2.CalcAcceleration),
                    new System.Windows.Point(0.075, MaximumAllowedCoEfficient), 
                    DashboardDataMode.DisplayValue);

                yield return new DefaultGaugeLayout(
                    new MelmevoChannel(string.Empty, 0,
                        VBoxChannel2.Decel),
                    new System.Windows.Point(0.375, MaximumAllowedCoEfficient), 
                    DashboardDataMode.DisplayValue);

                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel2.CoastingQuality_m_s_100m),
                    new System.Windows.Point(0.675, MaximumAllowedCoEfficient),
                    DashboardDataMode.DisplayValue);

                yield return new DefaultGaugeLayout(RangeGaugeKey,
                    new System.Windows.Point(0.075, 0.6), 
                    DashboardDataMode.DisplayValue);

                yield return new DefaultGaugeLayout(F0CoefcientGaugeKey, new System.Windows.Point(0.375, 0.6), 
                    DashboardDataMode.DisplayValue);

                yield return new DefaultGaugeLayout(F2CoefcientGaugeKey,
                    new System.Windows.Point(0.675, 0.6),
                    DashboardDataMode.DisplayValue);
            }
        }

        /// <summary>
        /// Always yields the four fixed custom gauges first. It then adds one run-count gauge per
        /// speed range, captioned with that range's display text, but only when settings and ranges
        /// exist.
        /// </summary>
        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                yield return new CustomGaugeInfo(RangeGaugeKey,
                    new ResourceMapper(typeof(Resources), "RangeGuageCaption"));

                yield return new CustomGaugeInfo(F0CoefcientGaugeKey,
                    new ResourceMapper(typeof(Resources), "F0GaugeCaption"), false, true);

                yield return new CustomGaugeInfo(F2CoefcientGaugeKey,
                    new ResourceMapper(typeof(Resources), "F2GaugeCaption"), false, true);

                yield return new CustomGaugeInfo(SpeedQualityGaugeKey,
                    new ResourceMapper(typeof(Resources), SpeedQualityGaugeKey));


                if (MySetting != null && ((CoastDownABNT_NBRSettings)MySetting).SpeedRanges != null)
                {
                    foreach (var speedRange in ((CoastDownABNT_NBRSettings)MySetting).SpeedRanges)
                    {
                        yield return new CustomGaugeInfo(RunsInRangeKeyPrefix + speedRange.Id,
                            new ResourceMapper(typeof(Resources), "RunsCountInRangeGaugeTitle",
                                speedRange.CategoryDisplay), true);
                    }
                }
            }
        }

        /// <summary>
        /// Fits the dynamic columns just after the last non-config column that sorts before Notes.
        /// Example: if that column's order is 5 and the selected range has three breaks, the break
        /// columns get 5.01, 5.02 and 5.03 and maxOrderStart ends at 5.04. The speed-quality column
        /// then takes 5.04, and each pass condition adds a minimum column and a maximum column at
        /// 6.04 and 7.04, then 8.04 and 9.04, and so on.
        /// </summary>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                var settings = (CoastDownABNT_NBRSettings)MySetting;
                var noteColumn = this.GridColumns.FirstOrDefault(c => c.PropertyName == "Notes");
                // Requires a grid column whose PropertyName is Notes and at least one non-config
                // column ordered before it, because Max throws on an empty sequence.
                var startOrder = this.GridColumns
                    .Where(c => c.OrderUsedToSort < noteColumn.OrderUsedToSort && !c.TestConfigBasedColumn).Max(d => d.OrderUsedToSort);
                var step = 0.01;
                var maxOrderStart = startOrder + step;
                for (var i = 0; i < (settings.SpeedRanges?.Count ?? 0); i++)
                {
                    var speedRange = settings.SpeedRanges[i];
                    // Speed breaks are rebuilt for every range, selected or not, before the
                    // category check. Each call also receives the full range list.
                    speedRange.BuildSpeedBreaks(settings.BreakDownIntervalInBaseUnit, settings.SpeedRanges);

                    // Only the range matching the grid's selected category contributes time
                    // columns, so switching the selected category changes the column set.
                    if (SelectedGridArea != null && speedRange.CategoryID == SelectedGridArea.SelectedCategory)
                    {
                        var orderStart = startOrder + step;
                        foreach (var speedBreak in speedRange.SpeedBreaks)
                        {
                            yield return new TestConfigBasedColumnInfo(speedBreak.Id,
                                ParameterUnitType.Time,
                                new ResultColumnAttribute(orderStart),
                                new ResourceMapper(speedBreak.Caption)) { GreyOutIfTestConditionNotMet = true };
                            orderStart += step;
                        }

                        // Records the order just past the last break column, so the columns added
                        // later sort after the breaks.
                        maxOrderStart = Math.Max(maxOrderStart, orderStart);
                    }
                }

                if (settings.SpeedQualityCheck)
                {
                    yield return new TestConfigBasedColumnInfo(SpeedQualityGaugeKey, ParameterUnitType.Speed,
                        new ResultColumnAttribute(maxOrderStart), new ResourceMapper(typeof(Resources), SpeedQualityGaugeKey));
                }

                if (settings.PassConditions != null && settings.PassConditions.Any())
                {
                    foreach (var passCondition in settings.PassConditions)
                    {
                        yield return new TestConfigBasedColumnInfo(passCondition.Channel,
                            new ResultColumnAttribute(++maxOrderStart),
                            mode: eAggregateMode.Minimum);
                        yield return new TestConfigBasedColumnInfo(passCondition.Channel,
                            new ResultColumnAttribute(++maxOrderStart),
                            mode: eAggregateMode.Maximum);
                    }
                }

            }
        }
    }
}
