using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.Core.Win;
using Melmevo.DataTypes.Win;

namespace Melmevo.Charts
{
    #region Chart Control

    public partial class Chart : Control
    {
        /// <summary>
        /// Allows getting the keyboard navigation mode for a chart or its sub-components.
        /// </summary>
        public static KeyboardNavigationMode GetKeyboardNavigationMode(DependencyObject obj)
        {
            return (KeyboardNavigationMode)obj.GetValue(KeyboardNavigationModeProperty);
        }

        /// <summary>
        /// Allows setting the keyboard navigation mode for a chart and/or its sub-components.
        /// </summary>
        public static void SetKeyboardNavigationMode(DependencyObject obj, KeyboardNavigationMode value)
        {
            obj.SetValue(KeyboardNavigationModeProperty, value);
        }

        /// <summary>
        /// Gets or sets the collection of user defined mouse/touch bindings.
        /// </summary>
        [Description("Collection of mouse/touch bindings used when MouseNavigationMode is set to Custom")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public InputBindingCollection CustomMouseNavigationBindings
        {
            get
            {
                return (InputBindingCollection)GetValue(CustomMouseNavigationBindingsProperty);
            }
            set
            {
                SetValue(CustomMouseNavigationBindingsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the keyboard navigation mode. 
        /// If this property is set to Custom mode you will need to provide your own key bindings.
        /// </summary>
        [Description("Keyboard navigation mode")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public KeyboardNavigationMode KeyboardNavigationMode
        {
            get
            {
                return (KeyboardNavigationMode)GetValue(KeyboardNavigationModeProperty);
            }
            set
            {
                SetValue(KeyboardNavigationModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the collection of user defined key bindings. Used for overriding <see cref="ApplicationCommands"/> <see cref="KeyBinding"/>.
        /// </summary>
        [Description("Collection of keyboard bindings used when KeyboardNavigationMode is set to Custom")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public InputBindingCollection CustomKeyboardNavigationBindings
        {
            get
            {
                return (InputBindingCollection)GetValue(CustomKeyboardNavigationBindingsProperty);
            }
            set
            {
                SetValue(CustomKeyboardNavigationBindingsProperty, value);
            }
        }

        /// <summary>
        /// Returns the child <see cref="Deck"/> controls of the chart ordered by their <see cref="GraphIndex"/>
        /// </summary>
        public IEnumerable<Deck> Decks
        {
            get
            {
                // This searches the visual tree on every call and sorts the result by GraphIndex,
                // so it is empty until the template has created the decks.
                return this.FindVisualChildren<Deck>().OrderBy(d => d.GraphIndex);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use blocks of memory that are contiguous to save subsampling data, 
        /// thus placing the memory in the large object heap, or create separate blocks as data is needed.
        /// </summary>
        public static bool UseLargeObjectHeap
        {
            get { return Subsampling.UseLargeObjectHeap; }
            set { Subsampling.UseLargeObjectHeap = value; }
        }

        /// <summary>
        /// Gets the color of the first color of the Line Colors
        /// </summary>
        /// <value>The first color.</value>
        public Color FirstColor
        {
            get
            {
                // With no line colours, this falls back to red.
                if (LineColors == null || !LineColors.Any())
                    return Colors.Red;
                return LineColors.FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets or sets the saved views that can be used when the chart is exported
        /// </summary>
        /// <value>The saved views.</value>
        public DisplayedRangeInfo[] SavedViews
        {
            get { return storedViews; }
            set { storedViews = value; }
        }

        /// <summary>
        /// Gets or sets the local position of the dragged object (usually a cursor).
        /// </summary>
        /// <value>The dragged object local position.</value>
        private double DraggedObjectLocalPosition
        {
            get
            {
                // The dragged object is the chart cursor, so setting this moves the cursor.
                return CursorLocalPosition;
            }
            set
            {
                CursorLocalPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the dragged object (usually a cursor).
        /// </summary>
        /// <value>The dragged object value.</value>
        private double DraggedObjectValue
        {
            get
            {
                return CursorValue;
            }
            set
            {
                CursorValue = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this chart is disposed.
        /// </summary>
        /// <value>
        /// <c>true</c> if disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// Gets or sets the <see cref="MelmevoCommand"/> associated with the auto scale operation.
        /// </summary>
        /// <remarks>
        /// Use this property to attach an auto scale operation to an interface control, or to a key binding.
        /// </remarks>
        public MelmevoCommand AutoScaleCommand
        {
            get
            {
                return (MelmevoCommand)GetValue(AutoScaleCommandProperty);
            }
            set
            {
                SetValue(AutoScaleCommandProperty, value);
            }
        }

        /// <summary>
        /// Determines whether the auto scale command can be executed.
        /// </summary>
        /// <param name="parameter">An optional parameter.</param>
        /// <returns>True if the command is executable, otherwise false</returns>
        private bool CanAutoScale(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Auto scales the y axis for the current X zoom level. If there is no valid y range for the current X zoom level, 
        /// The y axis is scaled for the whole data set.
        /// </summary>
        /// <param name="parameter"></param>
        internal void OnAutoScale(object parameter)
        {
            // The parameter must be a boxed int graph index; any other type throws here. Only
            // series whose GraphIndex matches take part, so a graph with no series leaves range
            // null and nothing is rescaled.
            int index = (int)parameter;
            var selected = DataSeriesCollection.Where(c => c.GraphIndex == index).ToList();
            Range<double>? range = null;
            Range<double>? fullrange = null;

            // The first matching series seeds both ranges and later series are merged in. range
            // and fullrange are always assigned together, so fullrange is non-null whenever range
            // is.
            selected.ForEach(c =>
            {
                if(range == null)
                {
                    range = c.GetMinMaxYInCurrentXZoomLevel();
                    fullrange = c.GetMinMaxY();
                }
                else
                {
                    range = range.Value.Merge(c.GetMinMaxYInCurrentXZoomLevel());
                    fullrange = fullrange.Value.Merge(c.GetMinMaxY());
                }
            });

            if(range != null)
            {
                // Pads the current-view range by a tenth of its width on each side so the lines do
                // not touch the edges. Example: range 0..100 gives 110 at the top and -10 at the
                // bottom.
                double max = range.Value.Max + range.Value.Width / 10.0;
                double min = range.Value.Min - range.Value.Width / 10.0;

                //If the data for the current x range doesn't go below zero, then just scale it for the current values
                if(min < 0)
                {
                    // The padded minimum is dropped below zero only when the whole data set goes
                    // below zero. If the full data never goes negative, the unpadded minimum is
                    // used instead. Example: view range 5..105 pads to -5..115, and with a full
                    // minimum of 0 this becomes 5..115.
                    if(fullrange.Value.Min >= 0)
                    {
                        min = range.Value.Min;
                    }
                }
                // Every selected series gets the same range, so lines stacked on one graph share a
                // vertical scale.
                selected.ForEach(c =>
                {
                    c.SetAutoScaleY(new Range<double>(min, max));
                });
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> to fire when the selected range on the chart is changed.
        /// </summary>
        /// <remarks>
        /// Use this property to attach to the range changed event.
        /// </remarks>
        public ICommand RangeSelectedComamnd
        {
            get
            {
                return (ICommand)GetValue(RangeSelectedComamndProperty);
            }
            set
            {
                SetValue(RangeSelectedComamndProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> to fire when a vertical threshold line has been dragged.
        /// </summary>
        public ICommand VerticalThresholdLineDraggedCommand
        {
            get
            {
                return (ICommand)GetValue(VerticalThresholdLineDraggedCommandProperty);
            }
            set
            {
                SetValue(VerticalThresholdLineDraggedCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> to fire when a cursor drag starts.
        /// </summary>
        public ICommand CursorDragStartedCommand
        {
            get
            {
                return (ICommand)GetValue(CursorDragStartedCommandProperty);
            }
            set
            {
                SetValue(CursorDragStartedCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> to fire when a cursor drag is completed.
        /// </summary>
        public ICommand CursorDragFinishedCommand
        {
            get
            {
                return (ICommand)GetValue(CursorDragFinishedCommandProperty);
            }
            set
            {
                SetValue(CursorDragFinishedCommandProperty, value);
            }
        }

        #region Zooming Styles

        #region Zoom Canexecute

        // Zoom in3/out3 Executed
        private void CommandZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ZoomArgs args = e.Parameter as ZoomArgs;
            if (args == null)
                return;
            
            e.CanExecute = CanZoom(e.OriginalSource, args.Direction, args.Orientation);
        }

        // Zoom horizontal In
        private void CommandZoomInHorizontal_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // After a full horizontal zoom-in, further zooming in is disabled until any horizontal
            // zoom clears the flag.
            e.CanExecute = !zoomedInFullHorizontal && CanZoom(e.OriginalSource, ZoomDirection.ZoomIn, ZoomOrientation.Horizontal);
        }

        // Zoom horizontal Out
        private void CommandZoomOutHorizontal_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomOut, ZoomOrientation.Horizontal);
        }

        // Zoom vertical In
        private void CommandZoomInVertical_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomIn, ZoomOrientation.Vertical);
        }

        // Zoom vertical Out
        private void CommandZoomOutVertical_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomOut, ZoomOrientation.Vertical);
        }

        // Zoom OUT
        private void CommandZoomOut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomOut, ZoomOrientation.Both);
        }

        #endregion Zoom Canexecute

        #region Zoom Executed
        /// <summary>
        /// Commands the Key Bindings.
        /// </summary>
        private void CommandZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomArgs args = e.Parameter as ZoomArgs;
            if (args == null)
                return;
            
            Zoom(e.OriginalSource as FrameworkElement, args);
        }

        private void CommandZoomInHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The horizontal zoom point is read from the first deck, so with no decks nothing is
            // done.
            if (Decks.Any() == false)
                return;
            Point zoomPoint = GetHorizontalZoomPoint(); //When pressing a keyboard command, use the cursor as the horizontal zoom point, if appropriate
            // Any non-null command parameter selects the slow keyboard ratio, whatever its value.
            double ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomIn, ratio, zoomPoint));
        }

        private void CommandZoomOutHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Decks.Any() == false)
                return;
            Point zoomPoint = GetHorizontalZoomPoint();
            double ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomOut, ratio, zoomPoint));
        }

        private void CommandZoomInVertical_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Point zoomPoint = GetVerticalZoomPoint();
            double ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomIn, ratio, zoomPoint));
        }

        private void CommandZoomOutVertical_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Point zoomPoint = GetVerticalZoomPoint();
            double ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomOut, ratio, zoomPoint));
        }

        private void CommandZoomInFullHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Point zoomPoint = GetHorizontalZoomPoint();
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomIn, double.MaxValue, zoomPoint));
            zoomedInFullHorizontal = true;
        }

        private void CommandZoomOutFullHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomOut, double.MaxValue, nullPoint));
        }

        private void CommandZoomInFullVertical_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Point zoomPoint = GetVerticalZoomPoint();
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomIn, double.MaxValue, zoomPoint));
        }

        private void CommandZoomOutFullVertical_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomOut, double.MaxValue, nullPoint));
        }

        private void CommandZoomOutFull_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Both, ZoomDirection.ZoomOut, double.MaxValue, nullPoint));
        }

        #endregion Zoom Executed

        #region Zoom helpers

        /// <summary>
        /// This method is called when the keys are used to do horizontal and/or vertical zooming
        /// </summary>
        private bool CanZoom(object source, ZoomDirection zoomDirection, ZoomOrientation zoomOrientation)
        {
            bool canExecute = false;

            Axis axis = source as Axis;
            Graph graph = source as Graph;

            if (axis != null)
            {
                // Zooming out is allowed only if the axis is not fully zoomed out, and a locked
                // axis never zooms in either direction.
                canExecute = (zoomDirection == ZoomDirection.ZoomIn || !axis.IsZoomedOut) && !axis.Locked;
            }
            else if ((graph != null) && (graph.ActiveAxisX != null ) && (graph.ActiveAxisY != null))
            {
                if (zoomOrientation == ZoomOrientation.Horizontal)
                {
                    canExecute = (zoomDirection == ZoomDirection.ZoomIn || !graph.ActiveAxisX.IsZoomedOut) && !graph.ActiveAxisX.Locked;
                }
                else if (zoomOrientation == ZoomOrientation.Vertical)
                {
                    canExecute = (zoomDirection == ZoomDirection.ZoomIn || !graph.ActiveAxisY.IsZoomedOut) && !graph.ActiveAxisY.Locked;
                }
                else
                {
                    // For both orientations, the zoom is allowed if either the X or the Y axis can
                    // zoom.
                    canExecute = (zoomDirection == ZoomDirection.ZoomIn || !graph.ActiveAxisX.IsZoomedOut) && !graph.ActiveAxisX.Locked ||
                                        (zoomDirection == ZoomDirection.ZoomIn || !graph.ActiveAxisY.IsZoomedOut) && !graph.ActiveAxisY.Locked;
                }
            }
            else if (zoomDirection == ZoomDirection.ZoomIn)
            {
                // When the source is not an axis or a graph, the check uses all axes. Zooming in
                // needs one unlocked axis, and zooming out needs one axis that is not fully zoomed
                // out. Lock is not checked for zoom out.
                canExecute = axes.Any(a => !a.Locked);
            }
            else if (zoomDirection == ZoomDirection.ZoomOut)
            {
                canExecute = axes.Any(a => !a.IsZoomedOut);
            }
            return canExecute;
        }

        /// <summary>
        /// Do the zoom.
        /// </summary>
        private void Zoom(FrameworkElement source, ZoomArgs args)
        {
            // Any horizontal zoom, including the full zoom-in itself, clears the flag.
            // CommandZoomInFullHorizontal_Executed sets it again after calling this method, so the
            // order of those two steps matters.
            if (args.Orientation == ZoomOrientation.Horizontal || args.Orientation == ZoomOrientation.Both)
                zoomedInFullHorizontal = false;

            Axis axis = source as Axis;
            Graph graph = source as Graph;

            // A zoom that starts on an axis control affects only that axis, and it returns before
            // line updates are suspended, so there is no suspend left without a matching resume.
            if (axis != null)
            {
                ZoomAxis(null, axis, args);
                return;
            }
            else if (graph != null)
            {
                // Line redraws are suspended while one or more axes change, and resumed once at
                // the end. This prevents a redraw after each axis.
                graph.SuspendLineUpdates();
            }
            else
            {
                // With no graph or axis as the source, every deck's graph is suspended, because
                // every axis may be zoomed.
                foreach (Graph g in Decks.Select(d => d.Graph)) { g.SuspendLineUpdates();}
            }

            switch (args.Orientation)
            {
                case ZoomOrientation.Horizontal:
                    if (graph != null)
                    { ZoomAxis(graph, graph.ActiveAxisX, args); }
                    else{ ZoomAxis(graph, axes.FirstOrDefault(a => a.Orientation == Orientation.Horizontal), args); }
                    break;
                case ZoomOrientation.Vertical:
                    if (graph != null)
                    { ZoomAxis(graph, graph.ActiveAxisY, args); }
                    else{ foreach (Axis yaxis in axes.Where(a => a.Orientation == Orientation.Vertical)){ ZoomAxis(graph, yaxis, args);}  }
                    break;
                case ZoomOrientation.Both:
                default:
                    if (graph != null)
                    {
                        ZoomAxis(graph, graph.ActiveAxisX, args);
                        ZoomAxis(graph, graph.ActiveAxisY, args);
                    }
                    else
                    {
                        // The auto-scale is cleared only when the source is the Chart itself, so a
                        // full zoom-out is not overridden by earlier auto-scaled Y ranges.
                        Chart c = source as Chart;
                        if (c != null && c.DataSeriesCollection != null)
                        {
                            c.DataSeriesCollection.ForEach(nc =>
                            {
                                if(nc != null)
                                {
                                    nc.ClearAutoScale();
                                }
                            });
                        }
                        ZoomAxis(graph, axes.FirstOrDefault(a => a.Orientation == Orientation.Horizontal), args);
                        foreach (Axis yaxis in axes.Where(a => a.Orientation == Orientation.Vertical))
                        {
                            ZoomAxis(graph, yaxis, args);
                        }
                    }
                    break;
            }

            if (graph != null)
            {
                graph.ResumeLineUpdates(false);
            }
            else
            {
                foreach (Graph g in Decks.Select(d => d.Graph)) { g.ResumeLineUpdates(false);}
            }
        }

        /// <summary>
        /// Zooms an axis
        /// </summary>
        private static void ZoomAxis(Graph graph, Axis axis, ZoomArgs args)
        {
            if (axis == null)
            {
                return;
            }

            // A full zoom-out with no zoom point, on an axis bound to a DataSeriesCollection,
            // restores the first series' DefaultRangeY on every series instead of zooming the
            // axis. This only happens when that default is not the default struct value.
            if (axis.DataContext is DataSeriesCollection && args.Ratio == double.MaxValue)
            {
                if (double.IsNaN(args.Location.X) && double.IsNaN(args.Location.Y) && args.Direction == ZoomDirection.ZoomOut)
                {
                    DataSeriesCollection dataSeriesCollection = (DataSeriesCollection)axis.DataContext;

                    if (dataSeriesCollection.Count > 0 && dataSeriesCollection[0].DefaultRangeY != default(Range<double>))
                    {

                        foreach (IDataSeries ds in dataSeriesCollection)
                        {
                            ds.DisplayedRangeY = dataSeriesCollection[0].DefaultRangeY;
                        }

                        // The axis Zoom and the cursor update below are skipped, because the
                        // displayed ranges were set directly.
                        return;
                    }
                }
            }

            // Zoom out is expressed as the reciprocal ratio. Example: a ratio of 2 zooms in by 2,
            // and zoom out passes 0.5. With double.MaxValue as the ratio, zoom out becomes a
            // factor near zero, which is a full zoom out.
            double zoomRatio = args.Direction == ZoomDirection.ZoomOut ? 1 / args.Ratio : args.Ratio;
            // A NaN X marks "no zoom point" (nullPoint), and the zoom then centres on the middle
            // of the displayed range. A zero lying outside the view or a hidden cursor also leads
            // here.
            if (double.IsNaN(args.Location.X))
                axis.Zoom(zoomRatio, axis.DisplayedRange.Center, false);
            else
                axis.Zoom(zoomRatio, args.Location);
            

            // When zooming from a graph, the cursor's screen position is recomputed, since the
            // value under each pixel has changed.
            if (graph != null)
            {
                graph.UpdateCursorPosition();
            }
        }

        /// <summary>
        /// Gets the horizontal zoom point.
        /// </summary>
        /// <returns></returns>
        private Point GetHorizontalZoomPoint()
        {
            var firstDeck = Decks.FirstOrDefault();

            if (firstDeck != null && firstDeck.Graph.ActiveAxisX != null)
            {
                if(SnapHorizontalZoomToCursor && firstDeck.IsCursorVisible)
                {
                    var axis = firstDeck.Graph.ActiveAxisX;
                    // The cursor value is capped to the axis's absolute range, so a cursor beyond
                    // the data still gives a zoom point at the data edge.
                    double cursorValue = axis.AbsoluteRange.Cap(firstDeck.CursorValue);
                    return axis.ValueToPhysicalPoint(cursorValue);
                }
            }
            return nullPoint;
        }

        /// <summary>
        /// Gets the vertical zoom point.
        /// </summary>
        /// <returns></returns>
        private Point GetVerticalZoomPoint()
        {
            var firstDeck = Decks.FirstOrDefault();

            if (firstDeck != null && firstDeck.Graph.ActiveAxisY != null)
            {
                if(SnapVerticalZoomToZero)
                {
                    // The view snaps to zero only when zero is already on screen. Otherwise the
                    // zoom centres on the view.
                    if (firstDeck.Graph.ActiveAxisY.DisplayedRange.Contains(0))
                        return firstDeck.Graph.ActiveAxisY.ValueToPhysicalPoint(0);
                }
            }
            return nullPoint;
        }
        #endregion Zoom helpers

        #endregion

    	/// <summary>
    	/// Gets the YAxis for all the graphs.
    	/// </summary>
    	public Axis GetYAxisControl()
    	{
            // This returns the first axis docked left or right, or null if there is none. All
            // graphs share it.
            return axes.FirstOrDefault(c => c.Dock == Dock.Left || c.Dock == Dock.Right);
    	}

    	/// <summary>
    	/// Gets the XAxis for all the graphs.
    	/// </summary>
    	public Axis GetXAxisControl()
    	{
            return axes.FirstOrDefault(c => c.Dock == Dock.Top || c.Dock == Dock.Bottom);
    	}

        #region Navigation Styles

        #region CanExecutes
        // move cursor left through data
        private void CommandMoveLeft_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
                return;

            double minXValue = GetMinX(graph);
            double maxXValue = GetMaxX(graph);
            Range<double> range = new Range<double>(minXValue, maxXValue);
            // The cursor is capped to the data range first, so a cursor outside the data counts as
            // sitting at an edge. Moving is still allowed when the graph reports that it must
            // scroll left.
            double cursorValue = range.Cap(graph.CursorValue);
            e.CanExecute = cursorValue > minXValue || (graph.NeededScrollDirection() == ScrollDirection.Left);
        }

        // move cursor right through data
        private void CommandMoveRight_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
                return;

            double minXValue = GetMinX(graph);
            double maxXValue = GetMaxX(graph);
            Range<double> range = new Range<double>(minXValue, maxXValue);
            double cursorValue = range.Cap(graph.CursorValue);
            e.CanExecute = cursorValue < maxXValue || (graph.NeededScrollDirection() == ScrollDirection.Right);
        }

        // Moves the cursor to the start of the current scroll range
        private void CommandMoveToViewStart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
                return;
            // If there is no graph, CanExecute keeps its default of false.
            e.CanExecute = graph.CursorLocalPosition != 0;
            
        }

        // Moves the cursor to the end of the current scroll range
        private void CommandMoveToViewEnd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
                return;

            e.CanExecute = graph.CursorValue != graph.ActualWidth - 1;
        }

        // Moves the cursor to the start of the current scroll range
        private void CommandMoveToViewStartOrSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
                return;

            e.CanExecute = (graph.CursorLocalPosition != 0) || (graph.NeededScrollDirection() == ScrollDirection.Left);
        }

        // Moves the cursor to the end of the current scroll range
        private void CommandMoveToViewEndOrSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
                return;

            e.CanExecute = (graph.CursorLocalPosition != graph.ActualWidth - 1) || (graph.NeededScrollDirection() == ScrollDirection.Right);
        }

        // Moves the cursor to the center of the current scroll range
        private void CommandMoveToViewCenter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
                return;
            // As in the handlers above, a missing graph leaves CanExecute false. The centre pixel
            // is floor((width-1)/2). Example: a width of 400 gives 199.
            e.CanExecute = graph.CursorLocalPosition != Math.Floor((graph.ActualWidth - 1) / 2);
        }
        #endregion

        #region Executed
        private void CommandMovePixelLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The "being changed" event fires before the move and the "changed" event fires after
            // it, on both paths.
            if (CursorBeingChangedByLeftRightArrow != null)
                CursorBeingChangedByLeftRightArrow(this, null);

            Graph graph = GetGraph(e);
            double minXValue = GetMinX(graph);
            double maxXValue = GetMaxX(graph);

            Range<double> range = new Range<double>(minXValue, maxXValue);

            // A cursor outside the data jumps to the minimum X instead of stepping, and the scroll
            // then brings it into view.
            if (range.Contains(graph.CursorValue) == false)
            {
                graph.CursorValue = minXValue;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                    CursorChangedByLeftRightArrow(this, null);
                return;
            }
            else
            {
                graph.CursorLocalPosition--;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                // The "select" parameter keeps the selected range, so the selection can grow while
                // stepping. Any other parameter clears it.
                if (e.Parameter as string != "select")
                {
                    graph.SelectedRange = Range<double>.Empty;
                }
                if (CursorChangedByLeftRightArrow != null)
                    CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMovePixelRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
                CursorBeingChangedByLeftRightArrow(this, null);

            Graph graph = GetGraph(e);
            double minXValue = GetMinX(graph);
            double maxXValue = GetMaxX(graph);

            Range<double> range = new Range<double>(minXValue, maxXValue);

            // The value one pixel to the right is tested before the move, so the cursor never
            // steps past the maximum X. At the edge it is pinned to maxXValue without scrolling,
            // and the selection is left as it is.
            double newVal = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(graph.CursorLocalPosition + 1);
            if (range.Contains(newVal) == false)
            {
                graph.CursorValue = maxXValue;
                if (CursorChangedByLeftRightArrow != null)
                    CursorChangedByLeftRightArrow(this, null);
                return;
            }
            else
            {
                graph.CursorLocalPosition++;
                ScrollGraphForCursor(graph, ScrollDirection.Right);
                if (e.Parameter as string != "select")
                {
                    graph.SelectedRange = Range<double>.Empty;
                }
                if (CursorChangedByLeftRightArrow != null)
                    CursorChangedByLeftRightArrow(this, null);
            }
        }

        #endregion

        #endregion Navigation Styles
    }

    #endregion Chart Control
}
