/*
 * Code-behind for the True Heading plugin view, marked with the product identifier its view model
 * also uses; the constructor loads the XAML layout from its component resource path.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.TrueHeadingPlugin
{
    /// <summary>
    /// Interaction logic for TrueHeadingPluginView.xaml
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAZ")]
    public partial class TrueHeadingPluginView : UserControl
    {
        public TrueHeadingPluginView()
        {
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.TrueHeadingPlugin;component/TrueHeadingPluginView.xaml");
        }
    }
}
