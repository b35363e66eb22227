/*
 * When loaded, the control rebinds from its session data to that session's vehicle dimensions view
 * model, and gives the model the drawing board's refresh command so it can request redraws.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class VehicleDimensions : UserControl
    {
        public VehicleDimensions()
        {
            this.InitializeComponent();
            this.Loaded += VehicleDimensions_Loaded;
        }

        private void VehicleDimensions_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other context, including null, is left as it is.
            if (this.DataContext is SessionDataBase sdb)
            {
                VehicleDimensionsDialogViewModel vehicleDimensions = sdb.VehicleDimensions;
                DataContext = vehicleDimensions;
                vehicleDimensions.DrawCommand = drawingBoard.RefreshCommand;
            }
        }
    }
}
