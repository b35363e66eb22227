/*
 * Shows a window whose XAML bindings resolve against the given map view model.
 */
using Melmevo.MapsLibrary.Win.ViewModels;
using System.Windows;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for GenerateMapImagePlaceholderWindow.xaml
    /// </summary>
    public partial class GenerateMapImagePlaceholderWindow : Window
    {
        private readonly MapViewModel viewModel;

        public GenerateMapImagePlaceholderWindow(MapViewModel viewModel)
        {
            this.viewModel = viewModel;
            // Assigned before InitializeComponent so that bindings built from the XAML find the
            // view model at once.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
