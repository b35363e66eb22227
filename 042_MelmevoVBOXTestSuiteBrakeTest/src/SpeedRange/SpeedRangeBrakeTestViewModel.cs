/*
 * Plugin view model for the speed-range brake test, registered under product "BAG" in the brake
 * test group at plugin order 2. It takes its title and description from resources, turns on the
 * accuracy aggregate row, and picks the time-and-distance-since mode from the settings. The
 * default dashboard lays out four gauges in a two-by-two grid: live speed, time since test end,
 * distance since test start and distance since test end.
 */
using Melmevo.Core;
using Melmevo.DataSource;

using Properties = Melmevo.VBOXTestSuite.BrakeTest.Properties;

using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Events;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    [PluginViewModel(ProductIdentifier = "BAG", GroupIdentifier = PluginGroups.BrakeTest)]
    [DataContract]
    public class SpeedRangeBrakeTestViewModel : BrakeTestBase<SpeedRangeTestResult, SpeedRangeLineResult>
    {
        public SpeedRangeBrakeTestViewModel() { }

        protected override bool PinnedByDefault => true;

        public override int? PluginOrder => 2;

        public override string Title => Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.SpeedRangeBrakeTestTitle;

        public override string Description => Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.SpeedRangeBrakeTestDescription;

        public override PluginViewModelBase.Category PluginCategory => Category.BrakeTest;

        protected override bool HasAccuracyAggregateRow => true;

        protected override bool PluginRequiresMainSoftwareRegistration => false;

        /// <summary>
        /// Uses SinceLastCompletedOrStarted only when TimeSinceLastCompletedOrStartedRun is on,
        /// otherwise None. MySetting must be a SpeedRangeBrakeTestSettings.
        /// </summary>
        protected override eTimeAndDstanceSinceMode TimeAndDistanceSinceMode => !((SpeedRangeBrakeTestSettings)this.MySetting).TimeSinceLastCompletedOrStartedRun ? eTimeAndDstanceSinceMode.None : eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted;

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Each Rect is x, y, width, height. The left column sits at x 0.03 and the right
                // at 0.53, with rows at y 0.1 and 0.6, and every gauge is 0.35 wide and 0.4 high.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Rect(0.03, 0.1, 0.35, 0.4), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("TimeSinceTestEnd", new Rect(0.53, 0.1, 0.35, 0.4), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("DistSinceTestStart", new Rect(0.03, 0.6, 0.35, 0.4), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("DistSinceTestEnd", new Rect(0.53, 0.6, 0.35, 0.4), DashboardDataMode.DisplayValue);
            }
        }
    }
}
