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

        /// <summary>The host has applied the pin state (its ribbon shows it).</summary>
        public void PinChangeApplied()
        {
            this.pinnedWhenApplied = this.pinned;
        }
    }
}
