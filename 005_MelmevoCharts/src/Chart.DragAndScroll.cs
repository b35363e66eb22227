using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;
using Melmevo.Core.Win;
using Melmevo.DataTypes;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.Charts;

/// <summary>
/// Represents a Chart control.
/// </summary>
public partial class Chart : Control
{
    #region Private Methods

    #region NavigationCommand
    private void NavigationCommandRubberbandZoom_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        zoomedInFullHorizontal = false;

        var navigationCmdParams = (NavigationCommandArgs)e.Parameter;

        // Find the target 'graph' (we know all the rubberbands are in sync from StartRubberBandZoom)
        var target = navigationCmdParams.Target as Graph;

#pragma warning disable IDE1006 // camelCase
        // If Parameter1 is not a ZoomOrientation, the zoom applies to all orientations.
        ZoomOrientation _orientation = navigationCmdParams.Parameter1 is ZoomOrientation ? (ZoomOrientation)navigationCmdParams.Parameter1 : ZoomOrientation.All;
#pragma warning restore IDE1006 // camelCase

        // A vertical zoom affects only the target graph. Any other orientation drives every deck's
        // graph, which keeps the horizontal rubber bands of the stacked graphs in sync.
        foreach (var graph in _orientation == ZoomOrientation.Vertical ? new[] { (Graph)navigationCmdParams.Target } : Decks.Select(d => d.Graph).ToArray())
        {
            switch (navigationCmdParams.State)
            {
            case NavigationCommandState.Started:
                // Positions are relative to the chart, so each one goes through screen coordinates
                // to reach the local space of each graph.
                graph.StartRubberBandZoom(graph.PointFromScreen(PointToScreen(navigationCmdParams.Position.Value)), _orientation);
                break;
            case NavigationCommandState.Extended:
                graph.ExtendRubberbandZoom(graph.PointFromScreen(PointToScreen(navigationCmdParams.Position.Value)), graph.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value)));
                break;
            case NavigationCommandState.Finished:
                {
                    var currentMousePoint = graph.PointFromScreen(PointToScreen(navigationCmdParams.Position.Value));
                    var startingPoint = graph.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value));

                    graph.FinishRubberbandZoom(currentMousePoint, startingPoint, _orientation);

                    if (graph == target)
                    {
                        // Only the target graph performs the zoom, so it is applied once however
                        // many decks take part.
                        var command = target.RubberbandZoom(currentMousePoint, startingPoint, _orientation);
                        if (command == ZoomDirection.ZoomOut)
                        {
                            // When the rubber band asks for a zoom out, holding Shift resets only
                            // the vertical axes.
                            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                            {
                                ChartCommands.ZoomOutFullVertical.Execute(null, this);
                            }
                            else
                            {
                                ChartCommands.ZoomOutFull.Execute(null, this);
                            }
                        }
                    }

                    break;
                }
            case NavigationCommandState.Cancelled:
                graph?.CancelRubberbandZoom();
                break;
            }
        }
    }

    private void NavigationCommandSelectRange_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var navigationCmdParams = (NavigationCommandArgs)e.Parameter;
        // A cancel is always accepted, even without a target, so a band that has started can
        // always be cleared.
        if (navigationCmdParams.State == NavigationCommandState.Cancelled)
        {
            e.CanExecute = true;
            return;
        }

        if (!(navigationCmdParams.Target is Graph && navigationCmdParams.Position.HasValue && navigationCmdParams.StartPosition.HasValue && navigationCmdParams.Parameter1 is ZoomOrientation))
        {
            // If any condition is missing, CanExecute stays at its default of false.
            return;
        }

        e.CanExecute = true;
    }

    private void NavigationCommandSelectRange_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var navigationCmdParams = (NavigationCommandArgs)e.Parameter;

        // Find the target 'graph' (we know all the rubberbands are in sync from StartRubberBandZoom)
        var target = navigationCmdParams.Target as Graph;

        ZoomOrientation orientation = ZoomOrientation.Horizontal;

        // orientation is always Horizontal here, so every deck's graph shows the selection band.
        foreach (var graph in orientation == ZoomOrientation.Vertical ? new[] { (Graph)navigationCmdParams.Target } : Decks.Select(d => d.Graph).ToArray())
        {
            switch (navigationCmdParams.State)
            {
            case NavigationCommandState.Started:
                graph.StartRubberBandSelect(graph.PointFromScreen(PointToScreen(navigationCmdParams.Position.Value)), orientation);
                break;
            case NavigationCommandState.Extended:
                graph.ExtendRubberbandZoom(graph.PointFromScreen(PointToScreen(navigationCmdParams.Position.Value)), graph.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value)));
                break;
            case NavigationCommandState.Finished:
                {
                    var currentMousePoint = graph.PointFromScreen(PointToScreen(navigationCmdParams.Position.Value));
                    var startingPoint = graph.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value));

                    var startPos = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(startingPoint.X);
                    var endPos = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(currentMousePoint.X);

                    // The tuple keeps drag order, so startPos is larger than endPos when the user
                    // drags leftwards.
                    var rangeSelection = new Tuple<double, double>(startPos, endPos);

                    graph.FinishRubberbandZoom(currentMousePoint, startingPoint, orientation);

                    // Only the target graph raises the command, so it runs once per selection.
                    if (graph == target)
                    {
                        if (RangeSelectedComamnd != null)
                        {
                            if (RangeSelectedComamnd.CanExecute(rangeSelection))
                            {
                                RangeSelectedComamnd.Execute(rangeSelection);
                            }
                        }
                    }

                    break;
                }
            case NavigationCommandState.Cancelled:
                graph?.CancelRubberbandZoom();
                break;
            }
        }
    }

    private void NavigationCommandTranslate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var navigationCmdParams = (NavigationCommandArgs)e.Parameter;
        if (navigationCmdParams.State == NavigationCommandState.Cancelled)
        {
            e.CanExecute = true;
            return;
        }

        if (!((navigationCmdParams.Target is Graph || navigationCmdParams.Target is Axis) && navigationCmdParams.StartPosition.HasValue))
        {
            return;
        }

        e.CanExecute = true;
    }
    
    private void NavigationCommandTranslate_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        NavigationCommandArgs navigationCmdParams = (NavigationCommandArgs)e.Parameter;

        Graph graph = navigationCmdParams.Target as Graph;
        Axis axis = navigationCmdParams.Target as Axis;

        // A cancel from a double-click or right button has no target. The graph or axis saved
        // during Extended is then used instead, so its panning can still be cancelled.
        if (graph == null && axis == null && navigationCmdParams.State == NavigationCommandState.Cancelled)
        {
            // Revert to the cancel storage (for cancel captured on double-click or RightMouseButtonDown their targets are null)
            graph = translateGraph;
            axis = translateAxis;
        }

        if (graph == null && axis == null)
        {
            return;
        }

        // StartPosition is missing only for a cancel, because CanExecute requires it otherwise.
        // The default point is never used in that case.
        Point startingPoint = !navigationCmdParams.StartPosition.HasValue
                                ? default
                                : graph != null
                                    ? graph.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value))
                                    : axis.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value));

        switch (navigationCmdParams.State)
        {
        case NavigationCommandState.Started:
            // The saved targets are cleared at each start, so a later cancel cannot revert a drag
            // that has already finished.
            translateGraph = null;
            translateAxis = null;

            if (graph != null)
            {
                graph.ActiveAxisX.StartPanning(startingPoint);
                graph.ActiveAxisY.StartPanning(startingPoint);
            }
            else
            {
                axis.StartPanning(startingPoint);
            }

            break;

        case NavigationCommandState.Extended:
            translateGraph = graph;
            translateAxis = axis;

            if (navigationCmdParams.Translation is { } translation)
            {
                // Any non-null Parameter1 turns on pixel scaling.
                bool scaleToPixel = navigationCmdParams.Parameter1 is not null;
                // Translation is cumulative from the start of the drag, so the target is always
                // measured from the starting point and not from the last step.
                Point target = new Point(startingPoint.X + translation.X, startingPoint.Y + translation.Y);

                if (graph != null)
                {
                    graph.ActiveAxisX.Pan(target, scaleToPixel, false);
                    graph.ActiveAxisY.Pan(target, scaleToPixel, false);
                }
                else
                {
                    axis.Pan(target, scaleToPixel, false);
                }
            }

            break;

        case NavigationCommandState.Finished:
            translateGraph = null;
            translateAxis = null;

            if (graph != null)
            {
                graph.ActiveAxisX.FinishPanning();
                graph.ActiveAxisY.FinishPanning();
            }
            else
            {
                axis.FinishPanning();
            }

            break;

        case NavigationCommandState.Cancelled:
            translateGraph = null;
            translateAxis = null;

            if (graph != null)
            {
                graph.ActiveAxisX.CancelPanning();
                graph.ActiveAxisY.CancelPanning();
            }
            else
            {
                axis?.CancelPanning();
            }

            break;
        }
    }
    
    private void NavigationCommandExpand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var navigationCmdParams = (NavigationCommandArgs)e.Parameter;
        // Unlike translation, a cancel gets no exemption and still needs a target and a start
        // position.
        if (!((navigationCmdParams.Target is Graph || navigationCmdParams.Target is Axis) && navigationCmdParams.StartPosition.HasValue))
        {
            return;
        }

        e.CanExecute = true;
    }

    private void NavigationCommandExpand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        NavigationCommandArgs navigationCmdParams = (NavigationCommandArgs)e.Parameter;

        Graph graph = navigationCmdParams.Target as Graph;
        Axis axis = navigationCmdParams.Target as Axis;

        Point startingPoint = graph != null
                                ? graph.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value))
                                : axis.PointFromScreen(PointToScreen(navigationCmdParams.StartPosition.Value));

        switch (navigationCmdParams.State)
        {
        case NavigationCommandState.Started:
            if (graph != null)
            {
                graph.ActiveAxisX.StartPanning(startingPoint);
                graph.ActiveAxisY.StartPanning(startingPoint);
            }
            else
            {
                axis.StartPanning(startingPoint);
            }

            break;

        case NavigationCommandState.Extended:
            if (navigationCmdParams.Scale != null)
            {
                var scale = navigationCmdParams.Scale.Value;
                if (graph != null)
                {
                    // Line updates are suspended around both axis zooms so the graph recalculates
                    // its lines once, not once per axis.
                    graph.SuspendLineUpdates();

                    graph.ActiveAxisX.Zoom(scale.X, startingPoint);
                    graph.ActiveAxisY.Zoom(scale.Y, startingPoint);

                    graph.ResumeLineUpdates(false);
                }
                else
                {
                    // A lone axis zooms by the scale component that matches its own orientation.
                    if (axis.Orientation == Orientation.Horizontal)
                    {
                        axis.Zoom(scale.X, startingPoint);
                    }
                    else
                    {
                        axis.Zoom(scale.Y, startingPoint);
                    }
                }
            }

            break;
        }
    }
    #endregion NavigationCommand

    #region Vertical Threshold Line Fix

    /// <summary>
    /// Moves the dragged object to the mouse position, scrolling the graph when the mouse is past its edges.
    /// </summary>
    private void MoveCursor(Graph graph, Point mousePos)
    {
        var graphWidth = graph.ActualWidth;
        var xAxis = graph.ActiveAxisX;

        var availableSpace = new Range<double>(0, graphWidth - 1);

        // buffer is zero, so the margins are the first and last pixel columns, 0 and width - 1.
        var buffer = 0 * graphWidth;

        double rightMargin = availableSpace.Max - buffer;
        double leftMargin = availableSpace.Min + buffer;
        double bufferDistance;

        // Right Margin
        if (mousePos.X > rightMargin)
        {
            // Check we are up against the edge of the last file
            // Can still move past the extents because we want to scroll
            if (DraggedObjectValue < xAxis.AbsoluteRange.Max)
            {
                // Check data is being displayed
                if (xAxis.DisplayedRange.Max < xAxis.AbsoluteRange.Max)
                {
                    bufferDistance = mousePos.X - rightMargin;
                    DraggedObjectLocalPosition += GetCursorStep(bufferDistance, graphWidth);
                    // The offset change is queued at Background priority so it runs after the
                    // current input is handled. The timer then keeps scrolling while the mouse
                    // stays outside the graph.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        xAxis.ScaleOffset = xAxis.ScaleOffset + Math.Round(0.2 * graphWidth);
                    }), DispatcherPriority.Background);
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    return;
                }
            }
        }

        // Left Margin
        if (mousePos.X < leftMargin)
        {
            // Check we are up against the edge of the first file
            // Can still move past the extents because we want to scroll
            if (DraggedObjectValue > xAxis.AbsoluteRange.Min)
            {
                // Check data is being displayed
                if (xAxis.DisplayedRange.Min > xAxis.AbsoluteRange.Min)
                {
                    bufferDistance = leftMargin - mousePos.X;
                    DraggedObjectLocalPosition -= GetCursorStep(bufferDistance, graphWidth);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        xAxis.ScaleOffset = xAxis.ScaleOffset - Math.Round(0.2 * graphWidth);
                    }), DispatcherPriority.Background);
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    return;
                }
            }
        }

        // Otherwise move the cursor about without scrolling the graph.
        DraggedObjectLocalPosition = availableSpace.Cap(mousePos.X);
    }

    /// <summary>
    /// Moves the vertical threshold line against a graph.
    /// </summary>
    private void MoveVerticalThresholdLine(Graph graph, Point mousePos)
    {
        // Without an active threshold line there is nothing to move.
        if (moveVerticalThresholdActiveLine == null)
        {
            return;
        }

        var pos = graph.GetAxisInfo(graph.ActiveAxisX).ValueToLocalPosition(moveVerticalThresholdActiveLine.Value);

        var graphWidth = graph.ActualWidth;
        var xAxis = graph.ActiveAxisX;

        var availableSpace = new Range<double>(0, graphWidth - 1);

        var buffer = 0 * graphWidth;

        double rightMargin = availableSpace.Max - buffer;
        double leftMargin = availableSpace.Min + buffer;
        double bufferDistance;

        // Right Margin
        if (mousePos.X > rightMargin)
        {
            // Check we are up against the edge of the last file
            // Can still move past the extents because we want to scroll
            if (moveVerticalThresholdActiveLine.Value < xAxis.AbsoluteRange.Max)
            {
                // Check data is being displayed
                if (xAxis.DisplayedRange.Max < xAxis.AbsoluteRange.Max)
                {
                    bufferDistance = mousePos.X - rightMargin;
                    pos += GetCursorStep(bufferDistance, graphWidth);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        xAxis.ScaleOffset = xAxis.ScaleOffset + Math.Round(0.2 * graphWidth);
                    }), DispatcherPriority.Background);
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    // The line value is converted while the queued offset change has not yet run,
                    // so it uses the axis range as it was before this scroll.
                    moveVerticalThresholdActiveLine.Value = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(pos);
                    return;
                }
            }
        }

        // Left Margin
        if (mousePos.X < leftMargin)
        {
            // Check we are up against the edge of the first file
            // Can still move past the extents because we want to scroll
            if (moveVerticalThresholdActiveLine.Value > xAxis.AbsoluteRange.Min)
            {
                // Check data is being displayed
                if (xAxis.DisplayedRange.Min > xAxis.AbsoluteRange.Min)
                {
                    bufferDistance = leftMargin - mousePos.X;
                    pos -= GetCursorStep(bufferDistance, graphWidth);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        xAxis.ScaleOffset = xAxis.ScaleOffset - Math.Round(0.2 * graphWidth);
                    }), DispatcherPriority.Background);
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    moveVerticalThresholdActiveLine.Value = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(pos);
                    return;
                }
            }
        }

        // Otherwise move the cursor about without scrolling the graph.
        pos = availableSpace.Cap(mousePos.X);

        moveVerticalThresholdActiveLine.Value = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(pos);
    }

    /// <summary>
    /// Scrolls the displayed data to the left/right depending on the position of the cursor at the time of the tick.
    /// </summary>
    private void OnScrollTimerTick(object sender, EventArgs e)
    {
        if (scrollTimerGraph == null)
        {
            scrollTimer.Stop();
            return;
        }

        // The mouse position is read fresh on every tick, so the scroll follows the pointer even
        // when no mouse events arrive.
        Point mousePos = Mouse.GetPosition(scrollTimerGraph);

        var graphWidth = scrollTimerGraph.ActualWidth;
        var xAxis = scrollTimerGraph.ActiveAxisX;

        var availableSpace = new Range<double>(0, graphWidth - 1);

        var buffer = 0 * graphWidth;

        double rightMargin = availableSpace.Max - buffer;
        double leftMargin = availableSpace.Min + buffer;

        // Scrolling continues only while the mouse is still beyond the dragged object. Once the
        // object catches up, execution falls through and the timer stops.
        if (mousePos.X > rightMargin && mousePos.X > DraggedObjectLocalPosition)
        {
            // Don't go past the extents of the last file
            bool pressedTooFar = CursorValue >= xAxis.AbsoluteRange.Max;
            if (!pressedTooFar)
            {
                var oldlocalPosition = DraggedObjectLocalPosition;
                DraggedObjectLocalPosition += GetCursorStep(mousePos.X - rightMargin, graphWidth);
                // An unchanged position means the step moved nothing, so instead of stepping, the
                // offset jumps straight to its far end.
                if (DraggedObjectLocalPosition == oldlocalPosition)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // scroll quickly to the right to finish
                        xAxis.ScaleOffset = double.MaxValue;
                    }), DispatcherPriority.Background);
                }

                // Scroll timer
                if (DraggedObjectLocalPosition > rightMargin)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // increase buffer to make graph catch up
                        xAxis.ScaleOffset = xAxis.ScaleOffset + Math.Round(0.2 * ActualWidth);
                    }), DispatcherPriority.Background);
                }
                return;
            }
        }

        if (mousePos.X < leftMargin && mousePos.X < DraggedObjectLocalPosition)
        {
            // Don't go past the extents of the first file
            bool pressedTooFar = CursorValue <= xAxis.AbsoluteRange.Min;
            if (!pressedTooFar)
            {
                var oldlocalPosition = DraggedObjectLocalPosition;
                DraggedObjectLocalPosition -= GetCursorStep(leftMargin - mousePos.X, graphWidth);
                if (DraggedObjectLocalPosition == oldlocalPosition)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // scroll quickly to the left to finish
                        xAxis.ScaleOffset = 0;
                    }), DispatcherPriority.Background);
                }

                // Scroll timer
                if (DraggedObjectLocalPosition < leftMargin)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // increase buffer to make graph catch up
                        xAxis.ScaleOffset = xAxis.ScaleOffset - Math.Round(0.2 * ActualWidth);
                    }), DispatcherPriority.Background);
                }
                return;
            }
        }

        // Otherwise stop the timer.
        scrollTimer.Stop();

        // Move the cursor about without scrolling the graph.
        DraggedObjectLocalPosition = availableSpace.Cap(mousePos.X);
    }

    /// <summary>
    /// Calculates how far to move for each scroll timer tick based on the mouse step
    /// </summary>
    /// <param name="mouseStep">Number of pixels that the mouse is away from the graph.</param>
    /// <param name="actualWidth">Width of graph in pixels.</param>
    /// <returns>Step in pixels, capped at a fifth of the width of the graph.</returns>
    private static double GetCursorStep(double mouseStep, double actualWidth)
    {
        var lowerBound = 0.2 * actualWidth;
        var upperBound = 0.2 * actualWidth;
        // The exponent makes the step 8 pixels when the mouse is right at the edge and exactly
        // lowerBound when it is lowerBound pixels past it, growing geometrically in between. For a
        // 500 pixel graph lowerBound is 100, and the step is 8 at 0, about 28 at 50 and 100 at 100
        // pixels out. Math.Log needs a base above zero and not 1, so this assumes the graph is
        // wider than 5 pixels.
        var exponentLowerBound = Math.Log(8 * lowerBound, lowerBound);
        var exponent = exponentLowerBound + (2 - exponentLowerBound) * mouseStep / upperBound;
        var result = Math.Pow(lowerBound, exponent) / lowerBound;
        // Once the mouse is more than a fifth of the width past the edge, the exponent passes 2
        // and the step would exceed lowerBound, so it is capped there.
        if (result > lowerBound)
        {
            result = lowerBound;
        }
        return Math.Round(result);
    }

    /// <summary>
    /// Scrolls the graph horizontally to bring the cursor within the displayed range.
    /// </summary>
    private void ScrollGraphForCursor(Graph graph, ScrollDirection direction)
    {
        // The scroll runs later at Render priority, so it reads CursorLocalPosition as it is when
        // the callback runs, not when this method is called.
        Dispatcher.BeginInvoke(new Action(() => { ScrollGraphForObject(graph, direction, CursorLocalPosition); }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Scrolls the graph horizontally to bring the object within the displayed range.
    /// </summary>
    private void ScrollGraphForObject(Graph graph, ScrollDirection direction, double objectLocalPosition)
    {
        var xAxis = graph.ActiveAxisX;

        // Dont scroll if the graph is locked.
        if (xAxis.Locked)
        {
            return;
        }

        //Calculate the distance to scroll
        var actualWidth = graph.ActualWidth;
        // The object might be past the edge of the graph
        if (direction == ScrollDirection.Right 
            && objectLocalPosition > actualWidth - 1 - keyboardScrollMarginFraction * actualWidth 
            && xAxis.DisplayedRange.Max < xAxis.AbsoluteRange.Max)
        {
            // This shifts the offset so the object ends up keyboardScrollStepFraction of the width
            // inside the right edge. For example, with a width of 1001, a fraction of 0.2 and the
            // object at 1000, the offset grows by round(1000 - 799.8) = 200.
            xAxis.ScaleOffset += Math.Round(objectLocalPosition - (actualWidth - 1 - keyboardScrollStepFraction * actualWidth));
        }
        else if (direction == ScrollDirection.Left 
                 && objectLocalPosition < keyboardScrollMarginFraction * actualWidth 
                 && xAxis.DisplayedRange.Min > xAxis.AbsoluteRange.Min)
        {
            // This mirrors the right-hand case and leaves the object keyboardScrollStepFraction of
            // the width inside the left edge.
            xAxis.ScaleOffset -= Math.Round(keyboardScrollStepFraction * actualWidth - objectLocalPosition);
        }
    }
    #endregion Vertical Threshold Line Fix

    #region Public Methods

    /// <summary>
    /// Gets the first Decks' DisplayedRange value in the chart for the given <c>dataSeries</c> and <c>orientation</c>.
    /// </summary>
    /// <param name="dataSeries">The <see cref="IDataSeries"/> to be interrogated.</param>
    /// <param name="orientation">The relevant <see cref="Orientation"/> of the chart's dataseries (e.g. Horizontal or Verical axes).</param>
    /// <returns>A <see cref="Range{T}"/> of <see cref="double"/> of the displayed range of the associated axis, <see cref="Range{T}.Empty"/> if no axes could be found.</returns>
    public Range<double> GetDisplayedRange(IDataSeries dataSeries, Orientation orientation)
    {
        Axis axis = GetAxes(dataSeries, orientation).FirstOrDefault();

        // A series that is not in the chart gives Range<double>.Empty and not null.
        return axis != null ? axis.DisplayedRange : Range<double>.Empty;
    }

    /// <summary>
    /// Sets the displayed range for all <see cref="Axis"> axes</see> in the chart for the given <c>dataSeries</c> and <c>orientation</c>.
    /// </summary>
    /// <param name="dataSeries">The <see cref="IDataSeries"/> to be interrogated.</param>
    /// <param name="orientation">The relevant <see cref="Orientation"/> of the chart's dataseries (e.g. Horizontal or Verical axes).</param>
    /// <param name="displayedRange">The new <see cref="Range{T}"/> of <see cref="double"/> to be set.</param>
    /// <remarks>Note that this method has no effect if the dataseries isn't in the current chart.</remarks>
    public void SetDisplayedRange(IDataSeries dataSeries, Orientation orientation, Range<double> displayedRange)
    {
        Axis axis = GetAxes(dataSeries, orientation).FirstOrDefault();

        if (axis != null)
        {
            // The absolute range is widened first so that the new displayed range lies inside it.
            Range<double> newAbsoluteRange = axis.AbsoluteRange.Merge(displayedRange);

            // The absolute range is assigned only when the merge changed it.
            if (newAbsoluteRange != axis.AbsoluteRange)
            {
                axis.AbsoluteRange = newAbsoluteRange;
            }

            axis.DisplayedRange = displayedRange;
        }
    }

    /// <summary>
    /// Helper method to get the axes (horizontal or vertical) of a specific DataSeries in the chart. If no axes are found, it returns an empty enumerable.
    /// </summary>
    /// <param name="dataSeries">The <see cref="IDataSeries"/> to interrogate.</param>
    /// <param name="orientation">The <see cref="Orientation"/> of the axes to find.</param>
    /// <returns>An <see cref="IEnumerable{Axis}"/> containing the axes of the corresponding <see cref="Orientation"/>.</returns>
    private IEnumerable<Axis> GetAxes(IDataSeries dataSeries, Orientation orientation)
    {
        // A series can appear in several decks, so this can yield more than one axis. The query is
        // lazy and runs each time it is enumerated.
        return Decks.SelectMany(g => g.DataSeriesInfos)
                    .Where(d => d.DataSeries == dataSeries)
                    .SelectMany(dsi => dsi.Axes)
                    .Where(a => a.Orientation == orientation);
    }
    #endregion Public Methods

    /// <summary>
    /// Gets the data series corresponding to the active icon to which we have scrolled
    /// </summary>
    private DataSeriesInfo GetNonEmptyDataSeriesToStepToMoveLeft()
    {
        //Find Graph with a CursorValue in range (activeDataSeries)
        DataSeriesInfo dataSeries = Decks.SelectMany(d => d.DataSeriesInfos)
                    .FirstOrDefault(s => s.DataSeries == ActiveDataSeries && !s.IsEmpty &&
                        s.MinMaxX.Min < CursorValue && s.MinMaxX.Max >= CursorValue);

        //Find Graph with a CursorValue in range
        if (dataSeries == null)
        {
            dataSeries = Decks.SelectMany(d => d.DataSeriesInfos)
                .FirstOrDefault(s => !s.IsEmpty &&
                        s.MinMaxX.Min < CursorValue && s.MinMaxX.Max >= CursorValue);
        }

        //Find Graph that finished earlier
        if (dataSeries == null)
        {
            //Find all Graphs that finished before CursorValue
            IEnumerable<DataSeriesInfo> seriesEndingLeftOfCursor = Decks.SelectMany(d => d.DataSeriesInfos)
                    .Where(c => !c.IsEmpty &&
                        c.MinMaxX.Max < CursorValue);

            // The Count check matters because Max throws on an empty sequence. On ties, the first
            // series in deck order wins. If nothing is found the result is null.
            if (seriesEndingLeftOfCursor.Count() > 0)
            {
                dataSeries = seriesEndingLeftOfCursor.FirstOrDefault(c => c.MinMaxX.Max == seriesEndingLeftOfCursor.Max(d => d.MinMaxX.Max));
            }
        }

        return dataSeries;
    }

    /// <summary>
    /// Gets or sets default command that should be executed for escaping mouse capture.
    /// </summary>
    /// <value>Default command that should be executed for escaping mouse capture.</value>
    public MelmevoCommand EscapeMouseCaptureCommand
    {
        get => this.GetValue(EscapeMouseCaptureCommandProperty) as MelmevoCommand;

        set
        {
            this.SetValue(EscapeMouseCaptureCommandProperty, value);
        }
    }

    /// <summary>
    /// Returns a value indicating whether escape mouse capture can be executed.
    /// </summary>
    /// <param name="prm">Command parameter.</param>
    /// <returns>True if escape mouse capture can be executed.</returns>
    private bool CanEscapeMouseCapture(object prm) => true;

    /// <summary>
    /// Executes the escape mouse capture command.
    /// </summary>
    /// <param name="prm">Command parameter.</param>
    private void EscapeMouseCapture(object prm)
    {
        // Only the first NavigationBehavior attached to the chart is released. If there is none,
        // nothing happens.
        var navigationBehavior = Interaction.GetBehaviors(this)?.FirstOrDefault(c => c is NavigationBehavior) as NavigationBehavior;
        navigationBehavior?.ReleaseMouseCapture();
    }

    #endregion

    /// <summary>
    /// Gets the data series corresponding to the active icon to which we have scrolled
    /// </summary>
    private DataSeriesInfo GetNonEmptyDataSeriesToStepToMoveRight()
    {
        //Find Graph with a CursorValue in range (activeDataSeries)
        DataSeriesInfo dataSeries = Decks.SelectMany(d => d.DataSeriesInfos)
                    .FirstOrDefault(s => s.DataSeries == ActiveDataSeries && !s.IsEmpty &&
                        s.MinMaxX.Min <= CursorValue && s.MinMaxX.Max > CursorValue);

        //Find Graph with a CursorValue in range
        if (dataSeries == null)
        {
            dataSeries = Decks.SelectMany(d => d.DataSeriesInfos)
                .FirstOrDefault(s => !s.IsEmpty &&
                        s.MinMaxX.Min <= CursorValue && s.MinMaxX.Max > CursorValue);
        }

        //Find Graph that starts later
        if (dataSeries == null)
        {
            //Find all Graphs that start after CursorValue
            IEnumerable<DataSeriesInfo> seriesEndingRightOfCursor = Decks.SelectMany(d => d.DataSeriesInfos)
                    .Where(c => !c.IsEmpty &&
                        c.MinMaxX.Min > CursorValue);

            // Max would throw on an empty sequence, hence the Count check. Among series starting
            // after the cursor, the earliest start wins, and the first one in deck order wins a
            // tie.
            if (seriesEndingRightOfCursor.Count() > 0)
            {
                dataSeries = seriesEndingRightOfCursor.FirstOrDefault(c => c.MinMaxX.Min == seriesEndingRightOfCursor.Min(d => d.MinMaxX.Min));
            }
        }

        return dataSeries;
    }

    #region Events
    /// <summary>
    /// Notifies the Graphs that all the changes the range and related properties should not update, instead they need to keep track of what has changed in bulk line changes
    /// </summary>
    private void SuspendLineUpdates()
    {
        // Every deck's graph is suspended, so each call here must be paired with
        // ResumeLineUpdates.
        foreach (var deck in this.Decks)
        {
            deck.Graph.SuspendLineUpdates();
        }
    }

    /// <summary>
    /// Notifies the graphs that all line changes are complete and they can update with all the changes
    /// </summary>
    private void ResumeLineUpdates()
    {
        foreach (var deck in this.Decks)
        {
            deck.Graph.ResumeLineUpdates(false);
        }
    }
    #endregion Events
    
    private void OnAxisDesiredWidthChanged(object sender, RoutedEventArgs args)
    {
        // Axis widths are adjusted only after the template is applied, because before that the
        // events have nothing to act on.
        if (!templateApplied)
        {
            return;
        }

        AdjustAxisWidth(Dock.Left);
        AdjustAxisWidth(Dock.Right);
        AdjustAxisWidth(Dock.Top);
        AdjustAxisWidth(Dock.Bottom);
    }
}
