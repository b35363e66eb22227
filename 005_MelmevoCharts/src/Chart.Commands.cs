/*
 * Handles the chart's routed commands: keyboard selection extension and shifting, stepping the
 * active data series through the decks' legend-visible series, storing and restoring nine numbered
 * axis views, and mouse navigation gestures such as zoom, pan, cursor drag, threshold-line drag,
 * rubber-band zoom and range selection. Gesture handlers receive NavigationCommandArgs whose State
 * (Start, Continue, Stop, Cancel, and for some Execute or Reset) drives a small state machine.
 * Fields such as panGraph, panAxis, moveCursorGraph and moveVerticalThresholdGraph remember the
 * target during Continue, so a Cancel that arrives without a target can still be applied. The
 * Executed handlers cast the parameter without the checks that the matching CanExecute handlers
 * make. Pointer positions arrive relative to this chart and are turned into each target element's
 * coordinates through PointToScreen followed by the element's PointFromScreen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.DataTypes;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.Charts {
    public partial class Chart  {

        /// <summary>
        /// With no selection, this extends a new selection to the view end through MakeSelection.
        /// With a selection, it only moves the cursor onto the selection's upper bound and leaves
        /// the selection unchanged.
        /// </summary>
        private void CommandSelectToViewEndOrMoveToSelectionEnd_Executed(object sender, ExecutedRoutedEventArgs e) {
            Graph graph = GetGraph(e);

            if (!graph.IsSelectionAllowed) {
                return;
            }

            if (graph.SelectedRange.IsEmpty) {
                MakeSelection(graph, ChartCommands.MoveToViewEnd);
            }
            else {
                graph.CursorValue = graph.SelectedRange.Max;
            }
        }

        /// <summary>
        /// The select-to handlers below differ only in the move command passed to MakeSelection.
        /// That command decides where the cursor lands, which becomes the free end of the
        /// selection.
        /// </summary>
        private void CommandSelectToStart_Executed(object sender, ExecutedRoutedEventArgs e) {
            Graph graph = GetGraph(e);

            if (!graph.IsSelectionAllowed) {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveToStart);
        }

        private void CommandSelectToStartOrMarker_Executed(object sender, ExecutedRoutedEventArgs e) {
            Graph graph = GetGraph(e);

            if (!graph.IsSelectionAllowed) {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveToStartOrMarker);
        }

        private void CommandSelectToEnd_Executed(object sender, ExecutedRoutedEventArgs e) {
            Graph graph = GetGraph(e);

            if (!graph.IsSelectionAllowed) {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveToEnd);
        }

        private void CommandSelectToEndOrMarker_Executed(object sender, ExecutedRoutedEventArgs e) {
            Graph graph = GetGraph(e);

            if (!graph.IsSelectionAllowed) {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveToEndOrMarker);
        }

        /// <summary>
        /// Moves the selection left by exactly its own width. Example: selection 40..60 has width
        /// 20, so the candidate start is 20 and, if Cap returns it unchanged, the new range is
        /// 20..40.
        /// </summary>
        private void CommandShiftSelectionLeft_Executed(object sender, ExecutedRoutedEventArgs e) {
            Graph graph = GetGraph(e);

            if (!graph.IsSelectionAllowed) {
                return;
            }

            double width = graph.SelectedRange.Width;
            // Only the new start passes through Cap, and the end is derived from it. Any
            // adjustment Cap makes therefore moves both ends together, and the width is preserved.
            double min = graph.ActiveAxisX.AbsoluteRange.Cap(graph.SelectedRange.Min - width);
            double max = min + width;

            // The auto-scroll is queued on the dispatcher instead of run inline. When it runs, it
            // uses the pixel position of the new start, so the view follows the leading edge of
            // the shifted selection.
            graph.SelectedRange = new Range<double>(min, max);

            // start auto scroll
            Dispatcher.BeginInvoke((Action)(() => ScrollGraphForObject(graph, ScrollDirection.Left, graph.ActiveAxisX.ValueToPhysicalPoint(min).X)), DispatcherPriority.Render);
        }

        /// <summary>
        /// Mirror of the left shift. Example: selection 40..60 gives a candidate end of 80 and, if
        /// Cap leaves it, the new range 60..80. Scrolling then follows the new end.
        /// </summary>
        private void CommandShiftSelectionRight_Executed(object sender, ExecutedRoutedEventArgs e) {
            Graph graph = GetGraph(e);

            if (!graph.IsSelectionAllowed) {
                return;
            }

            double width = graph.SelectedRange.Width;
            double max = graph.ActiveAxisX.AbsoluteRange.Cap(graph.SelectedRange.Max + width);
            double min = max - width;

            graph.SelectedRange = new Range<double>(min, max);

            // start auto scroll
            Dispatcher.BeginInvoke((Action)(() => ScrollGraphForObject(graph, ScrollDirection.Right, graph.ActiveAxisX.ValueToPhysicalPoint(max).X)), DispatcherPriority.Render);
        }

        /// <summary>
        /// Chooses a fixed anchor, moves the cursor with the given command, and spans the selection
        /// from the anchor to the cursor's new value. Example: with selection 10..50 and the cursor
        /// near the 50 border, the anchor is 10; if the move lands at 100, the selection becomes
        /// 10..100.
        /// </summary>
        private static void MakeSelection(Graph graph, RoutedCommand moveCommand) {
            double anchorX;

            // Only the cursor's local X position takes part in the border test; Y is fixed at
            // zero.
            if (graph.NearSelectionBorder(new Point(graph.CursorLocalPosition, 0.0), out var border)) {
                // When the cursor sits on a border, the opposite border stays fixed. Dragging from
                // either edge then grows or shrinks the selection from that edge.
                anchorX = border == graph.SelectedRange.Min ? graph.SelectedRange.Max : graph.SelectedRange.Min;
            }
            else {
                anchorX = graph.CursorValue;
            }
            // The anchor has to be read before this call, because the move command changes
            // CursorValue. The "select" parameter is passed through to the move command unchanged.
            moveCommand.Execute("select", graph);
            graph.SelectedRange = new Range<double>(anchorX, graph.CursorValue);
        }

        private void CommandSwitchDataSeries_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when at least one graph in any deck has a data series that is not hidden
            // from the legend.
            e.CanExecute = Decks.Any(d => d.Graph.DataSeriesInfos.Where(dsi => dsi.DataSeries.IsHiddenFromLegend == false).Count() > 0);
        }

        private void CommandSwitchToPreviousDataSeries_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (ActiveDataSeriesInfo == null) {
                // With nothing active, stepping backwards starts at the last visible series of all
                // decks.
                ActiveDataSeriesInfo = Decks.SelectMany(d => d.Graph.DataSeriesInfos).Where(dsi => dsi.DataSeries.IsHiddenFromLegend == false).Last();
            }
            else {
                // Series from all decks are flattened in deck order, so stepping crosses from one
                // deck's graph into the next.
                var previousDataSeriesInfo = Decks.SelectMany(d => d.Graph.DataSeriesInfos).ToList();
                var index = previousDataSeriesInfo.IndexOf(ActiveDataSeriesInfo);
                //loop though previous items until we hit the first one
                do {
                    // Example: list [A, B hidden, C] with C active starts at index 2, skips B at
                    // 1, and stops at 0, making A active. With A active the index becomes -1 and
                    // the active series is cleared. A series not in the list gives IndexOf -1,
                    // then -2, and also clears it.
                    index--;
                } while (index >= 0 && previousDataSeriesInfo[index].DataSeries.IsHiddenFromLegend == true);
                ActiveDataSeriesInfo = index < 0 ? null : previousDataSeriesInfo.ElementAt(index);
            }
        }

        private void CommandSwitchToNextDataSeries_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (ActiveDataSeriesInfo == null) {
                // With nothing active, stepping forwards starts at the first legend-visible series
                // of all decks.
                ActiveDataSeriesInfo = Decks.SelectMany(d => d.Graph.DataSeriesInfos).Where(dsi => dsi.DataSeries.IsHiddenFromLegend == false).First();
            }
            else {
                var nextDataSeriesInfo = Decks.SelectMany(d => d.Graph.DataSeriesInfos).ToList();
                var index = nextDataSeriesInfo.IndexOf(ActiveDataSeriesInfo);
                // Example: list [A, B hidden, C] with A active steps past B to C. With C active
                // the index reaches count, and the active series is cleared, so the next step
                // begins again from the first visible series.
                int count = nextDataSeriesInfo.Count;
                //loop though next items until we hit the last one
                do {
                    index++;
                } while (index < count && nextDataSeriesInfo[index].DataSeries.IsHiddenFromLegend == true);
                ActiveDataSeriesInfo = index >= count ? null : nextDataSeriesInfo.ElementAt(index);
            }
        }


        /// <summary>
        /// Enabled only for a parameter that parses to a view number from 1 to 9, and only when the
        /// graph holds at least one data series. Any other parameter leaves CanExecute false.
        /// </summary>
        private void CommandStoreView_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var graph = GetGraph(e);

            if (graph == null)
                return;

            int viewNumber;

            if (int.TryParse(e.Parameter.ToString(), out viewNumber) is false || viewNumber < 1 || viewNumber > 9) {
                return;
            }

            e.CanExecute = graph.DataSeriesInfos.Count > 0;
        }

        /// <summary>
        /// Enabled for a view number from 1 to 9 whose slot already holds a stored view.
        /// </summary>
        private void CommandRestoreView_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            if (GetGraph(e) == null)
                return;

            int viewNumber;

            if (int.TryParse(e.Parameter.ToString(), out viewNumber) is false || viewNumber < 1 || viewNumber > 9) {
                return;
            }

            e.CanExecute = storedViews[viewNumber] != null;
        }

        private void CommandStoreView_Executed(object sender, ExecutedRoutedEventArgs e) {
            var graph = GetGraph(e);
            // The number is parsed again without checks; the range test in
            // CommandStoreView_CanExecute is what keeps it within 1 to 9.
            var viewNumber = int.Parse(e.Parameter.ToString());

            // Captures the displayed ranges of both active axes and overwrites whatever that slot
            // held before.
            storedViews[viewNumber] = new DisplayedRangeInfo(graph.ActiveAxisX.DisplayedRange, graph.ActiveAxisY.DisplayedRange);
        }

        private void CommandRestoreView_Executed(object sender, ExecutedRoutedEventArgs e) {
            var viewNumber = int.Parse(e.Parameter.ToString());
            var graph = GetGraph(e);
            // The X range is restored before the Y range, from the same stored entry.
            graph.ActiveAxisX.DisplayedRange = storedViews[viewNumber].RangeX;
            graph.ActiveAxisY.DisplayedRange = storedViews[viewNumber].RangeY;
        }

        private void NavigationCommandZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Value1 carries the zoom factor, Parameter1 the ZoomDirection and Parameter2 the
            // ZoomOrientation. Any missing or mistyped part leaves the command disabled.
            var args = (NavigationCommandArgs)e.Parameter;
            if (!(args.Target is Graph graph) || 
                !args.Position.HasValue || 
                !args.Value1.HasValue || 
                !(args.Parameter1 is ZoomDirection direction) || 
                !(args.Parameter2 is ZoomOrientation orientation)) {
                return;
            }

            var factor = args.Value1.Value;

            // The pointer position is relative to this chart; it is converted into graph
            // coordinates before it is handed on. Enablement is then whatever ChartCommands.Zoom
            // reports for the same arguments with the graph as target.
            var position = graph.PointFromScreen(PointToScreen(args.Position.Value));
            e.CanExecute = ChartCommands.Zoom.CanExecute(new ZoomArgs(orientation, direction, factor, position), graph);
        }

        private void NavigationCommandZoom_Executed(object sender, ExecutedRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;
            var graph = (Graph)args.Target;
            var factor = args.Value1.Value;
            var direction = (ZoomDirection)args.Parameter1;
            var orientation = (ZoomOrientation)args.Parameter2;

            // Repeats the conversion from CanExecute and passes the same ZoomArgs to
            // ChartCommands.Zoom with the graph as target.
            var position = graph.PointFromScreen(PointToScreen(args.Position.Value));
            ChartCommands.Zoom.Execute(new ZoomArgs(orientation, direction, factor, position), graph);
        }

        private void NavigationCommandZoomAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;
            if (!(args.Target is Axis axis) || !args.Position.HasValue || !args.Value1.HasValue || !(args.Parameter1 is ZoomDirection direction)) {
                return;
            }

            // A locked axis never zooms. Zooming in is always allowed otherwise, while zooming out
            // is refused once the axis reports it is already zoomed out.
            e.CanExecute = !axis.Locked && 
                           ((direction == ZoomDirection.ZoomOut && !axis.IsZoomedOut) || direction == ZoomDirection.ZoomIn);
        }

        private void NavigationCommandZoomAxis_Executed(object sender, ExecutedRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;
            var axis = (Axis)args.Target;
            // Value1 is used as is for zoom-in and inverted for zoom-out. Example: Value1 2.0
            // gives factor 2.0 when zooming in and 0.5 when zooming out.
            var factor = (ZoomDirection)args.Parameter1 == ZoomDirection.ZoomIn ? args.Value1.Value : 1.0 / args.Value1.Value;
            var position = axis.PointFromScreen(PointToScreen(args.Position.Value));
            axis.Zoom(factor, position);
        }

        private void NavigationCommandPan_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            // Cancel is always allowed, even without a target or position, so that an ongoing pan
            // can always be aborted.
            if (args.State == NavigationCommandState.Cancel) {
                e.CanExecute = true;
                return;
            }

            if (!(args.Target is Graph graph) || !args.Position.HasValue) {
                return;
            }

            // Panning is enabled when at least one of the two active axes is not fully zoomed out.
            if (!graph.ActiveAxisX.IsZoomedOut || !graph.ActiveAxisY.IsZoomedOut) {
                e.CanExecute = true;
            }
        }

        private void NavigationCommandPan_Executed(object sender, ExecutedRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;
            // A Cancel may arrive without a target. It then falls back to panGraph, which is set
            // only by Continue, so a Cancel without a target that comes before any Continue does
            // nothing.
            var graph = args.Target as Graph ?? (args.State == NavigationCommandState.Cancel ? panGraph : null);
            if (graph != null) {
                switch (args.State) {
                    case NavigationCommandState.Start:
                        // Start clears panGraph and only marks the start point on both active
                        // axes; the view first moves on Continue.
                        panGraph = null;
                        var startPosition = graph.PointFromScreen(PointToScreen(args.Position.Value));
                        graph.ActiveAxisX.StartPanning(startPosition);
                        graph.ActiveAxisY.StartPanning(startPosition);
                        break;
                    case NavigationCommandState.Continue:
                        panGraph = graph;
                        var position = graph.PointFromScreen(PointToScreen(args.Position.Value));
                        // Any non-null Parameter1 switches Pan into its onlyDrawInversion mode;
                        // the third argument is always false here.
                        var onlyDrawInversion = args.Parameter1 != null;
                        graph.ActiveAxisX.Pan(position, onlyDrawInversion, false);
                        graph.ActiveAxisY.Pan(position, onlyDrawInversion, false);
                        break;
                    case NavigationCommandState.Stop:
                        panGraph = null;
                        // Stop completes the pan on both axes and clears panGraph, so a later
                        // Cancel without a target finds nothing to undo.
                        graph.ActiveAxisX.FinishPanning();
                        graph.ActiveAxisY.FinishPanning();
                        var endPosition = graph.PointFromScreen(PointToScreen(args.Position.Value));
                        break;
                    case NavigationCommandState.Cancel:
                        // Cancel clears panGraph and tells both active axes to cancel the pan in
                        // progress.
                        panGraph = null;
                        graph.ActiveAxisX.CancelPanning();
                        graph.ActiveAxisY.CancelPanning();
                        break;
                }
            }
        }

        private void NavigationCommandPanAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            if (args.State == NavigationCommandState.Cancel) {
                e.CanExecute = true;
                return;
            }

            // Same rules as graph panning, but for a single axis: Cancel always passes, and
            // panning needs the axis not to be fully zoomed out.
            if (!(args.Target is Axis axis) || !args.Position.HasValue) {
                return;
            }

            if (!axis.IsZoomedOut) {
                e.CanExecute = true;
            }
        }

        private void NavigationCommandPanAxis_Executed(object sender, ExecutedRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;
            // Same Cancel fallback as graph panning, using panAxis, which only Continue sets.
            var axis = args.Target as Axis ?? (args.State == NavigationCommandState.Cancel ? panAxis : null);
            if (axis != null) {
                switch (args.State) {
                    case NavigationCommandState.Start:
                        panAxis = null;
                        var startPosition = axis.PointFromScreen(PointToScreen(args.Position.Value));
                        axis.StartPanning(startPosition);
                        break;
                    case NavigationCommandState.Continue:
                        panAxis = axis;
                        var position = axis.PointFromScreen(PointToScreen(args.Position.Value));
                        var onlyDrawInversion = args.Parameter1 != null;
                        axis.Pan(position, onlyDrawInversion, false);
                        break;
                    case NavigationCommandState.Stop:
                        panAxis = null;
                        axis.FinishPanning();
                        var endPosition = axis.PointFromScreen(PointToScreen(args.Position.Value));
                        break;
                    case NavigationCommandState.Cancel:
                        panAxis = null;
                        axis.CancelPanning();
                        break;
                }
            }
        }

        private void NavigationCommandCenterAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            // Centering is offered only on an axis that is not fully zoomed out and only when a
            // pointer position is given.
            if (!(args.Target is Axis axis) || !args.Position.HasValue) {
                return;
            }

            if (!axis.IsZoomedOut) {
                e.CanExecute = true;
            }
        }

        private void NavigationCommandCenterAxis_Executed(object sender, ExecutedRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;
            var axis = (Axis)args.Target;
            // Only axes docked at the top or bottom are centered; the command does nothing on left
            // or right axes.
            if (axis.Dock == Dock.Bottom || axis.Dock == Dock.Top) {
                var position = axis.PointFromScreen(PointToScreen(args.Position.Value));
                axis.Center(position);
            }
        }

        private void NavigationCommandMoveCursor_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            // Stop and Cancel are always allowed, so a cursor drag can always finish or be
            // aborted.
            if (args.State == NavigationCommandState.Cancel || args.State == NavigationCommandState.Stop) {
                e.CanExecute = true;
                return;
            }

            if (!(args.Target is Graph graph) || !args.Position.HasValue) {
                return;
            }

            // With Full detection, a drag may begin only near the cursor, but Continue is accepted
            // anywhere so the drag survives the pointer leaving the cursor. An exception from the
            // coordinate conversion or the proximity test disables the command. Other detection
            // modes always allow it.
            if (args.Detection == NavigationObjectDetection.Full) {
                try {
                    var position = graph.PointFromScreen(PointToScreen(args.Position.Value));
                    if (graph.NearCursor(position) || args.State == NavigationCommandState.Continue) {
                        e.CanExecute = true;
                    }
                }
                catch {
                    e.CanExecute = false;
                }
            }
            else {
                e.CanExecute = true;
            }
        }

        private void NavigationCommandMoveCursor_Executed(object sender, ExecutedRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            // As with panning, a Cancel without a target falls back to moveCursorGraph, which only
            // Continue sets.
            var graph = args.Target as Graph ?? (args.State == NavigationCommandState.Cancel ? moveCursorGraph : null);

            switch (args.State) {
                case NavigationCommandState.Start:
                    moveCursorGraph = null;
                    // Positions are taken relative to the active X axis, because
                    // PhysicalPointToValue maps axis pixels to data values.
                    var startPosition = graph.ActiveAxisX.PointFromScreen(PointToScreen(args.Position.Value));
                    // moveCursorStartValue stays set until Execute, Stop, Reset or Cancel clears
                    // it to NaN. Cancel uses it to put the cursor back where the drag began.
                    moveCursorStartValue = graph.ActiveAxisX.PhysicalPointToValue(startPosition);
                    CursorDragStartedCommand?.Execute(moveCursorStartValue);
                    break;
                // Execute is a single click-style move: it places the cursor under the pointer and
                // ends any recorded drag.
                case NavigationCommandState.Execute:
                    moveCursorGraph = null;
                    moveCursorStartValue = double.NaN;
                    var position = graph.ActiveAxisX.PointFromScreen(PointToScreen(args.Position.Value));
                    graph.CursorValue = graph.ActiveAxisX.PhysicalPointToValue(position);
                    break;
                case NavigationCommandState.Continue:
                    moveCursorGraph = graph;
                    var continuePosition = graph.ActiveAxisX.PointFromScreen(PointToScreen(args.Position.Value));

                    // While scrollTimer is running, Continue positions are not applied to the
                    // cursor.
                    if (!scrollTimer.IsEnabled) {
                        MoveCursor(graph, continuePosition);
                    }
                    break;
                case NavigationCommandState.Stop:
                    moveCursorGraph = null;
                    moveCursorStartValue = double.NaN;
                    scrollTimer.Stop();
                    if (graph != null) {
                        var finalPosition = graph.ActiveAxisX.PointFromScreen(PointToScreen(args.Position.Value));
                        // The final move happens only inside the graph's width. Example: with
                        // ActualWidth 500, a release at X 520 or X -5 leaves the cursor where the
                        // drag or scroll last put it.
                        if (finalPosition.X >= 0 && finalPosition.X < graph.ActualWidth) {
                            MoveCursor(graph, finalPosition);
                        }
                    }
                    // The finished notification is sent on every Stop, even when no graph was
                    // resolved.
                    CursorDragFinishedCommand?.Execute(null);
                    break;
                case NavigationCommandState.Reset:
                    moveCursorGraph = null;
                    moveCursorStartValue = double.NaN;
                    break;
                case NavigationCommandState.Cancel:
                    moveCursorGraph = null;
                    scrollTimer.Stop();
                    scrollTimerGraph = null;

                    // NaN means no drag start is on record, either because none began or because
                    // Execute, Stop or Reset already cleared it, so there is nothing to restore.
                    if (graph != null && !double.IsNaN(moveCursorStartValue)) {
                        graph.CursorValue = moveCursorStartValue;

                        // start auto scroll
                        Dispatcher.BeginInvoke((Action)(() => {
                            // Restoring the cursor can leave it outside the visible range. The
                            // check is queued at DataBind priority, and the graph scrolls only if
                            // NeededScrollDirection reports a direction.
                            var scrollDirection = graph.NeededScrollDirection();
                            if (scrollDirection != null) {
                                ScrollGraphForCursor(graph, scrollDirection.Value);
                            }
                        }), DispatcherPriority.DataBind);
                    }
                    moveCursorStartValue = double.NaN;
                    break;
            }
        }

        private void NavigationCommandDragVerticalThreshold_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            if (args.State == NavigationCommandState.Cancel || args.State == NavigationCommandState.Stop) {
                e.CanExecute = true;
                return;
            }

            if (!(args.Target is Graph graph) || !args.Position.HasValue || graph.VerticalThresholdLines == null) {
                return;
            }

            // Lines are scanned from the end of the list, skipping any that are not draggable. A
            // line near the pointer, or any draggable line during Continue, enables the command
            // when VerticalThresholdLineDraggedCommand is absent or accepts that line.
            for (var i = graph.VerticalThresholdLines.Count - 1; i >= 0; i--) {
                if (!graph.VerticalThresholdLines[i].Draggable) continue;

                try {
                    var position = graph.PointFromScreen(PointToScreen(args.Position.Value));
                    if (graph.NearVerticalThresholdLine(position, graph.VerticalThresholdLines[i]) || args.State == NavigationCommandState.Continue) {
                        if (VerticalThresholdLineDraggedCommand == null || VerticalThresholdLineDraggedCommand.CanExecute(graph.VerticalThresholdLines[i])) {
                            e.CanExecute = true;
                        }
                    }
                }
                catch {
                    // An exception sets CanExecute false and stops the scan, even if an earlier
                    // line in the scan had already enabled it.
                    e.CanExecute = false;
                    break;
                }
            }
        }

        private void NavigationCommandDragVerticalThreshold_Executed(object sender, ExecutedRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            var graph = args.Target as Graph ?? (args.State == NavigationCommandState.Cancel ? moveVerticalThresholdGraph : null);

            switch (args.State) {
                case NavigationCommandState.Start:
                    moveVerticalThresholdGraph = null;

                    // The start value is read from axis coordinates, while the hit test below uses
                    // graph coordinates; each conversion is made separately.
                    var startPosition = graph.ActiveAxisX.PointFromScreen(PointToScreen(args.Position.Value));
                    moveVerticalThresholdStartValue = graph.ActiveAxisX.PhysicalPointToValue(startPosition);

                    moveVerticalThresholdActiveLine = null;
                    var position = graph.PointFromScreen(PointToScreen(args.Position.Value));
                    // The active line is the draggable line nearest the end of the list that is
                    // close to the pointer. A proximity test that throws only skips that line, and
                    // if no line qualifies the active line stays null.
                    for (var i = graph.VerticalThresholdLines.Count - 1; i >= 0; i--) {
                        if (!graph.VerticalThresholdLines[i].Draggable) continue;
                        try {
                            if (graph.NearVerticalThresholdLine(position, graph.VerticalThresholdLines[i])) {
                                moveVerticalThresholdActiveLine = graph.VerticalThresholdLines[i];
                                break;
                            }
                        }
                        catch { }
                    }
                    break;
                case NavigationCommandState.Continue:
                    moveVerticalThresholdGraph = graph;
                    var continuePosition = graph.ActiveAxisX.PointFromScreen(PointToScreen(args.Position.Value));

                    // As with the cursor, Continue moves the line only while scrollTimer is not
                    // running.
                    if (!scrollTimer.IsEnabled) {
                        MoveVerticalThresholdLine(graph, continuePosition);
                    }
                    break;
                case NavigationCommandState.Stop:
                    moveVerticalThresholdGraph = null;
                    moveVerticalThresholdStartValue = double.NaN;
                    scrollTimer.Stop();
                    if (graph != null) {
                        var finalPosition = graph.ActiveAxisX.PointFromScreen(PointToScreen(args.Position.Value));
                        if (finalPosition.X >= 0 && finalPosition.X < graph.ActualWidth) {
                            MoveVerticalThresholdLine(graph, finalPosition);
                        }
                    }

                    // After the final move, the dragged command is offered the active line, which
                    // may be null if Start found none, and runs only if it accepts it.
                    if (VerticalThresholdLineDraggedCommand != null && VerticalThresholdLineDraggedCommand.CanExecute(moveVerticalThresholdActiveLine)) {
                        VerticalThresholdLineDraggedCommand.Execute(moveVerticalThresholdActiveLine);
                    }
                    moveVerticalThresholdActiveLine = null;
                    break;
                case NavigationCommandState.Reset:
                    moveVerticalThresholdGraph = null;
                    moveVerticalThresholdStartValue = double.NaN;
                    moveVerticalThresholdActiveLine = null;
                    break;
                case NavigationCommandState.Cancel:
                    moveVerticalThresholdGraph = null;
                    scrollTimer.Stop();
                    scrollTimerGraph = null;

                    // Cancel writes the start value back only when a drag start and an active line
                    // are both on record; afterwards both are cleared.
                    if (graph != null && !double.IsNaN(moveVerticalThresholdStartValue) && moveVerticalThresholdActiveLine != null) {
                        moveVerticalThresholdActiveLine.Value = moveVerticalThresholdStartValue;

                        // start auto scroll
                        Dispatcher.BeginInvoke((Action)(() => {
                            // Same queued scroll check as after a cancelled cursor drag.
                            var scrollDirection = graph.NeededScrollDirection();
                            if (scrollDirection != null) {
                                ScrollGraphForCursor(graph, scrollDirection.Value);
                            }
                        }), DispatcherPriority.DataBind);
                    }
                    moveVerticalThresholdStartValue = double.NaN;
                    moveVerticalThresholdActiveLine = null;
                    break;
            }
        }

        private void NavigationCommandRubberbandZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            // Cancel is always allowed. Otherwise a band needs a graph target, both current and
            // start positions, and a ZoomOrientation in Parameter1.
            if (args.State == NavigationCommandState.Cancel) {
                e.CanExecute = true;
                return;
            }

            if (!(args.Target is Graph) || !args.Position.HasValue || !args.StartPosition.HasValue || !(args.Parameter1 is ZoomOrientation)) {
                return;
            }

            e.CanExecute = true;
        }

        private void NavigationCommandRubberbandZoom_Executed(object sender, ExecutedRoutedEventArgs e) {
            // This flag is reset on every state of the gesture, including Continue and Cancel.
            zoomedInFullHorizontal = false;

            var args = (NavigationCommandArgs)e.Parameter;
            var causingGraph = args.Target as Graph;
            // A Cancel can pass CanExecute without a ZoomOrientation, so the orientation falls
            // back to Horizontal.
            var orientation = args.Parameter1 is ZoomOrientation ? (ZoomOrientation)args.Parameter1 : ZoomOrientation.Horizontal;
            // For Both, only the target graph draws a band. For other orientations every deck's
            // graph draws one, so bands stay aligned across decks.
            var graphs = orientation == ZoomOrientation.Both ? new[] { (Graph)args.Target } : Decks.Select(d => d.Graph).ToArray();

            foreach (var graph in graphs) {
                switch (args.State) {
                    case NavigationCommandState.Start:
                        var startPosition = graph.PointFromScreen(PointToScreen(args.Position.Value));
                        var startStartPosition = graph.PointFromScreen(PointToScreen(args.StartPosition.Value));
                        graph.StartRubberBandZoom(startPosition, orientation);
                        break;
                    case NavigationCommandState.Continue:
                        // Both points are converted into each graph's own coordinates, so one
                        // gesture draws a matching band on every graph in the set.
                        var continuePosition = graph.PointFromScreen(PointToScreen(args.Position.Value));
                        var continueStartPosition = graph.PointFromScreen(PointToScreen(args.StartPosition.Value));
                        graph.ExtendRubberbandZoom(continuePosition, continueStartPosition);
                        break;
                    case NavigationCommandState.Stop:
                        var endPosition = graph.PointFromScreen(PointToScreen(args.Position.Value));
                        var endStartPosition = graph.PointFromScreen(PointToScreen(args.StartPosition.Value));
                        graph.FinishRubberbandZoom(endPosition, endStartPosition, orientation);

                        // Every graph finishes drawing its band, but only the graph under the
                        // gesture performs the actual zoom.
                        if (graph == causingGraph) {
                            var zoomDirection = causingGraph.RubberbandZoom(endPosition, endStartPosition, orientation);

                            // When the band is read as a zoom-out, the chart zooms out fully, or
                            // only vertically while a Shift key is held.
                            if (zoomDirection == ZoomDirection.ZoomOut) {
                                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                                    ChartCommands.ZoomOutFullVertical.Execute(null, this);
                                }
                                else {
                                    ChartCommands.ZoomOutFull.Execute(null, this);
                                }
                            }
                        }
                        break;
                    case NavigationCommandState.Cancel:
                        // Cancel removes the band from each graph in the set.
                        graph?.CancelRubberbandZoom();
                        break;
                }
            }
        }

        private void NavigationCommandSelectRange_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var args = (NavigationCommandArgs)e.Parameter;

            // Same argument rules as the rubber-band zoom: Cancel always passes, and any other
            // state needs a graph target, both positions and a ZoomOrientation.
            if (args.State == NavigationCommandState.Cancel) {
                e.CanExecute = true;
                return;
            }

            if (!(args.Target is Graph) || !args.Position.HasValue || !args.StartPosition.HasValue || !(args.Parameter1 is ZoomOrientation)) {
                return;
            }

            e.CanExecute = true;
        }
    }
}
