namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System;
    using System.ComponentModel;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.Utilities;

    /// <summary>
    /// Base of the map library's view models: holds the map model they work on, follows its
    /// property changes and lets it be swapped for another model.
    /// </summary>
    public abstract class BaseViewModel : BasePropertyChanged, IDisposable
    {
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewModel"/> class.
        /// </summary>
        /// <param name="mapModel">The map model the view model works on.</param>
        protected BaseViewModel(IMapModel mapModel)
        {
            MapModel = mapModel;
            Subscribe(MapModel);
        }

        /// <summary>
        /// Gets the map model the view model works on.
        /// </summary>
        public IMapModel MapModel { get; private set; }

        /// <summary>
        /// Moves the view model onto another map model: the old model's changes are no longer
        /// followed, the new one's are.
        /// </summary>
        /// <param name="mapModel">The new map model.</param>
        public virtual void ResetMapModel(IMapModel mapModel)
        {
            Unsubscribe(MapModel);
            MapModel = mapModel;
            Subscribe(MapModel);
            OnMapModelReset();
        }

        /// <summary>
        /// Raises <see cref="BasePropertyChanged.PropertyChanged"/> on the UI thread.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected void RaisePropertyChangedOnUI(string propertyName)
        {
            OnPropertyChangedUI(propertyName);
        }

        /// <summary>
        /// Called after the map model has been swapped; bindings read the model's values again.
        /// </summary>
        protected virtual void OnMapModelReset()
        {
            RaisePropertyChangedOnUI(nameof(MapModel));
        }

        /// <summary>
        /// Called when a property of the map model changes.
        /// </summary>
        protected virtual void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Releases the view model; the map model's changes are no longer followed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            DisposeVM();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up the view model; overrides call the base.
        /// </summary>
        protected virtual void DisposeVM()
        {
            Unsubscribe(MapModel);
        }

        private void Subscribe(IMapModel mapModel)
        {
            if (mapModel is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += OnMapModelPropertyChanged;
            }
        }

        private void Unsubscribe(IMapModel mapModel)
        {
            if (mapModel is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= OnMapModelPropertyChanged;
            }
        }
    }
}
