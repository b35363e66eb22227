using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    /// <summary>
    /// This is the main class relating to the plugin's view.
    /// </summary>
    [PluginView(ProductIdentifier = "BBC")]
    public partial class LapTimingPluginView
    {
        /// <summary>
        /// Public constructor method for LapTimingPluginView. Should not be changed.
        /// </summary>
        public LapTimingPluginView()
        {
            // Loads the XAML-defined content, here a single Border named DashboardArea.
            this.InitializeComponent();
        }
    }
}
