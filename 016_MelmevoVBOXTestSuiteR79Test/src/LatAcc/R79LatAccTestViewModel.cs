/*
 * Plugin view model for the lateral-acceleration test, grouped under R79 for product "BXU". It
 * supplies the title, description and category. It declares five dynamic result columns in
 * positions 2 to 6, after RunDuration in column 1. Their keys are the names that
 * R79LatAccTestResult.GetLateBindingPropertyValue uses to return values. It also places three
 * default dashboard gauges showing speed, satellite count and time.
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
using Melmevo.VBOXTestSuite.R79Test.Properties;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.R79Test.LatAcc
{
    [DataContract]
    [PluginViewModel(GroupIdentifier = PluginGroups.R79, ProductIdentifier = "BXU")]
    public class R79LatAccTestViewModel : R79TestViewModelBase<R79LatAccTestResult, R79LatAccLineResult>
    {
        #region Constants
        /// <summary>
        /// This string equals nameof(Resources.Column_LateralAcceleration), the key the result
        /// class matches to return the maximum lateral acceleration.
        /// </summary>
        public const string LateralAccelerationColumnKey = "Column_LateralAcceleration";
        #endregion

        #region Public Properties

        public override string Title => Resources.Plugin_Title_LatAcc;

        public override string Description => Resources.Plugin_Description_LatAcc;

        public override Category PluginCategory => Category.PerformanceTests;

        #endregion

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // Each column pairs a lookup key with a unit type, a column position and a
                // resource mapper for its heading.
                yield return new TestConfigBasedColumnInfo(
                    MinimumSpeedColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(2, null),
                    new ResourceMapper(typeof(Resources), MinimumSpeedColumnKey));

                yield return new TestConfigBasedColumnInfo(
                    MaximumSpeedColumnKey,
                    ParameterUnitType.Speed,
                    new ResultColumnAttribute(3, null),
                    new ResourceMapper(typeof(Resources), MaximumSpeedColumnKey));

                // Values are looked up with LateralAccelerationColumnKey, but the heading text
                // comes from the MaximumLateralAccelerationColumnKey resource.
                yield return new TestConfigBasedColumnInfo(
                    LateralAccelerationColumnKey,
                    ParameterUnitType.Acceleration,
                    new ResultColumnAttribute(4, null),
                    new ResourceMapper(typeof(Resources), MaximumLateralAccelerationColumnKey));

                // Jerk has no unit type here, so the literal unit text "m/s³" is given in the
                // column attribute.
                yield return new TestConfigBasedColumnInfo(
                    LateralJerkColumnKey,
                    ParameterUnitType.Unknown,
                    new ResultColumnAttribute(5, "m/s³"),
                    new ResourceMapper(typeof(Resources), LateralJerkColumnKey));

                // Lane cross shows the Yes or No caption string, so it has neither a unit type nor
                // unit text.
                yield return new TestConfigBasedColumnInfo(
                    LaneCrossColumnKey,
                    ParameterUnitType.Unknown,
                    new ResultColumnAttribute(6, null),
                    new ResourceMapper(typeof(Resources), LaneCrossColumnKey));
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Each gauge reads its channel through a MelmevoChannel built with an empty name
                // and 0, and shows the plain value at the given point.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.05, 0.1),
                    DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Satellites), new Point(0.35, 0.3),
                    DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), new Point(0.7, 0.3),
                    DashboardDataMode.DisplayValue);
            }
        }
    }
}
