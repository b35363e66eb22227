namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel
    {
        /// <summary>
        /// The command that shows the detailed legend; the legend control
        /// (DynamicDetailedLegend) sets it when it is attached to this graph.
        /// </summary>
        public Melmevo.Core.MelmevoCommand LegendCommand { get; set; }
    }
}
