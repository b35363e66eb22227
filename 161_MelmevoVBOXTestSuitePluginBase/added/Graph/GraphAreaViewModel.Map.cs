using Melmevo.Utilities;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

/// <summary>The left mouse button's tool (zoom or pan) set from the map or from another graph.</summary>
public partial class GraphAreaViewModel
{
    /// <summary>
    /// Sets what a left drag does. A change made on this graph (not set from outside) is passed to
    /// the map; with applyToOtherGraphs it is passed to the plug-in's other graphs too.
    /// </summary>
    internal void SetLeftButtonToolMode(eMouseLeftButtonGraphToolMode mode, bool setFromExternal, bool applyToOtherGraphs)
    {
        this.mouseLeftButtonToolMode = mode;
        Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(MouseLeftButtonToolMode), false);

        if (setFromExternal || parent == null)
        {
            return;
        }

        if (mode is eMouseLeftButtonGraphToolMode.ZoomX or eMouseLeftButtonGraphToolMode.ZoomXY or eMouseLeftButtonGraphToolMode.Pan)
        {
            parent.MapVM?.SetLeftMouseButtonMode(mode == eMouseLeftButtonGraphToolMode.Pan ? DrawingBoard.eLeftMouseMode.Pan : DrawingBoard.eLeftMouseMode.BoxZoom, true);
        }

        if (applyToOtherGraphs && parent.GraphVMCollection != null)
        {
            foreach (GraphAreaViewModel graph in parent.GraphVMCollection)
            {
                if (!ReferenceEquals(graph, this))
                {
                    graph.SetLeftButtonToolMode(mode, true, false);
                }
            }
        }
    }
}
