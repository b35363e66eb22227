namespace Melmevo.VBoxFileProcessor.IntersectionPlugin
{
    using Melmevo.WPF.Controls;

    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAQ")]  // Arms it up ready for use as a plugin
    public partial class IntersectionPluginView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntersectionPluginView"/> class.
        /// </summary>
        public IntersectionPluginView()
        {
            // This extension method will load the view from the supplied URI.
            this.LoadViewFromUri("/Melmevo.VBoxFileProcessor.IntersectionPlugin;component/intersectionpluginview.xaml");
        }
    }
}
