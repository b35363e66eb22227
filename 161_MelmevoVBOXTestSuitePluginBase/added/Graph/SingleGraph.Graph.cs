using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    internal partial class SingleGraph
    {
        static SingleGraph()
        {
            // Once loaded, the graph's view model gets the chart's zoom in and out (the toolbar's
            // buttons' zoom), which it runs after a series is taken out.
            EventManager.RegisterClassHandler(typeof(SingleGraph), LoadedEvent, new RoutedEventHandler((sender, e) => ((SingleGraph)sender).GiveZoomCommandsToGraph()));
        }

        private void GiveZoomCommandsToGraph()
        {
            GraphAreaViewModel graph = this.GraphVM;
            if (graph == null)
            {
                return;
            }

            graph.ZoomInCommand = new Melmevo.Core.Win.MelmevoCommand(parameter => this.ZoomIn_OnClick(this, null));
            graph.ZoomOutCommand = new Melmevo.Core.Win.MelmevoCommand(parameter => this.ZoomOut_OnClick(this, null));
        }
    }
}
