using System.Windows.Controls;

namespace Melmevo.VBoxFileProcessor.SlipAnglePlugin
{
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Interaction logic for SlipAnglePluginView.xaml.
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAT")]
    public partial class SlipAnglePluginView : UserControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SlipAnglePluginView"/> class.
        /// </summary>
        public SlipAnglePluginView()
        {
            // The view is loaded from its packed resource path in this assembly, so renaming or
            // moving the XAML file means updating this path.
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.SlipAnglePlugin;component/slipanglepluginview.xaml");
        }
    }
}
