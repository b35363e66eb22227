namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System.ComponentModel;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.Utilities;

    /// <summary>
    /// A view model for selecting the routing mode on a map.
    /// </summary>
    public class RoutingModeSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="RoutingModeSelectionViewModel"/> class.
        /// </summary>
        /// <param name="mapModel">The map model to associate with the view model.</param>
        public RoutingModeSelectionViewModel(IMapModel mapModel)
            : base(mapModel)
        {
            // The selector starts visible with its labels hidden.
            IsVisible = true;
            ShowLabels = false;
        }

        /// <summary>
        /// Gets or sets the selected routing mode.
        /// </summary>
        public RoutingMode RoutingMode
        {
            get => MapModel.RoutingMode;
            set
            {
                MapModel.RoutingMode = value;
                // Picking a mode closes the popup that lists the modes.
                IsPopupOpen = false;
                OnPropertyChangedUI(nameof(RoutingMode));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the routing selection is visible.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set { _isVisible = value; OnPropertyChangedUI(nameof(IsVisible)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the routing labels are displayed.
        /// </summary>
        public bool ShowLabels
        {
            get => _showLabels;
            set { _showLabels = value; OnPropertyChangedUI(nameof(ShowLabels)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the routing popup is open.
        /// </summary>
        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set { _isPopupOpen = value; OnPropertyChangedUI(nameof(IsPopupOpen)); }
        }

        /// <summary>
        /// Occurs when the map model was reset.
        /// </summary>
        protected override void OnMapModelReset()
        {
            base.OnMapModelReset();

            // The mode is stored in the map model, so a model reset must notify the bindings again
            // even though nothing in this class changed.
            OnPropertyChangedUI(nameof(RoutingMode));
        }

        /// <summary>
        /// Occurs when a property on the map model has been updated.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">The event arguments.</param>
        protected override void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMapModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // The bound mode is read again when either the routing mode or the route provider
                // changes on the model.
                case nameof(RoutingMode):
                case "RouteProvider":
                    RaisePropertyChangedOnUI(nameof(RoutingMode));
                    break;
            }
        }

        /// <summary>
        /// A value indicating whether the routing selection is visible.
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// A value indicating whether the routing labels are displayed.
        /// </summary>
        private bool _showLabels;

        /// <summary>
        /// A value indicating whether the context menu popup is open.
        /// </summary>
        private bool _isPopupOpen;
    }
}
