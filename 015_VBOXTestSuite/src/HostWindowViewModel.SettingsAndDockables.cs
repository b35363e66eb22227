/*
 * Loads and saves the host window's plugin layout and handles adding, replacing and resetting the
 * dockable plugins in it. Opening settings reads a PersistenceObject, from a .vbts file or from
 * one already in memory. Each entry in its PluginsInformation is an XML string for one Dockable,
 * which AddDockable and PrepareDockableToHandleSamples wire into activePlugins. Saving runs the
 * same path in reverse, writing to a file or to the application settings. activeFileName,
 * activePlugins and selectedPlugin are shared by these paths, and the online session is muted
 * while plugins are rebuilt and unmuted by AwakeOnlineConnectionAfterReloading.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;
using GalaSoft.MvvmLight;
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Messaging;


using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Licensing;
using Melmevo.Maths;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Math;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using GalaSoft.MvvmLight.Command;
using Melmevo.DataSource.PredefinedDataSource;
using Melmevo.VBOXTestSuite.PluginBase.DynamicDataTypes;
using VBOXTestSuite.Properties;
using Melmevo.Core.Properties;
using VBOXTestSuite.Persistence;
using Melmevo.SessionManager;
using Melmevo.NetworkComms.Service;
using Melmevo.VBOXTestSuite.Vbo;
using Melmevo.NetworkComms;
using VBOXTestSuite.Dialogs.ChannelManager;
using Melmevo.NetworkComms.Discovery;
using VBOXTestSuite.Dialogs.FalseLanguageDetector;
using VBOXTestSuite.Dialogs;
using System.Net.Sockets;
using Melmevo.Vbox.Database;
using Microsoft.Win32;
using System.Windows.Controls;
using Form = System.Windows.Forms.Form;
using CheckBox = System.Windows.Controls.CheckBox;
using Button = System.Windows.Controls.Button;
using CommandHelper = Melmevo.Core.CommandHelper;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using Melmevo.WPF.Utilities.Localisation;
using Melmevo.VBOXTestSuite.PluginBase.DynamicDataTypes.DataHandlers.Metadata;
using Melmevo.VBOXTestSuite.PluginBase.Units;
using Melmevo.VBOXTestSuite.PluginBase.Helpers;
using Melmevo.Vbox.Database.Client;
using Melmevo.SessionManager.LogReplay;
using System.Windows.Ink;
using Melmevo.VBOXTestSuite.PluginBase.Controls;
using QuaneniaSoftware.Windows.Controls.Bars.Flyout;
using Melmevo.VBOXTestSuite.Dialogs;
using GalaSoft.MvvmLight.CommandWpf;
using Melmevo.VBOXTestSuite.PluginBase.Graph.CustomisationSidePanel;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration.Maps;
using NetworkCommsDotNet.Tools;
using System.Xml.Serialization;
using static Melmevo.ScreenCapture.DirectX.DirectXScreenCapture;
using Melmevo.ScreenCapture.Common;
using Melmevo.DataTypes;
using VBOXTestSuite.Online;
using Melmevo.WPF.Controls.CAN;
using System.Windows.Controls;

#endregion // Using Directives

namespace VBOXTestSuite
{
	public partial class HostWindowViewModel : INotifyPropertyChanged, IRibbonWindowViewModel, IRequiredOnlineChannelsProvider, IDisposable, IPluginHostWindowViewModel
	{
		/// <summary>
		/// The parameter decides the source. A FileView is a recent-file entry, a PersistenceObject
		/// is settings already loaded, and anything else opens a file dialog. Every existing plugin
		/// is disposed and replaced by the loaded set.
		/// </summary>
		private void OpenSettings(object parameter)
		{
			var recent = parameter as FileView;

			if (recent != null)
			{
				var settingsFileName = recent.FullFilePath;
				// A recent entry whose file is gone is reported, dropped from the saved recent
				// list and announced through RecentConfigurations so the menu updates. Nothing is
				// loaded.
				if (!File.Exists(settingsFileName))
				{
					mainWindow.ShowMessage(string.Format(Properties.Resources.FileNotExists, settingsFileName), Properties.Resources.Title);

					if (Settings.Default.RecentConfigurationsUsed.Contains(settingsFileName))
					{
						Settings.Default.RecentConfigurationsUsed.Remove(settingsFileName);
						Settings.Default.Save();
						PropertyChanged.Raise(this, "RecentConfigurations");
					}
					return;
				}
			}
			PersistenceObject settings = parameter as PersistenceObject;
			OpenFileDialog ofd = null;
			// The dialog is created only when no other source was passed, so the ShowDialog call
			// below runs only when ofd is set, because the || operator stops at the first true
			// operand.
			if (settings == null && recent == null)
			{
				ofd = new OpenFileDialog();
				if (!string.IsNullOrEmpty(lastUsedSettingsFileDirectory) && Directory.Exists(lastUsedSettingsFileDirectory))
				{
					ofd.InitialDirectory = lastUsedSettingsFileDirectory;
				}
				ofd.Filter = "(*.vbts)|*.vbts";
			}
			if (settings != null || recent != null || ofd.ShowDialog() == true)
			{
				// The online session stays muted while the plugin list is torn down and rebuilt;
				// AwakeOnlineConnectionAfterReloading unmutes it at the end.
				if (IsOnline && SessionsMaster.Instance.GetOnlineConnectionSession(hostId) != null)
				{
					((OnlineSession)SessionsMaster.Instance.GetOnlineConnectionSession(hostId)).Mute = true;
				}
				ActivePlugins?.ForEach(c => ((LicensedPlugin)c.ViewModel)?.Dispose());
				ActivePlugins = new ObservableCollection<Dockable>();
				// Called after the new collection is assigned, so the calibration manager receives
				// the list the loaded plugins are added to, not the disposed one.
				CalibrationManager.Create(hostId, ActivePlugins);
				// Set only when the settings come from a file, and only such loads are added to
				// the recent list.
				bool fromSettings = false;
				if (settings == null)
				{
					fromSettings = true;
					DataContractSerializer deserializer = new DataContractSerializer(typeof(PersistenceObject), KnownTypes);
					// activeFileName comes from the dialog or the recent entry; the Title change
					// raised below reflects it.
					activeFileName = recent == null ? ofd.FileName : ((FileView)parameter).FullFilePath;
					RLLogger.GetLogger().LogMessage("Loading settings file " + activeFileName);
					using (var reader = new StreamReader(activeFileName))
					{
						settings = deserializer.ReadObject(reader.BaseStream) as PersistenceObject;
					}
				}
				else
				{
					RLLogger.GetLogger().LogMessage("Loading saved settings");
				}
				List<Dockable> loadedPlugins = new List<Dockable>();
				// Each plugin is deserialized on its own, so one bad entry does not stop the rest
				// from loading.
				foreach (var item in settings.PluginsInformation)
				{
					TextReader sr = new StringReader(item);
					DataContractSerializer ser = new DataContractSerializer(typeof(Dockable), KnownTypes);

					using (XmlReader xmlReader = XmlReader.Create(sr))
					{
						try
						{
							var dockableToBeAdded = ser.ReadObject(xmlReader) as Dockable;

							// In a WPF application a dockable without a Control is skipped
							// entirely.
							if (dockableToBeAdded.Control == null && !Helper.IsNotWpfApplication)
							{
								continue;
							}
							// Plugins whose IsAvailable is false are dropped from the loaded
							// layout.
							if (((LicensedPlugin)dockableToBeAdded.ViewModel).IsAvailable)
							{
								loadedPlugins.Add(dockableToBeAdded);

								if (IsOffline)
								{
									// Offline, a plugin is flagged as reloading only when the host
									// already has sessions and MaxSampleCount is non-zero.
									dockableToBeAdded.ViewModel.IsReloadingLonely = SessionsMaster.Instance.GetSessions(HostId).Count != 0 && MaxSampleCount != 0;
								}

								AddDockable(dockableToBeAdded, true);
								CommandHelper.DoEvents();
								// The edit baseline is taken after AddDockable has wired the
								// plugin to this host, so the freshly loaded values count as
								// unchanged.
								dockableToBeAdded.ViewModel.LoadCurrentValuesToPreviousEditValues();
							}
						}
						catch (SerializationException)
						{        //Plugins might not be available
							// A SerializationException skips just this entry and loading moves on
							// to the next one.
							continue;
						}
					}
					sr.Close();
				}


				PropertyChanged.Raise(this, "Title");
				CommandHelper.DoEvents();
				PropertyChanged.Raise(this, "AllPluginsReloading");
				CommandHelper.DoEvents();

				if (fromSettings)
				{
					AddRecentSettingsToRegistry();
				}

				// If the list holds a single entry after AddEmptyPlugin, that entry is selected
				// and marked NonRemovable. AddDockable later looks for a two-entry list whose
				// first item is NonRemovable and replaces it instead of inserting.
				AddEmptyPlugin();
				if (activePlugins.Count == 1)
				{
					SelectedPlugin = activePlugins[0];
					SelectedPlugin.NonRemovable = true;
				}

				// A real plugin that ends up selected opens in the data view, not the designer.
				if (selectedPlugin != null && !selectedPlugin.IsEmptyOrNotAPlugin)
				{
					selectedPlugin.ViewModel.CurrentContext = LayoutContext.DataView;
				}

				AwakeOnlineConnectionAfterReloading();
			}
			// FileName is empty when the dialog was cancelled or never shown, so the remembered
			// directory changes only after a file was picked.
			if (!string.IsNullOrEmpty(ofd?.FileName))
			{
				lastUsedSettingsFileDirectory = Path.GetDirectoryName(ofd.FileName);
			}
		}

		/// <summary>
		/// Runs on the thread pool. It waits 500 ms, then keeps polling every 500 ms while any
		/// plugin still reports IsReloadingLonely. After that it unmutes the session and asks the
		/// online manager to refresh its channels.
		/// </summary>
		private void AwakeOnlineConnectionAfterReloading()
		{
			if (IsOnline && SessionsMaster.Instance.GetOnlineConnectionSession(hostId) != null)
			{
				//Give the plugins time to finish reloading before unmuting the online session.
				Task.Run(async () =>
				{
					await Task.Delay(500);
					while (ActivePlugins.Any(c => c.ViewModel != null && c.ViewModel.IsReloadingLonely))
					{
						await Task.Delay(500);
					}
					((OnlineSession)SessionsMaster.Instance.GetOnlineConnectionSession(HostId)).Mute = false;
					//Backup
					onlineManager?.OnRefreshOnlineChannels(null);
				});
			}
		}

		/// <summary>
		/// Keeps the recent list newest first, with at most 10 entries. Example: with 10 entries, a
		/// new file is inserted at index 0, making 11, and the loop removes the last one. A file
		/// already in the list is moved to the front instead.
		/// </summary>
		private void AddRecentSettingsToRegistry()
		{
			if (Settings.Default.RecentConfigurationsUsed == null)
			{
				// The stored collection can be null on first use, so it is created before any
				// lookup.
				Settings.Default.RecentConfigurationsUsed = new System.Collections.Specialized.StringCollection();
			}
			if (!Settings.Default.RecentConfigurationsUsed.Contains(activeFileName))
			{
				Settings.Default.RecentConfigurationsUsed.Insert(0, activeFileName);
				while (Settings.Default.RecentConfigurationsUsed.Count > 10)
				{
					Settings.Default.RecentConfigurationsUsed.RemoveAt(Settings.Default.RecentConfigurationsUsed.Count - 1);
				}
				Settings.Default.Save();
			}
			else
			{
				Settings.Default.RecentConfigurationsUsed.Remove(activeFileName);
				Settings.Default.RecentConfigurationsUsed.Insert(0, activeFileName);
				Settings.Default.Save();
			}
			PropertyChanged.Raise(this, "RecentConfigurations");
		}

		public MelmevoCommand SaveSettingsCommand
		{
			get
			{
				// The command is created on first access and reused afterwards.
				if (saveSettingsCommand == null)
				{
					saveSettingsCommand = new Melmevo.Core.Win.MelmevoCommand(OnSaveSettings, CanSaveSettings);
				}
				return saveSettingsCommand;
			}
		}

		private void OnSaveSettings(object parameter)
		{
			// With no active file yet, Save behaves as Save As so the user picks a name.
			if (string.IsNullOrEmpty(activeFileName))
			{
				OnSaveSettingsAs(parameter);
			}
			else
			{
				SaveSettings(activeFileName);
			}
		}

		private bool CanSaveSettings(object parameter)
		{
			return true;
		}

		/// <summary>
		/// An empty filename writes the layout, and the window placement if one is given, to the
		/// application settings instead of a file. Dockables with no ViewModel are left out of the
		/// saved layout.
		/// </summary>
		private void SaveSettings(string filename, WindowPlacementSetting placement = null)
		{
			//Save the whole layout of the plugins (if it has any)
			PersistenceObject settingsObject = new PersistenceObject();

			foreach (var dockable in ActivePlugins)
			{
				if (dockable.ViewModel != null)
				{
					// Graph settings and the dashboard layout are refreshed first so the
					// serialized Dockable holds the current layout.
					dockable.ViewModel.PrepareGraphSettings();

					if (dockable.ViewModel.HasDashboard && dockable.ViewModel.DashBoardVM.BuildLayoutCommand != null)
					{
						dockable.ViewModel.DashBoardVM.BuildLayoutCommand.Execute(null);
					}

					DataContractSerializer serializer = new DataContractSerializer(typeof(Dockable), KnownTypes);

					var sw = new StringWriter();
					string str;

					using (XmlWriter writer = XmlWriter.Create(sw))
					{
						serializer.WriteObject(writer, dockable);
					}
					str = sw.ToString();

					settingsObject.PluginsInformation.Add(str);
					sw.Close();
				}
			}

			if (!string.IsNullOrEmpty(filename))
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(PersistenceObject), KnownTypes);
				using (var writer = new StreamWriter(filename))
				{
					serializer.WriteObject(writer.BaseStream, settingsObject);
				}
			}
			else
			{
				Settings.Default.DefaultVBTSPluginsAndLayout = settingsObject;
				if (placement != null)
				{
					Settings.Default.PlacementSetting = placement;
				}
				Settings.Default.Save();
			}
			// After a successful write, every plugin's edit baseline is reset and its
			// gate-elevation flag is cleared, so nothing is reported as changed.
			foreach (var dockable in activePlugins)
			{
				if (dockable.ViewModel != null)
				{
					dockable.ViewModel.LoadCurrentValuesToPreviousEditValues();
					dockable.ViewModel.GateElevationDetailsChanged = false;
				}
			}
		}

		public MelmevoCommand SaveasSettingsCommand
		{
			get
			{
				if (saveasSettingsCommand == null)
				{
					saveasSettingsCommand = new Melmevo.Core.Win.MelmevoCommand(OnSaveSettingsAs, CanSaveSettingsAs);
				}
				return saveasSettingsCommand;
			}
		}

		private bool CanSaveSettingsAs(object parameter)
		{
			return true;
		}

		/// <summary>
		/// The name is stored only after SaveSettings returns, so a failed write leaves
		/// activeFileName, the title and the recent list unchanged.
		/// </summary>
		private void OnSaveSettingsAs(object parameter)
		{
			SaveFileDialog sfdSettings = new SaveFileDialog();
			sfdSettings.Filter = "(*.vbts)|*.vbts";
			if (sfdSettings.ShowDialog() == true)
			{
				SaveSettings(sfdSettings.FileName);
				activeFileName = sfdSettings.FileName;
				PropertyChanged.Raise(this, "Title");
				AddRecentSettingsToRegistry();
			}
		}

		#region Vbb Asc Configuration

		public MelmevoCommand ShowVbbAscSettingsCommand
		{
			get
			{
				if (showVbbAscSettingsCommand == null)
				{
					showVbbAscSettingsCommand = new Melmevo.Core.Win.MelmevoCommand(OnShowVbbAscSettings, CanShowVbbAscSettings);
				}
				return showVbbAscSettingsCommand;
			}
		}

		private void OnShowVbbAscSettings(object parameter)
		{
			// Only VBB sessions that carry an ASC mapping are collected, keyed by their current
			// file name, for the dialog to edit.
			Dictionary<string, AscFileMapping> vbbSessions = SessionsMaster.Instance.GetSessions(hostId).Where(c => c is VbbSession session && session.AscMapping != null).ToDictionary(c => c.CurrentFileName, d => ((VbbSession)d).AscMapping);
			if (vbbSessions.Count > 0)
			{
				VbbAscFileLoadViewModel vm = new VbbAscFileLoadViewModel(vbbSessions);
				if (DialogService.MyInstance.ShowDialog(this, vm) == true)
				{
					// When the dialog is accepted, the mapped sessions rebuild their ASC channels
					// first. Each plugin's service is then told the configuration changed, and the
					// host-wide ConfigurationChanged runs once for all of them.
					SessionsMaster.Instance.GetSessions(hostId).Where(c => c is VbbSession session && session.AscMapping != null).Cast<VbbSession>().ForEach(vb => vb.RefreshAscChannels());
					var listOfPlugins = ActivePlugins.Where(c => c.ViewModel != null).Select(d => d.ViewModel).ToList();
					listOfPlugins.ForEach(plugin => plugin.GetService().OnConfigurationChangedMain(plugin, false));
					ConfigurationChanged(listOfPlugins, null, null, false);
				}
			}
		}

		private bool CanShowVbbAscSettings(object parameter)
		{
			// The command is enabled only while at least one session is a VBB session with an ASC
			// mapping.
			return DoesAnySessionHasVbbCanLog;
		}

		public bool DoesAnySessionHasVbbCanLog
		{
			get
			{
				return SessionsMaster.Instance.GetSessions(hostId).Any(c => c is VbbSession session && session.AscMapping != null);
			}
		}
		#endregion

		#region Add Test Command

		public MelmevoCommand AddTestCommand
		{
			get
			{
				if (addTestCommand == null)
				{
					addTestCommand = new Melmevo.Core.Win.MelmevoCommand(AddTest, CanAddTest);
				}
				return addTestCommand;
			}
		}

		public bool CanAddTest(object param)
		{
			// Adding is blocked while a test runs, a session loads or plugins are reloading after
			// a configuration change.
			return (!IsRunning && !SessionLoading && !PluginsReloadingAfterConfigChange);
		}

		public void AddTest(object param)
		{
			var vm = new PluginSelectionDialogViewModel(availablePlugins.ToList(), GetCategoryList(true));

			if (DialogService.MyInstance.ShowDialog(this, vm) == true)
			{
				Dockable dockableToAdd;
				// The "NewTest" key means a fresh plugin. The template is pinned and cloned, while
				// any other key restores a saved plugin from its serialized contents.
				if (vm.SelectedPluginSetting.Key == "NewTest")
				{
					vm.SelectedPlugin.ViewModel.Pinned = true;
					dockableToAdd = (Dockable)vm.SelectedPlugin.Clone();
				}
				else
				{
					dockableToAdd = GetDockableFromSerialisation(vm.SelectedPluginSetting.Value.PluginContents);
				}

				AddNewDockable(dockableToAdd);
				//Newly added dockable will be in the design mode if it has the layout designer.
				dockableToAdd.ViewModel.CurrentContext = LayoutContext.DesignView;
			}
			// This runs whether the dialog was accepted or not. The non-short-circuit | evaluates
			// both sides, and the ribbon's test list is rebuilt if settings were removed,
			// availability changed or any pin changed.
			if ((vm.SettingsRemoved || vm.PluginAvailabilityChanged) | vm.Plugins.Any(c => c.ViewModel != null && c.ViewModel.PinChanged))
			{
				((HostWindow)mainWindow).AddTests(GetCategoryList(false), AvailablePlugins);
			}
		}

		/// <summary>
		/// Reuses the selected Dockable object and only swaps its Control and ViewModel. It returns
		/// false when nothing is selected or the user cancels the warning about a dirty plugin.
		/// </summary>
		internal bool ReplaceActiveDockable(Dockable toReplace)
		{
			if (selectedPlugin != null)
			{
				if (selectedPlugin.ViewModel != null && selectedPlugin.ViewModel.IsDirty)
				{
					if (mainWindow.ShowMessage(Properties.Resources.PluginReplacementWarning, Properties.Resources.Title,
						MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
					{
						return false;
					}
				}
				if (IsOnline && SessionsMaster.Instance.GetOnlineConnectionSession(hostId) != null)
				{
					((OnlineSession)SessionsMaster.Instance.GetOnlineConnectionSession(HostId)).Mute = true;
				}
				((LicensedPlugin)selectedPlugin.ViewModel)?.Dispose();
				selectedPlugin.Control = toReplace.Control;
				selectedPlugin.ViewModel = toReplace.ViewModel;
                if (selectedPlugin.ViewModel != null)
                {
					selectedPlugin.ViewModel.IsActive = true;
                }
				// The replacement flag stops a second Closed handler from being attached to the
				// reused Dockable.
				PrepareDockableToHandleSamples(selectedPlugin, false, true);
				selectedPlugin.ViewModel?.GetService().PluginLoadedMain(selectedPlugin.ViewModel);
				PropertyChanged.Raise(this, "HasLayout");
				AwakeOnlineConnectionAfterReloading();
				return true;
			}
			return false;
		}
		/// <summary>
		/// A dashboard with no data types is reset immediately and remembered in pluginReset, so
		/// the reset can run again once the new control exists. The control is then replaced by a
		/// fresh clone of the available plugin with the same view model type.
		/// </summary>
		internal void ResetLayout(PluginViewModelBase plugin, Action callBack)
		{
			//Reset design layout result
			pluginReset = null;
			if (plugin.DashBoardVM != null)
			{
				if (plugin.DashBoardVM.DashBoardDataTypes == null || plugin.DashBoardVM.DashBoardDataTypes.Count == 0)
				{
					pluginReset = plugin;
					plugin.DashBoardVM.ResetLayoutCommand.Execute(null);   //to update the layout positions of graphs and design
				}
			}
			try
			{
				var plugToReplace = ActivePlugins.FirstOrDefault(c => c.ViewModel == plugin);
				Dockable newPlugin = AvailablePlugins.FirstOrDefault(c => c.ViewModel.GetType().FullName == plugin.GetType().FullName);
				plugToReplace.ReplaceControlOnly(newPlugin.CloneControlOnly());
				PropertyChanged.Raise(this, "HasLayout");
				// A one-shot timer: a period of -1 means it fires once, 1000 ms later, and passes
				// callBack as its state.
				resetLayoutTimer = new Timer(ResetLayoutCallBack, callBack, 1000, -1);
			}
			catch { }
		}
		/// <summary>
		/// Runs on a timer thread. The dashboard reset is marshalled to the UI dispatcher, while
		/// the callback itself is invoked on the timer thread.
		/// </summary>
		private void ResetLayoutCallBack(object state)
		{
			resetLayoutTimer.Dispose();
			resetLayoutTimer = null;
			if (pluginReset != null)
			{
				if (pluginReset.DashBoardVM != null)
				{
					Helper.ApplicationCurrentDispatcher.Invoke((Action)(() => pluginReset.DashBoardVM.ResetLayoutCommand.Execute(null)));   //to update the layout positions of graphs and design
				}
				pluginReset = null;
			}
			((Action)state).Invoke();
		}
		/// <summary>
		/// Unlike the loop in OpenSettings, a SerializationException here is not caught and reaches
		/// the caller.
		/// </summary>
		internal Dockable GetDockableFromSerialisation(string serialisedString)
		{
			Dockable dockableToAdd;

			TextReader sr = new StringReader(serialisedString);
			DataContractSerializer ser = new DataContractSerializer(typeof(Dockable), KnownTypes);

			using (XmlReader xmlReader = XmlReader.Create(sr))
			{
				dockableToAdd = (Dockable)ser.ReadObject(xmlReader);
			}
			sr.Close();
			return dockableToAdd;
		}

		internal void AddNewDockable(Dockable dockableToAdd)
		{
			AddDockable(dockableToAdd);
		}

		private void AddDockable(Dockable dockable, bool fromPersistance = false)
		{
			// A two-entry list whose first item is NonRemovable is the initial single-plugin
			// state. The new plugin replaces the selected one instead of being inserted, and a
			// declined replacement returns before any message is sent.
			if (activePlugins.Count == 2 && activePlugins[0].NonRemovable)
			{
				if (!ReplaceActiveDockable(dockable))
				{
					return;
				}
			((HostWindow)mainWindow).SelectedPluginChanged(dockable.ViewModel, false);
			}
			else
			{
			PrepareDockableToHandleSamples(dockable, fromPersistance);
			// The new plugin is inserted before the first empty entry, so an empty placeholder
			// stays after the real plugins.
			var existingEmptyPlugin = activePlugins.FirstOrDefault(c => c.IsEmpty);

			if (existingEmptyPlugin == null)
			{
				ActivePlugins.Add(dockable);
			}
			else
			{
				var index = activePlugins.IndexOf(existingEmptyPlugin);
				ActivePlugins.Insert(index, dockable);
			}
			SelectedPlugin = dockable;
			dockable.ViewModel.GetService().PluginLoadedMain(dockable.ViewModel);
			}
			if (dockable?.ViewModel != null)
			{
				// Other listeners learn of the added plugin through the messenger, tagged with
				// this host's id.
				WeakReferenceMessenger.Default.Send(new ActivePluginsChangedMessage { HostID = hostId, PluginsClosed = null, PluginsAdded = new List<PluginViewModelBase> { dockable.ViewModel } });
			}
		}

		/// <summary>
		/// Gives the dockable a counter one above the highest among other plugins of the same view
		/// model type. Example: existing counters 1 and 3 give it 4, and with none it gets 1. It
		/// also hands the plugin its host, its session-cutting action and the online flag, then
		/// refreshes calibrations.
		/// </summary>
		private void PrepareDockableToHandleSamples(Dockable dockable, bool fromPersistance = false, bool replaceingExistingPlugin = false)
		{
			//To preserve the Counts used for graphs
			int maxCount = 0;
			foreach (var dockablePlugin in ActivePlugins)
			{
				if (dockablePlugin.ViewModel != null && dockablePlugin != dockable && dockablePlugin.ViewModel.GetType() == dockable.ViewModel.GetType())
				{
					if (dockablePlugin.ViewModel.Counter > maxCount)
					{
						maxCount = dockablePlugin.ViewModel.Counter;
					}
				}
			}
			dockable.Counter = maxCount + 1;
			dockable.ViewModel.ParentWindowViewModel = this;
			dockable.ViewModel.CutSessions = new Action<List<MarkedRegion>>(CutSessions);
			dockable.ViewModel.IsInOnlineMode = IsOnline;
			// Only new dockables subscribe to Closed, since a replaced one keeps the subscription
			// it already has.
			if (!replaceingExistingPlugin)
			{
				dockable.Closed += dockable_Closed;
			}
			RefreshCalibrations();
		}

		private void ViewModel_FileRenamed(FileNameChangedMessage message)
		{
			// The message goes to every host window, so renames from another window's plugins are
			// ignored.
			if (message.Sender.ParentWindowViewModel != this)
			{
				return;
			}
			var eargs = message.EventArgs;
			// The new path takes the old path's position in the recent files list, so the list
			// keeps its order.
			var fileindex = Settings.Default.RecentFilesUsed.IndexOf(eargs.OldFileFullPath);
			if (fileindex != -1)
			{
				Settings.Default.RecentFilesUsed.Remove(eargs.OldFileFullPath);
				Settings.Default.RecentFilesUsed.Insert(fileindex, eargs.NewFileFullPath);
				Settings.Default.Save();
				PropertyChanged.Raise(this, "RecentFiles");
			}

			if (sessionsInMenu != null)
			{
				// The matching session menu entry, if any, is told its new path too.
				var sim = sessionsInMenu.FirstOrDefault(c => c.CurrentFileFullPath == eargs.OldFileFullPath);
				if (sim != null)
				{
					sim.FileRenamed(eargs.NewFileFullPath);
				}
			}
		}
		#endregion // Add Test Command
	}
}
