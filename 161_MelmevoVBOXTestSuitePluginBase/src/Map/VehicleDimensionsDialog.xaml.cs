/*
 * Tells its view model when the window loads; DataContext must be a
 * VehicleDimensionsDialogViewModel by then, or the cast throws (NullReferenceException if it is
 * null).
 */
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class VehicleDimensionsDialog : Window
    {
        public VehicleDimensionsDialog()
        {
            this.Loaded += new RoutedEventHandler(this.VehicleDimensionsDialog_Loaded);
            this.InitializeComponent();
        }

        private void VehicleDimensionsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ((VehicleDimensionsDialogViewModel)DataContext).Loaded();
        }
    }
}
