using System.Windows;
using Melmevo.Core.Win;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

public partial class GraphAreaViewModel
{
    /// <summary>Zooms the graph out to show all its data (what the graph view's zoom-out-full does).</summary>
    public MelmevoCommand ZoomResetCommand => zoomResetCommand ??= new MelmevoCommand(_ => ZoomResetAction?.Invoke(this, new RoutedEventArgs()), _ => ZoomResetAction != null);

    /// <summary>
    /// The plug-in collects its samples again from the start: the series drawn so far and the
    /// markers are cleared, and the graph is back in whole-session mode.
    /// </summary>
    internal void Restart()
    {
        graphDataUsed?.ForEach(sr => sr.Dispose());
        graphDataUsed?.Clear();
        silentgraphDataUsedForMeasurementOnly?.Clear();
        ClearMarkers();
        wholeSessionMode = true;
        PropertyChanged.Raise(this, "WholeSessionMode", false);
    }
}
