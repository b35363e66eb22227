/*
 * View model for the lane keep test. It supplies the title, description and category, two numeric
 * gauges for time and speed, and the seven configuration-based columns of the test result, ordered
 * by their ResultColumn indexes. The result and line-result types come from the generic base
 * arguments. The attributes tag the class with product "BXT" and the R79 plugin group.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using static Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.MultipleRunsTestSessionData;
using Melmevo.VBOXTestSuite.R79Test.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BXT", GroupIdentifier = PluginGroups.R79)]
    public class R79LaneKeepTestViewModel : R79TestViewModelBase<R79LaneKeepTestResult, R79LaneKeepLineResult>
    {
        /// <summary>
        /// Serves as both the column key and the resource key for the minimum lateral acceleration
        /// column.
        /// </summary>
        public const string MinimumLateralAccelerationColumnKey = "Column_MinimumLateralAcceleration";
        public const string CurveStartedLineKey = "CurveStartedLineCrossed";

        public override string Title => Resources.Plugin_Title_LaneKeep;

        public override string Description => Resources.Plugin_Description_LaneKeep;

        public override Category PluginCategory => Category.PerformanceTests;
        
        protected internal override bool LaneCrossNotApplicableWhenNoDimensions => true;

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Both gauges share y = 0.3, so they sit side by side, with time to the left of
                // speed.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0d, VBoxChannel.Time), new Point(0.1, 0.3), DashboardDataMode.Numeric);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0d, VBoxChannel.Speed), new Point(0.6, 0.3), DashboardDataMode.Numeric);
            }
        }

        /// <summary>
        /// Each column pairs a key, a unit type and a ResultColumn index from 1 to 7. The same key
        /// is passed to ResourceMapper to look up the column caption.
        /// </summary>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                yield return new TestConfigBasedColumnInfo(RunDurationColumnKey, ParameterUnitType.Time, new ResultColumnAttribute(1, null, false), 
                    new ResourceMapper(typeof(Resources), RunDurationColumnKey));
                yield return new TestConfigBasedColumnInfo(MinimumSpeedColumnKey, ParameterUnitType.Speed, new ResultColumnAttribute(2, null, false), 
                    new ResourceMapper(typeof(Resources), MinimumSpeedColumnKey));
                yield return new TestConfigBasedColumnInfo(MaximumSpeedColumnKey, ParameterUnitType.Speed, new ResultColumnAttribute(3, null, false), 
                    new ResourceMapper(typeof(Resources), MaximumSpeedColumnKey));
                yield return new TestConfigBasedColumnInfo(MinimumLateralAccelerationColumnKey, ParameterUnitType.Acceleration, new ResultColumnAttribute(4, null, false),
                    new ResourceMapper(typeof(Resources), MinimumLateralAccelerationColumnKey));
                yield return new TestConfigBasedColumnInfo(MaximumLateralAccelerationColumnKey, ParameterUnitType.Acceleration, new ResultColumnAttribute(5, null, false),
                    new ResourceMapper(typeof(Resources), MaximumLateralAccelerationColumnKey));
                // Jerk has the Unknown unit type, so its unit text "m/s³" is given directly in the
                // ResultColumn attribute.
                yield return new TestConfigBasedColumnInfo(LateralJerkColumnKey, ParameterUnitType.Unknown, new ResultColumnAttribute(6, "m/s³", false),
                    new ResourceMapper(typeof(Resources), LateralJerkColumnKey));
                yield return new TestConfigBasedColumnInfo(LaneCrossColumnKey, ParameterUnitType.Unknown, new ResultColumnAttribute(7, null, false), 
                    new ResourceMapper(typeof(Resources), LaneCrossColumnKey));
            }
        }
    }
}
