namespace VBOXTestSuite
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Melmevo.SessionManager;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Graph;

    /// <summary>
    /// What the host window hands to its view model: the window closing, mouse presses for the
    /// shown plug-in's graphs, map and dashboard, the layout's size changes; and the sessions
    /// scanned again through the plug-ins (a reload, a cut, a VBB file's new details, a discarded
    /// online session).
    /// </summary>
    public partial class HostWindowViewModel
    {
        /// <summary>The window's handler of the shown layout's size changes (each drawn layout container raises it).</summary>
        public EventHandler LayoutSizeChanged { get; set; }

        /// <summary>
        /// The window is closing: unless the program is ending by force (an installer), the layout
        /// and the window's placement are kept as the default for the next start; the unit's port is
        /// closed and the plug-ins are let go.
        /// </summary>
        public void ApplicationClosing(CancelEventArgs e, WindowPlacementSetting placement)
        {
            if (e.Cancel)
            {
                return;
            }

            if (!this.shuttingDown)
            {
                this.SaveSettings(string.Empty, placement);
            }

            this.shuttingDown = true;
            this.IsOffline = true;
            this.Dispose();
        }

        /// <summary>A left press in the window, passed to the shown plug-in's graphs, map and dashboard.</summary>
        public void LeftMouseDownOnMainWindowMain(MouseButtonEventArgs e, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap, Guid chartId)
        {
            var plugin = this.SelectedPlugin?.ViewModel;
            if (plugin == null)
            {
                return;
            }

            plugin.GraphVMCollection?.ToList().ForEach(g => g.LeftMouseDownOnMainWindowMain(e, mouseOnRibbon, mouseOnGraph, mouseOnMap, chartId));
            plugin.MapVM?.LeftMouseDownOnMainWindowMain(e, mouseOnRibbon, mouseOnGraph, mouseOnMap);
            plugin.DashBoardVM?.LeftMouseDownOnMainWindowMain(e, mouseOnRibbon, mouseOnGraph, mouseOnMap);
        }

        /// <summary>A right press in the window, passed to the shown plug-in's graphs, map and dashboard (not on a context menu of theirs).</summary>
        public void RightMouseDownOnMainWindowMain(MouseButtonEventArgs e, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap, Guid chartId)
        {
            var plugin = this.SelectedPlugin?.ViewModel;
            if (plugin == null)
            {
                return;
            }

            plugin.GraphVMCollection?.ToList().ForEach(g => g.RightMouseDownOnMainWindowMain(e, mouseOnRibbon, mouseOnGraph, mouseOnMap, false, false, chartId));
            plugin.MapVM?.RightMouseDownOnMainWindowMain(e, mouseOnRibbon, mouseOnGraph, mouseOnMap, false, false);
            plugin.DashBoardVM?.RightMouseDownOnMainWindowMain(e, mouseOnRibbon, mouseOnGraph, mouseOnMap);
        }

        /// <summary>Scans the sessions again through every active plug-in, one after the other, while the host shows it is loading.</summary>
        internal async Task ReloadSessions(List<SessionBase> sessions)
        {
            this.fileLoadCancellationTokenSource = new CancellationTokenSource();
            this.fileLoadCancellationToken = this.fileLoadCancellationTokenSource.Token;
            this.SessionLoading = true;
            try
            {
                var plugins = this.ActivePlugins.Where(d => d.ViewModel != null).Select(d => d.ViewModel).ToList();
                var distributor = new SessionRecordsDistributor();
                foreach (var session in sessions)
                {
                    if (this.fileLoadCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    this.SampleCount = 0;
                    await distributor.ReScanSession(this.hostId, this.IsOnline, session, plugins, count => this.SampleCount = count,
                        cancellationToken: this.fileLoadCancellationToken);
                }
            }
            finally
            {
                this.SessionLoading = false;
            }
        }

        /// <summary>
        /// Cuts the regions marked in a plug-in out of the host's VBB sessions and scans the sessions
        /// again through every plug-in, each plug-in keeping the session's colour.
        /// </summary>
        private async void CutSessions(List<MarkedRegion> markedRegions)
        {
            var cut = new List<SessionBase>();
            foreach (var region in markedRegions ?? new List<MarkedRegion>())
            {
                if (SessionsMaster.Instance.GetSession(this.hostId, region.SessionKey) is VbbSession session)
                {
                    session.RemoveDataInrange(region.StartUtcTime, region.EndUtcTime);
                    if (!cut.Contains(session))
                    {
                        cut.Add(session);
                    }
                }
            }

            if (cut.Count == 0)
            {
                return;
            }

            foreach (var plugin in this.ActivePlugins.Where(d => d.ViewModel != null).Select(d => d.ViewModel))
            {
                foreach (var session in cut)
                {
                    if (plugin.SessionInfos.TryGetValue(session.SessionKey, out PluginLevelSessionInfo info))
                    {
                        plugin.PastSessionColorsBeforeCut[session.SessionKey] = info.Colour;
                    }
                }
            }

            this.replayingAfterCut = true;
            try
            {
                await this.ReloadSessions(cut);
            }
            finally
            {
                this.replayingAfterCut = false;
            }
        }

        /// <summary>The VBB session's details changed (file information accepted): the active plug-ins scan it again.</summary>
        private async void ReloadVbbSessionForAllPlugins(VbbSession session)
        {
            if (session == null)
            {
                return;
            }

            this.fileLoadCancellationTokenSource = new CancellationTokenSource();
            this.fileLoadCancellationToken = this.fileLoadCancellationTokenSource.Token;
            this.SessionLoading = true;
            try
            {
                await this.LoadOffline(session);
            }
            finally
            {
                this.SessionLoading = false;
            }
        }

        /// <summary>The online session just connected is dropped (its calibration was cancelled): it leaves the host and the plug-ins.</summary>
        private void DiscardSession()
        {
            var session = SessionsMaster.Instance.GetOnlineConnectionSession(this.hostId);
            if (session != null)
            {
                this.RemoveSession(session.SessionKey, false, true);
            }
        }
    }
}
