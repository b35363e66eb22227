/*
 * Tracks the window's session state and reacts to changes in it. When a session starts, it updates
 * the last session, adds an entry to the sessions menu, rebuilds the source and unit status text
 * and may offer calibration. When a plugin's configuration changes, it re-scans session data
 * through a records distributor. Both paths refresh calibrations, recompute dataInvalid from the
 * active plugins and ask WPF to requery command state. Configuration changes run one at a time,
 * because a semaphore is taken on entry and released only in the rescan's completion callback.
 * Plugin settings are saved as a data-contract XML snapshot of the plugin's dockable, and the
 * ribbon test list is then rebuilt.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Licensing;
using Melmevo.NetworkComms;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.SessionManager;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Message = Melmevo.VBOXTestSuite.PluginBase.Messages.Message;

namespace VBOXTestSuite
{
	public partial class HostWindowViewModel : System.ComponentModel.INotifyPropertyChanged, IRibbonWindowViewModel, VBOXTestSuite.Online.IRequiredOnlineChannelsProvider, System.IDisposable, Melmevo.VBOXTestSuite.PluginBase.IPluginHostWindowViewModel
	{
		/// <summary>
		/// Reports 0.0 until a lag has been calculated, so callers never see a missing value.
		/// </summary>
		public double TimeLag
		{ [System.Diagnostics.CodeAnalysis.SuppressMessage("Sonar", "S2583:Conditionally executed code should be reachable", Justification = "<Pending>")]                    get
			{
				if (LastCalculatedTimeLag.HasValue == false)
				{
					return 0.0;
				}
				else
				{
					return LastCalculatedTimeLag.Value;
				}
			}
		}

		internal Action<PluginViewModelBase, bool> SelectedPluginChanged { get; set; }

		/// <summary>
		/// Set by SessionInitiated, where an empty online session does not replace an online
		/// session that is paused.
		/// </summary>
		internal Melmevo.SessionManager.SessionBase LastSessionInfo
		{
			get; set;
		}

		public int LoadedSessionCount
		{
			// Counts only this host's sessions whose IsLoaded is true.
			get { return System.Linq.Enumerable.Count(Melmevo.SessionManager.SessionsMaster.Instance.GetSessions(HostId), c => c.IsLoaded == true); }
		}

		public System.Windows.Window MainWindow
		{
			get; internal set;
		}

		private void OnToggleRibbonMinimised(object parameter)
		{
			IsRibbonMinimised = !IsRibbonMinimised;
		}

		/// <summary>
		/// Created on first access and cached in fileInfoCommand, so every binding shares one
		/// instance.
		/// </summary>
		public Melmevo.Core.MelmevoCommand FileInfoCommand
		{
			get
			{
				if (fileInfoCommand is null)
				{
					fileInfoCommand = new Melmevo.Core.Win.MelmevoCommand(OnFileInfo, CanFileInfo);
				}
				return fileInfoCommand;
			}
		}

		/// <summary>
		/// Uses the multiple-runs plugin's selected grid session first, otherwise this host's first
		/// non-online session. If the dialog returns true, the dialog's selected session is cast to
		/// VbbSession and reloaded in every plugin.
		/// </summary>
		private void OnFileInfo(object parameter)
		{
			SessionBase selectedSession = null;
			var mrtPlugin = this.selectedPlugin?.ViewModel as Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.MultipleRunsTestViewModel;

			if (mrtPlugin != null)
			{
				selectedSession = mrtPlugin.SelectedGridSession?.Session?.Session;
			}

			if (selectedSession is null)
			{
				selectedSession = System.Linq.Enumerable.FirstOrDefault(Melmevo.SessionManager.SessionsMaster.Instance.GetSessions(HostId), c => (c is OnlineSession) == false);
			}

			var vm = new VBOXTestSuite.Dialogs.FileInfoViewModel(selectedSession, this);
			var result = DialogService.MyInstance.ShowDialog(this, vm);
			// ShowDialog gives a nullable bool, so a false or null result leaves the sessions
			// untouched.
			if (result == true)
			{
				ReloadVbbSessionForAllPlugins((VbbSession)vm.SelectedSession);
			}
		}

		/// <summary>
		/// With a multiple-runs plugin selected, the command is enabled unless the selected grid
		/// session is online; a missing selection counts as not online. Otherwise it needs at least
		/// one VBB, VBO or ASC session for this host.
		/// </summary>
		private bool CanFileInfo(object parameter)
		{
			if (this.selectedPlugin?.ViewModel is Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.MultipleRunsTestViewModel mrtPlugin)
			{
				return (mrtPlugin.SelectedGridSession?.Session?.Session is Melmevo.SessionManager.OnlineSession) == false;
			}

			return System.Linq.Enumerable.Any(Melmevo.SessionManager.SessionsMaster.Instance.GetSessions(hostId), c => (c is VbbSession || c is VboSession || c is AscSession) == true);
		}

		/// <summary>
		/// Builds one entry per Category enum value that has a matching plugin, in enum order,
		/// using the image URLs from the value's CategoryDetailsAttribute.
		/// </summary>
		internal System.Collections.Generic.List<CategoryInfo> GetCategoryList(bool includeNonLicensed)
		{
			var list = new System.Collections.Generic.List<CategoryInfo>();

			foreach (Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase.Category cat in System.Enum.GetValues(typeof(Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase.Category)))
			{
				// Indexing [0] twice means every Category value must carry a
				// CategoryDetailsAttribute, otherwise this line throws.
				var info = (Melmevo.VBOXTestSuite.PluginBase.CategoryDetailsAttribute)typeof(Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase.Category).GetMember(cat.ToString())[0].GetCustomAttributes(typeof(Melmevo.VBOXTestSuite.PluginBase.CategoryDetailsAttribute), false)[0];
				// A category counts when some available plugin in it has a view model and, unless
				// includeNonLicensed is true, that view model, cast to LicensedPlugin, reports
				// IsAvailable.
				if (System.Linq.Enumerable.Any(availablePlugins, c => c.PluginCategory == cat && c.ViewModel is not null && (includeNonLicensed || ((Melmevo.Licensing.LicensedPlugin)c.ViewModel).IsAvailable)))
				{
					list.Add(new CategoryInfo() { Category = cat, LargeImage = info.LargeImageUrl, SmallImage = info.SmallImageUrl });
				}
			}

			return list;
		}

		/// <summary>
		/// The just-connected empty session is recorded before the synchronous dispatch to the UI
		/// thread, where menu, status and command state are updated.
		/// </summary>
		internal void SessionInitiated(Melmevo.SessionManager.SessionBase info)
		{
			if (info is OnlineEmptySession connectedEmptySession)
			{
				onlineManager.JustConnectedOnlineSession = connectedEmptySession;
			}

			Helper.ApplicationCurrentDispatcher.Invoke((Action)(() =>
			{
				var isEmptyMode = info is OnlineEmptySession;
				if (isEmptyMode == true)
				{
					connectingOnlineFromOfflineMode = false;

					// An empty online session becomes the last session unless the current last
					// session is an online session that is paused, which is kept.
					if ((this.LastSessionInfo as OnlineSession) is not OnlineSession lastOnlineSession || lastOnlineSession.IsPaused == false)
					{
						LastSessionInfo = info;
					}
				}
				else
				{
					LastSessionInfo = info;
				}

				if (isEmptyMode == false)
				{
					SessionInMenu newSession;
					// Detailed entries need a known log rate (double.Equals treats NaN as equal to
					// NaN) or a known unit type; otherwise a bare entry keyed by SessionKey is
					// used.
					if (info.LogRate.Equals(double.NaN) == false || info.Type != VBoxType.Unknown)
					{
						// The label is the file part of CurrentFileName, e.g. "C:\logs\run1.vbo"
						// gives "run1.vbo", else SessionDisplayName; the port name is filled in
						// only for online sessions.
						newSession = new SessionInMenu(
							info.SessionKey,
							(string.IsNullOrEmpty(info.CurrentFileName) == false) ? Path.GetFileName(info.CurrentFileName) : info.SessionDisplayName,
							info.LogRate,
							info.UnitCaption,
							info.MelmevoName,
							info.ADASDescription,
							(info is OnlineSession olDisplay) ? olDisplay.PortName : string.Empty);
					}
					else
					{
						newSession = new SessionInMenu(info.SessionKey, true);
					}

					// Replays after a cut or a video sync re-initiate sessions that are already in
					// the menu, so no entry is added for them.
					if (replayingAfterCut == false && replayingAfterVideoSync == false)
					{
						// Inserting at Count - 1 keeps the list's last item at the end, and it
						// needs the list to hold at least one item.
						sessionsInMenu.Insert(sessionsInMenu.Count - 1, newSession);

						this.PropertyChanged.Raise(this, nameof(HasFiles));
						this.PropertyChanged.Raise(this, nameof(DoesAnySessionHasVbbCanLog));

						this.PropertyChanged.Raise(this, nameof(HasMoreThanOneFile));
						RefreshStatusDetails();
					}
				}

				if (info is OnlineSession)
				{
					onlineManager.Distributor.OnlineSessionInitiated((OnlineSession)info, this);
				}

				RefreshCalibrations();

				// True when any active plugin's view model reports ConfigurationInvalid.
				dataInvalid = System.Linq.Enumerable.Any(activePlugins, c => c.ViewModel is not null && c.ViewModel.ConfigurationInvalid == true);

				// Forces WPF to re-run CanExecute checks such as CanFileInfo against the new
				// session set.
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}));

			// Can't prompt calibration straight away as we want to see the data first (as it won't affect data just reset the calibration).
			if ((info is OnlineSession) && (info is OnlineEmptySession) == false)
			{
				// The calibration dialog is modal, and cancelling it discards the session that
				// just started.
				Helper.ApplicationCurrentDispatcher.BeginInvoke(
					(Action)(() =>
					{
						if (Melmevo.VBOXTestSuite.PluginBase.DataCalibration.CalibrationManager.Instance(hostId).RequiresCalibration)
						{
							CalibrationDialog calibration = new() { DataContext = Melmevo.VBOXTestSuite.PluginBase.DataCalibration.CalibrationManager.Instance(hostId) };
							calibration.ShowDialog();
							if (Melmevo.VBOXTestSuite.PluginBase.DataCalibration.CalibrationManager.Instance(hostId).Cancelled)
							{
								DiscardSession();
							}
						}
					}));
			}
		}

		/// <summary>
		/// These post-processing properties raise PropertyChanged asynchronously on the UI thread,
		/// and only when the value actually changes.
		/// </summary>
		public string PostProcessText
		{
			get { return postProcessText; }
			set
			{
				if (postProcessText != value)
				{
					postProcessText = value;
					PropertyChanged.RaiseOnUI(this, nameof(PostProcessText), Melmevo.Utilities.InvokeMode.InvokeAsync);
				}
			}
		}

		public int PostProcessProgressMax
		{
			get { return postProcessProgressMax; }
			set
			{
				if (postProcessProgressMax != value)
				{
					postProcessProgressMax = value;
					PropertyChanged.RaiseOnUI(this, nameof(PostProcessProgressMax), Melmevo.Utilities.InvokeMode.InvokeAsync);
				}
			}
		}

		public int PostProcessProgress
		{
			get { return postProcessProgress; }
			set
			{
				if (postProcessProgress != value)
				{
					postProcessProgress = value;
					PropertyChanged.RaiseOnUI(this, nameof(PostProcessProgress), Melmevo.Utilities.InvokeMode.InvokeAsync);
				}
			}
		}

		public bool PostProcessing
		{
			get { return postProcessing; }
			set
			{
				if (postProcessing != value)
				{
					postProcessing = value;
					PropertyChanged.RaiseOnUI(this, nameof(PostProcessing), Melmevo.Utilities.InvokeMode.InvokeAsync);
				}
			}
		}

		private void Dockable_ConfigurationChanged(ConfigurationChangedMessage message)
		{
			// Messages from other host windows are ignored. Missing EventArgs give a null affected
			// session, which means a rescan of all sessions, and false for lat/long changes.
			if (message.HostID == hostId)
			{
				ConfigurationChanged(new List<PluginViewModelBase> { message.Sender }, message.EventArgs?.SessionAffected, message.EventArgs?.SmoothingLevelChangedChannels, message.EventArgs?.LatLongChannelsChanged ?? false);
			}
		}

		/// <summary>
		/// The semaphore is released only in the rescan completion callback, so a second change
		/// waits until the previous rescan has finished.
		/// </summary>
		private async void ConfigurationChanged(System.Collections.Generic.List<Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase> plugins, string sessionAffected, System.Collections.Generic.List<Melmevo.VBOXTestSuite.PluginBase.ChannelInfo> smoothingLevelChangedChannels, bool latLongChannelsChanged)
		{
			await configurationChangeSyncLock.WaitAsync();
			RefreshCalibrations();

			PluginsReloadingAfterConfigChange = true;

			// A fresh token source is created for each change and its token is handed to the
			// rescan.
			fileLoadCancellationTokenSource = new System.Threading.CancellationTokenSource();
			fileLoadCancellationToken = fileLoadCancellationTokenSource.Token;

			// A named session is rescanned alone, and the lat/long flag is passed as false on that
			// path; otherwise all sessions are rescanned.
			if (string.IsNullOrEmpty(sessionAffected) == false)
			{
				new VBOXTestSuite.SessionRecordsDistributor().ReScanSession(hostId, IsOnline, Melmevo.SessionManager.SessionsMaster.Instance.GetSession(hostId, sessionAffected), plugins, null, () =>
				{
					PluginsReloadingAfterConfigChange = false;
					configurationChangeSyncLock.Release();
				}, smoothingLevelChangedChannels, false, fileLoadCancellationToken);
			}
			else
			{
				new VBOXTestSuite.SessionRecordsDistributor().ReScanAllSessions(hostId, IsOnline, plugins, null, () =>
				{
					PluginsReloadingAfterConfigChange = false;
					configurationChangeSyncLock.Release();
				}, smoothingLevelChangedChannels, latLongChannelsChanged, fileLoadCancellationToken);
			}

			Helper.ApplicationCurrentDispatcher.Invoke((Action)(() =>
			{
				// Guards against activePlugins being null before recomputing the invalid flag.
				dataInvalid = ((activePlugins is null) == false) && System.Linq.Enumerable.Any(activePlugins, c => c.ViewModel is not null && c.ViewModel.ConfigurationInvalid == true);

				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}));
		}

		/// <summary>
		/// Collects source, unit caption, log rate and ADAS mode from each menu entry that is not
		/// the all-files item. It also adds the just-connected online session when a last connected
		/// source is set.
		/// </summary>
		internal void RefreshStatusDetails()
		{
			var allFilesDetails = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(sessionsInMenu, c => c.AllFilesItem == false), c => (c.Source, c.VBOXunitCaption, c.LogRate, c.ADASMode)));

			if (lastConnectedOnlineSource is not null)
			{
				if (onlineManager?.JustConnectedOnlineSession is not null)
				{
					allFilesDetails.Add((lastConnectedOnlineSource, onlineManager.JustConnectedOnlineSession.UnitCaption, onlineManager.JustConnectedOnlineSession.LogRate.ToString(), onlineManager.JustConnectedOnlineSession.ADASDescription));
				}
			}

			// Joins distinct sources with ", ". For example, sources "A", "A", "B" give "A, B"; an
			// empty list gives an empty string.
			var melmevoNames = System.Linq.Enumerable.Aggregate(System.Linq.Enumerable.Distinct(
				System.Linq.Enumerable.Select(allFilesDetails, d => d.Source)), string.Empty, (result, source) => string.IsNullOrEmpty(result) ? source : result + ", " + source);

			// Each entry is formatted with the ADAS-mode resource string when it has an ADAS mode,
			// otherwise with the type-and-rate one; duplicates are dropped before joining.
			var vboxTypes = System.Linq.Enumerable.Aggregate(System.Linq.Enumerable.Distinct(
				System.Linq.Enumerable.Select(allFilesDetails, d => string.IsNullOrEmpty(d.ADASMode) ? string.Format(VBOXTestSuite.Properties.Resources.VBOXTypeAndLogRate, d.VBOXunitCaption, d.LogRate) : string.Format(VBOXTestSuite.Properties.Resources.VBOXTypeADASModeAndLogRate, d.VBOXunitCaption, d.ADASMode, d.LogRate))), string.Empty, (result, melmevoName) => string.IsNullOrEmpty(result) ? melmevoName : result + ", " + melmevoName);

			this.source = String.Format(VBOXTestSuite.Properties.Resources.SourceString, melmevoNames);
			this.vboxtype = vboxTypes;

			this.PropertyChanged.Raise(this, nameof(Source));
			this.PropertyChanged.Raise(this, nameof(VBOXType));
		}

		/// <summary>
		/// Refreshes this host's calibration manager when one exists, then lets each active plugin
		/// update its requires-calibration message.
		/// </summary>
		private void RefreshCalibrations()
		{
			if (Melmevo.VBOXTestSuite.PluginBase.DataCalibration.CalibrationManager.Instance(hostId) is not null)
			{
				Melmevo.VBOXTestSuite.PluginBase.DataCalibration.CalibrationManager.Instance(hostId).Refresh();
			}

			for (int i = 0; i < ActivePlugins.Count; i++)
			{
				ActivePlugins[i].ViewModel?.RefreshRequiresCalibrationMessage();
			}
		}

		private void Plugin_SaveSettings(Melmevo.VBOXTestSuite.PluginBase.Messages.SaveSettingsMessage message)
		{
			// Save requests from plugins belonging to another window are ignored.
			if (message.Sender.ParentWindowViewModel != this)
			{
				return;
			}
			var plugin = message.Sender;
			var allSettings = VBOXTestSuite.Properties.Settings.Default.PluginSettings;
			if (allSettings is null)
			{
				allSettings = new PluginSettingPersistenceCollection();
			}

			var pluginType = plugin.GetType().FullName;
			// A setting is identified by the plugin's full type name together with its
			// SettingsName.
			var existingSetting = System.Linq.Enumerable.FirstOrDefault(allSettings, c => c.PluginType == pluginType && c.Name == plugin.SettingsName);
			// System settings cannot be overwritten. For user settings the user is asked with No
			// as the default, and the old entry is removed only after the user answers Yes.
			if (existingSetting is not null && existingSetting.IsSystem)
			{
				MessageBoxHelper.ShowMessage(mainWindow, string.Format(VBOXTestSuite.Properties.Resources.SystemSettingCantbeReplaced_Message, plugin.SettingsName, ((LicensedPlugin)plugin).Title), Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.SavePluginSettings, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
				return;
			}
			else if (existingSetting is not null)
			{
				if (MessageBoxHelper.ShowMessage(mainWindow, string.Format(VBOXTestSuite.Properties.Resources.SettingAlreadyExistsWarning, plugin.SettingsName, ((LicensedPlugin)plugin).Title), Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.SavePluginSettings, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
				{
					return;
				}

				allSettings.Remove(existingSetting);
			}

			var dockable = System.Linq.Enumerable.FirstOrDefault(activePlugins, c => c.ViewModel is not null && c.ViewModel == plugin);
			if (dockable is not null)
			{
				// The dashboard layout is built first so the serialised dockable includes it.
				if (dockable.ViewModel.HasDashboard && dockable.ViewModel.DashBoardVM.BuildLayoutCommand is not null)
				{
					dockable.ViewModel.DashBoardVM.BuildLayoutCommand.Execute(null);
				}
				// KnownTypes lets the serializer handle the derived types held inside the
				// Dockable.
				var s = new DataContractSerializer(typeof(Dockable), KnownTypes);

				StringWriter strWriter = new();
				using (System.Xml.XmlWriter writer = XmlWriter.Create(strWriter))
				{
					s.WriteObject(writer, dockable);
				}

				var pluginContents = strWriter.ToString();
				// The new entry gets the largest possible OrderBy value.
				allSettings.Add(new PluginSettingPersistence() { Name = plugin.SettingsName, PluginType = pluginType, PluginContents = pluginContents, OrderBy = int.MaxValue });
			}

			// Settings are saved even when the plugin is not among the active plugins, in which
			// case an overwritten entry is simply removed.
			VBOXTestSuite.Properties.Settings.Default.PluginSettings = allSettings;
			VBOXTestSuite.Properties.Settings.Default.Save();
			plugin.LoadCurrentValuesToPreviousEditValues();
			((HostWindow)mainWindow).AddTests(GetCategoryList(false), AvailablePlugins);
		}
	}
}
