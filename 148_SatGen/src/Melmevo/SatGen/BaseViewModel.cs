using Melmevo.DataTypes;
using Melmevo.Utilities.Win;
using System;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Abstract base class for any SatGen ViewModel.
    /// </summary>
    public abstract class BaseViewModel : BasePropertyChanged, IDisposable
    {
        /// <summary>
        /// Guards disposal; IsDisposed reads the same flag.
        /// </summary>
        readonly SingleCallGuard hasBeenDisposed = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewModel"/> class.
        /// </summary>
        protected BaseViewModel()
        {
            // The view models' own property changes reach InternalPropertyChanged (ContextTabsViewModel's
            // Context, TimelineViewModel's port voltage).
            this.PropertyChanged += this.InternalPropertyChanged;
        }

        /// <summary>
        /// Called for each of this view model's own property changes. Default implementation does nothing.
        /// </summary>
        protected virtual void InternalPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) { }

        /// <summary>
        /// Raises all the properties for which we want the binding to be notified.
        /// </summary>
        /// <remarks>
        /// Should be overridden and raises all properties on all ViewModels derived from <see cref="BaseViewModel"/>.
        /// Default implementation does nothing.
        /// </remarks>
        protected virtual void RaiseAllOnPropertyChangedUI() { }

        /// <summary>
        /// Event handler for when the UI culture changes.
        /// Calls <see cref="RaiseAllOnPropertyChangedUI"/>, to update the view models, because the language has
        /// been switched.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">A <see cref="EventArgs"/> containing the event data.</param>
        protected virtual void OnCultureManagerUICultureChanged(object sender, EventArgs e) => this.RaiseAllOnPropertyChangedUI();

        #region IDisposable Members

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed => this.hasBeenDisposed.AlreadyCalled;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            this.DisposeCore(true);
            // Tells the GC that no finalizer needs to run for this object after explicit disposal.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only ever called with true in this class.
        /// </summary>
        void DisposeCore(bool disposing)
        {
            // Returns early when the guard reports an earlier call, so DisposeVM overrides need
            // not tolerate repeats.
            if (this.hasBeenDisposed.CheckAlreadyCalled())
            {
                return;
            }

            // Only the managed path does any work here.
            if (disposing)
            {
                //managed resources
                this.DisposeVM();
            }
        }

        /// <summary>
        /// Cleans up any managed resources.
        /// Should be Overridden by subclasses that derived from this, 
        /// Callers must ensure to call <see cref="DisposeVM"/> of inherited types.
        /// In view model classes, this happens when the view model is Unregistered via the View Model Locator.
        /// </summary>
        protected virtual void DisposeVM() { }
        #endregion IDisposable Members
    }
}
