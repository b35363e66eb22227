/*
 * Keeps RoutingModePopup aligned with its host window: after load, each move or resize of that
 * window calls WindowHelper.RepositionPopup. If there is no host window, nothing is subscribed.
 */
using Melmevo.MapsLibrary.Win.Helper;
using System.Windows;

namespace Melmevo.MapsLibrary.Win.Views
{
    public partial class RoutingModeSelectorView
    {
        public RoutingModeSelectorView()
        {
            InitializeComponent();

            Loaded += delegate
            {
                var window = Window.GetWindow(RoutingModePopup);
                if (window is not null)
                {
                    window.LocationChanged += (_, _) => WindowHelper.RepositionPopup(RoutingModePopup);
                    window.SizeChanged += (_, _) => WindowHelper.RepositionPopup(RoutingModePopup);
                }
            };
        }
    }
}
