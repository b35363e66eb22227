using System;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// What the host window (015) asks of a pane: the plug-in's view made from its view type, the
    /// empty pane and the pane that can't be closed, the pane's number among panes of one plug-in,
    /// and fresh copies of the plug-in (a new test of it, or a new view over the same test).
    /// </summary>
    public partial class Dockable : ICloneable
    {
        private UserControl control;
        private Melmevo.Core.MelmevoCommand closeCommand;

        /// <summary>Raised when the pane is closed (<see cref="CloseCommand"/>).</summary>
        public event EventHandler Closed;

        /// <summary>
        /// The pane's view: the host's own page, or the plug-in's view made from its view type over
        /// its view model (none outside a WPF application).
        /// </summary>
        public UserControl Control
        {
            get
            {
                if (this.control == null)
                {
                    this.control = this.Content;
                    if (this.control == null && this.ViewType != null && !Melmevo.Core.Win.Helper.IsNotWpfApplication)
                    {
                        this.control = (UserControl)Activator.CreateInstance(this.ViewType);
                        this.control.DataContext = this.ViewModel;
                    }
                }

                return this.control;
            }

            set => this.control = value;
        }

        /// <summary>True for the pane that holds nothing yet (no plug-in and no page).</summary>
        public bool IsEmpty => this.ViewModel == null && this.ViewType == null && this.Content == null;

        /// <summary>True for the empty pane and the host's own pages.</summary>
        public bool IsEmptyOrNotAPlugin => this.ViewModel == null;

        /// <summary>Closes the pane (raises <see cref="Closed"/>); not for a pane that can't be closed.</summary>
        public Melmevo.Core.MelmevoCommand CloseCommand => this.closeCommand
            ?? (this.closeCommand = new Melmevo.Core.MelmevoCommand(p => this.Closed?.Invoke(this, EventArgs.Empty), p => this.Closable && !this.NonRemovable));

        /// <summary>True for a pane the user can't close.</summary>
        public bool NonRemovable { get; set; }

        /// <summary>The pane's number among the open panes of the same plug-in (1 for the first).</summary>
        public int Counter
        {
            get => this.ViewModel?.Counter ?? 0;
            set
            {
                if (this.ViewModel != null)
                {
                    this.ViewModel.Counter = value;
                }
            }
        }

        /// <summary>The plug-in's icon (see <see cref="PluginViewModelBase.IconSource"/>).</summary>
        public string IconSource => this.ViewModel?.IconSource;

        /// <summary>The category of the pane's plug-in (General for the host's own panes).</summary>
        public PluginViewModelBase.Category PluginCategory => this.ViewModel?.PluginCategory ?? PluginViewModelBase.Category.General;

        /// <summary>A new test of the same plug-in: a new view model of its type, initialised by its service, in a new pane.</summary>
        public object Clone()
        {
            var viewModel = this.ViewModel == null ? null : (PluginViewModelBase)Activator.CreateInstance(this.ViewModel.GetType());
            viewModel?.GetService()?.PluginInitialisedMain(viewModel);
            return new Dockable(this.ViewType, viewModel) { Caption = this.Caption };
        }

        /// <summary>A new view of the same plug-in over the same test.</summary>
        public Dockable CloneControlOnly()
        {
            return new Dockable(this.ViewType, this.ViewModel) { Caption = this.Caption };
        }

        /// <summary>Shows the other pane's view in this pane, keeping this pane's test.</summary>
        public void ReplaceControlOnly(Dockable other)
        {
            this.control = other.Control;
            if (this.control != null)
            {
                this.control.DataContext = this.ViewModel;
            }
        }
    }
}
