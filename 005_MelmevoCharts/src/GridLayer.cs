/*
 * Renders the grid behind a chart plot, plus min/max lines for the active data series and
 * threshold lines, all into one DrawingVisual that is this element's only visual child. FollowAxis
 * copies an Axis' scale, tick spacing, direction and ranges into an X or Y AxisInfo. Those
 * objects, the pen and visibility properties and the two threshold lists all trigger Render.
 * Render waits until the element is initialized and no SuspendRendering is outstanding, then draws
 * on the dispatcher thread, converting axis values to positions via AxisInfo and then to
 * half-pixel element coordinates.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities.Win;

namespace Melmevo.Charts
{
    /// <summary>
    /// Draws through its own DrawingVisual rather than OnRender; the visual overrides at the end
    /// expose that visual to WPF.
    /// </summary>
    internal class GridLayer : FrameworkElement
    {
        /// <summary>
        /// Minor grid default: ControlDark at alpha 40, 1 unit thick; one frozen instance is the
        /// default of two properties.
        /// </summary>
        private static readonly Pen defaultMinorGridPen = new Pen(new SolidColorBrush(Color.FromArgb(40, SystemColors.ControlDarkColor.R, SystemColors.ControlDarkColor.G, SystemColors.ControlDarkColor.B)), 1);
        /// <summary>
        /// Major grid default: the darker ControlDarkDark at alpha 64, so major lines read heavier
        /// than minor ones.
        /// </summary>
        private static readonly Pen defaultMajorGridPen = new Pen(new SolidColorBrush(Color.FromArgb(64, SystemColors.ControlDarkDarkColor.R, SystemColors.ControlDarkDarkColor.G, SystemColors.ControlDarkDarkColor.B)), 1);

        /// <summary>
        /// Only stored: nothing in this class reads it, and setting it triggers no redraw.
        /// </summary>
        public static readonly DependencyProperty DataSeriesInfosProperty = DependencyProperty.Register("DataSeriesInfos", typeof(ObservableRangeCollection<DataSeriesInfo>), typeof(GridLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// The change callback performs no drawing; RenderOnUIThread reads the active series at
        /// every redraw.
        /// </summary>
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register("ActiveDataSeriesInfo", typeof(DataSeriesInfo), typeof(GridLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnActiveDataSeriesInfoChanged));
        /// <summary>
        /// OnRenderPropertyChanged redraws gridVisual; AffectsRender by itself would only
        /// invalidate this element's own OnRender output.
        /// </summary>
        public static readonly DependencyProperty IsVerticalGridVisibleProperty = DependencyProperty.Register("IsVerticalGridVisible", typeof(bool), typeof(GridLayer), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnRenderPropertyChanged));
        /// <summary>
        /// Grid pens are handed to DrawLine as they are; this class neither clones nor freezes a
        /// pen assigned here.
        /// </summary>
        public static readonly DependencyProperty MinorVerticalGridPenProperty = DependencyProperty.Register("MinorVerticalGridPen", typeof(Pen), typeof(GridLayer), new FrameworkPropertyMetadata(defaultMinorGridPen, FrameworkPropertyMetadataOptions.AffectsRender, OnRenderPropertyChanged));
        public static readonly DependencyProperty MajorVerticalGridPenProperty = DependencyProperty.Register("MajorVerticalGridPen", typeof(Pen), typeof(GridLayer), new FrameworkPropertyMetadata(defaultMajorGridPen, FrameworkPropertyMetadataOptions.AffectsRender, OnRenderPropertyChanged));
        public static readonly DependencyProperty IsHorizontalGridVisibleProperty = DependencyProperty.Register("IsHorizontalGridVisible", typeof(bool), typeof(GridLayer), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnRenderPropertyChanged));
        public static readonly DependencyProperty MinorHorizontalGridPenProperty = DependencyProperty.Register("MinorHorizontalGridPen", typeof(Pen), typeof(GridLayer), new FrameworkPropertyMetadata(defaultMinorGridPen, FrameworkPropertyMetadataOptions.AffectsRender, OnRenderPropertyChanged));
        public static readonly DependencyProperty MajorHorizontalGridPenProperty = DependencyProperty.Register("MajorHorizontalGridPen", typeof(Pen), typeof(GridLayer), new FrameworkPropertyMetadata(defaultMajorGridPen, FrameworkPropertyMetadataOptions.AffectsRender, OnRenderPropertyChanged));
        /// <summary>
        /// Null by default, which disables the min/max lines; Render only draws with a recolored
        /// clone of it.
        /// </summary>
        public static readonly DependencyProperty MinMaxPenProperty = DependencyProperty.Register("MinMaxPen", typeof(Pen), typeof(GridLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnRenderPropertyChanged));
        /// <summary>
        /// Options None: redraws come from the ListChanged subscription set up in
        /// OnThresholdLinesPropertyChanged, not from swapping the list itself.
        /// </summary>
        public static readonly DependencyProperty ThresholdLinesProperty = DependencyProperty.Register("ThresholdLines", typeof(BindingList<ThresholdLine>), typeof(GridLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnThresholdLinesPropertyChanged));
        /// <summary>
        /// Lines drawn across the X axis at X values; subscription handling matches ThresholdLines.
        /// </summary>
        public static readonly DependencyProperty VerticalThresholdLinesProperty = DependencyProperty.Register("VerticalThresholdLines", typeof(BindingList<ThresholdLine>), typeof(GridLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVerticalThresholdLinesPropertyChanged));

        private readonly VisualCollection visuals;
        /// <summary>
        /// Each Render reopens this visual, which throws away its earlier content, so every pass
        /// redraws all parts.
        /// </summary>
        private readonly DrawingVisual gridVisual;
        /// <summary>
        /// Describes whichever axis GetAxisInfo maps to X: top- or bottom-docked axes.
        /// </summary>
        private readonly AxisInfo axisInfoX;
        /// <summary>
        /// Receives left- and right-docked axes.
        /// </summary>
        private readonly AxisInfo axisInfoY;
        /// <summary>
        /// Set by FollowAxisTicks for vertical axes; min/max lines appear only for an active series
        /// plotted against it.
        /// </summary>
        private Axis followedYAxis;
        /// <summary>
        /// Serializes access to suppressRenderCount from SuspendRendering, ResumeRendering and
        /// RenderingSuspended.
        /// </summary>
        private readonly SyncLock gridRenderingLock = new SyncLock("SuspendGridRenderingLock", 5000);
        /// <summary>
        /// Number of outstanding SuspendRendering calls; zero means drawing is allowed.
        /// </summary>
        private int suppressRenderCount;
        /// <summary>
        /// Remembers a postponed redraw request; ResumeRendering performs it when the count returns
        /// to zero.
        /// </summary>
        private bool needRender;

        /// <summary>
        /// Frozen pens are immutable, so every GridLayer can share them as property defaults.
        /// </summary>
        static GridLayer()
        {
            defaultMinorGridPen.Freeze();
            defaultMajorGridPen.Freeze();
        }

        public GridLayer()
        {
            // Orientation is fixed per object; DrawGrid and LocalToPhysicalPoint branch on it.
            axisInfoX = new AxisInfo(this, Orientation.Horizontal);
            axisInfoY = new AxisInfo(this, Orientation.Vertical);

            // Both objects report changes into Render, so the batch of updates in FollowAxisTicks
            // is wrapped in a suspension.
            axisInfoX.PropertyChanged += OnAxisInfoChanged;
            axisInfoY.PropertyChanged += OnAxisInfoChanged;

            // Creating the collection with this element as owner makes gridVisual a child in the
            // visual tree.
            visuals = new VisualCollection(this);
            gridVisual = new DrawingVisual();
            visuals.Add(gridVisual);
        }

        #region Properties

        /// <summary>List of displayed data series</summary>
        [Description("List of displayed data series")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesInfo> DataSeriesInfos
        {
            // DebuggerStepThrough lets the debugger step over these plain accessors.
            [DebuggerStepThrough]
            get { return (ObservableRangeCollection<DataSeriesInfo>)GetValue(DataSeriesInfosProperty); }
            [DebuggerStepThrough]
            set { SetValue(DataSeriesInfosProperty, value); }
        }

        /// <summary>Active data series</summary>
        [Description("Active data series")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            [DebuggerStepThrough]
            get { return (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty); }
            [DebuggerStepThrough]
            set { SetValue(ActiveDataSeriesInfoProperty, value); }
        }

        private static void OnActiveDataSeriesInfoChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Only tests the owner type; the new value takes effect at the next Render.
            if (!(dependencyObject is GridLayer))
            {
                return;
            }

            DataSeriesInfo newDataSeriesInfo = e.NewValue as DataSeriesInfo;
        }

        /// <summary>True if vertical grid lines (for X axis) should be drawn</summary>
        [Description("True if vertical grid lines (for X axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVerticalGridVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsVerticalGridVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsVerticalGridVisibleProperty, value); }
        }

        /// <summary>The pen of minor vertical grid lines (for X axis)</summary>
        [Description("The pen of minor vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorVerticalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MinorVerticalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinorVerticalGridPenProperty, value); }
        }

        /// <summary>The pen of major vertical grid lines (for X axis)</summary>
        [Description("The pen of major vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorVerticalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MajorVerticalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MajorVerticalGridPenProperty, value); }
        }

        /// <summary>True if horizontal grid lines (for Y axis) should be drawn</summary>
        [Description("True if horizontal grid lines (for Y axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsHorizontalGridVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsHorizontalGridVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsHorizontalGridVisibleProperty, value); }
        }

        /// <summary>The pen of minor horizontal grid lines (for Y axis)</summary>
        [Description("The pen of minor horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorHorizontalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MinorHorizontalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinorHorizontalGridPenProperty, value); }
        }

        /// <summary>The pen of major horizontal grid lines (for Y axis)</summary>
        [Description("The pen of major horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorHorizontalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MajorHorizontalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MajorHorizontalGridPenProperty, value); }
        }

        /// <summary>Pen used for drawing minimum/maximum lines</summary>
        [Description("Pen used for drawing minimum/maximum lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MinMaxPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinMaxPenProperty, value); }
        }

        /// <summary>List of definitions of horizontal threshold lines</summary>
        [Description("List of definitions of horizontal threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> ThresholdLines
        {
            get { return (BindingList<ThresholdLine>)GetValue(ThresholdLinesProperty); }
            set { SetValue(ThresholdLinesProperty, value); }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "MS sample info: Dispose() calls for created objects are not being made because ownership of the objects is transferred to another object")]
        private static void OnThresholdLinesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the previous list and hooks the new one through WeakEventManager, so the
            // list does not keep this element alive through the subscription, and later list
            // changes redraw the layer.
            if (!(dependencyObject is GridLayer gridLayer))
            {
                return;
            }
            // The type patterns skip null, so assigning null only unsubscribes and assigning the
            // first list only subscribes.
            if (e.OldValue is BindingList<ThresholdLine> oldThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.RemoveHandler(oldThresholdLines, "ListChanged", gridLayer.OnThresholdLinesListChanged);
            }
            if (e.NewValue is BindingList<ThresholdLine> newThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.AddHandler(newThresholdLines, "ListChanged", gridLayer.OnThresholdLinesListChanged);
            }
        }

        private void OnThresholdLinesListChanged(object sender, ListChangedEventArgs args)
        {
            // Every ListChanged event, whatever its kind, leads to a full redraw.
            Render();
        }

        /// <summary>List of definitions of vertical threshold lines</summary>
        [Description("List of definitions of vertical threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> VerticalThresholdLines
        {
            get { return (BindingList<ThresholdLine>)GetValue(VerticalThresholdLinesProperty); }
            set { SetValue(VerticalThresholdLinesProperty, value); }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "MS sample info: Dispose() calls for created objects are not being made because ownership of the objects is transferred to another object")]
        private static void OnVerticalThresholdLinesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is GridLayer gridLayer))
            {
                return;
            }
            // Same subscription move for the vertical list, with its own handler.
            if (e.OldValue is BindingList<ThresholdLine> oldThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.RemoveHandler(oldThresholdLines, "ListChanged", gridLayer.OnVerticalThresholdLinesListChanged);
            }
            if (e.NewValue is BindingList<ThresholdLine> newThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.AddHandler(newThresholdLines, "ListChanged", gridLayer.OnVerticalThresholdLinesListChanged);
            }
        }

        private void OnVerticalThresholdLinesListChanged(object sender, ListChangedEventArgs args)
        {
            // Redraws after any change to the vertical threshold list.
            Render();
        }

        #endregion

        public AxisInfo GetAxisInfo(Axis axis)
        {
            // Chooses by Dock: Top, Bottom or a null axis give the X info, Left and Right give the
            // Y info; Orientation is not consulted.
            if (axis == null || axis.Dock == Dock.Bottom || axis.Dock == Dock.Top)
            {
                return axisInfoX;
            }

            return axisInfoY;
        }

        internal void FollowAxis(Axis axis)
        {
            if (axis == null)
            {
                return;
            }

            // Axes without an applied template are ignored, leaving the stored AxisInfo values as
            // they were.
            if (axis.Template != null)
            {
                FollowAxisTicks(axis);
            }
        }

        private void FollowAxisTicks(Axis axis)
        {
            if (axis == null)
            {
                return;
            }
            // followedYAxis is picked by Orientation, while the AxisInfo target below is picked by
            // Dock.
            if (axis.Orientation == Orientation.Vertical)
            {
                followedYAxis = axis;
            }
            AxisInfo axisInfo = GetAxisInfo(axis);
            // While suspended, Render calls caused by the assignments below only set needRender,
            // so ResumeRendering redraws at most once for the batch.
            SuspendRendering();

            axisInfo.PixelValue = axis.PixelValue;
            // Tick levels shift down one step: the axis' Major ticks give the minor grid and its
            // Milestone ticks the major grid.
            axisInfo.MinorGridValue = axis.GetTickValue(TickSize.Major);
            axisInfo.MajorGridValue = axis.GetTickValue(TickSize.Milestone);
            axisInfo.IsRightToLeft = axis.IsRightToLeft;
            axisInfo.DisplayedRange = axis.DisplayedRange;
            // Intersection of displayed and absolute ranges: displayed -20..50 with absolute
            // 0..100 gives 0..50. Ranges that do not overlap yield Min above Max, and then no
            // threshold value passes the range check.
            double min = System.Math.Max(axis.DisplayedRange.Min, axis.AbsoluteRange.Min);
            double max = System.Math.Min(axis.DisplayedRange.Max, axis.AbsoluteRange.Max);
            axisInfo.ActualRange = new Range<double>(min, max);

            ResumeRendering();
        }

        /// <summary>
        /// x is the distance along axisInfo, y the distance across it. The along-axis coordinate is
        /// floored and shifted by 0.5 so 1-unit lines land on pixel centres and stay sharp; the
        /// cross coordinate is used as given.
        /// </summary>
        private Point LocalToPhysicalPoint(double x, double y, AxisInfo axisInfo)
        {
            double physicalX;
            double physicalY;
            // The cross axis only decides which edge y is measured from.
            AxisInfo crossAxisInfo = axisInfo == axisInfoX ? axisInfoY : axisInfoX;
            if (axisInfo.Orientation == Orientation.Horizontal)
            {
                // Right-to-left X: ActualWidth 400 and x 12.6 give 400 - 1 - 12.6 = 386.4, snapped
                // to 386.5.
                physicalX = axisInfo.IsRightToLeft ? ActualWidth - 1 - x : x;
                physicalX = System.Math.Floor(physicalX) + 0.5;
                // Normally y counts up from the bottom edge; a right-to-left Y axis counts it from
                // the top.
                physicalY = crossAxisInfo.IsRightToLeft ? y : ActualHeight - y;
            }
            else
            {
                // A right-to-left X axis measures the cross distance from the right edge.
                physicalX = crossAxisInfo.IsRightToLeft ? ActualWidth - y : y;
                // A normal Y axis counts from the bottom: ActualHeight 300 and x 0 give 299,
                // snapped to 299.5, the bottom pixel row.
                physicalY = axisInfo.IsRightToLeft ? x : ActualHeight - 1 - x;
                physicalY = System.Math.Floor(physicalY) + 0.5;
            }

            return new Point(physicalX, physicalY);
        }

        /// <summary>
        /// Shared by all pen and visibility properties.
        /// </summary>
        private static void OnRenderPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            (dependencyObject as GridLayer)?.Render();
        }

        /// <summary>
        /// Any AxisInfo notification triggers a redraw unless rendering is suspended.
        /// </summary>
        private void OnAxisInfoChanged(object sender, System.EventArgs e)
        {
            Render();
        }

        public void Render()
        {
            // Requests before initialization or during suspension only set needRender.
            if (!IsInitialized || RenderingSuspended)
            {
                needRender = true;
                return;
            }

            // Cleared whenever the layer is initialized and not suspended, whether the drawing
            // happens now or is queued.
            needRender = false;
            // gridVisual belongs to the dispatcher thread; from another thread the work is posted
            // with BeginInvoke, and Render returns before it runs.
            if (Dispatcher.CheckAccess())
            {
                RenderOnUIThread();
            }
            else
            {
                Dispatcher.BeginInvoke(new System.Action(() => RenderOnUIThread()));
            }
        }


        private void RenderOnUIThread()
        {
            // ActiveDataSeriesInfo is read when the drawing runs, so a posted redraw uses the
            // value current at that moment.
            Render(ActiveDataSeriesInfo);
        }

        private void Render(DataSeriesInfo activeSeriesInfo)
        {
            // RenderOpen replaces the previous drawing, and the result becomes the visual's
            // content when the context is disposed. Later items paint over earlier ones: grid,
            // then min/max, then horizontal and vertical threshold lines.
            using (DrawingContext drawingContext = gridVisual.RenderOpen())
            {
                DrawGrid(drawingContext, axisInfoX);
                DrawGrid(drawingContext, axisInfoY);
                if (activeSeriesInfo != null)
                {
                    // Draw the minimum and maximum lines for the active series.
                    Range<double> yExtent = activeSeriesInfo.MinMaxY;                    
                    // Drawn only when the series asks for them, a MinMaxPen exists and the series
                    // uses the Y axis this layer follows.
                    if (activeSeriesInfo.MinMaxVisibleWhenActive && MinMaxPen != null && activeSeriesInfo.Axes.Cast<Axis>().Contains(followedYAxis))
                    {
                        // Cloning lets the brush be replaced even if MinMaxPen is frozen, and
                        // leaves the property's pen unchanged.
                        var pen = MinMaxPen.Clone();
                        pen.Brush = new SolidColorBrush(activeSeriesInfo.Color);
                        pen.Brush.Freeze();
                        if (pen.DashStyle != null)
                        {
                            // Offset example: DisplayedRange.Min 130 and PixelValue 2 give 65
                            // pixels; with dashes {3, 3} the cycle is 6, 65 % 6 = 5, so the offset
                            // is 5.5.
                            double dashCycleLength = pen.DashStyle.Dashes.Sum();
                            // Make sure the dashes are synced between x axis axis (horizontal)
                            // values and the minimum/maximum lines.
                            pen.DashStyle.Offset = System.Math.Round(axisInfoX.DisplayedRange.Min / axisInfoX.PixelValue) % dashCycleLength + 0.5;
                        }
                        // Frozen before use, so DrawLine receives an immutable pen.
                        pen.Freeze();
                        // Each bound is tested against the Y ActualRange separately, so one of the
                        // two lines may be drawn alone.
                        DrawThresholdLine(drawingContext, pen, yExtent.Min, axisInfoY);
                        DrawThresholdLine(drawingContext, pen, yExtent.Max, axisInfoY);
                    }
                }

                // A null list is treated as empty.
                foreach (var thresholdLine in ThresholdLines ?? Enumerable.Empty<ThresholdLine>())
                {
                    // A new pen per line from its color and thickness; the ThresholdLine itself is
                    // never modified.
                    var pen = new Pen(new SolidColorBrush(thresholdLine.Color), thresholdLine.Thickness);
                    if (thresholdLine.DashStyle != null)
                    {
                        double dashCycleLength = thresholdLine.DashStyle.Dashes.Sum();
                        // Make sure the dashes are synced between x axis axis (horizontal)
                        // values and the threshold lines.
                        double offset = System.Math.Round(axisInfoX.DisplayedRange.Min / axisInfoX.PixelValue) % dashCycleLength + 0.5;
                        // Cloned so that setting Offset changes a private copy, not the DashStyle
                        // held by the definition.
                        pen.DashStyle = thresholdLine.DashStyle.Clone();
                        pen.DashStyle.Offset = offset;
                    }
                    pen.Freeze();
                    DrawThresholdLine(drawingContext, pen, thresholdLine.Value, axisInfoY);
                }

                // Returning inside the using block still disposes the drawing context, so
                // everything drawn above is kept.
                if (VerticalThresholdLines == null)
                {
                    return;
                }
                foreach (var thresholdLine in VerticalThresholdLines)
                {
                    // Vertical lines use the dash pattern as given, without the X-scroll offset.
                    var pen = new Pen(new SolidColorBrush(thresholdLine.Color), thresholdLine.Thickness);
                    if (thresholdLine.DashStyle != null)
                    {
                        pen.DashStyle = thresholdLine.DashStyle.Clone();
                    }
                    pen.Freeze();
                    // Mapped on the X axis info, so the line crosses the plot vertically at an X
                    // value.
                    DrawVerticalThresholdLine(drawingContext, pen, thresholdLine.Value, axisInfoX);
                }
            }
        }

        /// <summary>
        /// Draws a line at each multiple of MinorGridValue, from the first one at or above
        /// ActualRange.Min, across one visible span. Example: Min -7, minor 5, major 25, Length
        /// 200, PixelValue 0.25: startValue = ceil(-1.4) * 5 = -5, tolerance 2.5, lastValueToDraw =
        /// -5 + 50 + 2.5 = 47.5, giving -5, 0, 5, ..., 45, with 0 and 25 on the major pen.
        /// </summary>
        private void DrawGrid(DrawingContext drawingContext, AxisInfo axisInfo)
        {
            // The values are in values, not local pixels, nor physical pixels.
            if (axisInfo.MinorGridValue == 0 && axisInfo.MajorGridValue == 0) { return; }

            Pen minorPen;
            Pen majorPen;

            // The Y axis produces horizontal lines, hence the horizontal flag and pens for
            // Vertical orientation.
            if (axisInfo.Orientation == Orientation.Vertical)
            {
                if (!IsHorizontalGridVisible)
                {
                    // Horizontal grid lines are hidden.
                    return;
                }

                minorPen = MinorHorizontalGridPen;
                majorPen = MajorHorizontalGridPen;
            }
            else
            {
                if (!IsVerticalGridVisible)
                {
                    // Vertical grid lines are hidden.
                    return;
                }

                minorPen = MinorVerticalGridPen;
                majorPen = MajorVerticalGridPen;
            }

            // Because sizeOfOne is 1, the tolerance is half a minor step and the loop advances one
            // minor step.
            const int sizeOfOne = 1;
            // If only MinorGridValue is zero, this is NaN and the loop body never runs.
            double startValue = System.Math.Ceiling(axisInfo.ActualRange.Min / axisInfo.MinorGridValue) * axisInfo.MinorGridValue;
            // Serves as the major-test tolerance and as slack on the upper bound so floating-point
            // error cannot drop the last line.
            double tolerance = 0.5 * sizeOfOne * axisInfo.MinorGridValue;
            // Length * PixelValue is the value span along the visible axis.
            double lastValueToDraw = startValue + axisInfo.Length * axisInfo.PixelValue + tolerance;
            // Initialized one step before the start so the first pass is not taken for a stall.
            double lastTickDrawn = startValue - axisInfo.MinorGridValue;
            for (double value = startValue; value <= lastValueToDraw; value += (sizeOfOne * axisInfo.MinorGridValue))
            {
                // When the step is too small to change value in floating point, value repeats;
                // this break prevents an endless loop.
                if (value == lastTickDrawn) { break; }
                Pen pen;
                // Nearest multiple of MajorGridValue within the tolerance: 49.98 with major 25
                // rounds to 50 and is major. With MajorGridValue 0 the comparison involves NaN and
                // every line gets the minor pen.
                if (System.Math.Abs(value - System.Math.Round(value / axisInfo.MajorGridValue) * axisInfo.MajorGridValue) < tolerance)
                {
                    // This looks like a major grid value.
                    pen = majorPen;
                }
                else
                {
                    pen = minorPen;
                }

                double localPosition = axisInfo.ValueToLocalPosition(value);
                // A line whose position reaches the axis length ends the loop, even before
                // lastValueToDraw.
                if (localPosition >= axisInfo.Length)
                {
                    break;
                }

                // Grid lines span cross distance 0 to LengthAcross + 1.
                Point start = LocalToPhysicalPoint(localPosition, 0, axisInfo);
                Point end = LocalToPhysicalPoint(localPosition, axisInfo.LengthAcross + 1, axisInfo);
                drawingContext.DrawLine(pen, start, end);
                lastTickDrawn = value;
            }
        }

        /// <summary>
        /// Draws one line across the plot at a value on axisInfo; Render uses it with the Y info
        /// for min/max and horizontal threshold lines.
        /// </summary>
        private void DrawThresholdLine(DrawingContext drawingContext, Pen pen, double value, AxisInfo axisInfo)
        {
            if(pen == null)
            {
                return;
            }

            // Both bounds are inclusive, so a value equal to Min or Max is still drawn.
            if (value < axisInfo.ActualRange.Min || value > axisInfo.ActualRange.Max)
            {
                // Not in range.
                return;
            }

            double localPosition = axisInfo.ValueToLocalPosition(value);

            // Starts at -1, one unit before where grid lines start, and ends at LengthAcross + 1.
            Point start = LocalToPhysicalPoint(localPosition, -1, axisInfo);
            Point end = LocalToPhysicalPoint(localPosition, axisInfo.LengthAcross + 1, axisInfo);
            drawingContext.DrawLine(pen, start, end);
        }

        /// <summary>
        /// Same checks and span as DrawThresholdLine; Render calls it with the X info.
        /// </summary>
        private void DrawVerticalThresholdLine(DrawingContext drawingContext, Pen pen, double value, AxisInfo axisInfo)
        {
            if (pen == null)
            {
                return;
            }

            if (value < axisInfo.ActualRange.Min || value > axisInfo.ActualRange.Max)
            {
                // Not in range.
                return;
            }

            double localPosition = axisInfo.ValueToLocalPosition(value);
            Point start = LocalToPhysicalPoint(localPosition, -1, axisInfo);
            Point end = LocalToPhysicalPoint(localPosition, axisInfo.LengthAcross + 1, axisInfo);

            // Only need to draw the line
            drawingContext.DrawLine(pen, start, end);
        }

        #region Grid rendering suspension control

        /// <summary>
        /// Suspends rendering of the grid.
        /// </summary>
        public void SuspendRendering()
        {
            using (gridRenderingLock.Lock())
            {
                // Nested calls stack; drawing stays off until each one has been matched by
                // ResumeRendering.
                ++suppressRenderCount;
            }
        }

        /// <summary>
        /// Resumes rendering of the grid.
        /// </summary>
        public void ResumeRendering()
        {
            using (gridRenderingLock.Lock())
            {
                --suppressRenderCount;
                // An unmatched ResumeRendering is absorbed here, so the next SuspendRendering
                // still raises the count above zero.
                if (suppressRenderCount < 0)
                {
                    suppressRenderCount = 0;
                }

                // Only a request recorded while suspended is replayed; resuming with nothing
                // pending draws nothing.
                if (suppressRenderCount == 0 && needRender)
                {
                    // Render() sets needRender = false
                    // only if a UI refresh isn't pending.
                    Render();
                }
            }
        }

        private bool RenderingSuspended
        {
            get
            {
                // Read under the lock, as is every update of the counter.
                using (gridRenderingLock.Lock())
                {
                    return suppressRenderCount > 0;
                }
            }
        }

        #endregion

        #region Visual overrides

        /// <summary>
        /// One child: gridVisual.
        /// </summary>
        protected override int VisualChildrenCount
        {
            [DebuggerStepThrough]
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Indexes outside 0..Count-1 throw ArgumentOutOfRangeException.
            if (index < 0 || index >= visuals.Count)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            return visuals[index];
        }

        #endregion
    }
}
