/*
 * Window that takes its bindings from the given view model and is owned by the application's main
 * window.
 */
using Melmevo.MapsLibrary;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.Maths;
using Melmevo.MapsLibrary;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using System.Windows;


namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for OrbitalTrajectoryView.xaml
    /// </summary>
    public partial class OrbitalTrajectoryView : Window
    {
        public OrbitalTrajectoryView(OrbitalTrajectoryViewModel viewModel)
        {
            this.DataContext = viewModel;
            // Owner is read when the view is constructed.
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }
    }
}
