using System.Windows.Controls.Ribbon;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// The graph area's ribbon tab that the host shows for a plug-in with a graph (its data context
    /// is the plug-in), beside the dashboard, map and video tabs.
    /// </summary>
    internal partial class GraphAreaRibbonTab : RibbonTab
    {
        public GraphAreaRibbonTab()
        {
            this.InitializeComponent();
        }
    }
}
