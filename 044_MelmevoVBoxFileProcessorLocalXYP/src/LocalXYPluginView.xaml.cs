/*
 * A WPF user control for the plugin tagged with identifier "AAD", whose constructor loads its
 * layout from the assembly's XAML resource at runtime.
 */
using System.Windows.Controls;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.LocalXYPlugin
{
    /// <summary>
    /// Interaction logic for LocalXYPluginView.xaml
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAD")]
    public sealed partial class LocalXYPluginView : UserControl
    {
        public LocalXYPluginView()
        {
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.LocalXYPlugin;component/localxypluginview.xaml");
        }
    }
}
