namespace Melmevo.VBoxFileProcessor.YawRateRotPlugin
{
    using System.Windows.Controls;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Interaction logic for YawRateRotPluginView.xaml.
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAB", ProductName = "Radius of Turn From Yaw Rate")]
    public sealed partial class YawRateRotPluginView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="YawRateRotPluginView"/> class.
        /// </summary>
        public YawRateRotPluginView()
        {
            // The view is loaded from the assembly resource path. The path must match the assembly
            // name and the XAML file name, or loading fails.
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.YawRateRotPlugin;component/yawraterotpluginview.xaml");
        }
    }
}
