using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Ar;
using Melmevo.VBOXTestSuite.PluginBase.Calculate;
using Melmevo.VBOXTestSuite.PluginBase.Calculate.InternalMaths;
using Melmevo.VBOXTestSuite.PluginBase.DocumentWord;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	/// <summary>
	///  Provide all service about plugin
	/// </summary>
	public partial class PluginServiceBase
	{
		/// <summary>
		/// Gets the channels required for a session.
		/// </summary>
		internal List<(MelmevoChannel Chnl, eChannelRequiredReason Reason)> GetRequiredChannelsForData(PluginViewModelBase plugin, SessionBase? session, bool initialScanOfSession)
		{
			/// Create a channel list
			List<(MelmevoChannel Chnl, eChannelRequiredReason Reason)> chnls = new List<(MelmevoChannel Chnl, eChannelRequiredReason Reason)>();

			//All plugins require these channels
			//	Basic details
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.Latitude), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.Longitude), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.Satellites), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel("PDOP", 0, string.Empty), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.Height), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel(string.Empty, 0, VBoxChannel.VideoSyncEvent), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel("BaseLap", 0, string.Empty), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel("RaceLap", 0, string.Empty), eChannelRequiredReason.Basic));

			//Extra channels needed for Graph/map
			chnls.Add(new(new MelmevoChannel("Distance", 0, "m"), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel("Elapsed time", 0, "s"), eChannelRequiredReason.Basic));
			chnls.Add(new(new MelmevoChannel("YawRate", 0, string.Empty), eChannelRequiredReason.ForCalculatedChannels));

			// Heading channels are only known from a session; a null session yields just the fixed
			// basics plus plugin-driven channels.
			if (session != null)
			{
				//Bring in all target and subject channels
				foreach (SessionChannelInfo item in session.GetAllHeadingChannels())
				{
					// Standard heading channels are already covered by the basic list above; only
					// non-standard ones need adding.
					if (item.StandardChannel == VBoxChannel.None)
						chnls.Add(new(item.ToMelmevoChannel(), eChannelRequiredReason.UsedForHeading));//Needed for heading
				}
			}
			if (plugin.SmoothingInformation != null)
			{
				foreach (ChannelSmoothingInfo smoothingInfo in plugin.SmoothingInformation)
				{
					// A smoothing entry is taken on the first scan only when it actually smooths
					// (level not 0); afterwards only when it asks for a requery, so unchanged
					// smoothing does not re-add channels.
					if ((initialScanOfSession && smoothingInfo.SmoothLevel != 0) || smoothingInfo.RequireChannelRequery == true)
					{
						// Duplicates are tested against the whole list, so a channel already added
						// for another reason keeps its first reason.
						if (!chnls.Any(c => c.Equals(smoothingInfo.Channel.Channel)))
						{
							//Extra channel for smoothing data - get me the One with multiple contexts.
							chnls.Add(new(smoothingInfo.Channel.GetChannelAndContext(plugin, out string name), eChannelRequiredReason.ForSmoothedChannel));

							//Lets see if any of the maths channels require this smoothed channel - if so we need to add these reqirements was well
							Settings.MathsChannel? chnl = plugin.MathsChannels.Find(c => c.Name == smoothingInfo.Channel.Channel.GetKey());
							// A smoothed channel may itself be a maths channel; its inputs are
							// then pulled in too, since the smoothed result cannot be built
							// without them.
							if (chnl != null)
							{
								var dc = chnl.DependantChannels;
								dc?.ForEach(d =>
								{
									if (!chnls.Any(e => e.Equals(d)))
										chnls.Add(new(d.Item2, eChannelRequiredReason.ForMathsChannels));
								});
							}
						}
					}
				}
			}
			if (plugin.MathsChannels != null)
			{
				//Find all dependant channels for smoothing and 2D/3D maths channels and bring them in.
				foreach (Settings.MathsChannel chnl in plugin.MathsChannels.ToList())
				{
					// This clears the requery flag as a side effect, so a second call without an
					// initial scan will skip this maths channel until something sets the flag
					// again.
					if (initialScanOfSession || chnl.RequireChannelRequery == true)
					{
						//Set for the next one to false
						chnl.RequireChannelRequery = false;
						if (chnl.DependantChannels != null)
						{
							foreach ((string, MelmevoChannel) dchnl in chnl.DependantChannels)
							{
								if (!chnls.Any(c => c.Equals(dchnl.Item2)))
									chnls.Add(new(dchnl.Item2, eChannelRequiredReason.ForMathsChannels));
							}
						}
					}
				}
			}
			if (plugin.ExtraSmoothedChannelCreatorForPlugins != null)
			{
				foreach (MelmevoChannel? chnl in plugin.ExtraSmoothedChannelCreatorForPlugins.ChannelsUsedForSmoothing)
				{
					if (!chnls.Any(c => c.Equals(chnl)))
					{
						chnls.Add(new(chnl, eChannelRequiredReason.UsedInTest));
					}
				}
			}

			// Maths channels were handled above, so only the plugin's non-maths computed channels
			// contribute their inputs here.
			foreach (PluginDefinedChannel chnlItem in plugin.ChannelsComputedByPluginMain.Where(c => c.IsMathsChannel == false))
			{
				var dc = chnlItem.DependantChannels;
				dc?.ForEach(d =>
				{
					if (!chnls.Any(e => e.Equals(d)))
						chnls.Add(new(d, eChannelRequiredReason.UsedInTest));
				});
			}

			IEnumerable<SessionChannelInfo> ChnlItems = GetRequiredChannelsForData(session, plugin);
			/// Check the channel is already exists or not
			if (ChnlItems != null)
			{
				foreach (MelmevoChannel chnl in ChnlItems.Select(c => c.ToMelmevoChannel()))
				{
					if (!chnls.Any(c => c.Equals(chnl)))
						chnls.Add(new(chnl, eChannelRequiredReason.UsedInTest));
				}
			}

			if (plugin.MySetting?.HasFrequencyDistrubution == true)
			{
				//Find all dependant channels for frequency distribution and bring them in.
				foreach (FrequencyDistributionSetting frSetting in plugin.MySetting.FrequencyDistributions)
				{
					// An empty condition channel means no condition, so nothing is requested for
					// that distribution.
					if (frSetting.ConditionChannel != null && !frSetting.ConditionChannel.IsEmpty)
					{
						if (!chnls.Any(c => c.Equals(frSetting.ConditionChannel.Channel)))
						{
							chnls.Add(new(frSetting.ConditionChannel.Channel, eChannelRequiredReason.UsedInFrequencyDistribution));
						}
					}
				}
			}
			return chnls;
		}

		/// <summary>
		/// Gets all the channels required in online mode.
		/// </summary>
		/// <returns>A list of MelmevoChannels</returns>
		public List<(MelmevoChannel Chnl, eChannelRequiredReason Reason)> GetRequiredChannelsInOnlineMode(PluginViewModelBase plugin)
		{
			// Null, not an empty list, signals that online mode does not apply or no live
			// connection exists for this host.
			if (plugin.OnlineModeApplicable == false) { return null; }
			var session = SessionsMaster.Instance.GetOnlineConnectionSession(plugin?.HostId);
			if (session == null) { return null; }
			//Get required channel for the session
			List<(MelmevoChannel Chnl, eChannelRequiredReason Reason)> chnlsForCalcChnlPurposes = GetRequiredChannelsForData(plugin, session, true).ToList();
			List<(MelmevoChannel Chnl, eChannelRequiredReason Reason)> chnls = chnlsForCalcChnlPurposes.ToList();

			//Get all channels required from the plugin
			var reqChnlPlugin = GetRequiredChannelsForTest(plugin, session);
			// From here entries are appended without a duplicate check, so the same channel may
			// appear several times with different reasons.
			if (reqChnlPlugin != null)
				chnls.AddRange(reqChnlPlugin.Select(c => (c, eChannelRequiredReason.UsedInTest)));

			List<MelmevoChannel>? chnlList = plugin.GraphVMCollection.SelectMany(c => c.ChannelsAvailable.Cast<AxisChannel>().Where(f => f.SelectedForXAxis || f.SelectedForYAxis).Select(d => d.Channel.Channel)).ToList();
			if (chnlList != null)
			{
				/// Get the channel for graph
				chnls.AddRange(chnlList.Select(c => (c, eChannelRequiredReason.UsedInChart)));
			}

			// A gauge counts only if its data type matches a dashboard type's key, secondary key
			// or one of its multi-selection keys; gauges without a channel are filtered out.
			List<MelmevoChannel>? usedInDashboardChnls = plugin.DashBoardVM.ChannelItems.Cast<Melmevo.VBOXTestSuite.PluginBase.DashBoard.GaugeItem>()
				.Where(c => plugin.DashBoardVM.DashBoardDataTypes != null && plugin.DashBoardVM.DashBoardDataTypes.Any(d => (c.DataType != null && c.DataType.Key == d.Key) ||
				(string.IsNullOrEmpty(d.SecondaryChannelKey) == false && c.DataType != null && c.DataType.Key == d.SecondaryChannelKey) ||
				(d.MultiChannelSelection != null && c.DataType != null && d.MultiChannelSelection.Any(m => m.ChannelKey == c.DataType.Key))))
				.Select(c => c.Channel?.Channel).Where(j => j != null).ToList();
			if (usedInDashboardChnls != null)
			{
				/// Get the channel for dashboard
				chnls.AddRange(usedInDashboardChnls.Select(c => (c, eChannelRequiredReason.UsedInDashboard)));
			}

			// Tracking channels are needed only while map targets are actually shown and the
			// session is a subject or target vehicle.
			if (plugin.HasMap && plugin.IsMapLayoutVisible && plugin.MapVM.TargetsVisible)
			{
				//Add Heading, Track Distance and Yaw channel
				if (session.IsSubjectVehicle || session.IsTargetVehicle)
				{
					chnls.AddRange(from f in session.GetRequiredADASForTracking() select (f.ToMelmevoChannel(), eChannelRequiredReason.UsedInADAS));
				}
			}
			// Calibration is looked up per host, so each connection brings its own calibration
			// requirements.
			var calibration = DataCalibration.CalibrationManager.Instance(plugin.HostId);
			var calibrationChannels = calibration?.GetRequiredChannelsForData();
			if (calibrationChannels != null)
			{
				var calChannels = calibrationChannels.Select(f => (f, eChannelRequiredReason.UsedInCalibration));
				calChannels.ForEach(g => chnls.Add(g));
			}
			// Channels are resolved against the session last: any entry the session cannot match,
			// and any custom or auto-calculated channel, is dropped here, so reasons attached
			// earlier for such channels never reach the caller.
			return chnls.Select(c => (session.GetSessionChannelInfo(c.Item1), c.Item2))
			  .Where(d => d.Item1 != null && d.Item1.IsCustomChannel == false && d.Item1.IsAutoCalculatedChannel == false)
			  .Select(f => (f.Item1.ToMelmevoChannel(), f.Item2)).ToList();
		}
		/// <summary>
		/// Determines whether the elapsed time channel is required for all channel groups.
		/// </summary>
		/// <returns>True if elapsed time channel is required for all channel groups, false otherwise</returns>
		internal bool IsElapsedTimeChannelRequiredForAllChannelGroups(PluginViewModelBase plugin, SessionBase session)
		{
			return plugin.RequireElapsedTimeInformationInAllChannelGroup;
		}

		/// <summary>
		/// Determines whether the distance travelled channel is required for all channel groups.
		/// </summary>
		/// <returns>True if distance travelled channel is required for all channel groups; otherwise, false.</returns>
		internal bool IsDistanceTravelledChannelRequiredForAllChannelGroups(PluginViewModelBase plugin, SessionBase session)
		{
			//For Frequecy distribution - we always require this channel if FD is used
			if (plugin.MySetting?.HasFrequencyDistrubution == true)
			{
				// Distance-based frequency distributions bin by distance, so distance travelled
				// must exist in every channel group whatever the plugin setting says.
				if (plugin.MySetting!.FrequencyDistributionType == eFrequencyDistributionType.DistanceTravelled ||
					plugin.MySetting.FrequencyDistributionType == eFrequencyDistributionType.AtDistanceInterval)
				{
					return true;
				}
			}
			return plugin.RequireDistanceTravelledInformationInAllChannelGroup;
		}


		/// <summary>
		/// Determines what to do when the left arrow key is pressed, depending on whether the plugin has a video or a graph.
		/// </summary>
		internal void CntlLeftArrowKeyPressed(PluginViewModelBase plugin)
		{
			// Video takes precedence: when a video is loaded the arrow steps the video, and the
			// chart is not moved directly.
			if (plugin.HasVideo && plugin.VideoVM.HasVideo)
			{
				plugin.VideoVM.MoveOneStepBackward();
			}
			else
			{
				if (plugin.HasGraph)
				{
					// The step action may be unset, in which case the key press does nothing.
					plugin.GraphVM.MoveOneSampleBackAction?.Invoke();

				}
			}
		}

		/// <summary>
		/// If the plugin has a video, then move forward one step. If not, move forward one sample.
		/// </summary>
		internal void CntlRightArrowKeyPressed(PluginViewModelBase plugin)
		{
			if (plugin.HasVideo && plugin.VideoVM.HasVideo)
			{
				plugin.VideoVM.MoveOneStepForward();
			}
			else
			{
				if (plugin.HasGraph)
				{
					// As with the left arrow, nothing happens when there is neither a loaded video
					// nor a graph.
					plugin.GraphVM.MoveOneSampleFrontAction?.Invoke();
				}
			}
		}
	}
}
