/*
 * WPF user control, marked as the plugin UI for product identifier "AAU", whose constructor loads
 * its layout from a XAML resource.
 */
namespace Melmevo.VBoxFileProcessor.AutoParkingAssistPlugin
{
    using System.Windows.Controls;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Interaction logic for AutoParkingAssistPluginView.xaml.
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAU")]
    public partial class AutoParkingAssistPluginView : UserControl
    {
        public AutoParkingAssistPluginView()
        {
            // The component path names this assembly and the XAML resource within it, so renaming
            // either requires updating this string.
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.AutoParkingAssistPlugin;component/autoparkingassistpluginview.xaml");
        }
    }
}
