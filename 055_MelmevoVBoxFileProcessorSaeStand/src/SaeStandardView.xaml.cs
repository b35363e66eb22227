/*
 * Provides the plugin's user control and tags it with product identifier "AAE", the same one the
 * view model's plugin attribute uses. Its constructor loads the layout from the assembly's XAML
 * resource.
 */
namespace Melmevo.VBoxFileProcessor.SaeStandardPlugin
{
    using System.Windows;
    using System.Windows.Controls;
    using Melmevo.VBoxFileProcessor.PluginBase;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Interaction logic for SaeStandardView.xaml
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAE")]
    public sealed partial class SaeStandardView : UserControl
    {
        public SaeStandardView()
        {
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.SaeStandardPlugin;component/saestandardview.xaml");
        }
    }
}
