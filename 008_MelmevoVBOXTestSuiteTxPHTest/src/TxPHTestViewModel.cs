using Newtonsoft.Json;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Mining;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.TxPHTest.Properties;
using System.Windows;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// View model for the Tx PH multi-run test. Names and units switch between metric and imperial
    /// according to the speed unit in the global format options.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAP")]
    public class TxPHTestViewModel : MultipleRunsTestViewModel<TxPHTestResult, TxPHLineResult>
    {

        /// <summary>
        /// Gets or sets the grouped Tx PH measurements.
        /// </summary>
        internal TxPHGetCycles TestSetupUsed { get; set; }

        /// <summary>
        /// Gets or sets the report's moving average list.
        /// </summary>
        internal List<TxPhMovingAverageReportData> ReportMovingAvgList { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        internal string ErrorMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether the selected unit is metric or imperial.
        /// </summary>
        internal static bool HasImperialUnit => FormatOptions.Instance.Speed.Units == SpeedUnit.MilesPerHour;

        /// <summary>
        /// Gets the current selected Tx PH letter.
        /// </summary>
        internal static string TxPhLetter => HasImperialUnit ? "M" : "K"; 

        /// <summary>
        /// Gets or sets the moving average channel name.
        /// </summary>
        internal string MovingAverageChannelName { get; set; }

        /// <summary>
        /// These channel and column keys are used to look up computed channels and resources, so
        /// renaming one breaks that lookup.
        /// </summary>
        internal const string TxPhFrontChannelName = "TxPhF";
        internal const string TxPhRearChannelName = "TxPhR";
        internal const string MovingAvgFrontChannelName = "MovingAvgFront";
        internal const string MovingAvgRearChannelName = "MovingAvgRear";
        internal const string TxPHFrontAxleColumnKey = "TxPHFrontAxle";
        internal const string TxPHRearAxleColumnKey = "TxPHRearAxle";
        internal const string WeightChannelName = "VehicleWeight";

        /// <summary>
        /// Gets to the Description.
        /// </summary>
        public override string Description => string.Format(Properties.Resources.Description, TxPhLetter);

        /// <summary>
        /// Gets the category of the Plugin.
        /// </summary>   
        public override Category PluginCategory => Category.Mining;

        /// <summary>
        /// Gets the plugin title.
        /// </summary>   
        public override string Title => string.Format(Properties.Resources.Title, TxPhLetter);

        /// <summary>
        /// Gets a value indicating whether whether regions should be shown on map or not.
        /// </summary>   
        protected override bool RegionsShownOnMap => false;

        /// <summary>
        /// Gets value indicaticating whether not supporting Vbb configuration test or not.
        /// </summary>   
        public override bool NotSupportingVbbForNow => true;

        /// <summary>
        /// Gets the default Y axis.
        /// </summary>   
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                yield return new DefaultYAxisChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
                // MovingAverageChannelName can be null until it is assigned, and this channel is
                // built from whatever value it holds at the moment of enumeration.
                yield return new DefaultYAxisChannel(new MelmevoChannel(MovingAverageChannelName, 0));
                yield return new DefaultYAxisChannel(new MelmevoChannel(TxPhFrontChannelName, 0, "T"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether online mode is applicable.
        /// </summary>   
        public override bool OnlineModeApplicable => false;

        /// <summary>
        /// Gets all the plugin defined channels.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                yield return new PluginDefinedChannel(new MelmevoChannel(MovingAvgFrontChannelName, 0), new ResourceMapper(typeof(Properties.Resources), "MovingAverageFrontAxleTxPHChannelName", TxPhLetter), false, false);
                yield return new PluginDefinedChannel(new MelmevoChannel(MovingAvgRearChannelName, 0), new ResourceMapper(typeof(Properties.Resources), "MovingAverageRearAxleTxPHChannelName", TxPhLetter), false, false);
                yield return new PluginDefinedChannel(new MelmevoChannel(TxPhFrontChannelName, 0), new ResourceMapper(typeof(Properties.Resources), TxPHFrontAxleColumnKey, TxPhLetter), false, false);
                yield return new PluginDefinedChannel(new MelmevoChannel(TxPhRearChannelName, 0), new ResourceMapper(typeof(Properties.Resources), TxPHRearAxleColumnKey, TxPhLetter), false, false);
                // The weight channel's unit is chosen when the channel is enumerated: tons when
                // the speed unit is mph, tonnes otherwise.
                yield return new PluginDefinedChannel(new MelmevoChannel(WeightChannelName, 0, HasImperialUnit ? MassUnit.UsTonne.LocalisedString() : MassUnit.Tonne.LocalisedString()), null, false, false, true, 0);
            }
        }

        /// <summary>
        ///  Gets all the dynamic columns for Tx ph front axle and Tx ph rear axel in the results grid.
        /// </summary>
        /// <value>
        /// The test configuration based dynamic columns in test results.
        /// </value>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // Result column positions 14 and 15 put front-axle and rear-axle values next to
                // each other in the results grid.
                yield return new TestConfigBasedColumnInfo(TxPHFrontAxleColumnKey, ParameterUnitType.Time, new ResultColumnAttribute(14), new ResourceMapper(typeof(Properties.Resources), TxPHFrontAxleColumnKey, TxPhLetter));
                yield return new TestConfigBasedColumnInfo(TxPHRearAxleColumnKey, ParameterUnitType.Time, new ResultColumnAttribute(15), new ResourceMapper(typeof(Properties.Resources), TxPHRearAxleColumnKey, TxPhLetter));
            }
        }
    }
}
