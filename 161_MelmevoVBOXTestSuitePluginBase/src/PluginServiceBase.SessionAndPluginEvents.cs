/*
 * Handles the session and plugin lifecycle for a plugin view model passed in as an argument. It
 * covers finished, aborted or cancelled session scans, session removal, restarting sample
 * collection, unit changes, loading and closing the plugin, and marking time events. Each handler
 * updates the plugin's loading and drawing flags, refreshes graphs, map and dashboard, and then
 * calls the matching On... method. In online mode the scan handlers wait up to one second on
 * onlinemodeSessionRescanLocker, while removal waits on SessionRemovingLocker. PluginLoadedMain
 * registers messenger handlers once with this service as recipient, and PluginClosedMain
 * unregisters them all.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.MathsChannel;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.SessionManager.Messages;
using Melmevo.SessionManager.Sessions.Messages;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.ALCAN;
using Melmevo.VBOXTestSuite.PluginBase.Analysis.CircuitTest;
using Melmevo.VBOXTestSuite.PluginBase.Analysis.MultipleSessionTest;
using Melmevo.VBOXTestSuite.PluginBase.AntilockBrakingSystemTest;
using Melmevo.VBOXTestSuite.PluginBase.Dashboard;
using Melmevo.VBOXTestSuite.PluginBase.Do160;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.GVITS;
using Melmevo.VBOXTestSuite.PluginBase.LaneChangeControlTest;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.NewEuroNCAP;
using Melmevo.VBOXTestSuite.PluginBase.PGTest;
using Melmevo.VBOXTestSuite.PluginBase.SideGuard;
using Melmevo.VBOXTestSuite.PluginBase.TimeGraphPlugin;
using Melmevo.VBOXTestSuite.PluginBase.TimeLine;
using Melmevo.VBOXTestSuite.PluginBase.ValidationSummary;
using Melmevo.VBOXTestSuite.PluginBase.VehicleDynamics;
using Melmevo.VBOXTestSuite.PluginBase.WheelSpeedPulse;
using Melmevo.VBOXTestSuite.PluginBase.WorkFlowSurveyTest;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Serialization;
using Melmevo.VBOXTestSuite.PluginBase.GVITS.GVITS_RLP056_0006;
using static Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase;
using Encoding = System.Text.Encoding;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	/// <summary>
	/// base service class for all the plugins
	/// </summary>
	public partial class PluginServiceBase
	{
		/// <summary>
		/// Runs once per scanned session. It first flushes pending smoothing samples and finalises
		/// computed channels. Only when allSessionsLoaded is true does it also clear the loading
		/// flags, refresh frames and start a background task that waits for drawing to finish.
		/// Intermediate sessions of a multi-session load only mark
		/// MultipleSessionsLoadingInProgress.
		/// </summary>
		internal void SessionScanFinishedMain(PluginViewModelBase plugin, SessionBase session,
												bool allSessionsLoaded, List<string> sessionsJustLoaded,
												bool sessionRescanning,
												List<ChannelInfo> smoothLevelChangedChannels,
												bool cutReload, bool videoSyncReload,
												bool reloadingAfterLatLongChannelChange)
		{
			//This is required as the onlinemodeSessionRescanLocker will be disposed in that scenario
			// and lead to yield on closed waithandle
			var isLocked = false;
			if (plugin.IsInOnlineMode)
			{
				// A timed-out wait does not stop the handler, which runs unlocked. isLocked
				// records whether a Release is owed in the finally block.
				isLocked = plugin.onlinemodeSessionRescanLocker.Wait(1000);
			}
			try
			{
				// second: attend to samples not collected for smoothing yet at the end
				var samplesAtFront = plugin.SamplesAtFrontForSmoothing.ContainsKey(session.SessionKey)
										? plugin.SamplesAtFrontForSmoothing[session.SessionKey]
										: null;
				// Records still held back for smoothing are replayed through RecordsReceivedMain
				// with progress 100. The session's entry is then removed, so a later scan of the
				// same key starts with no leftover samples.
				if (samplesAtFront != null)
				{
					foreach (var (channelsRecord, trueForPluginDefinedChannels, trueForSmoothingChannels) in samplesAtFront.GetFinalRecords())
					{
						RecordsReceivedMain(plugin, session, channelsRecord, trueForPluginDefinedChannels,
							trueForSmoothingChannels, 100, true);
					}
					plugin.SamplesAtFrontForSmoothing.Remove(session.SessionKey);
				}

				// Online sessions are excluded here, and SessionScanAbortedMain applies the same
				// exclusion.
				if (!(session is OnlineSession))
				{
					plugin.SmoothingInformationHavingSmoothLevels.ForEach(c => c.SessionLoadCompleteOrAborted());
				}

				// The callbacks run over a copy of the collection, so changes made to
				// ChannelsComputedByPluginMain during SessionComplete do not disturb the loop.
				var pluginDefinedChannels = plugin.ChannelsComputedByPluginMain.ToList();
				pluginDefinedChannels.ForEach(c => c.SessionComplete(session));
				if (session is VbbSession vbbSession)
				{
					DoRescanForMathsChannelIfNecessary(plugin, vbbSession);
				}

				// This flag stays true between sessions of a multi-session load. It is cleared
				// when the last session finishes or when a scan aborts.
				if (!allSessionsLoaded)
				{
					plugin.MultipleSessionsLoadingInProgress = true;
				}
				plugin.PropertyRefresh(nameof(plugin.GraphVM));
				plugin.PropertyRefresh(nameof(plugin.MapVM));
				CommandHelper.DoEvents(DispatcherPriority.Background);
				if (allSessionsLoaded)
				{
					//This is false as soon as single nav mode is loaded for the first time
					//or when the settings changed in offline mode
					plugin.RescanRequired = false;

					plugin.SmoothingInformation.ForEach(c => c.RequireChannelRequery = false);
					// The session loop stops at the first session for which FixGateData reports a
					// change. In that case the configuration is raised again and the method
					// returns early. Commits, OnSessionScanFinished and the frame refresh are
					// skipped, but the finally block still releases the lock.
					if (OldGatesSettingsHeightHelper.Instance.GateDataNeedFixing(plugin.MySetting))
					{
						bool GateElevationChangedSomeWhere = false;
						foreach (var item in plugin.SessionInfoList)
						{
							if (OldGatesSettingsHeightHelper.Instance.FixGateData(
									SessionsMaster.Instance.GetSession(plugin?.HostId, item.SessionKey).GetAllRecords(),
									plugin.mySetting, out bool GateElevationDetailsChanged))
							{
								GateElevationChangedSomeWhere = true;
								plugin.GateElevationDetailsChanged = GateElevationDetailsChanged;
								break;
							}
						}
						if (GateElevationChangedSomeWhere)
						{
							plugin.RaiseConfigurationChanged(null, null, false);
							return;
						}
					}
				}

				// Areas and gates are committed and previously used time events are cleared after
				// every session scan, not only after the last one.
				if (plugin.MySetting != null)
				{
					plugin.MySetting.AreasCommited();
					plugin.MySetting.GatesCommited();
					plugin.MySetting.ClearPreviouslyUsedTimeEvents();
				}
				OnSessionScanFinished(plugin, session);
				// Available channels are refreshed and every graph is fully redrawn only on a
				// rescan of a session that has dynamic calculated channels.
				if (sessionRescanning && CalculatedChannelService.HasAnyDynamicCalculatedChannels(session))
				{
					plugin.RefreshAvailableChannels();
					plugin.GraphVMCollection?.ForEach(c => c.DrawFull());
				}

				if (allSessionsLoaded)
				{
					// The session that just finished scanning is marked active. On a multi-session
					// load this is the last session to complete.
					var lastAddedSessionInfo =
						plugin.SessionInfos.Values.FirstOrDefault(c => c.SessionKey == session.SessionKey);
					if (lastAddedSessionInfo != null)
					{
						lastAddedSessionInfo.IsActive = true;
					}

					plugin.DrawingInBackground = true;
					plugin.IsSessionLoading = false;
					plugin.IsFileSessionLoading = false;
					plugin.IsReloadingLonely = false;
					plugin.MultipleSessionsLoadingInProgress = false;
					plugin.SampleProgress = 100;
					// A null or empty smoothLevelChangedChannels list gives false. The fifth
					// argument is true only when graph refreshing on load, smoothing reload and
					// cut reload are all false. For example, cutReload = true makes it false.
					var smoothingReload = smoothLevelChangedChannels != null && smoothLevelChangedChannels.Count != 0;
					RefreshFramesBasedOnSessionLoadedOrRemoved(plugin, true, sessionRescanning, sessionsJustLoaded,
						!(plugin.RequiresGraphRefreshingOnSessionLoading | smoothingReload | cutReload),
						smoothLevelChangedChannels, cutReload, videoSyncReload, reloadingAfterLatLongChannelChange);
					RefreshSessionFilteredStatus(plugin);

					//Redraw if pan or zoom occurred during loading.
					_ = Task.Run(async () =>
								{
									// Because && binds tighter than ||, this polls every 100 ms
									// while (HasGraph and any graph is loading) or (HasMap and the
									// map is loading).
									while (plugin.HasGraph && plugin.GraphVMCollection.Any(c => c.Loading) ||
											(plugin.HasMap && plugin.MapVM.Loading))
									{
										await Task.Delay(100);
									}
									plugin.DrawingInBackground = false;
									// Stored temporary data is cleared on every VbbSession of this
									// host. A forced collection runs only if at least one session
									// actually cleared something. OnAllSessionScansFinished and
									// the time-event refresh run afterwards, on this thread-pool
									// task.
									var clearedTemporaryStorage = false;
									SessionsMaster.Instance.GetSessions(plugin?.HostId).ForEach(s =>
									{
										if (s is VbbSession vbbSession && vbbSession.ClearTemporarilyStoredData())
										{
											clearedTemporaryStorage = true;
										}
									});
									if (clearedTemporaryStorage)
									{
										GC.Collect();
									}
									OnAllSessionScansFinished(plugin, smoothingReload);
									plugin.RefreshAvailableTimeEvents();
								});
				}

				// The settings dialog opens automatically only after the first complete offline
				// load of an active custom plugin with settings. It does not open on a rescan.
				// BeginInvoke at Loaded priority queues it behind pending dispatcher work instead
				// of opening it inline.
				if (plugin.IsActive & allSessionsLoaded & !sessionRescanning && !plugin.FilesAlreadyLoadedByUser &&
					plugin.IsCustom && plugin.HasSettings && !plugin.IsInOnlineMode &&
					!plugin.CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode)
				{
					Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() =>
					{ plugin.Edit(null); }), DispatcherPriority.Loaded);
				}

				// Setting this flag stops the automatic dialog on later loads. It is reset only
				// when the last session is removed for rescanning.
				if (allSessionsLoaded && !plugin.IsInOnlineMode)
				{
					plugin.FilesAlreadyLoadedByUser = true;
				}
				plugin.RefreshDataValidationMessage();
				if (allSessionsLoaded)
				{
					CommandManager.InvalidateRequerySuggested();
					plugin.PastSessionColorsBeforeCut.Clear(); // because recording starts before real capturing
					if (plugin.IsActive)
					{
						// Only the active plugin writes the log entry.
						Log(plugin);
					}
				}
				// These are cleared after every session scan, whether or not all sessions have
				// loaded.
				plugin.LastSessionInitiated = null;
				plugin.CurrentGPSRecord = null;
				plugin.PropertyRefresh(nameof(plugin.ShowCalibrationDataLogWarning));
			}
			finally
			{
				if (isLocked)
				{
					plugin.onlinemodeSessionRescanLocker.Release();
				}
			}
		}

		/// <summary>
		/// Passes null to each graph's RefreshTimeEvents and then rebuilds the plugin's list of
		/// available time events.
		/// </summary>
		internal void RefreshTimeEvents(PluginViewModelBase plugin)
		{
			plugin.GraphVMCollection.ForEach(g => g.RefreshTimeEvents(null));
			plugin.RefreshAvailableTimeEvents();
		}

		/// <summary>
		/// Undoes a partial load. It removes the session synchronously on the dispatcher with
		/// removedForRescanning false, so the session's colour is given back. It then resets the
		/// loading flags with progress 0, where a finished scan leaves 100.
		/// </summary>
		internal void SessionScanAbortedMain(PluginViewModelBase plugin, SessionBase session)
		{
			//This is required as the onlinemodeSessionRescanLocker will be disposed in that scenario
			// and lead to yield on closed waithandle
			var isLocked = false;
			if (plugin.IsInOnlineMode)
			{
				isLocked = plugin.onlinemodeSessionRescanLocker.Wait(1000);
			}
			try
			{
				if (!(session is OnlineSession))
				{
					plugin.SmoothingInformationHavingSmoothLevels.ForEach(c => c.SessionLoadCompleteOrAborted());
				}
				Helper.ApplicationCurrentDispatcher.Invoke(() => SessionRemovedMain(plugin, session, false, false));
				plugin.IsSessionLoading = false;
				plugin.IsFileSessionLoading = false;
				plugin.IsReloadingLonely = false;
				plugin.MultipleSessionsLoadingInProgress = false;
				plugin.SampleProgress = 0;
				OnSessionScanAborted(plugin, session);
			}
			finally
			{
				if (isLocked)
				{
					plugin.onlinemodeSessionRescanLocker.Release();
				}
			}
		}

		/// <summary>
		/// Sets RescanRequired back to true so the skipped rescan is still pending. The flags are
		/// set before the try block, and only OnRestart runs inside it.
		/// </summary>
		internal void SessionReScanCancelledMain(PluginViewModelBase plugin, SessionBase session)
		{
			//This is required as the onlinemodeSessionRescanLocker will be disposed in that scenario
			// and lead to yield on closed waithandle
			var isLocked = false;
			if (plugin.IsInOnlineMode)
			{
				isLocked = plugin.onlinemodeSessionRescanLocker.Wait(1000);
			}
			plugin.RescanRequired = true;
			plugin.IsReloadingLonely = false;
			try
			{
				OnRestart(plugin);
			}
			finally
			{
				if (isLocked)
				{
					plugin.onlinemodeSessionRescanLocker.Release();
				}
			}
		}

		internal void SessionBeforeRemoveMain(PluginViewModelBase plugin, SessionBase session,
												bool removedForRescanning, bool resetMode = false)
		{
			// Any replay in progress is stopped before OnSessionBeforeRemove is called.
			if (plugin.TheReplayDriver.IsPlaying)
			{
				plugin.TheReplayDriver.Stop(false);
			}
			OnSessionBeforeRemove(plugin, session, removedForRescanning, resetMode);
		}

		/// <summary>
		/// Waits on SessionRemovingLocker with no timeout, so removals run one at a time, and
		/// IsSessionRemoving stays true until the finally block. For a null session or an unknown
		/// key, only the computed channels are notified and nothing else changes.
		/// </summary>
		internal void SessionRemovedMain(PluginViewModelBase plugin, SessionBase session,
										  bool removedForRescanning = false, bool resetMode = false)
		{
			plugin.SessionRemovingLocker.Wait();
			plugin.IsSessionRemoving = true;
			try
			{
				plugin.ChannelsComputedByPluginMain.ToList().ForEach(c => c.SessionRemoved(session));
				if (plugin.SessionInfos != null)
				{
					if (session?.SessionKey != null && plugin.SessionInfos.ContainsKey(session.SessionKey))
					{
						// Each region colour is always returned to the colour provider. The
						// session's own colour is returned only when the removal is not part of a
						// rescan.
						foreach (var region in plugin.SessionInfos[session.SessionKey].Regions)
						{
							plugin.SessionColourProvider.ColorGivenBack = region.Colour;
						}
						var sessionColour = plugin.SessionInfos[session.SessionKey].Colour;
						var removedSessionInfo = plugin.SessionInfos[session.SessionKey];
						plugin.SessionInfos.Remove(session.SessionKey);
						// The list is rebuilt from the dictionary so that bindings see the session
						// removed.
						plugin.SessionInfoList = plugin.SessionInfos.Values.ToList();
						if (!removedForRescanning)
						{
							plugin.SessionColourProvider.ColorGivenBack = sessionColour;
						}

						// On a rescan only property notifications are raised. When the last
						// session goes, FilesAlreadyLoadedByUser is reset, which re-enables the
						// automatic settings dialog, and the x-axis event marks are cleared.
						if (removedForRescanning)
						{
							plugin.PropertyRefresh(nameof(plugin.SessionInfoList));
							plugin.PropertyRefresh(nameof(plugin.HasSessions));
							if (plugin.SessionInfos.Count == 0)
							{
								plugin.FilesAlreadyLoadedByUser = false;
								ClearXAxisEventMarks(plugin);
							}
						}
						else if (plugin.HasSessions)
						{
							plugin.RefreshAvailableChannels();
						}

						if (plugin.HasDashboard)
						{
							plugin.DashBoardVM.SessionRemoved(session);
						}
						plugin.DrawingInBackground = true;
						RefreshFramesBasedOnSessionLoadedOrRemoved(plugin, false, removedForRescanning,
							new List<string> { session.SessionKey }, false, null, false, false, false);
						plugin.PropertyRefresh(nameof(plugin.GraphVM));
						plugin.PropertyRefresh(nameof(plugin.MapVM));
						plugin.PropertyRefresh(nameof(plugin.IsAnyFileModified));
						OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
						// The session info is disposed only after OnSessionRemoved has run.
						removedSessionInfo.Dispose();
						OnSessionEnabledChanged(plugin, null);
						RefreshSessionFilteredStatus(plugin);
						plugin.RefreshAvailableTimeEvents();
						// A single remaining session becomes selected. Except in
						// MultipleRunsTestViewModel, if no session is active the last one in the
						// list is made active. For example, removing active B from [A, B] leaves A
						// selected and active.
						if (plugin.SessionInfoList.Count == 1)
						{
							plugin.SessionInfoList[0].IsSelected = true;
						}
						if (plugin.SessionInfoList.Count != 0 && !(plugin is MultipleRunsTestViewModel))
						{
							if (plugin.SessionInfoList.All(c => !c.IsActive))
							{
								plugin.SessionInfoList[plugin.SessionInfoList.Count - 1].IsActive = true;
							}
						}

						// Polls every 100 ms until no graph is loading, then processes background
						// dispatcher work and waits one more second before clearing
						// DrawingInBackground.
						_ = Task.Run(async () =>
									{
										while (plugin.GraphVMCollection.Any(c => c.Loading))
										{
											await Task.Delay(100);
										}
										CommandHelper.DoEvents(DispatcherPriority.Background);
										await Task.Delay(1000);
										plugin.DrawingInBackground = false;
									});
					}
				}
			}
			finally
			{
				plugin.IsSessionRemoving = false;
				plugin.SessionRemovingLocker.Release();
			}
		}

		internal void RestartSampleCollectionMain(PluginViewModelBase plugin)
		{
			// Runs synchronously on the dispatcher. It restarts each graph, then the map and the
			// dashboard if present, and finally calls OnRestart.
			Helper.ApplicationCurrentDispatcher.Invoke(() =>
													  {
														  if (plugin.GraphVMCollection != null)
														  {
															  foreach (var graph in plugin.GraphVMCollection)
															  {
																  graph.Restart();
															  }
														  }
														  if (plugin.HasMap)
														  {
															  plugin.MapVM.Restart();
														  }
														  if (plugin.HasDashboard)
														  {
															  plugin.DashBoardVM.Restart();
														  }
														  OnRestart(plugin);
													  });
		}

		/// <summary>
		/// Notifies the plugin first, then available channels, graphs, map, settings, the heading
		/// text and the dashboard. Null collections and absent map or dashboard are skipped.
		/// </summary>
		internal void RefreshUnits(PluginViewModelBase plugin)
		{
			plugin.OnUnitsChanged();
			if (plugin.AvailableChannels != null)
			{
				foreach (var availableChannel in plugin.AvailableChannels)
				{
					availableChannel.RefreshUnits();
				}
			}
			if (plugin.GraphVMCollection != null)
			{
				foreach (var graphAreaViewModel in plugin.GraphVMCollection)
				{
					graphAreaViewModel.RefreshUnits(true);
				}
			}
			if (plugin.HasMap)
			{
				plugin.MapVM.RefreshUnits(true);
			}

			if (plugin.MySetting != null)
			{
				plugin.MySetting.OnRefreshUnits();
			}
			plugin.RaisePropertyChangeFromOutside(nameof(plugin.HeadingWithParametersToDisplay));
			if (plugin.HasDashboard)
			{
				plugin.DashBoardVM.RefreshUnits();
			}
		}

		internal void PluginClosedMain(PluginViewModelBase plugin)
		{
			OnPluginClosing(plugin);
			// Removes every messenger registration made with this service as recipient, undoing
			// the registrations made in PluginLoadedMain.
			WeakReferenceMessenger.Default.UnregisterAll(this);
		}

		/// <summary>
		/// On the first call it registers message handlers, creates graphs, raises the
		/// configuration and draws the map. On later calls it only raises the configuration if a
		/// rescan is pending. Both paths end with OnSessionEnabledChanged(plugin, null).
		/// </summary>
		internal void PluginLoadedMain(PluginViewModelBase plugin)
		{
			if (plugin.IsPluginLoaded == false)
			{
				#region Event Handlers

				WeakReferenceMessenger.Default.Register<PluginLevelSessionSelectionChangedMessage>(this, PluginSessionInfo_SelectionChanged);

				WeakReferenceMessenger.Default.Register<PluginLevelSessionActiveChangedMessage>(this, PluginSessionInfo_ActiveChanged);

				WeakReferenceMessenger.Default.Register<PluginLevelSessionClosedMessage>(this, PluginSessionInfo_Closed);

				// Each session whose colour equals the old colour is recoloured. The first entry
				// takes TroughColours[0]. Any other entry takes the trough colour at the index of
				// the first session whose colour values still match its own default trough colour,
				// and stays unchanged if none matches. The loop stops at the first null entry.
				WeakReferenceMessenger.Default.Register<PluginLevelSessionColourChangedMessage>(this, (o, eventArguments) =>
				{
					//Turn off the old colour.
					for (int i = 0; i < plugin.SessionInfoList.Count; i++)
					{
						var w = plugin.SessionInfoList[i];
						if (w == null) { break; }
						if (w.Colour == eventArguments.OldColour)
						{
							if (i == 0)
							{
								w.Colour = MultiSessionConstants.TroughColours[0];
							}
							else
							{
								var availableWell =
									plugin.SessionInfoList.FirstOrDefault(c =>
											Enumerable.SequenceEqual(c.Colour.GetColourValues(), MultiSessionConstants.TroughColours[c.ColourIndex].GetColourValues()));
								if (availableWell != null)
								{
									w.Colour = MultiSessionConstants.TroughColours[availableWell.ColourIndex];
								}
							}
						}

					}
					// After recolouring, the reference session is re-read as the first session
					// info flagged IsReferenceSession.
					if (plugin is MultipleSessionTestVM sessionTestVM)
					{
						sessionTestVM.ReferenceSession = sessionTestVM.SessionInfos.Values.FirstOrDefault(f => f.IsReferenceSession);
					}
				});

				WeakReferenceMessenger.Default.Register<GraphPositionChangedByUserMessage>(this, (o, eventArguments) =>
				{ MarkerPositionChanged(plugin, eventArguments.NewStartUtcTime, eventArguments.NewEndUtcTime); OnMapOrGraphPositionChanged(plugin, eventArguments.EventArgs); });

				WeakReferenceMessenger.Default.Register<GraphSelectedMessage>(this, (o, eventArguments) =>
				{ GraphSelectionChanged(plugin, null); });

				WeakReferenceMessenger.Default.Register<MapPositionChangedByUserMessage>(this, (o, eventArguments) =>
				{ MarkerPositionChanged(plugin, eventArguments.NewStartUtcTime, eventArguments.NewEndUtcTime); OnMapOrGraphPositionChanged(plugin, new PositionsChangedEventArgs(new List<PositionChangedEventArgs> { eventArguments.EventArgs }, true)); });

				WeakReferenceMessenger.Default.Register<SessionEnableChangedMessage>(this, (o, eventArguments) =>
				{
					OnSessionEnabledChanged(plugin, eventArguments.Session);
				});

				WeakReferenceMessenger.Default.Register<TimeEventRenamedMessage>(this, (o, eventArguments) =>
				{
					// A rename sent by this same plugin is ignored. Renames from other plugins
					// update the matching event in the current session data.
					if (eventArguments.Sender as PluginViewModelBase != plugin)
					{
						var timeEventToRename =
							plugin.CurrentSessionData?.TimeEvents.FirstOrDefault(c => c.Key == eventArguments.TimeEventKey);
						if (timeEventToRename != null)
						{
							timeEventToRename.Caption = eventArguments.NewCaption;
							plugin.RefreshAvailableTimeEvents();
						}
					}
				});



				// Only multiple-runs plugins refresh their result grid categories when units
				// change.
				if (plugin is MultipleRunsTestViewModel multiRunPlugin)
				{
					WeakReferenceMessenger.Default.Register<UnitsChangedMessage>(
						this,
						(o, e) =>
						{
							if (multiRunPlugin.ResultGridAreasInternal != null)
							{
								foreach (var grid in multiRunPlugin.ResultGridAreasInternal)
								{
									grid.RefreshCategories();
								}
							}
						});
				}

				if (PluginViewModelBase.IsInTestMode == false)
				{
					WeakReferenceMessenger.Default.Register<AscFilesLoadCompletedMessage>(this, (o, e) =>
					{
					});
				}
				#endregion
				// Setting this flag here, before graph setup and configuration, keeps the
				// registration block from running again on later calls.
				plugin.IsPluginLoaded = true;

				#region Graph
				//Initializing graph if it has not been done in plugin constructor
				if (plugin.GraphSettings != null)
				{
					// AddChart is called whenever index i reaches the collection count, and then
					// graph i receives setting i. For example, with 3 settings and 1 graph,
					// AddChart runs at i = 1 and at i = 2.
					for (int i = 0; i < plugin.GraphSettings.Count; i++)
					{

						if (i == plugin.GraphVMCollection.Count)
						{
							plugin.AddChart();
						}
						plugin.GraphVMCollection[i].SetSettings(plugin.GraphSettings[i]);
					}
				}
				#endregion


				WeakReferenceMessenger.Default.Send(new PluginLoadedCompletlyMessage { Plugin = plugin });
				plugin.RefreshAvailableChannels();
				plugin.LoadCurrentValuesToPreviousEditValues();

				if (plugin.IsCustom && plugin.HasSettings)
				{
					// The dialog is flagged in online mode, or when sessions exist or the plugin
					// allows the dialog without sessions. It is shown immediately only when the
					// host has no sessions; otherwise the flag is left for later handling. The
					// configuration is raised in every branch.
					if (plugin.IsInOnlineMode || ((SessionsMaster.Instance.GetSessions(plugin?.HostId).Count != 0 || plugin.CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode)))
					{
						if (plugin.CanShowSettingsDialogOnPluginAdd)
						{
							plugin.InitialSettingsDialogOpeningForCustomSettings = true;

							if (SessionsMaster.Instance.GetSessions(plugin?.HostId).Count == 0)
							{
								ShowSettingsDialog(plugin);
							}
						}
					}
					plugin.RaiseConfigurationChanged(null, null, false);
				}
				else
				{
					plugin.RaiseConfigurationChanged(null, null, false);
				}
				PluginLoaded(plugin);

				if (plugin.HasMap)
				{
					// The map is drawn when gates are configured or outline files exist.
					if (plugin.MySetting?.Gates != null && plugin.mySetting.Gates.Count > 0 ||
						plugin.MapVM.HasOutlineFiles)
					{
						if (plugin.HasMap)
						{
							plugin.MapVM.DrawAsync(true);
						}
					}
				}
				plugin.OutlineFilesModifiedByPlugin = false;
				plugin.IsPluginRescanPending = false;
			}
			else if (plugin.IsPluginRescanPending)
			{
				plugin.IsPluginRescanPending = false;
				plugin.RaiseConfigurationChanged(null, null, false);
			}
			OnSessionEnabledChanged(plugin, null);
		}

		/// <summary>
		/// Needs current session data, an active main graph, and a cursor time that is not NaN and
		/// lies within the session's start and end. A null event type falls back to the first
		/// configured type, and the event is stamped at the cursor time.
		/// </summary>
		internal void MarkTimeEvent(TimeEventType eventType, PluginViewModelBase plugin)
		{
			if (eventType == null)
			{
				eventType = plugin.TimeEventTypes.FirstOrDefault();
			}
			var graph = plugin.ActiveMainGraphVM;
			if (plugin.CurrentSessionData != null && graph != null)
			{
				var positionUTCTime = graph.GetUtcTimeOfCursor(plugin.CurrentSession);
				if (!double.IsNaN(positionUTCTime))
				{
					if (positionUTCTime >= plugin.CurrentSession.StartTime &&
						positionUTCTime <= plugin.CurrentSession.EndTime)
					{
						// The caption is the type caption plus the count of events of that type
						// plus one, incremented until no event has that caption. For example, with
						// Brake1 and Brake3 existing the count gives Brake3, which is taken, so
						// the result is Brake4.
						var eventNumber =
							plugin.CurrentSessionData.TimeEvents.Count(c => c.EventTypeId == eventType.TimeEventTypeId) + 1;
						var newCaption = eventType.TimeEventTypeCaption + eventNumber.ToString();
						while (plugin.CurrentSessionData.TimeEvents.FirstOrDefault(c => c.Caption == newCaption) !=
								null)
						{
							eventNumber++;
							newCaption = eventType.TimeEventTypeCaption + eventNumber.ToString();
						}
						var nTimeEvent = new TimeEvent
						{
							Key = Guid.NewGuid().ToString(),
							Caption = newCaption,
							UtcTime = positionUTCTime,
							EventTypeId = eventType.TimeEventTypeId,
							TimeEventColor = eventType.EventColor
						};
						// The new event is added, refreshed, selected and saved. It is then drawn
						// as a line on every graph, sent to other plugins, and used to refresh
						// this plugin.
						plugin.CurrentSessionData.TimeEvents.Add(nTimeEvent);

						plugin.RefreshAvailableTimeEvents();
						plugin.CurrentlySelectedTimeEvent = nTimeEvent;

						//to persist test time event, we need to save the xml
						plugin.CurrentSessionData.SaveVbsesExceptSessionData();

						plugin.GraphVMCollection.ForEach(c => c.AddTimeEventLine(nTimeEvent));
						MarkTimeEventsInOtherPlugins(nTimeEvent, plugin.CurrentSessionData.SessionName, plugin);
						RefreshPluginBasedOnTimeEvent(plugin, nTimeEvent);
					}
				}
			}
		}
	}
}
