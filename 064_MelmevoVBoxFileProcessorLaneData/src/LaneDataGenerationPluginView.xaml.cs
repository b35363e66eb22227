using Melmevo.WPF.Controls;
using SYs = System.Windows;
using SYc = System.Windows.Controls;

namespace Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin
{
    /// <summary>
    /// Interaction logic for LaneDataGenerationPluginView.xaml
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAO")]
    public sealed partial class LaneDataGenerationPluginView : SYc.UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaneDataGenerationPluginView"/> class.
        /// </summary>
        public LaneDataGenerationPluginView()
        {
            // Loads the XAML by pack URI instead of calling InitializeComponent, so the view is
            // found in the plug-in's own assembly; the path must follow any rename of the assembly
            // or the XAML file.
            this.LoadViewFromUri(@"/Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin;component/LaneDataGenerationPluginView.xaml");
        }
    }
}
