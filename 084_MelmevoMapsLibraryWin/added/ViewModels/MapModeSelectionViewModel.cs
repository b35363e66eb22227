namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System.ComponentModel;
    using MapsLibrary.Model;

    /// <summary>
    /// View model that binds to the map mode (map, satellite, hybrid) selection.
    /// </summary>
    public class MapModeSelectionViewModel : BaseViewModel
    {
        private bool _isVisible;
        private bool _isPopupOpen;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapModeSelectionViewModel"/> class.
        /// </summary>
        /// <param name="mapModel">map model interface.</param>
        public MapModeSelectionViewModel(IMapModel mapModel)
            : base(mapModel)
        {
            IsVisible = true;
        }

        /// <summary>
        /// Gets or sets the map mode shown; picking one closes the options.
        /// </summary>
        public MapMode MapMode
        {
            get => MapModel.MapMode;
            set
            {
                MapModel.MapMode = value;
                IsPopupOpen = false;
                OnPropertyChangedUI(nameof(MapMode));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChangedUI(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the options are shown.
        /// </summary>
        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set
            {
                _isPopupOpen = value;
                OnPropertyChangedUI(nameof(IsPopupOpen));
            }
        }

        /// <inheritdoc/>
        protected override void OnMapModelReset()
        {
            base.OnMapModelReset();
            OnPropertyChangedUI(nameof(MapMode));
        }

        /// <inheritdoc/>
        protected override void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMapModelPropertyChanged(sender, e);

            if (e.PropertyName == nameof(MapModel.MapMode))
            {
                RaisePropertyChangedOnUI(nameof(MapMode));
            }
        }
    }
}
