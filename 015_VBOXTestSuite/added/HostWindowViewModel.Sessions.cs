namespace VBOXTestSuite
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Melmevo.SessionManager;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

    /// <summary>
    /// The host's data files and tabs: opening a data file into sessions that the active plug-ins
    /// scan, removing sessions, and the empty tab that stands when no plug-in is open.
    /// </summary>
    public partial class HostWindowViewModel
    {
        /// <summary>Opens the data file given (a recent file, the test API's), else asks for one (VBO, VBB or ASC); offline, and while no file is loading.</summary>
        public MelmevoCommand OpenDataFileCommand => this.openDataFileCommand
            ?? (this.openDataFileCommand = new MelmevoCommand(
                p =>
                {
                    if (p is FileView given)
                    {
                        this.OpenDataFile(given);
                        return;
                    }

                    var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "VBOX data files (*.vbo;*.vbb;*.asc)|*.vbo;*.vbb;*.asc|All files (*.*)|*.*" };
                    if (dialog.ShowDialog() == true)
                    {
                        this.OpenDataFile(new FileView(dialog.FileName));
                    }
                },
                p => this.IsOffline && !this.SessionLoading));

        /// <summary>Closes every session of the host (offline, while none is loading).</summary>
        public MelmevoCommand ClearAllCommand => this.clearAllCommand
            ?? (this.clearAllCommand = new MelmevoCommand(p => this.RemoveAllSessions(), this.CanClearAll));

        /// <summary>
        /// Opens the data file into a session of this host and passes its records to the active
        /// plug-ins (<see cref="SessionRecordsDistributor"/>).
        /// </summary>
        internal async void OpenDataFile(FileView file)
        {
            if (file == null)
            {
                return;
            }

            if (!File.Exists(file.FullFilePath))
            {
                this.mainWindow.ShowMessage(string.Format(Properties.Resources.FileNotExists, file.FullFilePath), Properties.Resources.Title);
                return;
            }

            this.fileLoadCancellationTokenSource = new CancellationTokenSource();
            this.fileLoadCancellationToken = this.fileLoadCancellationTokenSource.Token;
            this.SessionLoading = true;
            this.FileLoadingCancellable = true;
            var distributor = new SessionRecordsDistributor
            {
                FileLoadFailed = error => this.mainWindow.ShowMessage(error.Message, Properties.Resources.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation),
            };
            await this.LoadOfflineSessions(distributor, new List<string> { file.FullFilePath }, null, null, false);
        }

        private bool CanClearAll(object parameter)
        {
            return !this.SessionLoading && SessionsMaster.Instance.GetSessions(this.hostId).Any();
        }

        private void RemoveAllSessions()
        {
            foreach (var session in SessionsMaster.Instance.GetSessions(this.hostId).Where(c => !(c is OnlineSession)))
            {
                this.RemoveSession(session.SessionKey, false, true, null);
            }
        }

        /// <summary>
        /// Takes the session out of the host: the active plug-ins are told before and after, its
        /// menu entry goes; then <paramref name="callBack"/> runs.
        /// </summary>
        internal void RemoveSession(string sessionKey, bool reloadPlugins, bool forceRemove, Action callBack = null)
        {
            var session = SessionsMaster.Instance.GetSession(this.hostId, sessionKey);
            if (session != null)
            {
                var plugins = this.ActivePlugins.Where(d => d.ViewModel != null).Select(d => d.ViewModel).ToList();
                plugins.ForEach(p => p.GetService().SessionBeforeRemoveMain(p, session, reloadPlugins));
                SessionsMaster.Instance.RemoveSession(session);
                plugins.ForEach(p => p.GetService().SessionRemovedMain(p, session, reloadPlugins));
                var entry = this.sessionsInMenu.FirstOrDefault(c => c.SessionKey == sessionKey);
                if (entry != null)
                {
                    this.sessionsInMenu.Remove(entry);
                }

                this.PropertyChanged.Raise(this, nameof(this.HasFiles));
                this.PropertyChanged.Raise(this, nameof(this.HasMoreThanOneFile));
            }

            callBack?.Invoke();
        }

        /// <summary>Adds the empty tab, in which the user picks a test, when no plug-in tab is open.</summary>
        private void AddEmptyPlugin()
        {
            if (!this.ActivePlugins.Any(c => c.IsEmpty))
            {
                this.ActivePlugins.Add(new Dockable((Type)null, null) { Caption = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.NewTest });
            }
        }

        /// <summary>Shows the empty tab (adding it when it is not there), where the user picks a test.</summary>
        private void SelectEmptyTest()
        {
            this.AddEmptyPlugin();
            this.SelectedPlugin = this.ActivePlugins.First(c => c.IsEmpty);
        }

        /// <summary>A closed tab leaves the window; the empty tab stands when none is left.</summary>
        private void dockable_Closed(object sender, EventArgs e)
        {
            var dockable = (Dockable)sender;
            dockable.Closed -= this.dockable_Closed;
            this.ActivePlugins.Remove(dockable);
            if (this.ActivePlugins.All(c => c.IsEmptyOrNotAPlugin))
            {
                this.AddEmptyPlugin();
            }

            this.SelectedPlugin = this.ActivePlugins.FirstOrDefault();
        }
    }
}
