/*
 * WPF view for the calculated-channels plugin, marked with product identifier "AAJ" like its view
 * model's plugin attribute; the constructor loads the layout from a component XAML resource URI.
 */
using Melmevo.WPF.Controls;
using System.Windows.Controls;

namespace Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin
{
    /// <summary>
    /// Interaction logic for StandardCalculatedChannelPluginView.xaml
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAJ")]
    public sealed partial class StandardCalculatedChannelPluginView : UserControl
    {
        public StandardCalculatedChannelPluginView()
        {
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin;component/standardcalculatedchannelpluginview.xaml");
        }
    }
}
