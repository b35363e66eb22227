/*
 * Plugs the acceleration test into the multiple-runs test framework, typing run results as
 * AccelTestResult and per-line results as AccelLineTestResult, tagged "BAB" like the view. It
 * gives the framework a localised title and description and the performance tests category. It
 * also sets framework options: pinned by default, reporting on all sessions, and not needing
 * main-software registration. Its gauges read the AccelSettings held in MySetting and add a
 * distance countdown only for tests that end at a distance.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    [DataContract(), PluginViewModel(ProductIdentifier = "BAB")]
    public class AccelerationTestViewModel : MultipleRunsTestViewModel<AccelTestResult, AccelLineTestResult>
    {
        #region fields
        private static SpeedUnitConverter speedConverter = new SpeedUnitConverter();
        private static DistanceUnitConverter distanceConverter = new DistanceUnitConverter();

        [DataMember]
        internal TestConditionType endConditionType;
        [DataMember]
        internal double endDistance;
        [DataMember]
        internal double endSpeed;
        [DataMember]
        internal double startSpeed;
        [DataMember]
        internal bool oneFtRollOut = false;
        #endregion fields

        public override string Description
        {
            get
            {
                return Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources.AccelTestDesc;
            }
        }

        public string Message
        {
            get { return Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources.AccelerationTest; }
        }

        public override PluginViewModelBase.Category PluginCategory
        {
            get
            {
                return PluginViewModelBase.Category.PerformanceTests;
            }
        }
        public override string Title
        {
            get
            {
                return Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources.AccelerationTest;
            }
        }

        protected override IEnumerable<CountDownGaugeInfo> PluginSpecificCountDownOnRunGauges
        {
            get
            {
                // MySetting must hold an AccelSettings here or the cast throws. A Distance end
                // yields one countdown on the distance channel towards EndDistance, labelled with
                // the DistanceToTestEnd resource; other end conditions yield no gauge.
                if (((AccelSettings)MySetting).EndConditionType == TestConditionType.Distance)
                    yield return new CountDownGaugeInfo(new CountDownChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance),
                        ((AccelSettings)MySetting).EndDistance), new Core.ResourceMapper(typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources), "DistanceToTestEnd"));
            }
        }

        protected override bool PinnedByDefault
        {
            get
            {
                return true;
            }
        }

        protected override bool ReportOnAllSessions
        {
            get
            {
                return true;
            }
        }

        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get
            {
                return false;
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Two value-display gauges are placed at the same height, 0.30: trigger time at x
                // 0.10 and speed at x 0.60.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.TriggerTimeSec), new Point(0.10, 0.30),
                    DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.60, 0.30),
                    DashboardDataMode.DisplayValue);
            }
        }
    }
}
