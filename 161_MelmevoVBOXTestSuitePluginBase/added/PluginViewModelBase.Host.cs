using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// What the host (015) reads of each plug-in and the plug-ins override: its identifier (the product
    /// identifier it is exported under), whether several of it may be open, whether it ships with the host.
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        public override string PluginID =>
            GetType().GetCustomAttributes(typeof(PluginViewModelAttribute), true).OfType<PluginViewModelAttribute>().FirstOrDefault()?.ProductIdentifier;

        /// <summary>Whether more than one of this plug-in may be added to the workspace.</summary>
        public virtual bool AllowsMultipleGraphs => false;

        /// <summary>Whether the plug-in ships with the host (the host offers no installation of it).</summary>
        protected internal virtual bool IsDefaultPlugin => false;

        private bool pinned;
        private bool pinnedWhenApplied;
        private Melmevo.Core.MelmevoCommand pinCommand;

        /// <summary>The pane's number among the open panes of this plug-in (1 for the first).</summary>
        public int Counter { get; set; }

        /// <summary>Whether the plug-in is pinned to the host's ribbon (the host keeps the pinned plug-ins' identifiers).</summary>
        public bool Pinned
        {
            get => this.pinned;
            set
            {
                if (this.pinned != value)
                {
                    this.pinned = value;
                    this.RaisePropertyChanged(nameof(this.Pinned));
                }
            }
        }

        /// <summary>True when <see cref="Pinned"/> differs from what the host last applied.</summary>
        public bool PinChanged => this.pinned != this.pinnedWhenApplied;

        /// <summary>Toggles <see cref="Pinned"/>.</summary>
        public Melmevo.Core.MelmevoCommand PinCommand => this.pinCommand ?? (this.pinCommand = new Melmevo.Core.MelmevoCommand(p => this.Pinned = !this.Pinned));

        /// <summary>The plug-ins of one group share their availability; null when the plug-in is in none.</summary>
        public virtual string GroupID => null;

        /// <summary>The name the user saves the plug-in's settings under.</summary>
        public string SettingsName { get; set; }

        /// <summary>The host's cutting of the loaded sessions to the regions marked in this plug-in.</summary>
        public Action<List<MarkedRegion>> CutSessions { get; set; }

        private Melmevo.Core.MelmevoCommand markGateCommand;

        /// <summary>Marks the gate whose key is the parameter (the host's shortcut when the settings ask for one gate).</summary>
        public Melmevo.Core.MelmevoCommand MarkGateCommand => this.markGateCommand ?? (this.markGateCommand = new Melmevo.Core.MelmevoCommand(
            p => this.MarkGate((string)p, false),
            p => p is string key && this.mySetting != null && this.mySetting.CanMarkGate(key)));

        /// <summary>The plug-in's icon for the host's ribbon and test lists: its category's large image.</summary>
        public virtual string IconSource =>
            ((CategoryDetailsAttribute)typeof(Category).GetMember(PluginCategory.ToString())[0].GetCustomAttributes(typeof(CategoryDetailsAttribute), false).FirstOrDefault())?.LargeImageUrl;

        /// <summary>Whether the plug-in has a layout of areas (the host's layout commands act on it).</summary>
        public bool HasLayout => Layout != null;

        /// <summary>The host has applied the pin state (its ribbon shows it).</summary>
        public void PinChangeApplied()
        {
            this.pinnedWhenApplied = this.pinned;
        }

        private Melmevo.Core.MelmevoCommand launchMindTouchPageCommand;

        /// <summary>Opens the plug-in's help page (the page named by its identifier) in the browser.</summary>
        public Melmevo.Core.MelmevoCommand LaunchMindTouchPageCommand => this.launchMindTouchPageCommand
            ?? (this.launchMindTouchPageCommand = new Melmevo.Core.MelmevoCommand(p => Melmevo.Core.MindTouch.MindTouchHelper.MindTouchLaunchCommand.Execute(this.PluginID)));

        /// <summary>
        /// Whether the plug-in holds changes that replacing it would lose: settings changed since the
        /// host last saved the layout (the snapshot the save takes), or a file it modified.
        /// </summary>
        public bool IsDirty => this.IsAnyFileModified || (this.mySetting != null && this.mySetting.HasChanged());

        /// <summary>
        /// Asks the plug-in's views to read again whether its host's data requires calibration (the
        /// calibration warning), after the host's calibrations changed.
        /// </summary>
        public void RefreshRequiresCalibrationMessage()
        {
            this.PropertyRefresh(nameof(this.ShowCalibrationDataLogWarning));
        }

        /// <summary>
        /// Whether the host's ribbon tab of each context is visible for this plug-in: the layout tab
        /// always, the test set-up for a multiple-runs test, the dashboard, graph, map and video tabs
        /// while their panes are shown.
        /// </summary>
        public Dictionary<LayoutContext, bool> LayoutVisibilityStatus => new Dictionary<LayoutContext, bool>
        {
            { LayoutContext.Layout, true },
            { LayoutContext.TestSetup, this is MultipleRunsTest.MultipleRunsTestViewModel },
            { LayoutContext.Dashboard, this.HasDashboard && this.IsDashboardLayoutVisible },
            { LayoutContext.Graph, this.HasGraph && this.IsGraphLayoutVisible },
            { LayoutContext.Map, this.HasMap && this.IsMapLayoutVisible },
            { LayoutContext.Video, this.IsVideoLayoutVisible },
        };
    }
}
