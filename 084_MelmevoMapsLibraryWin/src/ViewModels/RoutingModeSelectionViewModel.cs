namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System.ComponentModel;
    using MapsLibrary.Model;

    /// <summary>
    /// View model that binds to the routing mode selection.
    /// </summary>
    public class RoutingModeSelectionViewModel : BaseViewModel
    {
        private bool _isVisible;
        private bool _showLabels;
        private bool _isPopupOpen;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingModeSelectionViewModel"/> class.
        /// </summary>
        /// <param name="mapModel">map model interface.</param>
        public RoutingModeSelectionViewModel(IMapModel mapModel)
            : base(mapModel)
        {
            // Visible by default, with text labels off.
            IsVisible = true;
            ShowLabels = false;
        }

        /// <summary>
        /// Gets or sets the currently selected routing mode.
        /// </summary>
        public RoutingMode RoutingMode
        {
            get => MapModel.RoutingMode;
            set
            {
                // The value lives only in the model, so the getter always reflects it. Picking a
                // mode also closes the popup.
                MapModel.RoutingMode = value;
                IsPopupOpen = false;
                OnPropertyChangedUI(nameof(RoutingMode));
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
        /// Gets or sets a value indicating whether to display the text labels.
        /// </summary>
        public bool ShowLabels
        {
            get => _showLabels;
            set
            {
                _showLabels = value;
                OnPropertyChangedUI(nameof(ShowLabels));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the options should be displayed.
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

            // After a model reset the routing mode may differ, so bindings are told to read it
            // again.
            this.OnPropertyChangedUI(nameof(this.RoutingMode));
        }

        /// <inheritdoc/>
        protected override void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMapModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // A route provider change also re-raises RoutingMode, so the selector re-reads the
                // model value.
                case nameof(MapModel.RoutingMode):
                case nameof(MapModel.RouteProvider):
                    this.RaisePropertyChangedOnUI(nameof(this.RoutingMode));
                    break;
            }
        }
    }
}
