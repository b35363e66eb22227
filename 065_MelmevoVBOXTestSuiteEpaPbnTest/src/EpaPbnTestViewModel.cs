namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
	#region Namespaces

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Windows;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;
    using Melmevo.TestConditions.All;
    using Melmevo.TestConditions.Framework;
    using Melmevo.VBOXTestSuite.All;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;
    using Melmevo.WPF.Controls;

    #endregion

    /// <summary>Defines the <see cref="EpaPbnTestViewModel" /></summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAZ")]
	public class EpaPbnTestViewModel : MultipleRunsTestViewModel<EpaPbnTestRunResult, EpaPbnTestRunLineResult>
    {
        #region Cosntants

        /// <summary>
        /// Defines the RpmAtEntranceColumnKey
        /// </summary>
        internal const string RpmAtEntranceColumnKey = "Column_RpmAtEntrance";

        /// <summary>
        /// Defines the ThrottleAtEntranceColumnKey
        /// </summary>
        internal const string ThrottleAtEntranceColumnKey = "Column_ThrottleAtEntrance";

        /// <summary>
        /// Defines the RpmAtExitColumnKey
        /// </summary>
        internal const string RpmAtExitColumnKey = "Column_RpmAtExit";

        /// <summary>
        /// Defines the ThrottleAtExitColumnKey
        /// </summary>
        internal const string ThrottleAtExitColumnKey = "Column_ThrottleAtExit";

        /// <summary>
        /// Defines the RpmBeforeExitColumnKey
        /// </summary>
        internal const string RpmBeforeExitColumnKey = "Column_RpmBeforeExit";

        /// <summary>
        /// Defines the ThrottleBeforeExitColumnKey
        /// </summary>
        internal const string ThrottleBeforeExitColumnKey = "Column_ThrottleBeforeExit";
        
        /// <summary>
        /// Defines the RpmAfterExitColumnKey
        /// </summary>
        internal const string RpmAfterExitColumnKey = "Column_RpmAfterExit";

        /// <summary>
        /// Defines the ThrottleAfterExitColumnKey
        /// </summary>
        internal const string ThrottleAfterExitColumnKey = "Column_ThrottleAfterExit";

        /// <summary>
        /// Defines the ExitDistanceColumnKey
        /// </summary>
        internal const string ExitDistanceColumnKey = "Column_ExitDistance";

        /// <summary>
        /// Defines the Microphone1ColumnKey
        /// </summary>
        internal const string Microphone1ColumnKey = "Column_Microphone1";

        /// <summary>
        /// Defines the Microphone2ColumnKey
        /// </summary>
        internal const string Microphone2ColumnKey = "Column_Microphone2";

        /// <summary>
        /// Defines the WindSpeedColumnKey
        /// </summary>
        internal const string WindSpeedColumnKey = "Column_WindSpeed";

        /// <summary>
        /// Defines the TemperatureColumnKey
        /// </summary>
        internal const string TemperatureColumnKey = "Column_Temperature";
        
        /// <summary>
        /// Defines the WotCountdownGaugeKey
        /// </summary>
        internal const string WotCountdownGaugeKey = "Gauge_WotCountdown";

        /// <summary>
        /// Defines the WotCountdownChannelName
        /// </summary>
        internal const string WotCountdownChannelName = "Channel_WotCountdown";

		/// <summary>
		/// Don't send report to external rdl
		/// </summary>
		internal const bool SendReportToExternalRdl = false;

        #endregion Constants
        #region Properties

        /// <summary>
        /// Gets or sets the GNSSRecordsQueue
        /// </summary>
        internal List<GNSSGroupChannelsRecord> GNSSRecordsQueue { get; set; }

        /// <summary>
        /// Gets or sets the PreviousGNSSRecord
        /// </summary>
        internal GNSSGroupChannelsRecord PreviousGNSSRecord { get; set; }

        /// <summary>
        /// Gets a value indicating whether CalculateWotAlertDistances
        /// </summary>
        internal bool CalculateWotAlertDistances { get; set; }

        /// <summary>
        /// Gets or sets the CurrentTestResult
        /// </summary>
        internal EpaPbnTestRunResult CurrentTestResult { get; set; }

        /// <summary>
        /// Gets or sets the ReportDataset
        /// </summary>
        internal List<EpaPbnTestReportData> ReportDataset { get; set; }

        /// <summary>
        /// Gets or sets the DynamicTestConditionTestId
        /// </summary>
        internal string DynamicTestConditionTestId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the WotCountdownValues
        /// </summary>
        internal double[] WotCountdownValues { get; set; } = new double[4];

        /// <summary>
        /// Gets the Title
        /// </summary>
        public override string Title => Properties.Resources.Plugin_Title;

        /// <summary>
        /// Gets the Description
        /// </summary>
        public override string Description => Properties.Resources.Plugin_Description;

		/// <summary>
		/// Gets the PluginCategory
		/// </summary>
		public override PluginViewModelBase.Category PluginCategory => PluginViewModelBase.Category.DriveByNoise;

		/// <summary>
		/// Gets a value indicating whether Beta
		/// </summary>
		public override bool Beta => true;

		/// <summary>
		/// Gets a value indicating whether CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode
		/// </summary>
		protected override bool CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode => false;

        /// <summary>
        /// Gets the OnlineTestRunsCheckingMode
        /// </summary>
        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => OnlineTestRunsCheckingMode.NotNeeded;

        #region Gauge Layout

        /// <summary>
        /// Gets the DefaultGaugeLayouts
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            // The default gauges name no channel. They are given by standard channel type only:
            // throttle on the left and microphone in the middle.
            get
            {
                //No condition on Throttle channel
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Throttle), 
                                                    new Point(0.1, 0.3), DashboardDataMode.DisplayValue);//Left
                //Microphone1
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel2.Microphone),
                                                    new Point(0.6, 0.3), DashboardDataMode.DisplayValue);//Middle
            }
        }

        #endregion Gauge Layout
		#region Channels

		/// <summary>
		/// Gets the custom gauges provided by the plugin
		/// </summary>
		protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                // The countdown gauge always comes first. When the base class gives no gauges, it
                // is the only one returned.
                yield return new CustomGaugeInfo(WotCountdownGaugeKey,
                                                 new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources),
                                                 WotCountdownGaugeKey));

                if (base.PluginSpecificCustomGauges == null)
				{
					yield break;
                }

                foreach (var customGaugeInfo in base.PluginSpecificCustomGauges)
                {
                    yield return customGaugeInfo;
                }
            }
        }

        /// <summary>
        /// Gets the list of channels that are computed by the plugin.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // This is the computed countdown channel. Its name must match
                // WotCountdownChannelName for gauges and results to find it.
                yield return new PluginDefinedChannel(new MelmevoChannel(WotCountdownChannelName, -1));
            }
        }

        /// <summary>
        /// Gets the TestConfigBasedDynamicColumnsInTestResults
        /// </summary>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // If the settings are of any other type, no configuration-based columns are added.
                if (!(this.MySetting is EpaPbnTestSettings settings))
                {
                    yield break;
                }

                // All four throttle columns appear only when a throttle channel is chosen. Their
                // fractional display indexes, such as 1.5, place them between whole-number
                // positions.
                if (settings.ThrottleChannel != null)
				{
					yield return new TestConfigBasedColumnInfo(ThrottleAtEntranceColumnKey,
																ParameterUnitType.Percent, new ResultColumnAttribute(order: 1.5, "%"),
																new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources), ThrottleAtEntranceColumnKey));
					
					yield return new TestConfigBasedColumnInfo(ThrottleBeforeExitColumnKey,
																ParameterUnitType.Percent, new ResultColumnAttribute(order: 2.5, "%"),
																new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources), ThrottleBeforeExitColumnKey));
					
					yield return new TestConfigBasedColumnInfo(ThrottleAtExitColumnKey,
																ParameterUnitType.Percent, new ResultColumnAttribute(order: 3.5, "%"),
																new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources), ThrottleAtExitColumnKey));
					
					yield return new TestConfigBasedColumnInfo(ThrottleAfterExitColumnKey,
																ParameterUnitType.Percent, new ResultColumnAttribute(order: 4.5, "%"),
																new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources), ThrottleAfterExitColumnKey));
				}

				// The second microphone column exists only when a second microphone channel is
				// chosen.
				if ((settings.Microphone2Channel != null))
				{
					yield return new TestConfigBasedColumnInfo(Microphone2ColumnKey,
																ParameterUnitType.Sound, new ResultColumnAttribute(order: 6.5),
																new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources), Microphone2ColumnKey));
                }

                if (settings.WindSpeedChannel != null)
                {
                    // The weather columns use high indexes, 100.5 and 110.5, so they sort after
                    // the lower-indexed columns.
                    yield return new TestConfigBasedColumnInfo(WindSpeedColumnKey,
                                                                ParameterUnitType.Speed,
                                                                new ResultColumnAttribute(order: 100.5),
                                                                new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources), WindSpeedColumnKey));
                }

                // The temperature column is added only when a temperature channel is chosen. It
                // sorts after wind speed.
                if (settings.TemperatureChannel != null)
                {
                    yield return new TestConfigBasedColumnInfo(TemperatureColumnKey,
                                                                ParameterUnitType.Temperature,
                                                                new ResultColumnAttribute(order: 110.5),
                                                                new ResourceMapper(typeof(Melmevo.VBOXTestSuite.EpaPbnTest.Properties.Resources), TemperatureColumnKey));
                }
            }
        }

		#endregion
		#endregion Proerties
	}
}
