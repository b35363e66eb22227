/*
 * Turns navigation gestures on the chart's graphs and axes into rubber-band range selection,
 * panning and scale zoom. While a cursor or vertical threshold line is dragged past a graph's
 * edge, it keeps the object moving, and it also exports the chart as a bitmap or image file. Each
 * navigation handler receives NavigationCommandArgs whose State runs Starting, Progressing, then
 * Finished or Cancelled, and maps the chart-relative positions into the target's own coordinates
 * through screen coordinates. Edge dragging shares scrollTimer and scrollTimerGraph with
 * OnScrollTimerTick, which keeps scrolling on each tick until neither edge condition holds. The
 * export methods swap DisplayedElementsProperty while screenshotLock is held, capture on the
 * dispatcher and put the previous value back.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Melmevo.Core.Win;
    using Melmevo.DataTypes;
    using Melmevo.DataTypes.Win;
    using Melmevo.Utilities.Win.Graphing;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using System.Windows.Threading;

    public partial class Chart : System.Windows.Controls.Control
    {
        #region Navigation commands

        /// <summary>
        /// Handles the Executed event of the NavigationCommandSelectRange control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void NavigationCommandSelectRange_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is cast, not tested, so a parameter of any other type throws
            // InvalidCastException.
            var args = (NavigationCommandArgs)e.Parameter;

            // Kept so that, of all the graphs zoomed together, only the one the gesture began on
            // reports the selected range.
            var originChart = args.Target as Graph;

            var zoomOrientation = ZoomOrientation.X;

            // With zoomOrientation fixed to X, the condition picks the graphs of all decks, so an
            // X range drawn on one graph is mirrored on every deck; only a Y orientation would
            // limit the work to the target graph.
            foreach (var graph in zoomOrientation == ZoomOrientation.Y ? new[] { (Graph)args.Target } : Decks.Select(d => d.Graph).ToArray())
            {
                switch (args.State)
                {
                    case NavigationCommandState.Starting:
                        {
                            // Positions in args are relative to the chart; going through screen
                            // coordinates maps them into each graph's own space, so the same
                            // gesture lands at the right place on every deck even though the
                            // graphs sit at different offsets.
                            Point position = graph.PointFromScreen(PointToScreen(args.Position.Value));

                            graph.StartRubberBandSelect(position, zoomOrientation);
                        }
                        break;

                    case NavigationCommandState.Progressing:
                        {
                            Point position = graph.PointFromScreen(PointToScreen(args.Position.Value));
                            // Progressing needs both ends because the band is drawn from the fixed
                            // start point to the current point on every call.
                            Point startPosition = graph.PointFromScreen(PointToScreen(args.StartPosition.Value));

                            graph.ExtendRubberbandZoom(position, startPosition);
                        }
                        break;

                    case NavigationCommandState.Finished:
                        {
                            Point position = graph.PointFromScreen(PointToScreen(args.Position.Value));
                            Point startPosition = graph.PointFromScreen(PointToScreen(args.StartPosition.Value));
                            // Both ends are converted to X-axis values before FinishRubberbandZoom
                            // runs. The tuple keeps drag order, so a right-to-left drag gives a
                            // start greater than its end; with 0.1 units per pixel from 0,
                            // dragging from 300 to 100 gives (30, 10).
                            double startValue = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(startPosition.X);
                            double endValue = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(position.X);
                            Tuple<double, double> range = new Tuple<double, double>(startValue, endValue);
                            graph.FinishRubberbandZoom(position, startPosition, zoomOrientation);

                            // Only the graph the gesture started on raises RangeSelectedComamnd,
                            // so one drag over several decks executes it once, not once per deck,
                            // and only if CanExecute accepts the range.
                            if (graph == originChart)
                            {
                                if (RangeSelectedComamnd != null)
                                {
                                    if (RangeSelectedComamnd.CanExecute(range))
                                    {
                                        RangeSelectedComamnd.Execute(range);
                                    }
                                }
                            }
                        }
                        break;

                    case NavigationCommandState.Cancelled:

                        // Cancelled needs no positions, so unlike the other states it reads
                        // neither Position nor StartPosition.
                        if (graph != null)
                        {
                            graph.CancelRubberbandZoom();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Megadja, hogy az NavigationCommandTranslate command-ot végrehajtatjuk-e
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs" /> instance containing the event data.</param>
        private void NavigationCommandTranslate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            NavigationCommandArgs args = (NavigationCommandArgs)e.Parameter;

            // A cancel is always allowed, even without a target or start position, so that
            // Executed can still undo a pan whose target is no longer reported.
            if (args.State == NavigationCommandState.Cancelled)
            {
                e.CanExecute = true;
                return;
            }

            // Returning leaves CanExecute at false, disabling the command for any other target
            // type or a missing start point.
            if (!(args.Target is Graph) && !(args.Target is Axis))
            {
                return;
            }

            if (!(args.StartPosition.HasValue))
            {
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// NavigationCommandTranslate parancs végrehajtatása
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs" /> instance containing the event data.</param>
        private void NavigationCommandTranslate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationCommandArgs args = (NavigationCommandArgs)e.Parameter;
            Graph graph = args.Target as Graph;
            Axis axis = args.Target as Axis;

            // A Cancelled call may arrive without a target; the graph or axis saved by the last
            // Progressing step is then used, so its panning can still be cancelled.
            if (graph == null && axis == null)
            {
                if (args.State == NavigationCommandState.Cancelled)
                {
                    graph = translateGraph;
                    axis = translateAxis;
                }
            }

            if (graph == null && axis == null)
            {
                return;
            }

            // The start point is mapped into whichever element is panned, graph first; when
            // StartPosition is missing the origin (0, 0) is used instead.
            Point startPosition = (graph != null) ? (args.StartPosition.HasValue ? graph.PointFromScreen(PointToScreen(args.StartPosition.Value)) : new Point())
                : (args.StartPosition.HasValue ? axis.PointFromScreen(PointToScreen(args.StartPosition.Value)) : new Point());
            switch (args.State)
            {
                case NavigationCommandState.Starting:
                    // The saved target is cleared at Starting, Finished and Cancelled, so it only
                    // holds a value while a pan is progressing.
                    translateGraph = null;
                    translateAxis = null;

                    if (graph != null)
                    {
                        // A graph pans on both of its active axes together, while a bare axis pans
                        // only itself.
                        graph.ActiveAxisX.StartPanning(startPosition);
                        graph.ActiveAxisY.StartPanning(startPosition);
                    }
                    else
                    {
                       axis.StartPanning(startPosition);
                    }

                    break;

                case NavigationCommandState.Progressing:
                    // Stored on every Progressing call so that a later Cancelled without a target
                    // knows which element to cancel.
                    translateGraph = graph;
                    translateAxis = axis;

                    if (args.Translation.HasValue)
                    {
                        Vector translationValue = args.Translation.Value;
                        // Any non-null Parameter1 marks the call as coming from navigation, and
                        // this flag is passed on to Pan.
                        bool callFromNavigation = args.Parameter1 != null;

                        // Translation is added to the fixed start point, so it is treated as the
                        // total offset since the start, not a per-step delta; start (100, 50) with
                        // translation (-30, 10) pans to (70, 60).
                        Point translationPosition = new Point(startPosition.X + translationValue.X,
                            startPosition.Y + translationValue.Y);
                        if (graph != null)
                        {
                            graph.ActiveAxisX.Pan(translationPosition, callFromNavigation, false);
                            graph.ActiveAxisY.Pan(translationPosition, callFromNavigation, false);
                        }
                        else
                        {
                            axis.Pan(translationPosition, callFromNavigation, false);
                        }
                    }

                    break;

                // Finished ends panning normally on the same axes that were started.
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
                        // Cancelling goes through CancelPanning on each axis used, rather than
                        // FinishPanning.
                        graph.ActiveAxisX.CancelPanning();
                        graph.ActiveAxisY.CancelPanning();
                    }
                    else
                    {
                        axis.CancelPanning();
                    }

                    break;
            }
        }

        /// <summary>
        /// Megadja hogy az NavigationCommandExpand parancs végrehajtató-e
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs" /> instance containing the event data.</param>
        private void NavigationCommandExpand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            NavigationCommandArgs args = (NavigationCommandArgs)e.Parameter;

            // Unlike Translate, Cancelled gets no exemption here; a Graph or Axis target and a
            // start point are always required.
            if (!(args.Target is Graph) && !(args.Target is Axis))
            {
                return;
            }

            if (!(args.StartPosition.HasValue))
            {
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// NavigationCommandExpand parancs végrehajtatása
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs" /> instance containing the event data.</param>
        private void NavigationCommandExpand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationCommandArgs args = (NavigationCommandArgs)e.Parameter;
            Graph graph = args.Target as Graph;
            Axis axis = args.Target as Axis;

            // StartPosition.Value and axis are used without checks, relying on the CanExecute
            // rules above: a Graph or Axis target and a start point.
            Point startPosition = (graph != null) ? graph.PointFromScreen(PointToScreen(args.StartPosition.Value))
                : axis.PointFromScreen(PointToScreen(args.StartPosition.Value));
            switch (args.State)
            {
                // Zoom begins with StartPanning on the same axes; only Starting and Progressing
                // are handled, so Finished and Cancelled leave the axes as they are.
                case NavigationCommandState.Starting:
                    if (graph != null)
                    {
                        graph.ActiveAxisX.StartPanning(startPosition);
                        graph.ActiveAxisY.StartPanning(startPosition);
                    }
                    else
                    {
                        axis.StartPanning(startPosition);
                    }
                    break;

                case NavigationCommandState.Progressing:

                    // Scale carries separate factors for X and Y; each axis is zoomed by its own
                    // component, with the gesture's start point passed as the second argument.
                    if (args.Scale.HasValue)
                    {
                        Vector scale = args.Scale.Value;
                        if (graph != null)
                        {
                            // Suspending line updates around both axis zooms keeps the graph from
                            // updating its lines between the X change and the Y change.
                            graph.SuspendLineUpdates();
                            graph.ActiveAxisX.Zoom(scale.X, startPosition);
                            graph.ActiveAxisY.Zoom(scale.Y, startPosition);
                            graph.ResumeLineUpdates(false);
                        }
                        else
                        {
                            // A lone axis uses only the scale component that matches its
                            // orientation.
                            if (axis.Orientation == Orientation.Horizontal)
                            {
                                axis.Zoom(scale.X, startPosition);
                            }
                            else
                            {
                                axis.Zoom(scale.Y, startPosition);
                            }
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Drag+Drop and NavigationCommands

        #region Move cursor crossing

        /// <summary>
        /// Move the slider and the displayed part of the graph if the cursor is near the edges.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="mousePos">The mouse position.</param>
        private void MoveCursor(Graph graph, Point mousePos)
        {
            // The dragged object follows the mouse. When the mouse is past an edge and the X axis
            // can still scroll that way, the object advances by a step, the axis scrolls by a
            // fifth of the width, and scrollTimer starts so the movement continues while the mouse
            // is held there.
            double actualWidth = graph.ActualWidth;
            Axis xAxis = graph.ActiveAxisX;
            Range<double> localRange = new Range<double>(0, actualWidth - 1);

            // With a relative crossing width of 0 the crossing band has no width: for a graph 500
            // wide the local range is 0 to 499, and crossing starts only when the mouse X is above
            // 499 or below 0.
            double relativeCrossingWidth = 0;
            double crossingWidth = relativeCrossingWidth * actualWidth;
            double crossingMaxLocalPosition = localRange.Max - crossingWidth;
            double crossingMinLocalPosition = localRange.Min + crossingWidth;

            bool rightSideCrossing = mousePos.X > crossingMaxLocalPosition;
            // Scrolling right needs both the dragged value below the axis maximum and the visible
            // window not yet at the end of the absolute range.
            if (rightSideCrossing && DraggedObjectValue < xAxis.AbsoluteRange.Max)
            {
                if (xAxis.DisplayedRange.Max < xAxis.AbsoluteRange.Max)
                {
                    DraggedObjectLocalPosition += GetCursorStep(mousePos.X - crossingMaxLocalPosition, actualWidth);
                    // The offset change is queued at Background priority rather than applied now;
                    // for a graph 500 wide it adds Math.Round(100) = 100.
                    Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset += Math.Round(0.2 * actualWidth)), System.Windows.Threading.DispatcherPriority.Background);
                    // scrollTimerGraph tells OnScrollTimerTick which graph to keep scrolling.
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    return;
                }
            }

            bool leftSideCrossing = mousePos.X < crossingMinLocalPosition;
            // The left side checks the mirror conditions: the dragged value above the axis minimum
            // and the window not at the start of the absolute range.
            if (leftSideCrossing && DraggedObjectValue > xAxis.AbsoluteRange.Min)
            {
                if (xAxis.DisplayedRange.Min > xAxis.AbsoluteRange.Min)
                {
                    DraggedObjectLocalPosition -= GetCursorStep(crossingMinLocalPosition - mousePos.X, actualWidth);
                    Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset -= Math.Round(0.2 * actualWidth)), System.Windows.Threading.DispatcherPriority.Background);
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    return;
                }
            }

            // Inside the edges, or when no further scrolling is possible, the object simply
            // follows the mouse, clamped to 0 through width minus 1.
            DraggedObjectLocalPosition = localRange.Cap(mousePos.X);
        }

        /// <summary>
        /// Moves the vertical threshold line.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="mousePos">The mouse position.</param>
        private void MoveVerticalThresholdLine(Graph graph, Point mousePos)
        {
            // Nothing is moved unless a threshold line is currently being dragged.
            if (moveVerticalThresholdActiveLine == null)
            {
                return;
            }

            // The line is kept as an axis value, so it is converted to a local pixel, moved as in
            // MoveCursor, and converted back at the end.
            double draggedPosLocal = graph.GetAxisInfo(graph.ActiveAxisX).ValueToLocalPosition(moveVerticalThresholdActiveLine.Value);

            double actualWidth = graph.ActualWidth;
            Axis xAxis = graph.ActiveAxisX;
            Range<double> localRange = new Range<double>(0, actualWidth - 1);

            double relativeCrossingWidth = 0;
            double crossingWidth = relativeCrossingWidth * actualWidth;
            double crossingMaxLocalPosition = localRange.Max - crossingWidth;
            double crossingMinLocalPosition = localRange.Min + crossingWidth;

            // scrolled skips the left-edge test after a right scroll and keeps the clamping step
            // from overwriting the stepped position.
            bool scrolled = false;

            bool rightSideCrossing = mousePos.X > crossingMaxLocalPosition;
            if (rightSideCrossing && moveVerticalThresholdActiveLine.Value < xAxis.AbsoluteRange.Max)
            {
                if (xAxis.DisplayedRange.Max < xAxis.AbsoluteRange.Max)
                {
                    draggedPosLocal += GetCursorStep(mousePos.X - crossingMaxLocalPosition, actualWidth);
                    Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset += Math.Round(0.2 * actualWidth)), System.Windows.Threading.DispatcherPriority.Background);
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    scrolled = true;
                }
            }

            bool leftSideCrossing = mousePos.X < crossingMinLocalPosition;
            // The left test is the mirror of the right one, with the line's value checked against
            // the axis minimum.
            if (!scrolled && leftSideCrossing && moveVerticalThresholdActiveLine.Value > xAxis.AbsoluteRange.Min)
            {
                if (xAxis.DisplayedRange.Min > xAxis.AbsoluteRange.Min)
                {
                    draggedPosLocal -= GetCursorStep(crossingMinLocalPosition - mousePos.X, actualWidth);
                    Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset -= Math.Round(0.2 * actualWidth)), System.Windows.Threading.DispatcherPriority.Background);
                    scrollTimerGraph = graph;
                    scrollTimer.Start();
                    scrolled = true;
                }
            }

            if (!scrolled)
            {
                draggedPosLocal = localRange.Cap(mousePos.X);
            }

            // The stepped or clamped local position is written back as a value of the active X
            // axis.
            moveVerticalThresholdActiveLine.Value = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(draggedPosLocal);
        }

        /// <summary>
        /// Called when [scroll timer tick].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnScrollTimerTick(object sender, EventArgs e)
        {
            // A tick with no graph recorded just stops the timer.
            if (scrollTimerGraph == null)
            {
                scrollTimer.Stop();
                return;
            }

            // The mouse position is read fresh on each tick, so scrolling continues while the
            // mouse stays beyond an edge, even without mouse-move events.
            Point mousePosition = Mouse.GetPosition(scrollTimerGraph);
            double actualWidth = scrollTimerGraph.ActualWidth;
            Range<double> localRange = new Range<double>(0, actualWidth - 1);

            double relativeCrossingWidth = 0;
            double crossingWidth = relativeCrossingWidth * actualWidth;
            double crossingMaxLocalPosition = localRange.Max - crossingWidth;
            double crossingMinLocalPosition = localRange.Min + crossingWidth;

            Axis xAxis = scrollTimerGraph.ActiveAxisX;
            bool rightSideCrossing = mousePosition.X > crossingMaxLocalPosition;
            // cursorInBounds here means the mouse lies to the right of the dragged object, so the
            // timer only steps the object toward the mouse.
            bool cursorInBounds = mousePosition.X > DraggedObjectLocalPosition;
            if (rightSideCrossing && cursorInBounds && CursorValue < xAxis.AbsoluteRange.Max)
            {
                double prevLoc = DraggedObjectLocalPosition;
                DraggedObjectLocalPosition += GetCursorStep(mousePosition.X - crossingMaxLocalPosition, actualWidth);
                // If the step left the local position unchanged, the axis offset is set straight
                // to double.MaxValue; on the left side the same case sets it to 0.0.
                if (DraggedObjectLocalPosition == prevLoc)
                {
                    Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset = double.MaxValue), System.Windows.Threading.DispatcherPriority.Background);
                }

                // Once the object is beyond the crossing limit, the axis is scrolled by a fifth of
                // the chart's own ActualWidth, not the graph's.
                if (DraggedObjectLocalPosition > crossingMaxLocalPosition)
                {
                    Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset += Math.Round(0.2 * ActualWidth)), System.Windows.Threading.DispatcherPriority.Background);
                }

                return;
            }

            bool leftSideCrossing = mousePosition.X < crossingMinLocalPosition;
            cursorInBounds = mousePosition.X < DraggedObjectLocalPosition;
            if (leftSideCrossing && cursorInBounds)
            {
                // The range check is nested here, so at the axis minimum the code falls through to
                // stop the timer, as the right side does at the maximum.
                if (CursorValue > xAxis.AbsoluteRange.Min)
                {
                    double prevLoc = DraggedObjectLocalPosition;
                    DraggedObjectLocalPosition -= GetCursorStep(crossingMinLocalPosition - mousePosition.X, actualWidth);
                    if (DraggedObjectLocalPosition == prevLoc)
                    {
                        Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset = 0.0), System.Windows.Threading.DispatcherPriority.Background);
                    }

                    if (DraggedObjectLocalPosition < crossingMinLocalPosition)
                    {
                        Dispatcher.BeginInvoke(new Action(() => xAxis.ScaleOffset -= Math.Round(0.2 * ActualWidth)), System.Windows.Threading.DispatcherPriority.Background);
                    }

                    return;
                }
            }

            // Reached when the mouse is back inside, the object has caught up with it, or the axis
            // bound is hit; the timer stops and the object takes the clamped mouse X.
            scrollTimer.Stop();
            DraggedObjectLocalPosition = localRange.Cap(mousePosition.X);
        }

        /// <summary>
        /// Returns the number of how far the cursor should go when crossing edges.
        /// </summary>
        /// <param name="mouseStep">The mouse step.</param>
        /// <param name="actualWidth">Width of the actual.</param>
        /// <returns>The rounded cursor step.</returns>
        private static double GetCursorStep(double mouseStep, double actualWidth)
        {
            // Maps how far the mouse is past an edge to a step on an exponential curve whose base
            // L is a fifth of the width. minimalStep is log base L of 8L, so at mouseStep 0 the
            // step is L^minimalStep / L = 8 for any width; when mouseStep equals L the exponent
            // reaches 2 and the step is L. For width 500, L is 100: mouseStep 0 gives 8, 50 gives
            // about 28, and 100 or more gives 100.
            double logBase = 0.2 * actualWidth;
            double maxCrossingWidth = 0.2 * actualWidth;
            double minimalStep = Math.Log(8 * logBase, logBase);
            double curveParam = minimalStep + (2 - minimalStep) * mouseStep / maxCrossingWidth;
            double num = Math.Pow(logBase, curveParam) / logBase;
            // The cap keeps the step at most a fifth of the width however far the mouse goes.
            if (num > logBase)
            {
                num = logBase;
            }

            return Math.Round(num);
        }
        #endregion

        #region Scroll
        /// <summary>
        /// Scroll the graph until the cursor is inside the displayed part
        /// </summary>
        /// <param name="graph">The graph object.</param>
        /// <param name="direction">The scroll direction.</param>
        private void ScrollGraphForCursor(Graph graph, ScrollDirection direction)
        {
            // The lambda reads CursorLocalPosition when it runs at Render priority, not when this
            // method is called.
            Dispatcher.BeginInvoke(new Action(() => ScrollGraphForObject(graph, direction, CursorLocalPosition)), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Scrolls the graph for object.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="objectLocalPosition">The object local position.</param>
        private void ScrollGraphForObject(Graph graph, ScrollDirection direction, double objectLocalPosition)
        {
            Axis xAxis = graph.ActiveAxisX;
            // A locked X axis is never scrolled to follow an object.
            if (xAxis.Locked)
            {
                return;
            }

            double graphWidth = graph.ActualWidth;
            // Scrolls only when the object is inside the margin band on the side it moves toward,
            // and only if the absolute range extends beyond the displayed one on that side.
            if (direction == ScrollDirection.Right && objectLocalPosition > graphWidth - 1 - keyboardScrollMarginFraction * graphWidth)
            {
                if (xAxis.DisplayedRange.Max < xAxis.AbsoluteRange.Max)
                {
                    // The offset grows by the distance from the object to the step line near the
                    // edge: with width 500, a step fraction of 0.25 and the object at 495, it
                    // grows by Math.Round(495 - (499 - 125)) = 121.
                    xAxis.ScaleOffset += Math.Round(objectLocalPosition - (graphWidth - 1 - keyboardScrollStepFraction * graphWidth));
                }
            }
            else if (direction == ScrollDirection.Left && objectLocalPosition < keyboardScrollMarginFraction * graphWidth)
            {
                if (xAxis.DisplayedRange.Min > xAxis.AbsoluteRange.Min)
                {
                    // Mirrors the right side: with width 500, a step fraction of 0.25 and the
                    // object at 10, the offset shrinks by Math.Round(125 - 10) = 115.
                    xAxis.ScaleOffset -= Math.Round(keyboardScrollStepFraction * graphWidth - objectLocalPosition);
                }
            }
        }
        #endregion

        #endregion Drag+Drop and NavigationCommands

        #region Methods

        /// <summary>
        /// Gets the displayed range.
        /// </summary>
        /// <param name="dataSeries">The data series.</param>
        /// <param name="orientation">The orientation.</param>
        /// <returns>The displayed range of the first matching axis, or an empty range.</returns>
        public Range<double> GetDisplayedRange(IDataSeries dataSeries, Orientation orientation)
        {
            // Only the first axis found across all decks is used; with no axis for the series and
            // orientation, Range<double>.Empty is returned.
            Axis axis = this.GetAxes(dataSeries, orientation).FirstOrDefault();
            if (axis != null)
            {
                return axis.DisplayedRange;
            }

            return Range<double>.Empty;
        }

        /// <summary>
        /// Sets the displayed range.
        /// </summary>
        /// <param name="dataSeries">The data series.</param>
        /// <param name="orientation">The orientation.</param>
        /// <param name="displayedRange">The displayed range.</param>
        public void SetDisplayedRange(IDataSeries dataSeries, Orientation orientation, Range<double> displayedRange)
        {
            Axis axis = this.GetAxes(dataSeries, orientation).FirstOrDefault();
            if (axis != null)
            {
                // The absolute range is merged with the requested window before the displayed
                // range is set, and it is only reassigned when the merge changes it.
                Range<double> newAbsoluteRange = axis.AbsoluteRange.Merge(displayedRange);
                if (newAbsoluteRange != axis.AbsoluteRange)
                {
                    axis.AbsoluteRange = newAbsoluteRange;
                }

                axis.DisplayedRange = displayedRange;
            }
        }

        /// <summary>
        /// Gets the axes.
        /// </summary>
        /// <param name="dataSeries">The data series.</param>
        /// <param name="orientation">The orientation.</param>
        /// <returns>The axes of the data series with the given orientation.</returns>
        private IEnumerable<Axis> GetAxes(IDataSeries dataSeries, Orientation orientation)
        {
            // The query is lazy and runs again on each enumeration; a series that appears in
            // several decks contributes the matching axes of each.
            return this.Decks.SelectMany(g => g.DataSeriesInfos).Where(d => d.DataSeries == dataSeries).SelectMany(dsi => dsi.Axes).Where(a => a.Orientation == orientation);
        }

        /// <summary>
        /// CLR wrapper for EscapeMouseCaptureCommandProperty; a stored value that is not a
        /// MelmevoCommand reads back as null.
        /// </summary>
        public MelmevoCommand EscapeMouseCaptureCommand
        {
            get { return GetValue(EscapeMouseCaptureCommandProperty) as MelmevoCommand; }
            set { SetValue(EscapeMouseCaptureCommandProperty, value); }
        }

        private bool CanEscapeMouseCapture(object prm)
        {
            // Escaping is always allowed, even when nothing holds the capture.
            return true;
        }

        private void EscapeMouseCapture(object prm)
        {
            // The NavigationBehavior attached to this chart is looked up in its Interactivity
            // behaviors; if none is attached, nothing happens.
            var navigationBehavior = System.Windows.Interactivity.Interaction.GetBehaviors(this)?.FirstOrDefault(c => c is NavigationBehavior) as NavigationBehavior;
            if (navigationBehavior != null)
            {
                navigationBehavior.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Finds the data series to step to when moving the cursor to the left.
        /// Prefers the active data series containing the cursor, then any other series containing it,
        /// otherwise the series ending closest to the left of the cursor.
        /// </summary>
        /// <returns> The found <see cref="DataSeriesInfo"></see> </returns>
        private DataSeriesInfo GetNonEmptyDataSeriesToStepToMoveLeft()
        {
            // The strict Min < CursorValue means a series whose first X equals the cursor does not
            // count as containing it, so it has no point left of the cursor; for X from 10 to 20
            // and the cursor at 10, the search moves on to series ending left of 10.
            DataSeriesInfo nonEmptySeriesInfo = this.Decks.SelectMany(d => d.DataSeriesInfos).FirstOrDefault(s => s.DataSeries == ActiveDataSeries && !s.IsEmpty && s.MinMaxX.Min < CursorValue && s.MinMaxX.Max >= CursorValue);
            if (nonEmptySeriesInfo == null)
            {
                nonEmptySeriesInfo = this.Decks.SelectMany(d => d.DataSeriesInfos).FirstOrDefault(s => !s.IsEmpty && s.MinMaxX.Min < CursorValue && s.MinMaxX.Max >= CursorValue);
            }
            if (nonEmptySeriesInfo == null)
            {
                // The fallback takes the non-empty series with the largest maximum X among those
                // ending before the cursor; on ties the first in deck order wins, and null is
                // returned when none qualifies.
                IEnumerable<DataSeriesInfo> seriesEndingLeftOfCursor = this.Decks.SelectMany(d => d.DataSeriesInfos.Where(c => !c.IsEmpty && c.MinMaxX.Max < CursorValue));
                if (seriesEndingLeftOfCursor.Count() > 0)
                {
                    nonEmptySeriesInfo = seriesEndingLeftOfCursor.FirstOrDefault(c => c.MinMaxX.Max == seriesEndingLeftOfCursor.Max(d => d.MinMaxX.Max));
                }
            }

            return nonEmptySeriesInfo;
        }

        /// <summary>
        /// Finds the data series to step to when moving the cursor to the right.
        /// Prefers the active data series containing the cursor, then any other series containing it,
        /// otherwise the series starting closest to the right of the cursor.
        /// </summary>
        /// <returns> The found <see cref="DataSeriesInfo"></see> </returns>
        private DataSeriesInfo GetNonEmptyDataSeriesToStepToMoveRight()
        {
            // The bounds are reversed from the left-hand search, Min <= CursorValue and Max >
            // CursorValue, so a series whose last X equals the cursor is skipped when stepping
            // right.
            DataSeriesInfo nonEmptySeriesInfo = this.Decks.SelectMany(d => d.DataSeriesInfos).FirstOrDefault(s => s.DataSeries == ActiveDataSeries && !s.IsEmpty && s.MinMaxX.Min <= CursorValue && s.MinMaxX.Max > CursorValue);
            if (nonEmptySeriesInfo == null)
            {
                nonEmptySeriesInfo = this.Decks.SelectMany(d => d.DataSeriesInfos).FirstOrDefault(s => !s.IsEmpty && s.MinMaxX.Min <= CursorValue && s.MinMaxX.Max > CursorValue);
            }
            if (nonEmptySeriesInfo == null)
            {
                // The set holds non-empty series whose minimum X lies right of the cursor; the one
                // with the smallest minimum is chosen, the first on ties, and null if there is
                // none.
                IEnumerable<DataSeriesInfo> seriesEndingRightOfCursor = this.Decks.SelectMany(d => d.DataSeriesInfos.Where(c => !c.IsEmpty && c.MinMaxX.Min > CursorValue));
                if (seriesEndingRightOfCursor.Count() > 0)
                {
                    nonEmptySeriesInfo = seriesEndingRightOfCursor.FirstOrDefault(c => c.MinMaxX.Min == seriesEndingRightOfCursor.Min(d => d.MinMaxX.Min));
                }
            }

            return nonEmptySeriesInfo;
        }

        /// <summary>
        /// Suspends line updates on the graphs of all decks.
        /// </summary>
        private void SuspendLineUpdates()
        {
            // Each deck's graph is suspended in turn; ResumeLineUpdates resumes them the same way.
            foreach (Deck deck in Decks)
            {
                deck.Graph.SuspendLineUpdates();
            }
        }

        /// <summary>
        /// Resumes line updates on the graphs of all decks.
        /// </summary>
        private void ResumeLineUpdates()
        {
            foreach (Deck deck in Decks)
            {
                deck.Graph.ResumeLineUpdates(false);
            }
        }

        /// <summary>
        /// Called when the desired width of an axis has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAxisDesiredWidthChanged(object sender, RoutedEventArgs args)
        {
            // Axis width events that arrive before the template is applied are ignored.
            if (!templateApplied)
            {
                return;
            }

            // Forced axis width recalculation for used docks.
            AdjustAxisWidth(Dock.Left);
            AdjustAxisWidth(Dock.Right);
            AdjustAxisWidth(Dock.Top);
            AdjustAxisWidth(Dock.Bottom);
        }

        /// <summary>
        /// Sets a common width for the axes docked at the given side.
        /// </summary>
        /// <param name="dock">The dock.</param>
        private void AdjustAxisWidth(Dock dock)
        {
            // Lazy query over the axes field, evaluated again by each Any, Select and First below.
            IEnumerable<Axis> axesForDock = this.axes.Where(a => a.Dock == dock);

            if (axesForDock.Any())
            {
                // newWidth starts from the largest DesiredWidth among the axes on this side, plus
                // 2; desired widths 30 and 40 give 42.
                double newWidth = axesForDock.Select(a => a.DesiredWidth).Max() + 2;

                // Only the first axis's AxisNameLocation decides whether name heights count; when
                // it is Axis, the tallest name height minus 3 is added, so 42 with a name height
                // of 15 becomes 54.
                if (axesForDock.First().AxisNameLocation == AxisNameLocations.Axis)
                {
                    IEnumerable<double> axeisNameHeights = axesForDock.Select(a => a.AxisNameHeight);
                    if (axeisNameHeights.Any())
                    {
                        newWidth += axeisNameHeights.Max() - 2 - 1;
                    }
                }

                double oldWidth = 0;
                // TryGetValue leaves oldWidth at 0 when this dock has no stored width yet, which
                // counts as growth on the first pass.
                lastAxisWidthDictionary.TryGetValue(dock, out oldWidth);

                double actualWidthChange = newWidth - oldWidth;
                if (dock == Dock.Left || dock == Dock.Right)
                {
                    // Left and right docks keep a hysteresis: any growth is applied, but a shrink
                    // only when it exceeds 20, so small shrinks leave the width unchanged.
                    if (actualWidthChange > 0 || actualWidthChange < -20)
                    {
                        // The margin is axisWidthGrowingMargin when growing from an earlier width,
                        // 6 on the first sizing and 8 when shrinking; 42 with no stored width
                        // becomes 48, and a later 22 (change of -26) becomes 30. The stored width
                        // includes this margin.
                        newWidth += (actualWidthChange > 0) ? ((oldWidth > 0) ? axisWidthGrowingMargin : 6) : 8;

                        // Width is only assigned to axes whose ActualWidth differs from the new
                        // value.
                        foreach (Axis axis in axesForDock.Where(a => a.ActualWidth != newWidth))
                        {
                            axis.Width = newWidth;
                        }

                        lastAxisWidthDictionary[dock] = newWidth;
                    }
                }
                else
                {
                    // Top and bottom docks use newWidth as a height, with no margin and no
                    // hysteresis: any change with a positive result is applied.
                    if (actualWidthChange != 0 && newWidth > 0)
                    {
                        foreach (Axis axis in axesForDock.Where(a => a.ActualHeight != newWidth))
                        {
                            axis.Height = newWidth;
                        }

                        lastAxisWidthDictionary[dock] = newWidth;
                    }

                }
            }
        }

        /// <summary>
        /// Exports the chart to a bitmap source.
        /// </summary>
        /// <param name="chartElements">The chart elements to display in the exported bitmap.</param>
        /// <returns>The exported bitmap.</returns>
        public BitmapSource ExportToBitmapSource(ChartElements chartElements = ChartElements.Default)
        {
            // Shows the requested chart elements, renders the chart to a bitmap and puts the
            // previous elements back.
            BitmapSource retVal = null;

            ChartElements originalChartElements;
            // The swap, the capture and the restore all happen while screenshotLock is held.
            using (screenshotLock.Lock())
            {
                originalChartElements = (ChartElements)GetValue(DisplayedElementsProperty);
                SetValue(DisplayedElementsProperty, chartElements);
                // Dispatcher.Invoke waits for the queued action, so retVal is set by the time the
                // method returns; the capture and the restore run together in that action at
                // Render priority.
                Dispatcher.Invoke(new Action(() =>
                {
                    retVal = Melmevo.WPF.Utilities.Extensions.ExportToBitmapSource(this);
                    SetValue(DisplayedElementsProperty, originalChartElements);
                }), System.Windows.Threading.DispatcherPriority.Render);
            }

            return retVal;
        }

        /// <summary>
        /// Exports the chart to an image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="format">The format.</param>
        /// <param name="chartElements">The chart elements to display in the exported image.</param>
        public void ExportToImage(string fileName, GraphicsFileFormat format, ChartElements chartElements = ChartElements.Default)
        {
            // Uses DefaultJpegQuality and TiffCompressOption.Default.
            ExportToImage(fileName, format, DefaultJpegQuality, TiffCompressOption.Default, chartElements);
        }

        /// <summary>
        /// Exports the chart to an image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="format">The format.</param>
        /// <param name="tiffCompression">The TIFF compression.</param>
        /// <param name="chartElements">The chart elements to display in the exported image.</param>
        public void ExportToImage(string fileName, GraphicsFileFormat format, TiffCompressOption tiffCompression, ChartElements chartElements = ChartElements.Default)
        {
            // Only the TIFF compression is supplied; the JPEG quality falls back to
            // DefaultJpegQuality.
            ExportToImage(fileName, format, DefaultJpegQuality, tiffCompression, chartElements);
        }

        /// <summary>
        /// Exports the chart to an image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="format">The format.</param>
        /// <param name="jpegQuality">The JPEG quality.</param>
        /// <param name="chartElements">The chart elements to display in the exported image.</param>
        public void ExportToImage(string fileName, GraphicsFileFormat format, int jpegQuality, ChartElements chartElements = ChartElements.Default)
        {
            // Only the JPEG quality is supplied; the TIFF compression stays at
            // TiffCompressOption.Default.
            ExportToImage(fileName, format, jpegQuality, TiffCompressOption.Default, chartElements);
        }


        /// <summary>
        /// Exports the chart to an image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="format">The format.</param>
        /// <param name="jpegQuality">The JPEG quality.</param>
        /// <param name="tiffCompression">The TIFF compression.</param>
        /// <param name="chartElements">The chart elements to display in the exported image.</param>
        private void ExportToImage(string fileName, GraphicsFileFormat format, int jpegQuality, TiffCompressOption tiffCompression, ChartElements chartElements = ChartElements.Default)
        {
            // Same swap and restore of displayed elements as ExportToBitmapSource, but the
            // rendered chart is written to fileName in the given format.
            ChartElements originalChartElements;
            using (screenshotLock.Lock())
            {
                originalChartElements = (ChartElements)GetValue(DisplayedElementsProperty);
                SetValue(DisplayedElementsProperty, chartElements);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Melmevo.WPF.Utilities.Extensions.ExportToImage(this, fileName, format, jpegQuality, tiffCompression);
                    SetValue(DisplayedElementsProperty, originalChartElements);
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        public void Dispose()
        {
            // Dispose(true) does the release work, and GC.SuppressFinalize keeps the finalizer
            // from running afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods
    }
}
