/*
 * View model for the trigger brake test plugin. It registers the plugin's product and group, and
 * its title, description, category and ordering. It defines a Trigger custom gauge and a default
 * dashboard layout that includes it. The gauge key ties this class to TriggerBrakeTestService,
 * which supplies the gauge's value and dependent channel. It also turns on the accuracy aggregate
 * row, whose values and colours come from the service and from TriggerTestResult.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.VehicleChannels;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.WPF.Controls;
using System.Windows;
using static Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAH", GroupIdentifier = PluginGroups.BrakeTest)]
    public class TriggerBrakeTestViewModel : BrakeTestBase<TriggerTestResult, TriggerLineResult>
    {
        #region Public Members

        /// <summary>
        /// TriggerBrakeTestService compares gauge keys against this key, so it must match the key
        /// registered below.
        /// </summary>
        internal const string TriggerGaugeKey = "Trigger";

        #endregion

        #region Protected Members

        protected override bool PinnedByDefault => true;

        /// <summary>
        /// PluginOrder 1 sets where this plugin sits among the others.
        /// </summary>
        public override int? PluginOrder => 1;

        public override string Title => Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.TrriggerBrakeTestTitle;

        public override string Description => Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.TriggerBrakeTestDescription;

        public override PluginViewModelBase.Category PluginCategory
        {
            get { return PluginViewModelBase.Category.BrakeTest; }
        }

        /// <summary>
        /// The plugin works without main software registration.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get
            {
                return false;
            }
        }

        protected override Melmevo.VBOXTestSuite.PluginBase.eTimeAndDstanceSinceMode TimeAndDistanceSinceMode
        {
            get
            {
                // Whether time and distance are measured since the last started run, or only since
                // the last completed run, follows the user setting.
                return ((TriggerBrakeTestSettings)MySetting).TimeSinceLastCompletedOrStartedRun
                    ? Melmevo.VBOXTestSuite.PluginBase.eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted
                    : Melmevo.VBOXTestSuite.PluginBase.eTimeAndDstanceSinceMode.SinceLastCompletedRun;
            }
        }

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                // The trigger gauge comes first, followed by any gauges from the base class.
                yield return new CustomGaugeInfo(key: TriggerGaugeKey, new ResourceMapper(typeof(Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources), nameof(Resources.TriggerGaugeCaption)));
                if (base.PluginSpecificCustomGauges != null)
                {
                    foreach (CustomGaugeInfo c in base.PluginSpecificCustomGauges)
                    {
                        yield return c;
                    }
                }
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // The left column holds speed and distance since test start. The right column
                // holds the trigger state, time since test end and distance since test end.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Rect(0.03, 0.01, 0.35, 0.4), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("DistSinceTestStart", new Rect(0.03, 0.6, 0.35, 0.4), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(TriggerGaugeKey, new Rect(0.53, 0.01, 0.35, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("TimeSinceTestEnd", new Rect(0.53, 0.34, 0.35, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("DistSinceTestEnd", new Rect(0.53, 0.66, 0.35, 0.3), DashboardDataMode.DisplayValue);
            }
        }

        /// <summary>
        /// This enables the footer row that GetAccuracyValue fills and GetBackroundColourOfColumn
        /// colours.
        /// </summary>
        protected override bool HasAccuracyAggregateRow => true;

        #endregion

        #region Constructor

        public TriggerBrakeTestViewModel() : base()
        {
        }

        #endregion

    }
}
