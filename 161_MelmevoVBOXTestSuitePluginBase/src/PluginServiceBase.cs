/*
 * Runs the shared lifecycle of a plugin: setup after creation or deserialisation, reset on
 * configuration changes, per-session setup at the start of each scan, and handling of each
 * incoming record. SessionScanInitiatedMain prepares per-session info, smoothing front queues,
 * times and computed-channel dependencies. Records then arrive through RecordsReceivedMain. A
 * record that passes the session checks gets plugin-defined channels, pre-processing, maths
 * channels and smoothing, sometimes after being held in a per-session front queue. It then feeds
 * the dashboard, online gate capture and the plugin's OnRecordReceived hook. In online mode a
 * one-slot semaphore, created at initialisation, keeps scan setup and record pre-processing from
 * overlapping, with waits capped at one second.
 */
namespace Melmevo.VBOXTestSuite.PluginBase
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Melmevo.Core;
	using Melmevo.Core.Win;
	using Melmevo.DataSource;
	using Melmevo.MathsChannel;
	using Melmevo.SessionManager;
	using Melmevo.Utilities;
	using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
	using Melmevo.VBOXTestSuite.PluginBase.Settings;
	using Melmevo.Maths;
	using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
	using Melmevo.VBOXTestSuite.PluginBase.Graph;

	#endregion

	/// <summary>
	/// Base Service class for all plugins
	/// </summary>
	public partial class PluginServiceBase
	{
		private const double LowSpeedHeadingHoldThresholdKmh = 0.8;

		private bool? chartPositionLastChangedByUser;

		private DateTime chartPositionChangedTime = DateTime.UtcNow;

		/// <summary>
		/// Internal, so instances can only be created inside this assembly.
		/// </summary>
		internal PluginServiceBase()
		{
		}

		#region Initialising

		/// <summary>
		///   Performs the initialisation of the plugin
		/// </summary>
		/// <param name = "plugin"></param>
		internal void PluginInitialisedMain(PluginViewModelBase plugin)
		{
			// Initialise runs before anything else, so the semaphore and the OnPluginInitialise
			// hook both see an initialised plugin.
			plugin.Initialise();
			// A count of one makes the online-mode Wait(1000)/Release pairs act as a
			// mutual-exclusion lock between scan setup and record pre-processing.
			plugin.onlinemodeSessionRescanLocker = new SemaphoreSlim(1);
			this.OnPluginInitialise(plugin);
		}

		internal void OnDeserializedMain(PluginViewModelBase plugin, System.Runtime.Serialization.StreamingContext context)
		{
			// We are initialising a hidden plugin, so it's obviously visible
			plugin.IsVisible = true;
			// The plugin-specific hook runs before settings deserialisation and initialisation. A
			// multiple-runs-test plugin skips both of those steps below, so this path does not
			// create its semaphore.
			this.OnDeserialized(plugin, context);

			// MRT plugin is a special case. Don't do like an other plugin.
			if (!(plugin is MultipleRunsTestViewModel))
			{
				// Settings finish deserialising before PluginInitialisedMain, so initialisation
				// works with restored settings.
				if (plugin.MySetting != null)
					plugin.MySetting.OnDeserialized(context);

				this.PluginInitialisedMain(plugin);
			}

			if (plugin.HasDashboard)
			{
				// Reattaches the dashboard to this plugin after deserialisation, then rebuilds its
				// gauge menu items.
				plugin.DashBoardVM.Parent = plugin;
				plugin.DashBoardVM.RefreshGaugeMenuItems();
			}
		}

		/// <summary>
		///   This shows or hides a Plugin specific context
		/// </summary>
		/// <param name = "plugin"></param>
		/// <param name = "context"></param>
		/// <param name = "visible"></param>
		protected void ShowOrHideContextIfExists(PluginViewModelBase plugin, LayoutContext context, bool visible)
		{
			// Does nothing when the plugin has no layout.
			plugin.Layout?.ShowOrHideElementWithContextIfExists(context, visible);
		}
		#endregion

		#region Plugin state changing

		/// <summary>
		///   Determines if any of the sessions are filtered
		/// </summary>
		internal void RefreshSessionFilteredStatus(PluginViewModelBase plugin)
		{
			// True only when the global VBB start-record validation choice is unset and at least
			// one host session is a VbbSession with its own choice unset and a shifted start
			// point. Sessions of any other type never count.
			plugin.SessionFiltered =
			!SessionsMaster.Instance.IsStartRecordValidationEnabledByUserForVbb.HasValue &&
			SessionsMaster.Instance.GetSessions(plugin?.HostId).Any(
				c => c is VbbSession b ? !b.IsStartRecordValidationEnabledByUser.HasValue && c.IsStartPointShifted : false);
		}

		/// <summary>
		/// For a smoothed channel, the dependency is the channel being smoothed. If the session
		/// lacks that channel but another non-maths plugin channel produces it, that channel's
		/// dependencies are used instead. Non-smoothed channels delegate directly.
		/// </summary>
		private IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannelMain(SessionBase session, PluginViewModelBase plugin, PluginDefinedChannel pluginChannel)
		{
			if (pluginChannel.IsPluginDefinedSmoothedChannel)
			{
				if (session.GetSessionChannelInfo(pluginChannel.ChannelToSmooth, plugin) == null)
				{
					// Excludes the channel itself, so a smoothed channel cannot resolve to itself.
					var pluginDefinedChannel = plugin.ChannelsComputedByPluginMain.Find(c => c != pluginChannel && !c.IsMathsChannel && pluginChannel.ChannelToSmooth.Equals(c.Channel));

					if (pluginDefinedChannel != null)
						return this.GetDependantChannelsForPluginDefinedChannel(session, plugin, pluginDefinedChannel);
				}

				// If nothing produces the channel, this list holds a single null, which the scan
				// setup filters out.
				return new List<SessionChannelInfo>() { session.GetSessionChannelInfo(pluginChannel.ChannelToSmooth, plugin) };
			}
			else
				return this.GetDependantChannelsForPluginDefinedChannel(session, plugin, pluginChannel);
		}

		/// <summary>
		///   This is called when any of the configuration settings change
		/// </summary>
		internal void OnConfigurationChangedMain(PluginViewModelBase plugin, bool channelSmoothingLevelChanged)
		{
			// Runs the reset steps in order: caches and marks, settings, run selections, regions,
			// restart, dashboard, then notifications and the plugin hook last.
			plugin.ChannelsComputedByPluginCached = null; // These need refreshing in case the channels have changed in settings

			ClearXAxisEventMarks(plugin);

			if (plugin.MySetting != null)
				plugin.MySetting.OnConfigurationChangedMain();

			// Only a smoothing-level change on a multiple-runs-test plugin deselects every run in
			// each of its result grids.
			if (channelSmoothingLevelChanged)
			{
				if (plugin is MultipleRunsTestViewModel)
				{
					(plugin as MultipleRunsTestViewModel).ResultGrids.ForEach(c => c.DeSelectAllRunsCommand.Execute(null));
				}
			}

			// Clear MRT Status
			foreach (var key in plugin.SessionInfos.Keys)
			{
				// Clears regions for every known session, so earlier results never survive a
				// configuration change.
				plugin.SessionInfos[key].ClearAllRegions();
			}

			// Invalidate plugin processed channel status.
			plugin.HasPluginProcessedChannel = null;

			// Restarts through the plugin's own service, after all cached state above has been
			// cleared.
			plugin.GetService().OnRestart(plugin);

			if (plugin.HasDashboard)
			{
				plugin.DashBoardVM.RefreshGaugeMenuItems();
			}

			// Change notifications for the validity and message properties, so bindings re-read
			// them after the restart.
			plugin.PropertyRefresh("ConfigurationInvalid");
			plugin.PropertyRefresh("DataInValid");
			plugin.PropertyRefresh("DataValidationMessage");
			plugin.PropertyRefresh("ValidationMessages");
			plugin.PropertyRefresh("DataBasedWarningMessage");
			this.OnConfigurationChanged(plugin);
		}

		#endregion

		#region State Events
		/// <summary>
		/// Prepares all per-session plugin state before the first record of a scan arrives.
		/// </summary>
		internal void SessionScanInitiatedMain(PluginViewModelBase plugin, SessionBase session)
		{
			bool onlinemodeSemaphoreTaken = false;
			if (plugin.IsInOnlineMode)
			{
				// If the lock is not obtained within one second, setup continues without it, and
				// the finally block releases only a lock that was taken.
				onlinemodeSemaphoreTaken = plugin.onlinemodeSessionRescanLocker.Wait(1000);
			}
			try
			{
				// Only entries with a non-zero smoothing level are kept; the record path relies on
				// this filtered list.
				plugin.SmoothingInformationHavingSmoothLevels = plugin.SmoothingInformation
					.Where(c => c.SmoothLevel != 0).ToList();
				// Online sessions get smoothing initialisation only when loaded or when they are
				// the persistent empty session.
				if (!(session is OnlineSession os) || os.IsLoaded || session is OnlineEmptySession)
				{
					plugin.SmoothingInformationHavingSmoothLevels.ForEach(s => s.SessionInitiated(session, plugin));
				}

				if (plugin.MySetting != null && plugin.MySetting.HasFrequencyDistrubution)
				{
					plugin.MySetting.FrequencyDistributions.ForEach(c => c.SessionInitiated(session, plugin));
				}

				// One front queue per session key, sized by the highest smoothing level. A rescan
				// of the same session reuses its existing queue.
				if (!(session is OnlineSession) &&
					(!plugin.SamplesAtFrontForSmoothing.ContainsKey(session.SessionKey)))
				{
					var recordsAtFrontForSmoothing = new RecordsAtFrontForSmoothing(plugin.HighestSmoothingLevel);
					plugin.SamplesAtFrontForSmoothing.Add(session.SessionKey, recordsAtFrontForSmoothing);
				}
				// Both times go back to zero so the new scan's first record is not compared with
				// the previous scan's times.
				plugin.CurrentUTCTime = 0; // Important, very importantly, reset the utc time.
				plugin.PreviousUTCTime = 0; // Important, very importantly, reset the utc time.

				if (plugin.IsInOnlineMode)
				{
					if (plugin.HasMap)
						plugin.MapVM.TrackingPoints = null;
				}

				// OnlineEmptySessions are special since the session object is persisted throughout and contents cleared on new connection.
				var isEmptySession = session is OnlineEmptySession;
				// The empty online session gets fresh info on every connection and is not added to
				// SessionInfos. Other sessions reuse the info stored under their key.
				PluginLevelSessionInfo psInfo;
				if (isEmptySession)
				{
					plugin.OnlineEmptySession = session as OnlineSession;
					plugin.OnlineNoSessionPluginLevelSessionInfo = new PluginLevelSessionInfo(session, null, plugin, true);
					psInfo = plugin.OnlineNoSessionPluginLevelSessionInfo;
				}
				else
				{
					if (plugin.SessionInfos.ContainsKey(session.SessionKey))
						psInfo = plugin.SessionInfos[session.SessionKey];
					else
					{
						psInfo = new PluginLevelSessionInfo(session, plugin.SessionColourProvider, plugin);
						plugin.SessionInfos.Add(session.SessionKey, psInfo);
						// Rebuilds the list as a snapshot, so bindings see the new session.
						plugin.SessionInfoList = plugin.SessionInfos.Values.ToList();
					}
					// Clears the VBO channel-count tracking that RecordsReceivedMain uses to
					// detect corrupted sessions.
					psInfo.VboChannelsCountInCurrentSessionScan = null;
					psInfo.VboSessionCorrupted = false;
					plugin.LastSessionInitiated = psInfo;
					plugin.PropertyRefresh("HasSessions");
					plugin.PropertyRefresh("SessionInfoList");
					plugin.PropertyRefresh("IsAnyFileModified");
					plugin.PropertyRefresh("FileModifiedMessage");
				}

				// Dependencies are rebuilt for non-maths channels before every channel's
				// SessionInitiated runs, so each channel starts with current dependencies.
				plugin.ChannelsComputedByPluginCached = null; // Discard previous, obsolete channels.
				plugin.ChannelsComputedByPluginMain.Where(d => d.IsMathsChannel == false)
				.ToList()
				.ForEach(c => c.DependantChannels = this.GetDependantChannelsForPluginDefinedChannelMain(session, plugin, c)?.Where(f => f != null).Select(ch => ch.ToMelmevoChannel(false, false)).ToList());
				plugin.ChannelsComputedByPluginMain.ToList()
					.ForEach(c => c.SessionInitiated(session, plugin));

				if (plugin.IsInOnlineMode && plugin.OnlineNoSessionPluginLevelSessionInfo != null && !(plugin is MultipleRunsTestViewModel) && !plugin.IsReloadingLonely)
				{
					// Copies the vehicle points gathered while no session was open into this
					// session as new VehiclePoint objects, then commits them.
					psInfo.SessionData.VehiclePoints = plugin.OnlineNoSessionPluginLevelSessionInfo.SessionData.VehiclePoints?.Select(p => new VehiclePoint(p.No, p.X, p.Y)
					{
						RadiusOfTurn = p.RadiusOfTurn
					}).ToList();
					psInfo.SessionData.Commit();
				}

				// Calculated channels are registered before available channels are refreshed, so
				// the refresh includes them.
				CalculatedChannelService.RegisterDynamicCalculatedChannels(session);
				plugin.RefreshAvailableChannels();

				this.RefreshDataSmoother(plugin, session);

				this.AddExtraPluginLevelChannels(session, plugin);

				if (plugin.MySetting != null)
				{
					plugin.MySetting.SetSessionChannels(session);
				}

				if (!isEmptySession)
				{
					if (plugin.MapVM != null)
					{
						plugin.GetXYComparePerScanState(session.SessionKey).Reset();
					}
					// The plugin hook runs synchronously on the UI dispatcher. The empty online
					// session instead gets the online-connection hooks.
					Helper.ApplicationCurrentDispatcher.Invoke(() => this.OnSessionScanInitiated(plugin, session));
				}
				else
				{
					this.OnOnlineConnection((OnlineEmptySession)session, plugin);
					if (plugin.HasDashboard)
						plugin.DashBoardVM?.OnOnlineConnection((OnlineEmptySession)session);
				}

				// Drops intermediate maths data from the previous scan.
				plugin.MathsChannelIntermediateDataByChannelGroup.Clear();

				// The empty online session never counts as loading.
				plugin.IsSessionLoading = !isEmptySession;
				plugin.IsFileSessionLoading = session.IsFile;

				if (session is OnlineSession)
				{
					if (plugin.HasMap)
						plugin.MapVM.ResetMapRefreshDelay();
					if (plugin.HasGraph)
					{
						// Online sessions put graphs in whole-session mode; the argument is false
						// only for multiple-runs-test plugins.
						plugin.GraphVMCollection.ToList().ForEach(c => c.SetDefaultWholeSessionMode(!(plugin is MultipleRunsTestViewModel), out _));
					}
				}
				if (plugin.GraphVMCollection != null)
				{
					foreach (var graph in plugin.GraphVMCollection)
					{
						graph.SessionInitiated();
					}
				}
				if (plugin.HasMap)
				{
					plugin.MapVM.SessionInitiated(session);
				}
				if (plugin.InitialSettingsDialogOpeningForCustomSettings)
				{
					this.ShowSettingsDialog(plugin);
				}
			}
			finally
			{
				if (onlinemodeSemaphoreTaken)
				{
					plugin.onlinemodeSessionRescanLocker.Release();
				}
			}
		}

		/// <summary>
		/// The calibration hook runs first. Available channels are refreshed only when the plugin
		/// defines at least one calibration type.
		/// </summary>
		internal void CalibrationInitiatedOnSessionMain(PluginViewModelBase plugin, SessionBase session)
		{
			this.OnCalibrationInitiatedOnSession(plugin, session);
			if (plugin?.CalibrationTypes != null && plugin.CalibrationTypes.Count() > 0)
			{
				plugin?.RefreshAvailableChannels();
			}
		}

		/// <summary>
		/// Registers non-smoothed plugin channels: VBB sessions get a channel definition with its
		/// group, others get the channel in the GPS group. Each non-zero smoothing entry gets a
		/// replacement definition captioned with " Smoothed".
		/// </summary>
		private void AddExtraPluginLevelChannels(SessionBase session, PluginViewModelBase plugin)
		{
			plugin.ChannelsComputedByPluginMain.Where(c => !c.IsPluginDefinedSmoothedChannel).ForEach(chnl =>
			{
				if (session is VbbSession vbbSession)
					vbbSession.AddChannelDefinition(plugin.ContentID, chnl.Channel.Name, chnl.Channel.Units, chnl.GroupId);
				else
					session.AddChannelInGpsGroup(chnl.Channel, plugin.ContentID);
			});

			plugin.SmoothingInformation.Where(c => c.SmoothLevel != 0).ForEach(chnl =>
			{
				session.AddChannelDefinitionForReplacedChannel(plugin.ContentID, chnl.Channel.Channel, chnl.Channel.CaptionWithoutUnits + " Smoothed");
			});
		}


		/// <summary>
		///   Session data has been committed
		/// </summary>
		internal void SessionDataComitedMain(PluginViewModelBase plugin, bool goingtoRescanData)
		{
			// Notifications come before the hook, so validation bindings update whatever the hook
			// does.
			plugin.PropertyRefresh("DataInValid");
			plugin.PropertyRefresh("DataValidationMessage");
			plugin.PropertyRefresh("ValidationMessages");
			plugin.PropertyRefresh("DataBasedWarningMessage");
			this.OnSessionDataChanged(plugin, goingtoRescanData);
		}

		internal void RecordsReceivedMain(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record, bool passToDashboard, bool passToTest, int progressPercentage, bool passingFinalSamplesStoredInSmoothingQueue = false)
		{
			// Handles one record. Some records end early: VBB records when unsupported, VBO
			// records with a mismatched channel count, dashboard-only records, and records still
			// filling the smoothing queue.
			if (record == null)
				throw new ArgumentNullException("record");

			// VBB not supported yet.
			if (plugin.NotSupportingVbbForNow && session is VbbSession)
			{
				return;
			}

			// The first VBO record fixes the channel count for the scan. Example: the first record
			// has 20 channels and a later one has 19. The session is then flagged as corrupted,
			// the warning is raised once, and every mismatched record is dropped before progress
			// is updated.
			if (session is VboSession)
			{
				if (plugin.SessionInfos.TryGetValue(session.SessionKey, out var sessionInfo) && sessionInfo != null)
				{
					var channelsCount = record.ChannelsCount;
					if (!sessionInfo.VboChannelsCountInCurrentSessionScan.HasValue)
					{
						sessionInfo.VboChannelsCountInCurrentSessionScan = channelsCount;
					}
					else if (channelsCount != sessionInfo.VboChannelsCountInCurrentSessionScan.Value)
					{
						if (!sessionInfo.VboSessionCorrupted)
						{
							sessionInfo.VboSessionCorrupted = true;
							plugin.PropertyRefresh("DataBasedWarningMessage");
						}
						return;
					}
				}
			}

			passToTest = passToTest && !plugin.CantRunTestOnCurrentSession;
			if (record.HasData)
			{
				// Dashboard-only records reach only the dashboard, using their own time, speed and
				// distance (zero when missing). They skip all plugin processing.
				if (record.DashboardOnlyData && passToDashboard && plugin.HasDashboard)
				{
					plugin.DashBoardVM.SampleReceived(session, record, (TimeSeconds)record.GetUtcTimeIncludingDay(), (SpeedKilometresPerHour)record.GetChannelValue(VBoxChannel.Speed, plugin, false).GetValueOrDefault(), (DistanceMetres)record.GetChannelValue("Distance", plugin, false).GetValueOrDefault(), false);
					return;
				}

				//Map might show gps positions only.
				{
					if (record is GNSSGroupChannelsRecord gnssRecord)
					{
						// Only GPS records have speed channel.
						plugin.CurrentGPSRecord = gnssRecord;
					}

					plugin.CurrentUTCTime = record.GetUtcTimeIncludingDay();

					var recordsAtFrontForSmoothing = plugin.SamplesAtFrontForSmoothing.ContainsKey(session.SessionKey) ? plugin.SamplesAtFrontForSmoothing[session.SessionKey] : null;

					// The queue path is used only for non-online sessions with smoothing enabled,
					// and not while the final queued samples are being flushed.
					if (!(session is OnlineSession) && plugin.HighestSmoothingLevel > 0 && !passingFinalSamplesStoredInSmoothingQueue && recordsAtFrontForSmoothing != null)
					{
						// While the queue count is below the highest level, the record is
						// processed, smoothed against the queue, queued, and nothing further
						// happens. Example: at level 3, counts 0, 1 and 2 only queue.
						if (recordsAtFrontForSmoothing.FrontQueueCount(record) < plugin.HighestSmoothingLevel)
						{
							this.PopulatePluginDefinedChannels(plugin, session, record);

							bool onlinemodeSemaphoreTaken = false;
							if (plugin.IsInOnlineMode)
							{
								onlinemodeSemaphoreTaken = plugin.onlinemodeSessionRescanLocker.Wait(1000);
							}
							try
							{
								this.OnRecordReceivedPreProcess(plugin, session, record);
							}
							finally
							{
								if (onlinemodeSemaphoreTaken)
								{
									plugin.onlinemodeSessionRescanLocker.Release();
								}
							}
							RecordReceivedPreProcessMain(plugin, session, record);
							this.CalculateMathsChannels(plugin, session, record, plugin.ChannelsComputedByPluginMain.Where(c => c.IsMathsChannel && (c.ReadyForCalculation || session is OnlineEmptySession)).Select(d => d.MathsChannel).ToList());
							this.ApplySmoothingBasedOnConfig(plugin, session, record, recordsAtFrontForSmoothing.GetRecordsInFrontQueue(record));

							recordsAtFrontForSmoothing.AddToQueueAndGetLastOne(
								record, passToDashboard, passToTest);
							return;
						}
						else
						{
							this.PopulatePluginDefinedChannels(plugin, session, record);

							bool onlinemodeSemaphoreTaken = false;
							if (plugin.IsInOnlineMode)
							{
								onlinemodeSemaphoreTaken = plugin.onlinemodeSessionRescanLocker.Wait(1000);
							}
							try
							{
								this.OnRecordReceivedPreProcess(plugin, session, record);
							}
							finally
							{
								if (onlinemodeSemaphoreTaken)
								{
									plugin.onlinemodeSessionRescanLocker.Release();
								}
							}
							RecordReceivedPreProcessMain(plugin, session, record);
							this.CalculateMathsChannels(plugin, session, record, plugin.ChannelsComputedByPluginMain.Where(c => c.IsMathsChannel && (c.ReadyForCalculation || session is OnlineEmptySession)).Select(d => d.MathsChannel).ToList());
							// From here on the record returned by the queue replaces the incoming
							// one. Its FitForTest flag can veto passing it to the test.
							record = recordsAtFrontForSmoothing.AddToQueueAndGetLastOne(
								record, passToDashboard, passToTest);
							passToTest = ((record as GNSSGroupChannelsRecord)?.FitForTest ?? false) && passToTest;
						}
					}

					// Full population and maths run here when there is no queue or the queue
					// reports no front records for the current record.
					if (recordsAtFrontForSmoothing == null || recordsAtFrontForSmoothing.FrontQueueCount(record) == 0)
					{
						this.PopulatePluginDefinedChannels(plugin, session, record);
						bool onlinemodeSemaphoreTaken = false;
						if (plugin.IsInOnlineMode)
						{
							onlinemodeSemaphoreTaken = plugin.onlinemodeSessionRescanLocker.Wait(1000);
						}
						try
						{
							this.OnRecordReceivedPreProcess(plugin, session, record);
						}
						finally
						{
							if (onlinemodeSemaphoreTaken)
							{
								plugin.onlinemodeSessionRescanLocker.Release();
							}
						}
						RecordReceivedPreProcessMain(plugin, session, record);
						this.CalculateMathsChannels(plugin, session, record, plugin.ChannelsComputedByPluginMain.Where(c => c.IsMathsChannel && (c.ReadyForCalculation || session is OnlineEmptySession)).Select(d => d.MathsChannel).ToList());
					}

					// Smoothing uses the queue's front records when a queue exists, and null
					// otherwise.
					this.ApplySmoothingBasedOnConfig(plugin, session, record, recordsAtFrontForSmoothing?.GetRecordsInFrontQueue(record));

					if (passToDashboard && plugin.HasDashboard && record is GNSSGroupChannelsRecord)
					{
						plugin.DashBoardVM.SampleReceived(session, record, (TimeSeconds)plugin.CurrentUTCTime, (SpeedKilometresPerHour)plugin.CurrentSpeed, (DistanceMetres)plugin.CurrentDistance, false);
					}

					// A progress of zero marks the first sample, so the minimum restarts from the
					// current speed.
					if (plugin.SampleProgress == 0 || plugin.CurrentSpeed < plugin.MinSpeed)
						plugin.MinSpeed = plugin.CurrentSpeed;
					if (plugin.CurrentSpeed > plugin.MaxSpeed)
						plugin.MaxSpeed = plugin.CurrentSpeed;
					// Gate capture needs a pending gate, a location and at least the minimum
					// speed. The first qualifying record sets the first point and records the
					// distance travelled.
					if ((plugin.GateForOnlineCapturing != null) &&
						record.HasLocation(session, out LatitudeMinutes l, out LongitudeMinutes ll) &&
						plugin.CurrentSpeed >= (double)SpeedConstants.MinimumSpeedKilometresPerHour)
					{
						var dist = record.GetChannelValue(VBoxChannel.Distance).GetValueOrDefault();
						if (plugin.GateForOnlineCapturing.IsFirstPointEmpty)
						{
							plugin.GateForOnlineCapturing.SetFirstPoint(l, ll, (DistanceMetres)dist);
							plugin.GateForOnlineCapturing.Distance = (DistanceMetres)plugin.CurrentDistance;
						}
						else
						{
							// A null distance makes the comparison false. Example: first point at
							// 120.0 m, so the second point is set at 121.0 m or later.
							var distanceBetweenPoints = plugin.CurrentDistance - (double?)plugin.GateForOnlineCapturing.Distance;
							if (distanceBetweenPoints >= 1.0)
							{
								plugin.GateForOnlineCapturing.SetSecondPoint(l, ll, (DistanceMetres)dist);

								// The captured gate becomes the selected gate on the UI thread,
								// and capture ends by clearing the pending gate.
								Helper.ApplicationCurrentDispatcher.Invoke(() =>
								{
									plugin.CurrentlySelectedGate = plugin.GateForOnlineCapturing;
									plugin.GateForOnlineCapturing = null;

									plugin.RefreshDataValidationMessage();
									plugin.RefreshGatesDataSource();
									plugin.EditOK(null);
								});
							}
						}
					}
				}
			}

			// Progress and the OnRecordReceived hook run even for records without data.
			plugin.SampleProgress = progressPercentage;
			this.OnRecordReceived(plugin, session, record, passToTest);

			// In online mode the dashboard then gets a post-process call with the last processed
			// sample, if one exists.
			if (plugin.IsInOnlineMode & passToDashboard && plugin.HasDashboard && plugin.lastSampleProcessed != null)
			{
				plugin.DashBoardVM.SampleReceivedPostProcessInOnlineMode(plugin.lastSampleProcessed, (TimeSeconds)plugin.CurrentUTCTime, (SpeedKilometresPerHour)plugin.CurrentSpeed, (DistanceMetres)plugin.CurrentDistance);
			}
		}

		#endregion

	}
}
