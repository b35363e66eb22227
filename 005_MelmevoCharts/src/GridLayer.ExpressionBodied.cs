/*
 * Draws a chart's background grid, the active series' min/max lines and horizontal and vertical
 * threshold lines into a single DrawingVisual child. FollowAxis copies tick spacing, scale,
 * direction and ranges from an Axis into one of two AxisInfo objects, one for X and one for Y.
 * AxisInfo change events, dependency-property callbacks and threshold-list changes all lead to
 * Render. Render defers while the layer is uninitialized or a SuspendRendering/ResumeRendering
 * pair is open, recording the request in needRender; otherwise it redraws everything on the
 * dispatcher thread. Each drawing step maps axis values to local positions through AxisInfo, then
 * to pixel-centred element coordinates through LocalToPhysicalPoint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Melmevo.Utilities;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Core.Win;
using Point = System.Windows.Point;

namespace Melmevo.Charts
{
    /// <summary>
    /// Displays background grid and other visuals on top of which data plot is displayed.
    /// </summary>
    internal class GridLayer : FrameworkElement
    {
        /// <summary>
        /// Holds gridVisual as the element's one visual child, so VisualChildrenCount and
        /// GetVisualChild report one child; the collection is created with this layer as its
        /// parent.
        /// </summary>
        private readonly VisualCollection visuals;
        /// <summary>
        /// Target of every drawing: Render(DataSeriesInfo) reopens it with RenderOpen, which
        /// replaces the whole previous drawing, so each redraw must paint the grid and all lines
        /// again.
        /// </summary>
        private readonly DrawingVisual gridVisual;
        /// <summary>
        /// Scale, tick spacing, ranges and direction for axes docked at the top or bottom;
        /// GetAxisInfo also maps a null axis here.
        /// </summary>
        private readonly AxisInfo axisInfoX;
        /// <summary>
        /// Receives every axis that GetAxisInfo does not map to X, that is, left- and right-docked
        /// axes.
        /// </summary>
        private readonly AxisInfo axisInfoY;
        /// <summary>
        /// Last vertical-orientation axis passed to FollowAxisTicks; min/max lines are drawn only
        /// for an active series whose Axes include this axis.
        /// </summary>
        private Axis followedYAxis;

        /// <summary>
        /// Every read and write of suppressRenderCount goes through this lock, in SuspendRendering,
        /// ResumeRendering and RenderingSuspended.
        /// </summary>
        private readonly SyncLock gridRenderingLock = new SyncLock("SuspendGridRenderingLock", 5000);

        /// <summary>
        /// Nesting depth of SuspendRendering calls; drawing is suspended while it is above zero,
        /// and ResumeRendering never lets it drop below zero.
        /// </summary>
        private int suppressRenderCount;
        /// <summary>
        /// Set when Render is called while suspended or before initialization, so the last
        /// ResumeRendering knows to redraw; cleared just before a redraw is performed or queued.
        /// </summary>
        private bool needRender;

        /// <summary>
        /// Default minor grid pen: a 1-unit line in the system ControlDark color at alpha 40 of
        /// 255, frozen in the static constructor so one instance can be the default of both
        /// minor-pen properties on every layer.
        /// </summary>
        private static readonly Pen defaultMinorGridPen 
            = new Pen(new SolidColorBrush(Color.FromArgb(40, SystemColors.ControlDarkColor.R, SystemColors.ControlDarkColor.G, SystemColors.ControlDarkColor.B)), 1.0);

        /// <summary>
        /// Default major grid pen: ControlDarkDark at alpha 64, more opaque than the minor pen so
        /// major lines look heavier.
        /// </summary>
        private static readonly Pen defaultMajorGridPen 
            = new Pen(new SolidColorBrush(Color.FromArgb(64, SystemColors.ControlDarkDarkColor.R, SystemColors.ControlDarkDarkColor.G, SystemColors.ControlDarkDarkColor.B)), 1.0);

        /// <summary>
        /// Has no change callback and no flags; setting a new list does not redraw, and Render
        /// never reads this property.
        /// </summary>
        public static readonly DependencyProperty DataSeriesInfosProperty 
            = DependencyProperty.Register("DataSeriesInfos", typeof(ObservableRangeCollection<DataSeriesInfo>), typeof(GridLayer),
                                          new FrameworkPropertyMetadata
                                          {
                                              DefaultValue = null,
                                              Options = FrameworkPropertyMetadataOptions.None,
                                          });

        /// <summary>
        /// Render reads this value at each draw, through RenderOnUIThread, to decide whether
        /// min/max lines appear; the registered callback does not redraw by itself.
        /// </summary>
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty
            = DependencyProperty.Register("ActiveDataSeriesInfo", typeof(DataSeriesInfo), typeof(GridLayer),
                                          new FrameworkPropertyMetadata
                                          {
                                              DefaultValue = null,
                                              Options = FrameworkPropertyMetadataOptions.None,
                                              PropertyChangedCallback = OnActiveDataSeriesInfoChanged
                                          });

        /// <summary>
        /// AffectsRender alone would only invalidate this element's own OnRender output, while the
        /// drawing lives in gridVisual; OnRenderPropertyChanged calls Render so the grid is
        /// actually redrawn.
        /// </summary>
        public static readonly DependencyProperty IsVerticalGridVisibleProperty
            = DependencyProperty.Register("IsVerticalGridVisible", typeof(bool), typeof(GridLayer),
                                          new FrameworkPropertyMetadata
                                          {
                                              DefaultValue = true,
                                              Options = FrameworkPropertyMetadataOptions.AffectsRender,
                                              PropertyChangedCallback = OnRenderPropertyChanged
                                          });

        /// <summary>
        /// Pen for vertical grid lines that are not near a multiple of MajorGridValue; passed to
        /// DrawLine as is, without cloning or freezing.
        /// </summary>
        public static readonly DependencyProperty MinorVerticalGridPenProperty 
            = DependencyProperty.Register("MinorVerticalGridPen", typeof(Pen), typeof(GridLayer),
                                     new FrameworkPropertyMetadata
                                     {
                                         DefaultValue = defaultMinorGridPen,
                                         Options = FrameworkPropertyMetadataOptions.AffectsRender,
                                         PropertyChangedCallback = OnRenderPropertyChanged
                                     });

        /// <summary>
        /// Pen for vertical lines within half a minor step of a multiple of MajorGridValue.
        /// </summary>
        public static readonly DependencyProperty MajorVerticalGridPenProperty 
            = DependencyProperty.Register("MajorVerticalGridPen", typeof(Pen), typeof(GridLayer),
                                     new FrameworkPropertyMetadata
                                     {
                                        DefaultValue = defaultMajorGridPen,
                                        Options = FrameworkPropertyMetadataOptions.AffectsRender,
                                        PropertyChangedCallback = OnRenderPropertyChanged
                                     });

        /// <summary>
        /// When false, DrawGrid skips the Y axis entirely, so no horizontal grid lines of either
        /// weight are drawn.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalGridVisibleProperty
            = DependencyProperty.Register("IsHorizontalGridVisible", typeof(bool), typeof(GridLayer),
                                          new FrameworkPropertyMetadata
                                          {
                                              DefaultValue = true,
                                              Options = FrameworkPropertyMetadataOptions.AffectsRender,
                                              PropertyChangedCallback = OnRenderPropertyChanged
                                          });

        public static readonly DependencyProperty MinorHorizontalGridPenProperty 
            = DependencyProperty.Register("MinorHorizontalGridPen", typeof(Pen), typeof(GridLayer),
                                     new FrameworkPropertyMetadata
                                     {
                                         DefaultValue = defaultMinorGridPen,
                                         Options = FrameworkPropertyMetadataOptions.AffectsRender,
                                         PropertyChangedCallback = OnRenderPropertyChanged
                                     });

        /// <summary>
        /// Major pen for horizontal grid lines, chosen by the same nearest-multiple test used for
        /// vertical lines.
        /// </summary>
        public static readonly DependencyProperty MajorHorizontalGridPenProperty 
            = DependencyProperty.Register("MajorHorizontalGridPen", typeof(Pen), typeof(GridLayer),
                                     new FrameworkPropertyMetadata
                                     {
                                        DefaultValue = defaultMajorGridPen,
                                        Options = FrameworkPropertyMetadataOptions.AffectsRender,
                                        PropertyChangedCallback = OnRenderPropertyChanged
                                     });

        /// <summary>
        /// No default is given, so the value is null and min/max lines stay off until a pen is set;
        /// Render draws with a clone recolored to the active series' color, so this pen's own brush
        /// never shows.
        /// </summary>
        public static readonly DependencyProperty MinMaxPenProperty
            = DependencyProperty.Register("MinMaxPen", typeof(Pen), typeof(GridLayer),
                                     new FrameworkPropertyMetadata
                                     {
                                         Options = FrameworkPropertyMetadataOptions.AffectsRender,
                                         PropertyChangedCallback = OnRenderPropertyChanged
                                     });

        /// <summary>
        /// Options are None because list swaps are handled by OnThresholdLinesPropertyChanged,
        /// which moves the ListChanged subscription; swapping the list does not redraw on its own.
        /// </summary>
        public static readonly DependencyProperty ThresholdLinesProperty
            = DependencyProperty.Register("ThresholdLines", typeof(BindingList<ThresholdLine>), typeof(GridLayer),
                                          new FrameworkPropertyMetadata
                                              {
                                                  DefaultValue = null,
                                                  Options = FrameworkPropertyMetadataOptions.None,
                                                  PropertyChangedCallback = OnThresholdLinesPropertyChanged
                                              });

        /// <summary>
        /// Lines drawn across the X axis at fixed X values; subscription handling matches
        /// ThresholdLines.
        /// </summary>
        public static readonly DependencyProperty VerticalThresholdLinesProperty =
            DependencyProperty.Register("VerticalThresholdLines", typeof(BindingList<ThresholdLine>), typeof(GridLayer),
                                        new FrameworkPropertyMetadata
                                            {
                                                DefaultValue = null,
                                                Options = FrameworkPropertyMetadataOptions.None,
                                                PropertyChangedCallback = OnVerticalThresholdLinesPropertyChanged
                                            });

        /// <summary>
        /// Freezing also makes the defaults immutable, so no layer can alter a pen that every other
        /// layer shares.
        /// </summary>
        static GridLayer()
        {
            // Make the Pens readable to others.
            defaultMinorGridPen.Freeze();
            defaultMajorGridPen.Freeze();
        }

        public GridLayer()
        {
            // Each AxisInfo receives this layer and a fixed orientation; LocalToPhysicalPoint and
            // DrawGrid branch on that orientation.
            axisInfoX = new AxisInfo(this, Orientation.Horizontal);
            axisInfoY = new AxisInfo(this, Orientation.Vertical);
            // AxisInfo change notifications lead to Render, which is why FollowAxisTicks suspends
            // rendering while it assigns several properties.
            axisInfoX.PropertyChanged += OnAxisInfoChanged;
            axisInfoY.PropertyChanged += OnAxisInfoChanged;

            // Creating the collection with this element as owner parents gridVisual in the visual
            // tree; the two visual overrides at the end expose it to WPF.
            visuals = new VisualCollection(this);
            gridVisual = new DrawingVisual();
            this.visuals.Add(gridVisual);
        }

        [Category("Data")]
        [Description("List of displayed data series")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesInfo> DataSeriesInfos
        {
            get => (ObservableRangeCollection<DataSeriesInfo>)this.GetValue(DataSeriesInfosProperty);
            set => this.SetValue(DataSeriesInfosProperty, value);
        }

        [Category("Data")]
        [Description("Active data series")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get => (DataSeriesInfo)this.GetValue(ActiveDataSeriesInfoProperty);
            set => this.SetValue(ActiveDataSeriesInfoProperty, value);
        }

        private static void OnActiveDataSeriesInfoChanged(DependencyObject dependencyObject,
                                                          DependencyPropertyChangedEventArgs e)
        {
            // Only checks the owner type; the new value is picked up the next time Render runs.
            if (!(dependencyObject is GridLayer))
            {
                return;
            }
        }

        [Category("Common")]
        [Description("True if vertical grid lines (for X axis) should be drawn")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVerticalGridVisible
        {
            get => (bool)this.GetValue(IsVerticalGridVisibleProperty);
            set => this.SetValue(IsVerticalGridVisibleProperty, value);
        }

        [Category("Common")]
        [Description("The pen of minor vertical grid lines (for X axis)")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorVerticalGridPen
        {
            get => (Pen)GetValue(MinorVerticalGridPenProperty);
            set => SetValue(MinorVerticalGridPenProperty, value);
        }

        [Category("Common")]
        [Description("The pen of major vertical grid lines (for X axis)")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorVerticalGridPen
        {
            get => (Pen)GetValue(MajorVerticalGridPenProperty);
            set => SetValue(MajorVerticalGridPenProperty, value);
        }

        [Category("Common")]
        [Description("True if horizontal grid lines (for Y axis) should be drawn")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Boolean IsHorizontalGridVisible
        {
            get => (bool)GetValue(IsHorizontalGridVisibleProperty);
            set => SetValue(IsHorizontalGridVisibleProperty, value);
        }

        [Category("Common")]
        [Description("The pen of minor horizontal grid lines (for Y axis)")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorHorizontalGridPen
        {
            get => (Pen)GetValue(MinorHorizontalGridPenProperty);
            set => SetValue(MinorHorizontalGridPenProperty, value);
        }

        [Category("Common")]
        [Description("The pen of major horizontal grid lines (for Y axis)")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorHorizontalGridPen
        {
            get => (Pen)GetValue(MajorHorizontalGridPenProperty);
            set => SetValue(MajorHorizontalGridPenProperty, value);
        }

        [Category("Common")]
        [Description("Pen used for drawing minimum/maximum lines")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            get => (Pen)GetValue(MinMaxPenProperty);
            set => SetValue(MinMaxPenProperty, value);
        }

        [Category("Common")]
        [Description("List of definitions of horizontal threshold lines")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> ThresholdLines
        {
            get => (BindingList<ThresholdLine>)this.GetValue(ThresholdLinesProperty);
            set => this.SetValue(ThresholdLinesProperty, value);
        }

        private static void OnThresholdLinesPropertyChanged(DependencyObject dependencyObject,
                                                            DependencyPropertyChangedEventArgs e)
        {
            // Moves the ListChanged subscription from the old list to the new one so later adds,
            // removes and other list changes redraw the layer; weak handlers keep a long-lived
            // list from holding this layer in memory.
            if (!(dependencyObject is GridLayer source))
            {
                return;
            }

            // The type patterns skip null, so clearing the property only unsubscribes and setting
            // the first list only subscribes.
            if (e.OldValue is BindingList<ThresholdLine> oldThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.RemoveHandler(oldThresholdLines, "ListChanged", source.OnThresholdLinesListChanged);
            }
            if (e.NewValue is BindingList<ThresholdLine> newThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.AddHandler(newThresholdLines, "ListChanged", source.OnThresholdLinesListChanged);
            }
        }

        /// <summary>
        /// Any ListChanged notification from the current horizontal threshold list redraws the
        /// whole layer.
        /// </summary>
        private void OnThresholdLinesListChanged(object sender, ListChangedEventArgs args)
            => Render();

        [Category("Common")]
        [Description("List of definitions of vertical threshold lines")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> VerticalThresholdLines
        {
            get => (BindingList<ThresholdLine>)this.GetValue(VerticalThresholdLinesProperty);
            set => this.SetValue(VerticalThresholdLinesProperty, value);
        }

        private static void OnVerticalThresholdLinesPropertyChanged(DependencyObject dependencyObject,
                                                                    DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is GridLayer source))
            {
                return;
            }

            if (e.OldValue is BindingList<ThresholdLine> oldThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.RemoveHandler(oldThresholdLines, "ListChanged", source.OnVerticalThresholdLinesListChanged);
            }

            if (e.NewValue is BindingList<ThresholdLine> newThresholdLines)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.AddHandler(newThresholdLines, "ListChanged", source.OnVerticalThresholdLinesListChanged);
            }
        }

        /// <summary>
        /// Any change to the current vertical threshold list redraws the whole layer.
        /// </summary>
        private void OnVerticalThresholdLinesListChanged(object sender, ListChangedEventArgs args)
            => Render();

        /// <summary>
        /// Classifies by Dock, not Orientation: Top, Bottom or a null axis give the X info, Left
        /// and Right give the Y info.
        /// </summary>
        public AxisInfo GetAxisInfo(Axis axis)
        {
            if (axis == null || axis.Dock == Dock.Bottom || axis.Dock == Dock.Top)
            {
                return axisInfoX;
            }

            return axisInfoY;
        }

        /// <summary>
        /// Only an axis with an applied template (Template non-null) is copied; otherwise the call
        /// is ignored and the stored AxisInfo keeps its earlier values.
        /// </summary>
        internal void FollowAxis(Axis axis)
        {
            if (axis == null)
            {
                return;
            }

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

            // Chosen by Orientation, while the AxisInfo target below is chosen by Dock; the two
            // tests are independent.
            if (axis.Orientation == Orientation.Vertical)
            {
                this.followedYAxis = axis;
            }

            var info = GetAxisInfo(axis);

            // While suspended, any Render call triggered by the assignments below only sets
            // needRender, so ResumeRendering redraws at most once for the batch, and only if no
            // outer suspension is still open.
            SuspendRendering();

            info.PixelValue = axis.PixelValue;
            // Tick levels shift down by one: the axis' Major ticks become the minor grid spacing
            // and its Milestone ticks the major spacing.
            info.MinorGridValue = axis.GetTickValue(TickSize.Major);
            info.MajorGridValue = axis.GetTickValue(TickSize.Milestone);
            info.IsRightToLeft = axis.IsRightToLeft;
            info.DisplayedRange = axis.DisplayedRange;

            // ActualRange is the intersection of the displayed and absolute ranges: displayed
            // 0..100 with absolute 10..80 gives 10..80. Grid lines start from its minimum and
            // threshold lines outside it are skipped; if the ranges do not overlap, Min ends above
            // Max and every threshold value fails the range test.
            var actualRangeMin = Math.Max(axis.DisplayedRange.Min, axis.AbsoluteRange.Min);
            var actualRangeMax = Math.Min(axis.DisplayedRange.Max, axis.AbsoluteRange.Max);
            info.ActualRange = new Range<double>(actualRangeMin, actualRangeMax);

            ResumeRendering();
        }

        /// <summary>
        /// Converts a distance along the axis (x) and a distance across it (y) into element
        /// coordinates. The along-axis coordinate is floored and shifted by 0.5 so a 1-unit line
        /// covers one pixel column or row instead of blurring over two. Horizontal axis, not
        /// right-to-left, ActualHeight 200: (10.3, 0) becomes (10.5, 200), and a cross distance of
        /// 200 becomes y 0.
        /// </summary>
        private Point LocalToPhysicalPoint(double x, double y, AxisInfo axisInfo)
        {
            double px;
            double py;

            // The other axis decides which edge the cross distance is measured from: a
            // right-to-left Y axis measures from the top, a right-to-left X axis from the right.
            var crossInfo = axisInfo == axisInfoX ? axisInfoY : axisInfoX;

            if (axisInfo.Orientation == Orientation.Horizontal)
            {
                // A right-to-left X axis counts from the right edge; subtracting the extra 1 keeps
                // position 0 on the last pixel column, e.g. ActualWidth 300 and x 0 give 299,
                // snapped to 299.5.
                px = axisInfo.IsRightToLeft ? ActualWidth - 1 - x : x;
                px = Math.Floor(px) + 0.5;
                py = crossInfo.IsRightToLeft ? y : ActualHeight - y;
            }
            else
            {
                px = crossInfo.IsRightToLeft ? ActualWidth - y : y;

                // A normal Y axis grows upward from the bottom: ActualHeight 200 and x 49.7 give
                // 200 - 1 - 49.7 = 149.3, snapped to 149.5; a right-to-left Y axis runs down from
                // the top.
                py = axisInfo.IsRightToLeft ? x : ActualHeight - 1 - x;
                py = Math.Floor(py) + 0.5;
            }

            return new Point(px, py);
        }

        /// <summary>
        /// Shared callback for every pen and visibility property; an owner that is not a GridLayer
        /// is ignored.
        /// </summary>
        private static void OnRenderPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            (dependencyObject as GridLayer)?.Render();
        }

        private void OnAxisInfoChanged(object sender, EventArgs e) => Render();

        public void Render()
        {
            // Do not render if queried or if the layer is not initialized (it can happen after its object creation).
            if (!IsInitialized || RenderingSuspended)
            {
                needRender = true;
                return;
            }

            // Cleared because the redraw below satisfies every request recorded so far, whether it
            // runs now or is queued.
            needRender = false;

            // gridVisual belongs to the dispatcher's thread; calls from other threads are posted
            // with BeginInvoke, so Render returns before the drawing happens in that case.
            if (Dispatcher.CheckAccess())
            {
                RenderOnUIThread();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => RenderOnUIThread()));
            }
        }

        private void RenderOnUIThread()
        {
            // ActiveDataSeriesInfo is read at draw time on the UI thread, so a queued redraw uses
            // the value current when it runs, not when Render was called.
            this.Render(this.ActiveDataSeriesInfo);
        }

        private void Render(DataSeriesInfo activeSeriesInfo)
        {
            // RenderOpen discards the previous drawing, and the new content is committed when the
            // context is disposed. Later items paint over earlier ones: grid first, then min/max
            // lines, then horizontal and vertical threshold lines.
            using (DrawingContext dc = this.gridVisual.RenderOpen())
            {
                this.DrawGrid(dc, this.axisInfoX);
                this.DrawGrid(dc, this.axisInfoY);

                if (activeSeriesInfo != null)
                {
                    var minMaxYRange = activeSeriesInfo.MinMaxY;

                    // Min/max lines need all three: the series enables them, a MinMaxPen is set,
                    // and the series is plotted against the followed Y axis.
                    if (activeSeriesInfo.MinMaxVisibleWhenActive
                        && this.MinMaxPen != null
                        && activeSeriesInfo.Axes.Cast<Axis>().Contains(this.followedYAxis))
                    {
                        // The brush is replaced on a clone, so a frozen or shared MinMaxPen is
                        // never modified; the brush and then the whole clone are frozen before
                        // drawing.
                        var minMaxPen = this.MinMaxPen.Clone();
                        minMaxPen.Brush = new SolidColorBrush(activeSeriesInfo.Color);
                        minMaxPen.Brush.Freeze();

                        if (minMaxPen.DashStyle != null)
                        {
                            // The dash offset follows the X scroll position: DisplayedRange.Min 25
                            // with PixelValue 0.5 is 50 pixels; with dashes {4, 2} the pattern
                            // length is 6, 50 % 6 = 2, so the offset is 2.5. Moving the X range
                            // shifts the dashes along with the data.
                            var patternLength = minMaxPen.DashStyle.Dashes.Sum();
                            minMaxPen.DashStyle.Offset = Math.Round(axisInfoX.DisplayedRange.Min / axisInfoX.PixelValue) % patternLength + 0.5;
                        }

                        minMaxPen.Freeze();

                        // Both lines use the Y AxisInfo, and each is skipped on its own when
                        // MinMaxY.Min or Max lies outside its ActualRange.
                        this.DrawThresholdLine(dc, minMaxPen, minMaxYRange.Min, this.axisInfoY);
                        this.DrawThresholdLine(dc, minMaxPen, minMaxYRange.Max, this.axisInfoY);
                    }
                }

                // Draw threshold lines
                foreach (var thresholdLine in this.ThresholdLines ?? Enumerable.Empty<ThresholdLine>())
                {
                    // A fresh pen per line, built from the line's color and thickness and then
                    // frozen; a null ThresholdLines list draws nothing.
                    var pen = new Pen(new SolidColorBrush(thresholdLine.Color), thresholdLine.Thickness);

                    if (thresholdLine.DashStyle != null)
                    {
                        var patternLength = thresholdLine.DashStyle.Dashes.Sum();
                        var offset = Math.Round(this.axisInfoX.DisplayedRange.Min / this.axisInfoX.PixelValue) % patternLength + 0.5;
                        // The line's DashStyle is cloned before Offset is set, so the definition
                        // in the list is never changed; the offset is the same X-synced value used
                        // for the min/max lines.
                        pen.DashStyle = thresholdLine.DashStyle.Clone();
                        pen.DashStyle.Offset = offset;
                    }

                    pen.Freeze();

                    this.DrawThresholdLine(dc, pen, thresholdLine.Value, this.axisInfoY);
                }

                // Vertical threshold lines.
                if (this.VerticalThresholdLines != null)
                {
                    // Vertical threshold lines keep the dash pattern as given, with no X-scroll
                    // offset, and are mapped on the X AxisInfo so each is a vertical line at an X
                    // value.
                    foreach (ThresholdLine line in VerticalThresholdLines)
                    {
                        Pen pen = new Pen(new SolidColorBrush(line.Color), line.Thickness);

                        if (line.DashStyle != null)
                        {
                            pen.DashStyle = line.DashStyle.Clone();
                        }

                        pen.Freeze();

                        DrawVerticalThresholdLine(dc, pen, line.Value, axisInfoX);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one line per minor step, starting at the first multiple of MinorGridValue not
        /// below ActualRange.Min. Example: Min 3, minor 2, major 10, Length 100, PixelValue 0.5:
        /// firstLine = ceil(1.5) * 2 = 4 and localMaxValue = 4 + 50 + 1 = 55, so candidates are 4,
        /// 6, ..., 54, with 10, 20, 30, 40 and 50 on the major pen. The loop ends earlier if a
        /// position reaches Length.
        /// </summary>
        private void DrawGrid(DrawingContext drawingContext, AxisInfo axisInfo)
        {
            // With both spacings zero nothing is drawn. With only MinorGridValue zero, firstLine
            // becomes NaN and the loop never runs; with only MajorGridValue zero, the major test
            // yields NaN and every line uses the minor pen.
            if (axisInfo.MinorGridValue == 0.0 && axisInfo.MajorGridValue == 0.0)
            {
                return;
            }

            Pen minorPen;
            Pen majorPen;

            // Y-axis grid lines are horizontal, so a Vertical orientation uses the horizontal
            // visibility flag and pens, and the X axis the vertical ones.
            if (axisInfo.Orientation == Orientation.Vertical)
            {
                if (!IsHorizontalGridVisible)
                {
                    return;
                }

                minorPen = MinorHorizontalGridPen;
                majorPen = MajorHorizontalGridPen;
            }
            else
            {
                if (!IsVerticalGridVisible)
                {
                    return;
                }

                minorPen = MinorVerticalGridPen;
                majorPen = MajorVerticalGridPen;
            }

            // Half a minor step, used both as the tolerance of the major test and as slack on the
            // loop's upper bound so rounding error cannot drop the last line.
            var majorTwoStep = 0.5 * axisInfo.MinorGridValue;
            var firstLine = Math.Ceiling(axisInfo.ActualRange.Min / axisInfo.MinorGridValue) * axisInfo.MinorGridValue;

            // Length * PixelValue is the value span along the visible axis; with the slack added,
            // the loop covers one span from firstLine.
            var localMaxValue = firstLine + axisInfo.Length * axisInfo.PixelValue + majorTwoStep;
            // Starts one step before firstLine so the first iteration never matches the stall
            // check.
            var previousLine = firstLine - axisInfo.MinorGridValue;

            for (var line = firstLine; line <= localMaxValue; line += axisInfo.MinorGridValue)
            {
                // If MinorGridValue is tiny compared with line, adding it leaves line unchanged in
                // floating point; breaking here prevents an endless loop.
                if (line == previousLine)
                {
                    break;
                }

                Pen pen;

                // Major if line is within half a minor step of the nearest multiple of
                // MajorGridValue; for example 29.99 with major 10 rounds to 30 and counts as major
                // despite floating-point drift.
                if (Math.Abs(line - Math.Round(line / axisInfo.MajorGridValue) * axisInfo.MajorGridValue) < majorTwoStep)
                {
                    pen = majorPen;
                }
                else
                {
                    pen = minorPen;
                }

                var position = axisInfo.ValueToLocalPosition(line);

                // Ends the loop before localMaxValue once positions run past the visible length.
                if (position >= axisInfo.Length)
                {
                    break;
                }

                // Grid lines run from cross distance 0 to LengthAcross + 1, one unit past the far
                // side.
                var lineStart = LocalToPhysicalPoint(position, 0, axisInfo);
                var lineEnd = LocalToPhysicalPoint(position, axisInfo.LengthAcross + 1, axisInfo);
                drawingContext.DrawLine(pen, lineStart, lineEnd);
                previousLine = line;
            }
        }

        /// <summary>draws threshold lines.</summary>
        /// <param name="drawingContext">the drawing context.</param>
        /// <param name="pen">the pen.</param>
        /// <param name="value">the value.</param>
        /// <param name="axisInfo">the axis info.</param>
        private void DrawThresholdLine(DrawingContext drawingContext, Pen pen, double value, AxisInfo axisInfo)
        {
            if (pen == null)
            {
                return;
            }

            // Both bounds are inclusive, so a value exactly at ActualRange.Min or Max is still
            // drawn.
            if (value < axisInfo.ActualRange.Min || value > axisInfo.ActualRange.Max)
            {
                return;
            }

            var position = axisInfo.ValueToLocalPosition(value);
            // Spans from -1 to LengthAcross + 1, one unit past each side across the axis; grid
            // lines start at 0 instead.
            var lineStart = LocalToPhysicalPoint(position, -1, axisInfo);
            var lineEnd = LocalToPhysicalPoint(position, axisInfo.LengthAcross + 1, axisInfo);
            drawingContext.DrawLine(pen, lineStart, lineEnd);
        }


        /// <summary>
        /// Same null check, range test and span as DrawThresholdLine; Render calls it with the X
        /// AxisInfo, so the result is a vertical line at an X value.
        /// </summary>
        private void DrawVerticalThresholdLine(DrawingContext drawingContext, Pen pen, double value, AxisInfo axisInfo)
        {
            if (pen == null)
            {
                return;
            }

            if (value < axisInfo.ActualRange.Min || value > axisInfo.ActualRange.Max)
            {
                return;
            }

            double position = axisInfo.ValueToLocalPosition(value);
            Point lineStart = LocalToPhysicalPoint(position, -1, axisInfo);
            Point lineEnd = LocalToPhysicalPoint(position, axisInfo.LengthAcross + 1, axisInfo);
            drawingContext.DrawLine(pen, lineStart, lineEnd);
        }

        /// <summary>
        /// Calls nest: each SuspendRendering must be matched by one ResumeRendering before drawing
        /// resumes.
        /// </summary>
        public void SuspendRendering()
        {
            using (gridRenderingLock.Lock())
            {
                suppressRenderCount++;
            }
        }

        public void ResumeRendering()
        {
            using (gridRenderingLock.Lock())
            {
                // Clamping absorbs an unmatched ResumeRendering; without it the count could go
                // negative and the next SuspendRendering would not raise it above zero.
                suppressRenderCount--;

                if (suppressRenderCount < 0)
                {
                    suppressRenderCount = 0;
                }

                // Only a request recorded during suspension is replayed; resuming with nothing
                // pending draws nothing.
                if (suppressRenderCount == 0 && needRender)
                {
                    Render();
                }
            }
        }

        private bool RenderingSuspended
        {
            get
            {
                using (gridRenderingLock.Lock())
                {
                    return suppressRenderCount > 0;
                }
            }
        }

        /// <summary>
        /// Reports the size of visuals, which holds only the gridVisual added in the constructor.
        /// </summary>
        protected override int VisualChildrenCount => this.visuals.Count;

        protected override Visual GetVisualChild(int index)
        {
            // WPF walks visual children through this method; indexes outside 0..Count-1 throw
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= visuals.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return visuals[index];
        }
    }
}
