/*
 * Code-behind linking the map view to a MapViewModel and adding a custom box zoom over the
 * GMap.NET control. Initialisation runs on Loaded and again on each later DataContext change. It
 * hands the control to the view model, attaches the mouse and overlay handlers, and mirrors window
 * activation into IsActive. Preview mouse handlers feed press, drag and release to BoxZoomOverlay,
 * and a finished selection goes back to the view model as geodetic corners.
 */
using GMap.NET;
using Melmevo.MapsLibrary.Win.ViewModels;
using System.Windows;
using System.Windows.Input;
using System;
using Melmevo.MapsLibrary.Win.Views.Controls;

namespace Melmevo.MapsLibrary.Win.Views
{
    public partial class MapView : IDisposable
    {
        /// <summary>
        /// Set by the first Loaded; until then DataContext changes are ignored, and Loaded performs
        /// the first Initialise.
        /// </summary>
        private bool _loaded;

        public MapView()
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
            if (DataContext is not MapViewModel viewModel)
            {
                return;
            }

            // The view model gets the control before OnLoaded runs. Reassigning the same
            // DataContext leaves its value unchanged, so no DataContextChanged fires and
            // Initialise does not recurse.
            viewModel.Initialise(GMapControl);
            DataContext = viewModel;

            viewModel.OnLoaded();

            // Each handler is removed before it is added, so repeated Initialise calls leave one
            // subscription per event.
            BoxZoomOverlay.BoxZoomCompleted -= OnBoxZoomCompleted;
            BoxZoomOverlay.BoxZoomCompleted += OnBoxZoomCompleted;
            GMapControl.PreviewMouseLeftButtonDown -= OnGMapControlPreviewMouseLeftButtonDown;
            GMapControl.PreviewMouseLeftButtonDown += OnGMapControlPreviewMouseLeftButtonDown;
            GMapControl.PreviewMouseMove -= OnGMapControlPreviewMouseMove;
            GMapControl.PreviewMouseMove += OnGMapControlPreviewMouseMove;
            GMapControl.PreviewMouseLeftButtonUp -= OnGMapControlPreviewMouseLeftButtonUp;
            GMapControl.PreviewMouseLeftButtonUp += OnGMapControlPreviewMouseLeftButtonUp;

            var window = Window.GetWindow(this);
            if (window is not null)
            {
                window.Activated += (sender, e) => viewModel.IsActive = true;
                window.Deactivated += (sender, e) => viewModel.IsActive = false;
            }
        }

        /// <summary>
        /// Preview events reach this handler before GMapControl acts on them, and nothing happens
        /// unless the view model enables custom box zoom.
        /// </summary>
        private void OnGMapControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is not MapViewModel viewModel || !viewModel.EnableCustomBoxZoom)
            {
                return;
            }
            if (BoxZoomOverlay.ZoomButton == MouseButton.Left)
            {
                Point position = e.GetPosition(BoxZoomOverlay);
                BoxZoomOverlay.TryStartSelection(position);
            }
        }

        private void OnGMapControlPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (DataContext is not MapViewModel viewModel || !viewModel.EnableCustomBoxZoom)
            {
                return;
            }

            // While a press is pending but is not yet a drag, a left button that is still held is
            // checked against the drag threshold; otherwise the pending press is cancelled.
            if (BoxZoomOverlay.IsPotentialDrag && !BoxZoomOverlay.IsDragging)
            {
                if (e.LeftButton == MouseButtonState.Pressed && BoxZoomOverlay.ZoomButton == MouseButton.Left)
                {
                    Point position = e.GetPosition(BoxZoomOverlay);
                    if (BoxZoomOverlay.CheckDragThreshold(position))
                    {
                        // Marking the move handled keeps it from GMapControl's own mouse handling
                        // once the threshold is crossed.
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    BoxZoomOverlay.CancelPotentialDrag();
                }
            }
        }

        private void OnGMapControlPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is not MapViewModel viewModel || !viewModel.EnableCustomBoxZoom)
            {
                return;
            }

            // A release before the threshold is crossed is a plain click, so the pending selection
            // is dropped.
            if (BoxZoomOverlay.IsPotentialDrag && !BoxZoomOverlay.IsDragging)
            {
                BoxZoomOverlay.CancelPotentialDrag();
            }
        }

        private void OnBoxZoomCompleted(object sender, BoxZoomCompletedEventArgs e)
        {
            if (DataContext is not MapViewModel viewModel)
            {
                return;
            }

            // Overlay pixel corners are truncated to int for FromLocalToLatLng (120.7 becomes 120)
            // and then converted to Geodetic.
            PointLatLng topLeftLatLng = GMapControl.FromLocalToLatLng((int)e.TopLeft.X, (int)e.TopLeft.Y);
            PointLatLng bottomRightLatLng = GMapControl.FromLocalToLatLng((int)e.BottomRight.X, (int)e.BottomRight.Y);

            viewModel.HandleCustomBoxZoom(topLeftLatLng.ToGeodetic(), bottomRightLatLng.ToGeodetic(), e.IsInverted);
        }

        // Dispose method for MapView. This is required to ensure that the GMapControl timers are 
        // stopped when we close the main UI window. If they are not, they will prevent a clean exit.
        public void Dispose()
        {
            // Detaches the handlers that the constructor and Initialise added to the view, the
            // overlay and the control.
            Loaded -= OnLoaded;
            DataContextChanged -= OnDataContextChanged;

            BoxZoomOverlay.BoxZoomCompleted -= OnBoxZoomCompleted;
            GMapControl.PreviewMouseLeftButtonDown -= OnGMapControlPreviewMouseLeftButtonDown;
            GMapControl.PreviewMouseMove -= OnGMapControlPreviewMouseMove;
            GMapControl.PreviewMouseLeftButtonUp -= OnGMapControlPreviewMouseLeftButtonUp;

            GMapControl.Dispose();

            GC.SuppressFinalize(this);
        }
    }
}
