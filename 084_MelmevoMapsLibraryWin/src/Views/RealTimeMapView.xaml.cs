using Melmevo.MapsLibrary.Win.ViewModels;
using System.Windows;
using System;

namespace Melmevo.MapsLibrary.Win.Views
{
    public partial class RealTimeMapView : IDisposable
    {
        /// <summary>
        /// Same load guard as MapView: Initialise runs only once the control has loaded.
        /// </summary>
        private bool _loaded;

        public RealTimeMapView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _loaded = true;
            Initialise();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_loaded)
            {
                return;
            }

            Initialise();
        }

        private void Initialise()
        {
            if (DataContext is not RealTimeMapViewModel viewModel)
            {
                return;
            }

            viewModel.Initialise(GMapControl);
            // Same view model as before, so this assignment causes no DataContextChanged loop.
            DataContext = viewModel;
            viewModel.OnLoaded();

            var window = Window.GetWindow(this);
            if (window is not null)
            {
                // Handlers are added on each Initialise and never removed.
                window.Activated += (sender, e) => viewModel.IsActive = true;
                window.Deactivated += (sender, e) => viewModel.IsActive = false;
            }
        }

        // Dispose method for RealTimeMapView. This is required to ensure that the GMapControl timers are 
        // stopped when we close the main UI window. If they are not, they will prevent a clean exit.
        public void Dispose()
        {
            Loaded -= OnLoaded;
            DataContextChanged -= OnDataContextChanged;
            
            GMapControl.Dispose();
            
            GC.SuppressFinalize(this);
        }

    }
}
