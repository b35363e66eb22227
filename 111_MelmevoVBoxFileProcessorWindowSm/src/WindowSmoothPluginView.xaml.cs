using System.Windows.Controls;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.WindowSmoothPlugin
{
    /// <summary>
    /// Interaction logic for WindowSmoothPluginView.xaml
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAL")]
    public sealed partial class WindowSmoothPluginView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowSmoothPluginView"/> class.
        /// </summary>
        public WindowSmoothPluginView()
        {
            // The view is loaded from the pack URI of the compiled XAML; the lower-case path must
            // match the resource name that the build gives the XAML.
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.WindowSmoothPlugin;component/windowsmoothpluginview.xaml");
        }
    }
}
