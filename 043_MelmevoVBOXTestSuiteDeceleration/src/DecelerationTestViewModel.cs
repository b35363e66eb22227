/*
 * Plugin view model for the deceleration test, built on the multiple-runs base with
 * DecelTestResult and DecelLineTestResult. It supplies the title, description and category text,
 * and it chooses the dashboard gauges from the current DecelSettings held in MySetting. Its four
 * data-member fields hold settings data: when a loaded plugin has no MySetting,
 * DecelTestService.OnDeserialized copies them into a new DecelSettings and installs that with
 * OverWriteSettings.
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
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Controls;
using Properties = Melmevo.VBOXTestSuite.DecelerationTest.Properties;
using PluginCommonResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAC")]
    public class DecelerationTestViewModel : MultipleRunsTestViewModel<DecelTestResult, DecelLineTestResult>
    {
        #region Constructors
        public DecelerationTestViewModel() : base()
        {
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Description and Title come from this plugin's own resources, and Message returns the
        /// same text as Title.
        /// </summary>
        public override string Description
        {
            get
            {
                return Properties.Resources.Description;
            }
        }

        public string Message
        {
            get
            {
                return Properties.Resources.Title;
            }
        }

        public override PluginViewModelBase.Category PluginCategory
        {
            get
            {
                return Category.PerformanceTests;
            }
        }

        public override string Title
        {
            get
            {
                return Properties.Resources.Title;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// A distance countdown exists only when the run ends on distance, counting down toward
        /// EndDistance on the distance channel. A speed end condition yields no plugin-specific
        /// gauge. Because this is an iterator, the settings are read each time the sequence is
        /// enumerated.
        /// </summary>
        protected override IEnumerable<CountDownGaugeInfo> PluginSpecificCountDownOnRunGauges
        {
            get
            {
                if ((this.MySetting as DecelSettings).EndConditionType == TestConditionType.Distance)
                {
                    yield return new CountDownGaugeInfo(new CountDownChannel(
                       new MelmevoChannel(string.Empty, 0D, VBoxChannel.Distance),
                       (this.MySetting as DecelSettings).EndDistance), new ResourceMapper(typeof(PluginCommonResources), "DistanceToTestEnd"));
                }
            }
        }

        /// <summary>
        /// These three switches are fixed for this plugin rather than taken from settings.
        /// </summary>
        protected override bool PinnedByDefault
        {
            get { return true; }
        }

        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get { return false; }
        }

        protected override bool ReportOnAllSessions
        {
            get { return true; }
        }

        /// <summary>
        /// Two numeric gauges, time and speed, are placed by default; they are the same whatever
        /// end condition is chosen.
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0D, VBoxChannel.Time), new Point(0.1, 0.3), DashboardDataMode.Numeric);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0D, VBoxChannel.Speed), new Point(0.6, 0.3), DashboardDataMode.Numeric);
            }
        }
        #endregion Protected Methods

        #region Private Fields
        private static SpeedUnitConverter speedConverter = new SpeedUnitConverter();
        private static DistanceUnitConverter distanceConverter = new DistanceUnitConverter();
        #endregion

        #region Data Members

        /// <summary>
        /// These fields are read only during loading, by DecelTestService.OnDeserialized, to fill a
        /// new DecelSettings when the loaded plugin has none. Later edits go to DecelSettings and
        /// are not copied back here.
        /// </summary>
        [DataMember]
        internal TestConditionType endConditionType;
        [DataMember]
        internal double endDistance;
        [DataMember]
        internal double endSpeed;
        [DataMember]
        internal double startSpeed;

        #endregion Data Members
    }        
}
