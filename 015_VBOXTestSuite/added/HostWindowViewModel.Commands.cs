namespace VBOXTestSuite
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using CommunityToolkit.Mvvm.Messaging;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Graph;
    using Melmevo.VBOXTestSuite.PluginBase.Messages;
    using Melmevo.WPF.Utilities;
    using VBOXTestSuite.Dialogs;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

    /// <summary>
    /// The host's commands over the handlers and state its other parts hold: opening a settings
    /// file, folding the ribbon, starting, pausing and stopping the online run, the options, about,
    /// help, release notes and update check, a workspace tab, closing a session, cancelling a load,
    /// going offline and the video sync; the status bar's progress from the plug-ins; the file
    /// replay speed.
    /// </summary>
    public partial class HostWindowViewModel
    {
        /// <summary>The options dialog; units changed there are announced to the plug-ins (<see cref="UnitsChangedMessage"/>).</summary>
        public MelmevoCommand OptionsCommand => this.optionsCommand
            ?? (this.optionsCommand = new MelmevoCommand(
                p =>
                {
                    var options = new OptionsDialogViewModel(this.userCurrentOptions);
                    if (DialogService.MyInstance.ShowDialog(this, options) == true && options.UnitsChanged)
                    {
                        WeakReferenceMessenger.Default.Send(new UnitsChangedMessage());
                    }
                }));

        public MelmevoCommand AboutCommand => this.aboutCommand
            ?? (this.aboutCommand = new MelmevoCommand(p => DialogService.MyInstance.ShowDialog(this, new AboutDialogViewModel(this, this.AvailablePlugins.ToList(), this.Version))));

        /// <summary>The help of the plug-in given as the parameter, else the general help.</summary>
        public MelmevoCommand HelpCommand => this.helpCommand
            ?? (this.helpCommand = new MelmevoCommand(p => HelpLauncherProvider.Current.Launch(p as PluginViewModelBase)));

        public MelmevoCommand ReleaseNotesCommand => this.releaseNotesCommand
            ?? (this.releaseNotesCommand = new MelmevoCommand(p => this.ShowReleaseNotes(false)));

        public MelmevoCommand CheckForUpdatesCommand => this.checkForUpdatesCommand
            ?? (this.checkForUpdatesCommand = new MelmevoCommand(p => this.CheckForUpdates()));

        /// <summary>Opens a new Workspace (the default plug-in, when its licence makes it available) in a tab of its own.</summary>
        public MelmevoCommand AddWorkspaceCommand => this.addWorkspaceCommand
            ?? (this.addWorkspaceCommand = new MelmevoCommand(
                p => this.AddNewDockable((Dockable)this.AvailablePlugins.First(this.IsAvailableWorkspace).Clone()),
                p => this.CanAddTest(p) && this.AvailablePlugins.Any(this.IsAvailableWorkspace)));

        private bool IsAvailableWorkspace(Dockable dockable)
        {
            return dockable.ViewModel != null && dockable.ViewModel.IsDefaultPlugin && ((Melmevo.Licensing.LicensedPlugin)dockable.ViewModel).IsAvailable;
        }

        /// <summary>Closes the session of the menu entry given; the all-files entry closes every file (asking first when a session is not a file, as Ctrl+N does).</summary>
        public MelmevoCommand CloseSessionCommand => this.closeSessionCommand
            ?? (this.closeSessionCommand = new MelmevoCommand(
                p =>
                {
                    var entry = (SessionInMenu)p;
                    if (!entry.AllFilesItem)
                    {
                        this.RemoveSession(entry.SessionKey, false, true);
                    }
                    else if (SessionsMaster.Instance.GetSessions(this.HostId).All(c => c.IsFile)
                        || DialogService.MyInstance.ShowDialog(this, new ClearAllConfirmationDialogViewModel(false)) == true)
                    {
                        this.RemoveAllSessions();
                    }
                },
                p => p is SessionInMenu entry && !this.IsOnlineRunningOrOfflineLoading && (!entry.AllFilesItem || this.CanClearAll(p))));

        /// <summary>Stops the files being loaded.</summary>
        public MelmevoCommand CancelFileLoadingCommand => this.cancelFileLoadingCommand
            ?? (this.cancelFileLoadingCommand = new MelmevoCommand(p => this.fileLoadCancellationTokenSource?.Cancel(), p => this.FileLoadingCancellable && this.SessionLoading));

        /// <summary>Leaves online mode (the unit's port is closed).</summary>
        public MelmevoCommand OfflineCommand => this.offlineCommand
            ?? (this.offlineCommand = new MelmevoCommand(p => this.IsOffline = true, p => this.IsOnline && !this.IsRunning));

        /// <summary>
        /// Lines a session's speed up with the files of the video logged beside it and scans the
        /// session again with their video channels (<see cref="MergeFileSelectorWithLeapTimeViewModel"/>).
        /// </summary>
        public MelmevoCommand VideoSyncCommand => this.videoSyncCommand
            ?? (this.videoSyncCommand = new MelmevoCommand(
                p => this.VideoSync(),
                p => this.IsOffline && !this.IsOnlineRunningOrOfflineLoading && SessionsMaster.Instance.GetSessions(this.hostId).Any(c => c is IVideoSupportingSession && c.IsLoaded)));

        private async void VideoSync()
        {
            var sessions = SessionsMaster.Instance.GetSessions(this.hostId).Where(c => c is IVideoSupportingSession && c.IsLoaded).ToList();
            var speeds = sessions.Select(s => Tuple.Create(s.SessionKey, Path.GetFileName(s.CurrentFileName),
                s.GetAllRecords(VBoxChannel.Time | VBoxChannel.Speed).Select(r => new GraphDataPoint(r.GetUtcTimeIncludingDay(), r.GetChannelValue(VBoxChannel.Speed) ?? 0)).ToList())).ToList();
            var videoSync = new MergeFileSelectorWithLeapTimeViewModel(this.hostId, Properties.Resources.VideoSync, speeds, this.currentVideoMergeSetting?.LastUsedDataFileDirectory, true);
            if (DialogService.MyInstance.ShowDialog(this, videoSync) != true)
            {
                return;
            }

            this.currentVideoMergeSetting?.Dispose();
            this.currentVideoMergeSetting = videoSync;
            var session = sessions.First(c => c.SessionKey == videoSync.SelectedSession);
            this.replayingAfterVideoSync = true;
            try
            {
                // The VBO files the dialog read are scanned (their records stored) before their video channels are merged.
                foreach (var videoFile in videoSync.MergeFileData.OfType<InMemorySessionBase>())
                {
                    await videoFile.ScanAsync();
                }

                if (session is VbbSession vbb)
                {
                    await vbb.ScanAsync(videoSyncSessions: videoSync.MergeFileData, leapSeconds: videoSync.LeapTime);
                }
                else if (session is InMemorySessionBase inMemory)
                {
                    await inMemory.ScanAsync(videoSyncSessions: videoSync.MergeFileData, leapSeconds: videoSync.LeapTime);
                }

                await this.ReloadSessions(new List<SessionBase> { session });
            }
            finally
            {
                this.replayingAfterVideoSync = false;
            }
        }

        /// <summary>Opens a settings (layout) file: a recent one given as the parameter, else one the user picks.</summary>
        public MelmevoCommand OpenSettingsCommand => this.openSettingsCommand
            ?? (this.openSettingsCommand = new MelmevoCommand(this.OpenSettings, p => !this.IsOnlineRunningOrOfflineLoading));

        public MelmevoCommand ToggleRibbonMinimisedCommand => this.toggleRibbonMinimisedCommand
            ?? (this.toggleRibbonMinimisedCommand = new MelmevoCommand(this.OnToggleRibbonMinimised));

        /// <summary>Starts (or resumes) the run on the connected unit's data.</summary>
        public MelmevoCommand RunCommand => this.runCommand
            ?? (this.runCommand = new MelmevoCommand(
                p =>
                {
                    if (this.IsPaused)
                    {
                        this.IsPaused = false;
                    }
                    else
                    {
                        this.IsRunning = true;
                    }
                },
                p => this.IsOnline && (!this.IsRunning || this.IsPaused)));

        public MelmevoCommand PauseCommand => this.pauseCommand
            ?? (this.pauseCommand = new MelmevoCommand(p => this.IsPaused = true, p => this.IsOnline && this.IsRunning && !this.IsPaused));

        public MelmevoCommand StopCommand => this.stopCommand
            ?? (this.stopCommand = new MelmevoCommand(p => this.IsRunning = false, p => this.IsOnline && this.IsRunning));

        /// <summary>The replay speed of a data file played as if online (1 is real time).</summary>
        public int FilePlaySpeedFactor
        {
            get => this.filePlaySpeedFactor;
            set
            {
                if (this.filePlaySpeedFactor != value)
                {
                    this.filePlaySpeedFactor = value;
                    this.PropertyChanged.Raise(this, nameof(this.FilePlaySpeedFactor));
                }
            }
        }

        /// <summary>A plug-in's progress shown in the status bar.</summary>
        private void ViewModel_StatusBarProgressChanged(StatusBarProgressChangedMessage message)
        {
            var progress = message.EventArgs;
            if (progress == null)
            {
                return;
            }

            this.StatusProgressMax = progress.StatusProgressMax;
            this.StatusProgress = progress.StatusProgressValue;
            this.StatusMessage = progress.StatusProgressMessage;
        }

        /// <summary>The release notes page that ships beside the program.</summary>
        private const string ReleaseNotesFileName = "ReleaseNotes.html";

        /// <summary>
        /// Prepares a host that has no window (the test API's): the ports are listed and the host
        /// starts offline. The software registration is not run here, so unregistered plug-ins stay
        /// unavailable.
        /// </summary>
        internal void InitialiseForAPI()
        {
            this.onlineManager.Initialise();
            this.IsOffline = true;
        }

        /// <summary>Opens the release notes in a tab; when <paramref name="whenIdle"/>, once no file is loading and no run is going.</summary>
        private void ShowReleaseNotes(bool whenIdle)
        {
            string url = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ReleaseNotesFileName)).AbsoluteUri;
            if (whenIdle)
            {
                _ = this.AddReleaseNotesTabWhenIdle(url);
            }
            else
            {
                this.AddReleaseNotesTab(url);
            }
        }

        /// <summary>Ends the program at once (an installer is about to replace it): no questions, settings kept.</summary>
        internal void VBTSShuttingDownByForce()
        {
            this.shuttingDown = true;
            Properties.Settings.Default.Save();
            Application.Current?.Shutdown();
        }
    }
}
