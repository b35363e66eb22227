using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.WPF.Controls;
using Melmevo.VBOXTestSuite.R79Test.Properties;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using static Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase;

namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
	/// <summary>
	/// View model for the CSF test.
	/// </summary>
	[PluginViewModel(ProductIdentifier = "BXR", GroupIdentifier = PluginGroups.R79)]
	[DataContract]
	public class R79CsfTestViewModel : R79TestViewModelBase<R79CsfTestResult, R79CsfLineResult>
	{
		/// <summary>
		/// The name of the audio alert channel
		/// </summary>
		public const string AudioAlertChannelName = "Audio Alert";

		/// <summary>
		/// The name of the optical alert channel
		/// </summary>
		public const string OpticalAlertChannelName = "Optical Alert";

		/// <summary>
		/// The name of the custom trigger channel
		/// </summary>
		public const string CustomTriggerChannelName = "Custom Trigger";

		/// <summary>
		/// The name of the audio alert gauge
		/// </summary>
		internal const string AudioAlertGaugeKey = "Gauge_AudioAlert";

		/// <summary>
		/// The name of the optical alert gauge
		/// </summary>
		internal const string OpticalAlertGaugeKey = "Gauge_OpticalAlert";

		/// <summary>
		/// The name of the audio alert changed
		/// </summary>
		public const string AudioAlertChangedKey = "Condition_AudioAlert";

		/// <summary>
		/// The name of the optical alert changed
		/// </summary>
		public const string OpticalAlertChangedKey = "Condition_OpticalAlert";

		/// <summary>
		/// Initializes a new instance of the <see cref="R79CsfTestViewModel"/> class.
		/// </summary>
		public R79CsfTestViewModel() : base()
		{
			// Only the optical state is set here; the audio state keeps the int default of zero,
			// so both alerts start at zero.
			OpticalAlertState = 0;
		}

		/// <summary>
		/// Gets/sets the previous <see cref="ChannelsRecord"/>.
		/// </summary>
		internal ChannelsRecord PreviousAudioAlertRecord { get; set; }

		/// <summary>
		/// Gets/sets the previous <see cref="ChannelsRecord"/>.
		/// </summary>
		internal ChannelsRecord PreviousOpticalAlertRecord { get; set; }

		/// <summary>
		/// Gets/sets the current state of the audio alert.
		/// </summary>
		internal int AudioAlertState { get; set; }

		/// <summary>
		/// Gets/sets the current state of the optical alert.
		/// </summary>
		internal int OpticalAlertState { get; set; }


		/// <summary>
		/// Hides the description column in the line result grid
		/// </summary>
		protected override bool HideDescriptionColumnInLineResultGrid => true;

		/// <summary>
		/// The title for this plugin
		/// </summary>
		public override string Title
		{
			get
			{
				// Title and description come from the plugin's resources, so they follow the
				// resource file rather than being fixed here.
				return Resources.Plugin_Title_Csf;
			}
		}

		/// <summary>
		/// The description for this plugin
		/// </summary>
		public override string Description
		{
			get
			{
				return Resources.Plugin_Description_Csf;
			}
		}

		/// <summary>
		/// R79Csf is a Testing Category plugin
		/// </summary>
		public override Category PluginCategory
		{
			get
			{
				// Puts this plugin in the Testing category.
				return Category.PerformanceTests;
			}
		}

		/// <summary>
		/// [Lane cross] When true - Report Score is set to Not Applicable when no lane crossing dimensions have been selected
		/// </summary>
		protected internal override bool LaneCrossNotApplicableWhenNoDimensions => true;

		/// <summary>
		/// The default gauges for CSF
		/// </summary>
		public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
		{
			get
			{
				//Speed Gauge
				yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.1, 0.3), DashboardDataMode.Analogue);

				//Distance Gauge
				yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), new Point(0.6, 0.3), DashboardDataMode.Analogue);

				//Optical Alert Gauge
				yield return new DefaultGaugeLayout(OpticalAlertGaugeKey, new Point(0.1, 0.6), DashboardDataMode.Analogue);

				//Audio Alert Gauge
				yield return new DefaultGaugeLayout(AudioAlertGaugeKey, new Point(0.6, 0.6), DashboardDataMode.Analogue);
			}
		}

		/// <summary>
		/// Custom Gauges used by this Plugin
		/// </summary>
		protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
		{
			get
			{
				// These keys must match the ones used in DefaultGaugeLayouts, so the optical and
				// audio small gauges resolve to these custom gauges and their resource captions.
				yield return new CustomGaugeInfo(AudioAlertGaugeKey,
					new ResourceMapper(typeof(Resources), nameof(Resources.Caption_AudioAlert)));

				yield return new CustomGaugeInfo(OpticalAlertGaugeKey,
					new ResourceMapper(typeof(Resources), nameof(Resources.Caption_OpticalAlert)));
			}
		}

		/// <summary>
		/// Channels this plugin adds to the channel list. The iterator is lazy, so it is rebuilt on
		/// every enumeration and reads RangeChannels and the base list at that moment.
		/// </summary>
		protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
		{
			get
			{
				// The lane cross channel is listed first; its name is defined outside this class.
				yield return new PluginDefinedChannel(new MelmevoChannel(LaneCrossChannelName, 0, VBoxChannel.None));
				yield return new PluginDefinedChannel(new MelmevoChannel(AudioAlertChannelName, 0, VBoxChannel.None));
				yield return new PluginDefinedChannel(new MelmevoChannel(OpticalAlertChannelName, 0, VBoxChannel.None));
				// Custom Trigger is declared not computed (the newer base's computed: false; here not
				// computed while the test is processed, as none of these four are: the service
				// computes them record by record).
				yield return new PluginDefinedChannel(new MelmevoChannel(CustomTriggerChannelName, 0, VBoxChannel.None), computedWhileTestProcessing: false);

				// Range channels are passed through unchanged, between the fixed channels and
				// those from the base class.
				foreach (var x in RangeChannels)
				{
					yield return x;
				}

				// Base channels come after the plugin's own, so the lane, alert, trigger and range
				// channels always lead the sequence. A null base list is skipped rather than
				// enumerated.
				var baseItem = base.ChannelsComputedByPlugin;
				if (baseItem != null)
				{
					foreach (var x in baseItem)
					{
						yield return x;
					}
				}
			}
		}
		/// <summary>
		/// Line results for this test cannot be exported.
		/// </summary>
		public override bool ShowExportLineResults => false;
	}
}
