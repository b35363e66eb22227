/*
 * View model for the long variant of the driver status monitoring plugin, built on the generic
 * base view model with the long test and line result types. It keeps a cursor position and a
 * trigger timeout value and reset flag, each setter raising the base's property change
 * notification. It adds a static trigger timeout channel to the channels the plugin computes, then
 * supplies default graph axes, dashboard gauge placement, one captured gaze time event and four
 * Home tab commands. The string keys below tie the commands to the time event.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Core.LinkStatus;
using Melmevo.DataSource;
using Melmevo.Library.Common;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
	using System.Runtime.Serialization;
	using PluginBase;
	using PluginBase.DashBoard;
	using PluginBase.Graph;
	using PluginBase.Settings;
	using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;
	using Melmevo.WPF.Controls;

	/// <summary>
	/// Marked as a data contract and registered as a plugin view model under the product identifier
	/// "DSL".
	/// </summary>
	[DataContract]
	[PluginViewModel(ProductIdentifier = "DSL")]
	public class LongViewModel : BaseViewModel<LongTestResult, LongLineResult>
	{
		#region Fields

		private double lastKnownCursorPositionBackingField;

		private double triggerTimeoutValueBackingField;

		private bool resetTriggerTimeoutValueBackingField;

		#endregion

		#region Properties
		/// <summary>
		/// One static instance shared by every view model, built from the trigger timeout channel
		/// name, 0 and no VBOX channel; it is yielded first by ChannelsComputedByPlugin.
		/// </summary>
		public static readonly MelmevoChannel TriggerTimeoutChannel = new MelmevoChannel(TRIGGER_TIMEOUT_CHANNEL_NAME, 0, VBoxChannel.None);
		public double LastKnownCursorPosition
		{
			get
			{
				return this.lastKnownCursorPositionBackingField;
			}

			// Unlike the two setters below, this one notifies on every assignment, even when the
			// value is unchanged.
			set
			{
				this.lastKnownCursorPositionBackingField = value;
				this.OnPropertyChanged(nameof(LastKnownCursorPosition), false);
			}
		}

		public double TriggerTimeoutValue
		{
			get
			{
				return this.triggerTimeoutValueBackingField;
			}

			set
			{
				// Values within 1E-11 count as equal, so holding 2.0 and setting 2.0 + 5E-12 keeps
				// the old value and raises no notification.
				if(Maths.Compare(value, this.triggerTimeoutValueBackingField, 1E-11) == ValueIs.Equal)
				{
					return;
				}

				this.triggerTimeoutValueBackingField = value;
				this.OnPropertyChanged(nameof(TriggerTimeoutValue), false);
			}
		}

		public bool ResetTriggerTimeoutValue
		{
			get
			{
				return this.resetTriggerTimeoutValueBackingField;
			}

			set
			{
				// Returns early on an unchanged value so listeners are notified only on a real
				// change.
				if(value == this.resetTriggerTimeoutValueBackingField)
				{
					return;
				}

				this.resetTriggerTimeoutValueBackingField = value;
				this.OnPropertyChanged(nameof(ResetTriggerTimeoutValue), false);
			}
		}

		public override string Description => Resources.Description;

		public const string T_GAZE = "t_Gaze";
		public const string T_GAZE_KEY = "tGazeKey";
		public const string T_LIZARD_KEY = "tLizardKey";
		public const string T_OWL_KEY = "tOwlKey";
		public const string T_ONE_SECOND_KEY = "tOneSecondKey";
		/// <summary>
		/// These offsets pair by name with the lizard, owl and one-second command keys.
		/// </summary>
		public const double T_LIZARD_OFFSET = 0.160;
		public const double T_OWL_OFFSET = 0.480;
		public const double T_ONE_SECOND_OFFSET = 1;
		public const string TRIGGER_TIMEOUT_CHANNEL_NAME = "Trigger Timeout Channel";

		public override string PluginSpecificRibbonGroupCaption => Resources.PluginButtonsGroupNameLong;

		public override string Title => Resources.PluginTitleLong;

		/// <inheritdoc />
		public override MelmevoChannel GraphDefaultXAxis => TimeChannel;

		/// <inheritdoc />
		protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
		{
			get
			{
				// The trigger timeout channel is always yielded before the base class's channels,
				// with null as its second argument.
				yield return new PluginDefinedChannel(TriggerTimeoutChannel, null);
				foreach(var pluginDefinedChannel in base.ChannelsComputedByPlugin)
				{
					yield return pluginDefinedChannel;
				}
			}
		}

		/// <inheritdoc />
		public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
		{
			get
			{
				// Yields nothing unless the settings are LongSettings; otherwise each configured
				// channel is yielded in trigger, audible warning, visual warning order, with null
				// ones skipped.
				if(this.MySetting is LongSettings settings)
				{
					if(settings.TriggerChannel != null)
					{
						yield return new DefaultYAxisChannel(settings.TriggerChannel.Channel);
					}

					if(settings.AudibleWarningChannel != null)
					{
						yield return new DefaultYAxisChannel(settings.AudibleWarningChannel.Channel);
					}

					if(settings.VisualWarningChannel != null)
					{
						yield return new DefaultYAxisChannel(settings.VisualWarningChannel.Channel);
					}
				}
			}
		}

		/// <inheritdoc />
		public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
		{
			get
			{
				// Speed sits at the origin, while the four keyed gauges stack in one column at x
				// 0.4 with y stepping by 0.25.
				yield return new DefaultGaugeLayout(SpeedChannel, new Point(0, 0), DashboardDataMode.Digital);
				yield return new DefaultGaugeLayout(TRIGGER_GAUGE_KEY, new Point(0.4, 0), DashboardDataMode.Digital);
				yield return new DefaultGaugeLayout(PASS_FAIL_GAUGE_KEY, new Point(0.4, 0.25), DashboardDataMode.Digital);
				yield return new DefaultGaugeLayout(AUDIO_WARNING_GAUGE_KEY, new Point(0.4, 0.5), DashboardDataMode.Digital);
				yield return new DefaultGaugeLayout(VISUAL_WARNING_GAUGE_KEY, new Point(0.4, 0.75), DashboardDataMode.Digital);
			}
		}

		/// <inheritdoc />
		protected override IEnumerable<TimeEventType> TimeEventsToBeCaptured
		{
			get
			{
				// The only event captured: keyed by T_GAZE_KEY, labelled T_GAZE, drawn hot pink,
				// and using the same 16 and 32 pixel eye icons as the gaze command.
				yield return new TimeEventType(T_GAZE_KEY, T_GAZE, Colors.HotPink, true, "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/eyes-16.png", "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/eyes-32.png");
			}
		}

		public override IEnumerable<PluginSpecificCommandInfo> PluginSpecificCommandInfos
		{
			get
			{
				// The gaze command reuses the time event key, and the 0.48 and 1 second back
				// commands share the same move-back icons.
				yield return new PluginSpecificCommandInfo(T_GAZE_KEY, Resources.tGazeButtonText, "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/eyes-16.png", "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/eyes-32.png", Resources.tGazeButtonTooltip, ePluginCommandTab.Home);
				yield return new PluginSpecificCommandInfo(T_LIZARD_KEY, Resources.Back016ButtonText, "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-short-16.png", "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-short-32.png", Resources.Back016sButtonTooltip, ePluginCommandTab.Home);
				yield return new PluginSpecificCommandInfo(T_OWL_KEY, Resources.Back048ButtonText, "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-16.png", "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-32.png", Resources.Back048sButtonTooltip, ePluginCommandTab.Home);
				yield return new PluginSpecificCommandInfo(T_ONE_SECOND_KEY, Resources.Back100ButtonText, "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-16.png", "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-32.png", Resources.Back100sButtonTooltip, ePluginCommandTab.Home);
			}
		}

		#endregion
	}
}
