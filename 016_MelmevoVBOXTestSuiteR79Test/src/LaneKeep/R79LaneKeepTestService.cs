using System;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;

using Properties = Melmevo.VBOXTestSuite.R79Test.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
	/// <summary>
	/// The test service for the R79 Lane Keep test
	/// </summary>
	/// <seealso cref="Melmevo.VBOXTestSuite.R79Test.R79TestServiceBase{Melmevo.VBOXTestSuite.R79Test.LaneKeep.R79LaneKeepTestViewModel, Melmevo.VBOXTestSuite.R79Test.LaneKeep.R79LaneKeepTestResult, Melmevo.VBOXTestSuite.R79Test.LaneKeep.R79LaneKeepLineResult}" />
	public class R79LaneKeepTestService : R79TestServiceBase<R79LaneKeepTestViewModel, R79LaneKeepTestResult, R79LaneKeepLineResult>
	{
		/// <summary>
		/// Called when the configuration is changed.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		protected override void OnConfigurationChanged(R79LaneKeepTestViewModel plugin)
		{
			base.OnConfigurationChanged(plugin);
			// Thresholds are rebuilt after configuration changes, deserialization and session
			// scans, so the graph lines follow the current AYsmax.
			RefreshGraphThresholds(plugin);
		}

		/// <summary>
		/// Called when the deserialization finished.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="context">The context.</param>
		protected override void OnDeserialized(R79LaneKeepTestViewModel plugin, StreamingContext context)
		{
			base.OnDeserialized(plugin, context);
			RefreshGraphThresholds(plugin);
		}

		/// <summary>
		/// Called when the session scan finished.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="session">The session.</param>
		protected override void OnSessionScanFinished(R79LaneKeepTestViewModel plugin, SessionBase session)
		{
			base.OnSessionScanFinished(plugin, session);
			RefreshGraphThresholds(plugin);
		}

		/// <summary>
		/// Refreshes the graph thresholds.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		private void RefreshGraphThresholds(R79LaneKeepTestViewModel plugin)
		{
			R79LaneKeepSettings settings = plugin.MySetting as R79LaneKeepSettings;
            
			if (settings == null)
			{
				return;
			}
            
			// This channel name must match the one read in R79LaneKeepTestResult, or the threshold
			// lines attach to a different channel.
			ChannelInfo lateralChannel = new ChannelInfo(new MelmevoChannel("Absolute Lateral Acceleration", 0, VBoxChannel.None, "g"), new ResourceMapper(typeof(Melmevo.VBOXTestSuite.R79Test.Properties.Resources), nameof(Melmevo.VBOXTestSuite.R79Test.Properties.Resources.Column_MaximumLateralAcceleration)));
			// Existing thresholds are cleared first so that repeated refreshes do not stack
			// duplicate lines.
			ClearThresholds(plugin);
			double aysmax78 = Math.Round(settings.AYsmax78, 3, MidpointRounding.AwayFromZero);
			double aysmax80 = Math.Round(settings.AYsmax80, 3, MidpointRounding.AwayFromZero);
			double aysmax90 = Math.Round(settings.AYsmax90, 3, MidpointRounding.AwayFromZero);
			double aysmax92 = Math.Round(settings.AYsmax92, 3, MidpointRounding.AwayFromZero);
			// The argument order is inner band first (80%, 90%) and then the outer 78% and 92%
			// lines; it must match the signature of AddThresholdInformation.
			AddThresholdInformation(plugin, lateralChannel, aysmax80, aysmax90, aysmax78, aysmax92);
		}
	}
}
