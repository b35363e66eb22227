/*
 * Supplies the multiple-runs test framework with this coastdown test's metadata, result
 * categories, computed channels, gauges and dynamic result-grid columns, all derived from the
 * CoastdownGTR15Settings held in MySetting. Each configured speed range drives a result category
 * keyed by its CategoryID, a runs-count gauge keyed by its Id and, for the category selected in
 * the grid, one elapsed-time column per speed break. The column getter asks every range to build
 * its speed breaks before reading them, so break lists are filled here on demand. Most getters are
 * iterators, so they read the settings again each time a caller enumerates them.
 */
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAL")]
    public class CoastdownGTR15TestViewModel : MultipleRunsTestViewModel<CoastdownGTR15TestResult, CoastdownGTR15LineResult>
    {
        #region Constant

        /// <summary>
        /// These keys are the identifiers shared by CustomGaugeInfo and DefaultGaugeLayout;
        /// SpeedQualityGaugeKey and ForceJudgementGaugeKey are also passed as resource names for
        /// captions, so renaming them changes the caption lookup as well.
        /// </summary>
        internal const string RangeGaugeKey = "Range";
        internal const string AccuracyGaugeKey = "Accuracy";
        internal const string SpeedQualityGaugeKey = "SpeedQuality";
        internal const string ForceDiffValueGaugeKey = "ForceDiffValue";
        internal const string ForceDiffPercentageGaugeKey = "ForceDiffPercentage";
        internal const string ForceJudgementGaugeKey = "ForceJudgement";
        /// <summary>
        /// Joined with a speed range Id to give one gauge key per range, for example "Run-"
        /// followed by that range's Guid string.
        /// </summary>
        internal const string RunsInRangeKeyPrefix = "Run-";
        /// <summary>
        /// These channel names are registered as plugin-computed channels in
        /// ChannelsComputedByPlugin.
        /// </summary>
        internal const string LongAccChannelUsedName = "LongAccChannelUsed";
        internal const string DirectionDeviationChannelName = "DirectionDeviation";
        internal const string DirectionDeviationFromFirstRunChannelName = "DirectionDifferenceFromFirstRun";
        internal const string TriggerChannelUsedForTest = "TriggerChannelOnOff";

        internal const double AngleDeviationToleranceInDegree = 15;

        #endregion Constant

        #region Internal Properties

        internal CoastdownGTR15TestResult LastRunInitiated { get; set; }

        internal CoastdownGTR15TestResult LastRunCompleted { get; set; }

        internal string PreviousCategoryInGauge { get; set; }

        internal int SampleRangeLengthForSpeedQuality { get; set; }

        internal Dictionary<string, List<ITestSetup>> TestSetups { get; set; }

        internal List<double> SpeedsInTimeRange { get; set; }

        internal double? TestStartedHeading { get; set; }

        internal double? InitialTestHeading { get; set; }

        internal MelmevoChannel LongAccelChannel { get; set; }

        internal ChannelsRecord PrevRecord { get; set; }

        #endregion Internal Properties

        #region PluginViewModelBase Properties

        public override string Description => Properties.Resources.Description;

        public override PluginViewModelBase.Category PluginCategory => Category.CoastDown;

        public override string Title => Properties.Resources.Title;

        public override int? PluginOrder => 1;

        protected override OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode => OfflineTestRunsCheckingMode.None;

        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get
            {
                // A null MySetting or a null SpeedRanges list yields no categories; otherwise
                // there is one category per range, in list order, keyed by CategoryID.
                var settings = (CoastdownGTR15Settings)MySetting;

                if (settings?.SpeedRanges != null)
                {
                    foreach (var speedRange in settings.SpeedRanges)
                    {
                        // The overlap flag is computed by the settings object for each range and
                        // passed through unchanged.
                        var hasOverlapRegion = settings.HasOverlapRegionAfterSpeedRangeIndex(speedRange);

                        yield return new ResultCategory(speedRange.CategoryID, new ResourceMapper(speedRange.CategoryDisplay), hasOverlapRegion);
                    }
                }
            }
        }

        protected override double ResultCategoryTabButtonWidth => 160;

        protected override bool ReportOnAllSessions => true;

        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => OnlineTestRunsCheckingMode.AllValid;

        public override eMeanCalculationMethod RunPairAverageMethodMethodForStatisticalAccuracy
        {
            get
            {
                // Falls back to Arithmetic only when MySetting is not a CoastdownGTR15Settings,
                // including when it is null; otherwise the stored string must exactly match an
                // eMeanCalculationMethod member name, because Enum.Parse throws on null or unknown
                // text.
                if (MySetting is CoastdownGTR15Settings customSetting)
                {
                    return (eMeanCalculationMethod)Enum.Parse(typeof(eMeanCalculationMethod), customSetting.MeanCalculationMethod);
                }

                return eMeanCalculationMethod.Arithmetic;
            }
        }

        public override eMeanCalculationMethod FinalAverageMethodMethodForStatisticalAccuracy
        {
            get
            {
                // Same parsing rule as the run-pair method above, applied to FinalAvgMethod.
                if (MySetting is CoastdownGTR15Settings customSetting)
                {
                    return (eMeanCalculationMethod)Enum.Parse(typeof(eMeanCalculationMethod), customSetting.FinalAvgMethod);
                }

                return eMeanCalculationMethod.Arithmetic;
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // The same channel name is registered twice, once without a smoothing level and
                // once with DecelChannelSmoothLevel; reading that level casts MySetting without a
                // null check, so enumerating this requires MySetting to be set.
                yield return new PluginDefinedChannel(new MelmevoChannel(LongAccChannelUsedName, 0, "g"), null);
                yield return new PluginDefinedChannel(new MelmevoChannel(LongAccChannelUsedName, 0, "g"), ((CoastdownGTR15Settings)MySetting).DecelChannelSmoothLevel);
                // The last three channels pass resultAggregatationToggelable as true, unlike the
                // two acceleration entries.
                yield return new PluginDefinedChannel(new MelmevoChannel(DirectionDeviationChannelName, 0, "degrees"), resultAggregatationToggelable: true);
                yield return new PluginDefinedChannel(new MelmevoChannel(DirectionDeviationFromFirstRunChannelName, 0, "degrees"), resultAggregatationToggelable: true);

                yield return new PluginDefinedChannel(new MelmevoChannel(TriggerChannelUsedForTest, 0), resultAggregatationToggelable: true);
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // The four points lay the gauges out in two columns (x 0.1 and 0.6) and two rows
                // (y 0.1 and 0.6): two channel gauges above, the Range and Accuracy custom gauges
                // below.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.InternalA2D_3), new Point(0.1, 0.1));
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), new Point(0.6, 0.1));
                yield return new DefaultGaugeLayout(RangeGaugeKey, new Point(0.1, 0.6));
                yield return new DefaultGaugeLayout(AccuracyGaugeKey, new Point(0.6, 0.6));
            }
        }

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                yield return new CustomGaugeInfo(RangeGaugeKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.RangeGuageCaption)));
                yield return new CustomGaugeInfo(AccuracyGaugeKey, new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.AccuracyGuageCaption)), false) { HasAggregateMinMax = true };
                yield return new CustomGaugeInfo(SpeedQualityGaugeKey, new ResourceMapper(typeof(Properties.Resources), SpeedQualityGaugeKey));

                // This caption and the next are composed from several ResourceMapper parts: the
                // localised ForceDiff text followed by a literal unit suffix, " (N)" or " (%)".
                yield return new CustomGaugeInfo(ForceDiffValueGaugeKey, new ResourceMapper(new List<ResourceMapper>() { new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.ForceDiff)), new ResourceMapper(" (N)") }), false) { HasAggregateMinMax = true };
                yield return new CustomGaugeInfo(ForceDiffPercentageGaugeKey, new ResourceMapper(new List<ResourceMapper>() { new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.ForceDiff)), new ResourceMapper(" (%)") }), false) { HasAggregateMinMax = true };

                yield return new CustomGaugeInfo(ForceJudgementGaugeKey, new ResourceMapper(typeof(Properties.Resources), ForceJudgementGaugeKey), false) { HasAggregateMinMax = true };

                // Adds one runs-count gauge per configured range; its caption formats
                // RunsCountInRangeGaugeTitle with the range's CategoryDisplay, and its key uses
                // the range Id rather than CategoryID, so it does not change when the speeds are
                // edited.
                if (MySetting != null && ((CoastdownGTR15Settings)MySetting).SpeedRanges != null)
                {
                    foreach (var speedRange in ((CoastdownGTR15Settings)MySetting).SpeedRanges)
                    {
                        yield return new CustomGaugeInfo(
                           $"{RunsInRangeKeyPrefix}{speedRange.Id}",
                           new ResourceMapper(
                            typeof(Properties.Resources),
                            nameof(Properties.Resources.RunsCountInRangeGaugeTitle),
                            speedRange.CategoryDisplay), true, false
                            );
                    }
                }
            }
        }

        public override bool HasTxtExport => false;

        protected override bool HasAccuracyAggregateRow => true;

        #endregion PluginViewModelBase Properties

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                var settings = (CoastdownGTR15Settings)MySetting;

                // Fixed columns are ordered by the double OrderUsedToSort; startOrder is the
                // largest order among non-config columns that sort before Notes, and the dynamic
                // columns are slotted in after it.
                var noteColumn = GridColumns.FirstOrDefault(c => c.PropertyName == "Notes");

                var startOrder = GridColumns.Where(c => c.OrderUsedToSort < noteColumn.OrderUsedToSort
                                               && !c.TestConfigBasedColumn).Max(d => d.OrderUsedToSort);

                double columnOrderIndex = 0.01; // used to control display order.

                // Seeded one step past startOrder so that EndTime still gets a defined order when
                // no range is selected.
                var maxOrderStart = startOrder + columnOrderIndex;

                for (int i = 0; i < (settings.SpeedRanges?.Count ?? 0); i++)
                {
                    var speedRange = settings.SpeedRanges[i];

                    // Breaks are built for every range, not only the selected one, and in list
                    // order, so each range's reuse lookup can find breaks already built by earlier
                    // ranges; BuildSpeedBreaks skips the work when its list is current.
                    speedRange.BuildSpeedBreaks(settings.BreakDownIntervalInBaseUnit, allSpeedRanges: settings.SpeedRanges);

                    // Only the selected category gets break columns; with no selected grid area
                    // none are produced, but EndTime and the later columns still are.
                    if (SelectedGridArea != null && speedRange.CategoryID == SelectedGridArea.SelectedCategory)
                    {
                        // Example: startOrder 5 and three breaks give orders 5.01, 5.02 and 5.03,
                        // leaving orderStart and then maxOrderStart at 5.04.
                        var orderStart = startOrder + columnOrderIndex;

                        foreach (var speedBreak in speedRange.SpeedBreaks)
                        {
                            // The property name is the break Id, so a break shared between ranges
                            // maps to the same result column.
                            yield return new TestConfigBasedColumnInfo(
                                propertyName: speedBreak.Id,
                                unitType: ParameterUnitType.Time,
                                resultColumn: new ResultColumnAttribute(orderStart),
                                description: new ResourceMapper(speedBreak.Caption)) { ElapsedTimeValue = true };

                            orderStart += columnOrderIndex;
                        }

                        maxOrderStart = Math.Max(maxOrderStart, orderStart);
                    }
                }

                // maxOrderStart += 1 increments before the value is used, so after the example
                // above EndTime sorts at 6.04, speed quality at 7.04, and each later column one
                // higher.
                yield return new TestConfigBasedColumnInfo(
                    "EndTime",
                    ParameterUnitType.Time,
                    new ResultColumnAttribute(maxOrderStart += 1),
                    new ResourceMapper(new List<ResourceMapper>()
                    {
                        new ResourceMapper(typeof(PluginBase.Properties.Resources), "EndTime"),
                        new ResourceMapper(" ("),
                        new ResourceMapper(typeof(Properties.Resources), nameof(Properties.Resources.ReferenceInColumnName)),
                        new ResourceMapper(")")
                    }));

                // Emitted only when the speed quality check is enabled in settings; when it is
                // off, the pass-condition columns take the orders one lower.
                if (settings.SpeedQualityCheck)
                {
                    yield return new TestConfigBasedColumnInfo(
                        SpeedQualityGaugeKey,
                        ParameterUnitType.Time,
                        new ResultColumnAttribute(maxOrderStart += 1),
                        new ResourceMapper(typeof(Properties.Resources), SpeedQualityGaugeKey));
                }

                // Each pass condition adds two columns on its channel, a Minimum aggregate then a
                // Maximum aggregate, one order step apart.
                if (settings.PassConditions != null && settings.PassConditions.Any())
                {
                    foreach (var passCondition in settings.PassConditions)
                    {
                        yield return new TestConfigBasedColumnInfo(
                            passCondition.Channel,
                            new ResultColumnAttribute(maxOrderStart += 1),
                            PluginBase.MultipleRunsTest.eAggregateMode.Minimum);

                        yield return new TestConfigBasedColumnInfo(
                            passCondition.Channel,
                            new ResultColumnAttribute(maxOrderStart += 1),
                            PluginBase.MultipleRunsTest.eAggregateMode.Maximum);
                    }
                }
            }
        }
    }
}
