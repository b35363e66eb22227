/*
 * WPF user control for a file-processor plugin, filled with its markup from a compiled XAML
 * resource when constructed.
 */
using System.Windows.Controls;

using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.VehicleSeparationPlugin
{
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAP")]
    public sealed class VehicleSeparationPluginView : UserControl
    {
        /// <summary>
        /// The pack URI names the plugin assembly and the XAML resource path inside it.
        /// </summary>
        public VehicleSeparationPluginView() => this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.VehicleSeparationPlugin;component/vehicleseparationpluginview.xaml");
    }
}
