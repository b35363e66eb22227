namespace VBOXTestSuite
{
    using System;
    using System.IO;
    using System.Windows;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase.Messages;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

    /// <summary>
    /// The host's commands over the handlers and state its other parts hold: opening a settings
    /// file, folding the ribbon, starting, pausing and stopping the online run; the status bar's
    /// progress from the plug-ins; the file replay speed.
    /// </summary>
    public partial class HostWindowViewModel
    {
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
