/*
 * A WPF user control that, when constructed, loads its layout from a XAML resource compiled into
 * the plugin's own assembly.
 */
using System.Windows.Controls;
using Melmevo.VBoxFileProcessor.PluginBase;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.LaneDeparturePlugin
{
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAN")]
    public class LaneDeparturePluginView : UserControl
    {
        public LaneDeparturePluginView()
        {
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.LaneDeparturePlugin;component/lanedeparturepluginview.xaml");
        }
    }
}
