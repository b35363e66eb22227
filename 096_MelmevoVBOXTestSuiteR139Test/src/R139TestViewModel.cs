/*
 * Shared R139 brake-test view model, generic over result and line types. It tells the
 * multiple-runs framework what to show: two result categories, dashboard gauges, a computed Decel
 * channel, custom gauge captions, result grid columns and default graph axes. Most members are
 * iterators, so their contents are rebuilt on each enumeration from the current MySetting and grid
 * selection. The gauge key constants link the layouts to the custom gauge definitions and to one
 * result column. The "ReferenceTest" string links the category list to the column choice.
 */
namespace Melmevo.VBOXTestSuite.R139Test
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Windows;
    using Melmevo.Core;
    using static Melmevo.Core.Maths;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;
    // using Melmevo.TestConditions.Interface; (a namespace of another generation: nothing in it is used)
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
    using Melmevo.VBOXTestSuite.PluginBase.Graph;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.WPF.Controls;

    [DataContract]
    public abstract class R139TestViewModel<TestResult, LineResult> : MultipleRunsTestViewModel<TestResult, LineResult>, IR139TestViewModel
        where TestResult : R139TestResult
        where LineResult : R139LineResult
    {
        /// <summary>
        /// Name of the plugin-computed channel; the Y-axis list must use the same name and "g" unit
        /// to refer to it.
        /// </summary>
        internal const string DecelChannelName = "Decel";
        /// <summary>
        /// Gauge keys must match between DefaultGaugeLayouts and PluginSpecificCustomGauges, or a
        /// layout points to no defined gauge.
        /// </summary>
        internal const string fABSGaugeKey = "fABS";
        internal const string fABSUpperGaugeKey = "fABSUpper";
        internal const string fABSLowerGaugeKey = "fABSLower";
        internal const string aBASGaugeKey = "aBAS";
        internal const string aAbsGaugeKey = "aabs";
        internal const string aCaption = "a";
        /// <summary>
        /// Captions use [sub]...[/sub] markup for subscripts.
        /// </summary>
        internal const string fABSCaption = "f[sub]ABS[/sub]";
        internal const string aABSCaption = "a[sub]ABS[/sub]";
        internal const string aBASCaption = "a[sub]BAS[/sub]";
        public SessionChannelInfo XAccelChannel { get; set; }

        public SessionChannelInfo XAccelChannelToUse { get; set; }

        /// <summary>
        /// One entry per run, holding the run number, an X label and that run's ordered decel/force
        /// pairs.
        /// </summary>
        internal List<(string RunNo, string X, List<(double Decel, double Force)> DecelForcePairs)> MafCurveOfIndividualRuns { get; set; }

        /// <summary>
        /// Averaged curves, each holding an X label and decel/force pairs, without a run number.
        /// </summary>
        internal List<(string X, List<(double Decel, double Force)> DecelForcePairs)> AvgMafCurve { get; set; }

        public override Category PluginCategory => Category.BrakeTest;

        public override string Description => Properties.Resources.Description;

        public override bool Beta => true;

        /// <summary>
        /// Offers exactly two categories, and their keys double as resource names. "ReferenceTest"
        /// must match the checks in the column list and in R139CategoryBReportData.
        /// </summary>
        public override IEnumerable<ResultCategory> ResultCategoriesAvailable
        {
            get
                    {
                yield return new ResultCategory("ReferenceTest", new ResourceMapper(typeof(Properties.Resources), "ReferenceTest"));
                yield return new ResultCategory("AssesmentTest", new ResourceMapper(typeof(Properties.Resources), "AssesmentTest"));
                        }
        }

        /// <summary>
        /// Seven gauges on a grid of 0.3 by 0.2 cells. The left column is at x 0.1 and the right at
        /// x 0.6, with rows at y 0.05, 0.3 and 0.55. aBAS sits alone at x 0.35, which centres it,
        /// since 0.35 + 0.15 = 0.5.
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
                    {
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), new Rect(0.1, 0.05, 0.3, 0.2), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Rect(0.6, 0.05, 0.3, 0.2), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(aAbsGaugeKey, new Rect(0.1, 0.3, 0.3, 0.2), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(fABSGaugeKey, new Rect(0.6, 0.3, 0.3, 0.2), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(fABSUpperGaugeKey, new Rect(0.1, 0.55, 0.3, 0.2), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(fABSLowerGaugeKey, new Rect(0.6, 0.55, 0.3, 0.2), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(aBASGaugeKey, new Rect(0.35, 0.75, 0.3, 0.2), DashboardDataMode.DisplayValue);
                        }
            }

        /// <summary>
        /// Declares Decel in "g" as a channel this plugin computes, so GraphDefaultYAxis can list
        /// it like a logged channel.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
                    {
                yield return new PluginDefinedChannel(new MelmevoChannel(DecelChannelName, 0, "g"));
            }
            }

        protected override eTimeAndDstanceSinceMode TimeAndDistanceSinceMode
        {
            get
                        {
                // A hard cast, so MySetting must be an R139Settings. True counts from the last
                // completed or started run; false always counts from the start.
                return ((R139Settings)MySetting).TimeSinceLastCompletedOrStartedRun
                                    ? eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted
                                    : eTimeAndDstanceSinceMode.AlwaysFromBeginning;
            }
        }

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
                    {
                // `as` gives null for any other settings type; the null-conditionals below then
                // leave the units text out instead of throwing.
                var setting = this.MySetting as R139Settings;

                yield return new CustomGaugeInfo(aAbsGaugeKey, new ResourceMapper(aABSCaption), ParameterUnitType.Acceleration, true);
                // When StartOn or setting is null, concatenating null adds nothing, so the caption
                // is just "f[sub]ABS[/sub] (".
                yield return new CustomGaugeInfo(fABSGaugeKey, new ResourceMapper("f[sub]ABS[/sub] (" + setting?.StartOn?.Units), false, true);
                // Caption is assembled from parts: fixed markup, a separator, the localized
                // "upper" text from the PluginBase resources, and the StartOn units.
                yield return new CustomGaugeInfo(fABSUpperGaugeKey, new ResourceMapper(new List<ResourceMapper>
                        {
                            new ResourceMapper(fABSCaption),
                            new ResourceMapper(", "),
                            new ResourceMapper(typeof(VBOXTestSuite.PluginBase.Properties.Resources), "upper"),
                            new ResourceMapper("(" + setting?.StartOn?.Units)
                        }), false, true);
                // Same construction as the upper gauge, but with the localized "lower" text.
                yield return new CustomGaugeInfo(fABSLowerGaugeKey, new ResourceMapper(new List<ResourceMapper>
                        {
                            new ResourceMapper(fABSCaption),
                            new ResourceMapper(", "),
                            new ResourceMapper(typeof(VBOXTestSuite.PluginBase.Properties.Resources), "lower"),
                            new ResourceMapper("(" + setting?.StartOn?.Units)
                        }), false, true);
                yield return new CustomGaugeInfo(aBASGaugeKey, new ResourceMapper(aBASCaption), ParameterUnitType.Acceleration, true);
                        }
            }

        protected override bool DrawChartAndMapOnlyForSelectedSessionAndCategory => true;

        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => OnlineTestRunsCheckingMode.All;

        protected override OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode => OfflineTestRunsCheckingMode.All;

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
                    {
                // Re-evaluated on each enumeration. A null SelectedGridArea or any category other
                // than "ReferenceTest" skips the three reference columns, leaving only pass/fail.
                if (this.SelectedGridArea?.SelectedCategory == "ReferenceTest")
                {
                    // Column positions 4, 5 and 6 put amax, 90% amax and reference aABS together
                    // before pass/fail at 9.
                    yield return new TestConfigBasedColumnInfo("amax", ParameterUnitType.Acceleration, new ResultColumnAttribute(4), new ResourceMapper(
                        new List<ResourceMapper>
                        {
                            new ResourceMapper("a[sub]"),
                                        new ResourceMapper(typeof(VBOXTestSuite.PluginBase.Properties.Resources), "Max"),
                            new ResourceMapper("[/sub]")
                        }));
                    yield return new TestConfigBasedColumnInfo("amax90", ParameterUnitType.Acceleration, new ResultColumnAttribute(5), new ResourceMapper(
                        new List<ResourceMapper>
                        {
                            new ResourceMapper("90% a[sub]"),
                                        new ResourceMapper(typeof(VBOXTestSuite.PluginBase.Properties.Resources), "Max"),
                            new ResourceMapper("[/sub]")
                        }));
                    // Reuses the aabs gauge key as the column key, so the column and the gauge
                    // share one name.
                    yield return new TestConfigBasedColumnInfo(aAbsGaugeKey, ParameterUnitType.Acceleration, new ResultColumnAttribute(6), new ResourceMapper("Ref-a[sub]ABS[/sub]"));
                }

                // Added for every category, including when nothing is selected.
                yield return new TestConfigBasedColumnInfo("passfail", ParameterUnitType.None, new ResultColumnAttribute(9), new ResourceMapper(typeof(VBOXTestSuite.PluginBase.Properties.Resources), "PassFail"), true);
            }
            }

        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                // Axes come in this order: speed, Decel, then only the configured optional
                // channels.
                yield return new DefaultYAxisChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
                // Unlike the gauge code, setting is dereferenced without a null check below, so
                // this part needs MySetting to be an R139Settings.
                var setting = this.MySetting as R139Settings;
                yield return new DefaultYAxisChannel(new MelmevoChannel(DecelChannelName, 0, "g"));
                // `!` lifts over bool?, so a null StartOn gives null and `?? false` skips it. For
                // example, a non-empty StartOn gives IsEmpty false, then true, and the channel is
                // added.
                if (!setting.StartOn?.IsEmpty ?? false)
                {
                    yield return new DefaultYAxisChannel(setting.StartOn.Channel);
                }

                // Same null-or-empty test for the pedal stroke channel and, below, for both brake
                // pressure channels.
                if (!setting.PedalStrokeChannel?.IsEmpty ?? false)
                {
                    yield return new DefaultYAxisChannel(setting.PedalStrokeChannel.Channel);
                }

                if (!setting.BrakePressureChannel1?.IsEmpty ?? false)
                {
                    yield return new DefaultYAxisChannel(setting.BrakePressureChannel1.Channel);
                }

                if (!setting.BrakePressureChannel2?.IsEmpty ?? false)
                {
                    yield return new DefaultYAxisChannel(setting.BrakePressureChannel2.Channel);
                }
            }
        }
    }
}
