using Melmevo.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBoxFileProcessor.LocalTimePlugin
{
    /// <summary>
    /// Local Time Plugin View.
    /// </summary>
    [VBoxFileProcessorPluginUI(ProductIdentifier = "AAC")]
    public sealed class LocalTimePluginView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTimePluginView"/> class.
        /// </summary>
        public LocalTimePluginView()
        {
            // Loads the XAML by pack URI at construction, so the view has no generated
            // InitializeComponent.
            ResourceLoaderExtensions.LoadViewFromUri(this, "/Melmevo.VBoxFileProcessor.LocalTimePlugin;component/localtimepluginview.xaml");
        }
    }
}
