/*
 * Handles zooming for the chart. Zoom commands reach Zoom, which picks the target axes from the
 * command source (an axis, a graph, or neither), suspends line updates on the affected graphs,
 * calls ZoomAxis once per axis, then resumes updates. CanZoom applies the same source rules to
 * decide whether a zoom command is enabled, using each axis's lock and zoomed-out state.
 * GetHorizontalZoomPoint and GetVerticalZoomPoint give the anchor point, and a location whose X is
 * NaN makes ZoomAxis zoom about the axis centre. The cursor-move CanExecute handlers compare the
 * graph cursor with the data bounds and the view edges.
 */
namespace Melmevo.Charts;

using Melmevo.DataTypes;
using Melmevo.Utilities;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WPF = Melmevo.WPF.Controls;

public partial class Chart
{
    /// <summary>
    /// Raises the ZoomedOrPanned event.
    /// </summary>
    /// <param name="e">The event data.</param>
    internal void RaiseZoomedOrPannedEvent(ChartZoomedOrPannedEventArgs e)
    {
        // The null-conditional call means nothing is raised when no handler is attached.
        this.ZoomedOrPanned?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the AxisSizeChanged event.
    /// </summary>
    /// <param name="e">The event data.</param>
    internal void RaiseAxisSizeChangedEvent(AxisSizeChangedEventArgs e)
    {
        this.AxisSizeChanged?.Invoke(this, e);
    }

    private bool CanZoom(object source, ZoomDirection zoomDirection, WPF.ZoomOrientation zoomOrientation)
    {
        bool canZoom = false;
        // An axis source ignores the orientation. Zoom-in is allowed whenever the axis is
        // unlocked, and zoom-out also needs the axis not to be fully zoomed out already.
        if (source is Axis axis)
        {
            // If the command is to zoom out and axis is already fully zoomed out, command cannot be executed.
            canZoom = (zoomDirection == ZoomDirection.ZoomOut && axis.IsZoomedOut == true) == false
                // Also if the command cannot be allowed if the axis is locked.
                && axis.Locked == false;
        }
        else if (source is Graph graph && graph.ActiveAxisX != null && graph.ActiveAxisY != null)
        {
            // This branch is taken only when the graph has both active axes. A graph missing
            // either one falls through to the chart-wide rules below.
            if (zoomOrientation == WPF.ZoomOrientation.Horizontal)
            {
                canZoom =
                    (zoomDirection == ZoomDirection.ZoomOut && graph.ActiveAxisX.IsZoomedOut == true) == false
                    // Also if the command cannot be allowed if the axis is locked.
                    && graph.ActiveAxisX.Locked == false;
            }
            else if (zoomOrientation == WPF.ZoomOrientation.Vertical)
            {
                canZoom =
                    (zoomDirection == ZoomDirection.ZoomOut && graph.ActiveAxisY.IsZoomedOut == true) == false
                    // Also if the command cannot be allowed if the axis is locked.
                    && graph.ActiveAxisY.Locked == false;
            }
            else
            {
                // For Both, the command is enabled when either active axis could zoom on its own.
                canZoom =
                    ((zoomDirection == ZoomDirection.ZoomOut && graph.ActiveAxisX.IsZoomedOut == true) == false
                    && graph.ActiveAxisX.Locked == false)
                    // Either axis may be zoomed as long as it is not locked.
                    || ((zoomDirection == ZoomDirection.ZoomOut && graph.ActiveAxisY.IsZoomedOut == true) == false
                    && graph.ActiveAxisY.Locked == false);
            }
        }
        else if (zoomDirection == ZoomDirection.ZoomIn)
        {
            // With no axis or usable graph as source, zoom-in is enabled if any chart axis is
            // unlocked.
            canZoom = this.axes.Any(a => a.Locked == false);
        }
        else if (zoomDirection == ZoomDirection.ZoomOut)
        {
            // Zoom-out here checks only whether some axis is not fully zoomed out, and it ignores
            // locks.
            canZoom = this.axes.Any(a => a.IsZoomedOut == false);
        }

        return canZoom;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Originally written and analysed")]
    private void Zoom(FrameworkElement source, ZoomArgs args)
    {
        if (args.Orientation == WPF.ZoomOrientation.Horizontal || args.Orientation == WPF.ZoomOrientation.Both)
        {
            // Any zoom touching the horizontal axis clears the flag that disables horizontal
            // zoom-in. CommandZoomInFullHorizontal_Executed sets the flag again after calling
            // Zoom, so that order must be kept.
            this.zoomedInFullHorizontal = false;
        }

        if (source is Axis axis)
        {
            ZoomAxis(null, axis, args);
        }
        else
        {
            // Get graph if it's a graph that's been applied
            var graph = source as Graph;

            // Suspend updates to increase performance
            if (graph != null)
            {
                // Line updates are suspended so that each axis change does not redraw the lines.
                // The same graph or set of deck graphs is resumed at the end.
                graph.SuspendLineUpdates();
            }
            else
            {
                foreach (var g in this.Decks.Select(d => d.Graph))
                    g.SuspendLineUpdates();
            }

            switch (args.Orientation)
            {
                case WPF.ZoomOrientation.Horizontal:
                    if (graph != null)
                    {
                        ZoomAxis(graph, graph.ActiveAxisX, args);
                    }
                    else
                    {
                        // Without a graph, a horizontal zoom uses only the first horizontal axis,
                        // while a vertical zoom below applies to every vertical axis.
                        ZoomAxis(graph, this.axes.FirstOrDefault(a => a.Orientation == Orientation.Horizontal), args);
                    }

                    break;
                case WPF.ZoomOrientation.Vertical:
                    if (graph != null)
                    {
                        ZoomAxis(graph, graph.ActiveAxisY, args);
                    }
                    else
                    {
                        foreach (var axisControl in this.axes.Where(a => a.Orientation == Orientation.Vertical))
                        {
                            ZoomAxis(graph, axisControl, args);
                        }
                    }

                    break;
                default:
                    if (graph != null)
                    {
                        ZoomAxis(graph, graph.ActiveAxisX, args);
                        ZoomAxis(graph, graph.ActiveAxisY, args);
                    }
                    else
                    {
                        (source as Chart)?.DataSeriesCollection?.ForEach(c => c?.ClearAutoScale());
                        // A chart source first has auto-scale cleared on its series. Then the
                        // first horizontal axis and each vertical axis are zoomed.
                        ZoomAxis(graph, this.axes.FirstOrDefault(a => a.Orientation == Orientation.Horizontal), args);

                        foreach (var axisControl in this.axes.Where(a => a.Orientation == Orientation.Vertical))
                        {
                            ZoomAxis(graph, axisControl, args);
                        }
                    }

                    break;
            }

            // Resume updates again
            if (graph != null)
            {
                graph.ResumeLineUpdates(false);
            }
            else
            {
                foreach (var g in this.Decks.Select(d => d.Graph))
                    g.ResumeLineUpdates(false);
            }
        }
    }

    private static void ZoomAxis(Graph graph, Axis axis, ZoomArgs args)
    {
        // A null axis, such as a graph without an active axis, is ignored.
        if (axis == null)
        {
            return;
        }

        // Specified double.MaxValue to be a special ratio, such that an axis which is bound to a property of DataSeriesCollection, will be
        // defaulted to its parent DataSeriesCollection.DefaultRangeY.
        if (axis.DataContext as DataSeriesCollection != null
            && args.Ratio == double.MaxValue 
            && double.IsNaN(args.Location.X) 
            && double.IsNaN(args.Location.Y) 
            && args.Direction == ZoomDirection.ZoomOut)
        {
            var dataSeriesCollection = ((DataSeriesCollection)axis.DataContext);
            // A default Range means the first series has no default Y range, so the normal zoom
            // below runs instead. Otherwise every series in the collection takes the first
            // series's default, and the axis zoom and cursor update are skipped.
            if (dataSeriesCollection.Count > 0 && dataSeriesCollection[0].DefaultRangeY != default(Melmevo.DataTypes.Range<double>))
            {
                foreach (var dataSeries in dataSeriesCollection)
                {
                    dataSeries.DisplayedRangeY = dataSeriesCollection[0].DefaultRangeY;
                }
                return;
            }
        }

        // Zoom-out inverts the ratio. For example, a ratio of 2 is passed as 0.5, and
        // double.MaxValue becomes a tiny positive ratio for the full zoom-out.
        var ratio = args.Direction == ZoomDirection.ZoomOut ? 1.0 / args.Ratio : args.Ratio;

        // Only X is tested for NaN, even when the axis is vertical.
        if (double.IsNaN(args.Location.X))
        {
            axis.Zoom(ratio, axis.DisplayedRange.Center);
        }
        else
        {
            axis.Zoom(ratio, args.Location);
        }

        // The graph is null for chart-wide zooms, so no cursor position is updated in that case.
        graph?.UpdateCursorPosition();
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Originally written and analysed")]
    private System.Windows.Point GetHorizontalZoomPoint()
    {
        // Only the first deck by GraphIndex is consulted.
        var firstDeck = this.Decks.FirstOrDefault();
        var horizontalZoomPoint = nullPoint;
        if (firstDeck != null && firstDeck.Graph.ActiveAxisX != null && SnapHorizontalZoomToCursor && firstDeck.IsCursorVisible)
        {
            // This looses precision
            var activeAxisX = firstDeck.Graph.ActiveAxisX;
            var activeAxisXRange = activeAxisX.AbsoluteRange;

            // The cursor value is capped into the axis's absolute range. For example, with a range
            // of 0..100 a cursor at 120 anchors the zoom at 100.
            var val = activeAxisXRange.Cap(firstDeck.CursorValue);
            horizontalZoomPoint = activeAxisX.ValueToPhysicalPoint(val);
        }

        return horizontalZoomPoint;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Originally written and analysed")]
    private System.Windows.Point GetVerticalZoomPoint()
    {
        var firstDeck = this.Decks.FirstOrDefault();
        var verticalZoomPoint = nullPoint;
        if (firstDeck != null && firstDeck.Graph.ActiveAxisY != null && SnapVerticalZoomToZero)
        {
            // The zoom snaps to zero only when zero lies within the displayed Y range, and
            // otherwise the default point is returned.
            if (firstDeck.Graph.ActiveAxisY.DisplayedRange.Contains(0.0))
            {
                verticalZoomPoint = firstDeck.Graph.ActiveAxisY.ValueToPhysicalPoint(0.0);
            }
        }

        return verticalZoomPoint;
    }

    /// <summary>
    /// To return a reference to the Y axis control
    /// </summary>
    /// <returns>
    /// The Y axis control.
    /// </returns>
    public Axis GetYAxisControl()
    {
        // This returns the first axis docked left or right, or null when there is none.
        return this.axes.FirstOrDefault(c => c.Dock == Dock.Left || c.Dock == Dock.Right);
    }

    /// <summary>
    /// Gets the x axis control.
    /// </summary>
    /// <returns>X axis control.</returns>
    public Axis GetXAxisControl()
    {
        // This returns the first axis docked top or bottom, or null when there is none.
        return this.axes.FirstOrDefault(c => c.Dock == Dock.Top || c.Dock == Dock.Bottom);
    }

    private void CommandMoveLeft_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var graph = GetGraph(e);
        if (graph == null)
        {
            // With no graph, CanExecute keeps its default value of false.
            return;
        }

        var minx = GetMinX(graph);
        var maxx = GetMaxX(graph);
        // The cursor is capped into the min..max range first. For example, with min 0, max 50 and
        // a cursor at 60, the capped value is 50, so move-right is disabled unless the graph
        // reports that it needs to scroll right.
        var cursorValue = new Range<double>(minx, maxx).Cap(graph.CursorValue);
        // Move-left is enabled while the capped cursor is above the minimum, or when the graph
        // needs to scroll left.
        e.CanExecute = (cursorValue > minx) || graph.NeededScrollDirection() == ScrollDirection.Left;
    }

    private void CommandMoveRight_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var graph = GetGraph(e);
        if (graph == null)
        {
            return;
        }

        var minx = GetMinX(graph);
        var maxx = GetMaxX(graph);
        var cursorValue = new Range<double>(minx, maxx).Cap(graph.CursorValue);
        e.CanExecute = (cursorValue < maxx) || graph.NeededScrollDirection() == ScrollDirection.Right;
    }

    private void CommandMoveToViewStart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var graph = GetGraph(e);
        if (graph == null)
        {
            return;
        }

        // The view start is local position 0.
        e.CanExecute = graph.CursorLocalPosition != 0.0;
    }

    private void CommandMoveToViewEnd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var graph = GetGraph(e);
        if (graph == null)
        {
            return;
        }

        // The last column of the view is ActualWidth - 1. For example, a width of 401 puts the end
        // at 400.
        e.CanExecute = graph.CursorLocalPosition != graph.ActualWidth - 1;
    }

    private void CommandMoveToViewStartOrSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var graph = GetGraph(e);
        if (graph == null)
        {
            return;
        }

        // The OrSelection variants are also enabled when the graph reports it needs to scroll in
        // that direction, even if the cursor is already at the edge.
        e.CanExecute = graph.CursorLocalPosition != 0.0 ||
                graph.NeededScrollDirection() == ScrollDirection.Left;
    }

    private void CommandMoveToViewEndOrSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var graph = GetGraph(e);
        if (graph == null)
        {
            return;
        }

        e.CanExecute = graph.CursorLocalPosition != graph.ActualWidth - 1 ||
            graph.NeededScrollDirection() == ScrollDirection.Right;
    }

    private void CommandMoveToViewCenter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var graph = GetGraph(e);
        // The centre is floor((width - 1) / 2). For example, a width of 400 gives 199. Unlike the
        // other handlers, this one sets false explicitly when there is no graph.
        e.CanExecute = graph != null && graph.CursorLocalPosition != Math.Floor((graph.ActualWidth - 1) / 2.0);
    }

}
