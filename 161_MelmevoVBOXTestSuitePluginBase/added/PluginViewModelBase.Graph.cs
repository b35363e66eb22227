using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Messages;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// What the plug-in's graphs ask of the plug-in: the active graph, deleting a graph, cutting the
    /// sessions at the graph's markers, smoothing, the graph's context menu and saving the settings.
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        private Melmevo.Core.MelmevoCommand deleteChartCommand;
        private Melmevo.Core.MelmevoCommand saveSettingsOKCommand;
        private Melmevo.Core.MelmevoCommand saveSettingsCancelCommand;

        /// <summary>The selected graph becomes the active main graph (the first graph when none is selected).</summary>
        public void RefreshActiveMainGraph()
        {
            this.ActiveMainGraphVM = this.GraphVMCollection?.FirstOrDefault(g => g.IsSelected) ?? this.GraphVM;
            this.RaisePropertyChanged(nameof(this.ActiveMainGraphVM));
        }

        /// <summary>A graph started or finished drawing: the views showing the plug-in's busy state are told.</summary>
        public void RefreshDrawingInBackgroundProperties()
        {
            this.RaisePropertyChanged(nameof(this.DrawingInBackground));
            this.RaisePropertyChanged(nameof(this.IsAnyGraphLoading));
        }

        /// <summary>True while one of the plug-in's graphs is drawing.</summary>
        public bool IsAnyGraphLoading => this.GraphVMCollection != null && this.GraphVMCollection.Any(g => g.Loading);

        /// <summary>Takes the graph given as parameter out of the plug-in's graphs.</summary>
        public Melmevo.Core.MelmevoCommand DeleteChartCommand
        {
            get
            {
                return this.deleteChartCommand ?? (this.deleteChartCommand = new Melmevo.Core.MelmevoCommand(
                    parameter =>
                    {
                        if (parameter is GraphAreaViewModel graph && this.GraphVMCollection != null && this.GraphVMCollection.Remove(graph))
                        {
                            graph.Dispose();
                            if (ReferenceEquals(this.ActiveMainGraphVM, graph))
                            {
                                this.RefreshActiveMainGraph();
                            }

                            this.RaisePropertyChanged(nameof(this.GraphVM));
                            this.RaisePropertyChanged(nameof(this.HasGraph));
                            this.RaisePropertyChanged(nameof(this.HasMultipleGraph));
                        }
                    },
                    parameter => parameter is GraphAreaViewModel graph && this.GraphVMCollection != null && this.GraphVMCollection.Contains(graph)));
            }
        }

        /// <summary>
        /// Cuts the marked ranges out of the sessions (a range with no start runs from the session's
        /// start, one with no end to its end); the graphs then draw the sessions again. In a host
        /// the sessions are shared, so the host cuts them and every plug-in scans them again.
        /// </summary>
        public void CutSessionsMain(List<MarkedRegion> markedRegions)
        {
            if (markedRegions == null || markedRegions.Count == 0)
            {
                return;
            }

            if (this.CutSessions != null)
            {
                this.CutSessions(markedRegions);
                return;
            }

            var cutSessions = new List<string>();
            foreach (MarkedRegion region in markedRegions)
            {
                if (this.SessionInfos.TryGetValue(region.SessionKey, out PluginLevelSessionInfo info) && info.Session is VbbSession vbbSession)
                {
                    vbbSession.RemoveDataInrange(region.StartUtcTime, region.EndUtcTime);
                    if (!cutSessions.Contains(region.SessionKey))
                    {
                        cutSessions.Add(region.SessionKey);
                    }
                }
            }

            foreach (string sessionKey in cutSessions)
            {
                this.GraphVMCollection?.ToList().ForEach(g => g.SessionLoadedOrRemoved(true, sessionKey, false, null, true));
            }
        }

        /// <summary>
        /// The smoothing level of these channels changed: the plug-in takes the new configuration
        /// (its channels are worked out again) and the graphs draw the channels again.
        /// </summary>
        public void SmoothLevelChangedForChannels(IEnumerable<ChannelInfo> channels)
        {
            List<ChannelInfo> changed = channels?.ToList() ?? new List<ChannelInfo>();
            if (changed.Count == 0)
            {
                return;
            }

            this.RaiseConfigurationChanged(this, EventArgs.Empty, true);
            this.GraphVMCollection?.ToList().ForEach(g => g.RedrawYAxisChannels(changed));
        }

        /// <summary>
        /// A graph drew a delta (a run against the reference run) for this channel. The base has
        /// nothing to add; a plug-in that shows deltas elsewhere follows them here.
        /// </summary>
        protected internal virtual void DeltaSessionsCalculated(ChannelInfo deltaChannel)
        {
        }

        /// <summary>Menu items of the plug-in's own shown on the graph's and the map's context menu (none in the base).</summary>
        public virtual List<MenuItem> GetGraphOrMapContextMenuItems()
        {
            return new List<MenuItem>();
        }

        /// <summary>Saving the settings was confirmed: the host is asked to save this plug-in's settings.</summary>
        public Melmevo.Core.MelmevoCommand SaveSettingsOKCommand
        {
            get
            {
                return this.saveSettingsOKCommand ?? (this.saveSettingsOKCommand = new Melmevo.Core.MelmevoCommand(
                    parameter => WeakReferenceMessenger.Default.Send(new SaveSettingsMessage { Sender = this })));
            }
        }

        /// <summary>Saving the settings was declined: nothing is saved.</summary>
        public Melmevo.Core.MelmevoCommand SaveSettingsCancelCommand
        {
            get
            {
                return this.saveSettingsCancelCommand ?? (this.saveSettingsCancelCommand = new Melmevo.Core.MelmevoCommand(parameter => { }));
            }
        }
    }
}
