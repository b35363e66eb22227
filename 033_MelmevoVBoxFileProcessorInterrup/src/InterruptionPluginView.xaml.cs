namespace Melmevo.VBoxFileProcessor.InterruptionPlugin
{
    using Melmevo.WPF.Controls;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InterruptionPluginView.xaml.
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAR")]
    public sealed class InterruptionPluginView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InterruptionPluginView"/> class.
        /// </summary>
        public InterruptionPluginView()
        {
            // Layout comes from the packaged XAML at this pack URI; renaming the assembly or
            // moving or renaming the XAML file breaks loading at construction.
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.InterruptionPlugin;component/interruptionpluginview.xaml");
        }
    }
}
