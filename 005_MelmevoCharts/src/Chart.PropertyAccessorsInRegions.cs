/*
 * Gives the Chart control its typed CLR properties, each of which reads and writes a registered
 * dependency property through GetValue and SetValue. Defaults, bindings, styling and change
 * notification therefore live in the DependencyProperty fields, not in these accessors. Three
 * static change callbacks do real work. One turns a selected DataSeriesInfo into the chart's
 * active series. One queues a recalculation of the left and right axis widths when the Y axis name
 * moves onto or off the axis. One moves the collection-changed subscription to a new data source
 * and re-initialises the chart with it, all inside a suspend/resume pair of line updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;
using Melmevo.Core;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Utilities.Bases;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Controls.Bases;
using Range=Melmevo.DataTypes.Range<double>;
using Melmevo.DataTypes.Win;

namespace Melmevo.Charts
{
    public partial class Chart : Control
    {
        /// <summary>
        /// The chart's current series, wrapped in its info object; assigning it drives
        /// ActiveDataSeries through the change callback below.
        /// </summary>
        [Description("ActiveDataSeriesInfo")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            // GetValue returns object, so the cast fails with InvalidCastException if a value of
            // another type is ever stored; a null value passes through as null.
            get { return (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty); }
            set { SetValue(ActiveDataSeriesInfoProperty, value); }
        }

        /// <summary>
        /// Static change callback: the chart instance comes from dependencyObject, and the old and
        /// new values arrive in e.
        /// </summary>
        private static void OnActiveDataSeriesInfoPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Pattern match both checks the type and binds chart; any other DependencyObject is
            // ignored.
            if (!(dependencyObject is Charts.Chart chart))
                return;

            // The null-conditional operator makes a null or non-DataSeriesInfo new value clear
            // ActiveDataSeries to null rather than throw; for example, setting
            // ActiveDataSeriesInfo to null also sets ActiveDataSeries to null.
            chart.ActiveDataSeries = (e.NewValue as DataSeriesInfo)?.DataSeries;
        }

        /// <summary>
        /// A flag for whether stacking happens at the bottom; the accessors add no logic, so any
        /// handling belongs to the registered property.
        /// </summary>
        [Description("Says whether Graph is stacked at bottom or not")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool StackInsertedToBottom
        {
            // Unboxing to bool needs a boxed bool in the property store; a null stored value would
            // throw here.
            get { return (bool)GetValue(StackInsertedToBottomProperty); }
            set
            {
                // SetValue only raises a property change when the value actually differs, so
                // assigning the current value again does nothing.
                SetValue(StackInsertedToBottomProperty, value);
            }
        }
        #region VerticalThresholdLines property

        /// <summary>
        /// The whole list instance is the property value; adding or removing items in the same list
        /// does not count as a change of this property, and only assigning a different list does.
        /// </summary>
        [Description("List of definitions of vertical threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FastBindingList<ThresholdLine> VerticalThresholdLines
        {
            // Returns the same list reference held by the property, so callers that modify it are
            // modifying the chart's list.
            get { return (FastBindingList<ThresholdLine>)GetValue(VerticalThresholdLinesProperty); }
            set { SetValue(VerticalThresholdLinesProperty, value); }
        }

        #endregion
        #region MinMaxPen property

        /// <summary>
        /// Pen used for min/max drawing; swapping in a new Pen instance is what goes through
        /// SetValue.
        /// </summary>
        [Description("MinMaxPen")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            // DebuggerStepThrough makes the debugger step over this accessor instead of into it;
            // it has no effect at runtime.
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MinMaxPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinMaxPenProperty, value); }
        }

        #endregion
        #region MovingWindowSize property

        /// <summary>
        /// A plain double with no range check in the accessor; whatever value is assigned, negative
        /// values included, goes straight to SetValue.
        /// </summary>
        [Description("Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).  Setting the value of 0.0 disables the moving window.  Default value: 0.0")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MovingWindowSize
        {
            // The double is unboxed from the property store; the registered default provides the
            // value until one is set.
            get { return (double)GetValue(MovingWindowSizeProperty); }
            set { SetValue(MovingWindowSizeProperty, value); }
        }

        #endregion        
        #region IsCursorVisible property

        /// <summary>
        /// Turns the cursor line on or off; the position and colour properties below keep their
        /// values while it is hidden.
        /// </summary>
        [Description("True to display the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsCursorVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsCursorVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsCursorVisibleProperty, value); }
        }

        #endregion
        #region CursorColor property

        /// <summary>
        /// Color is a struct, so the getter returns a copy; changing a channel on that copy leaves
        /// the chart untouched until the whole value is assigned back.
        /// </summary>
        [Description("The color of the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color CursorColor
        {
            [DebuggerStepThrough]
            get { return (Color)GetValue(CursorColorProperty); }
            [DebuggerStepThrough]
            set { SetValue(CursorColorProperty, value); }
        }

        #endregion
        #region CursorWidth property

        /// <summary>
        /// Width of the cursor line in pixels, stored as a double with no clamping in the accessor.
        /// </summary>
        [Description("The width in pixels of the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorWidth
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(CursorWidthProperty); }
            [DebuggerStepThrough]
            set { SetValue(CursorWidthProperty, value); }
        }
        #endregion
        #region CursorLocalPosition property

        /// <summary>
        /// The cursor position in local pixel coordinates; CursorValue below holds the position in
        /// X axis units.
        /// </summary>
        [Description("Local cursor position in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorLocalPosition
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(CursorLocalPositionProperty); }
            [DebuggerStepThrough]
            set { SetValue(CursorLocalPositionProperty, value); }
        }

        #endregion
        #region CursorValue property

        /// <summary>
        /// The cursor in X axis value units, as opposed to the pixel position in
        /// CursorLocalPosition.
        /// </summary>
        [Description("Cursor value along the X axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorValue
        {
            get { return (double)GetValue(CursorValueProperty); }
            set { SetValue(CursorValueProperty, value); }
        }

        #endregion
        #region LineColors property

        /// <summary>
        /// Typed as IEnumerable&lt;Color&gt;, so any sequence can be assigned; the getter hands
        /// back that same sequence object.
        /// </summary>
        [Description("The default list of colors used for consecutive lines or point sets")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEnumerable<Color> LineColors
        {
            [DebuggerStepThrough]
            get { return (IEnumerable<Color>)GetValue(LineColorsProperty); }
            [DebuggerStepThrough]
            set { SetValue(LineColorsProperty, value); }
        }

        #endregion
        #region LineMode property

        /// <summary>
        /// The enum value chooses between line, point and combined rendering.
        /// </summary>
        [Description("The graphical way in which the data is going to be displayed: line, points, line and points")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public LineMode LineMode
        {
            [DebuggerStepThrough]
            get { return (LineMode)GetValue(LineModeProperty); }
            [DebuggerStepThrough]
            set { SetValue(LineModeProperty, value); }
        }

        #endregion
        #region MinLinePointDistance property

        /// <summary>
        /// Threshold in X axis distance below which individual points are left out of a line; the
        /// accessor only stores it.
        /// </summary>
        [Description("Minimum X axis distance between data points which is required to draw individual data points on a line.  If the distance is shorter, just the line will be drawn.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinLinePointDistance
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(MinLinePointDistanceProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinLinePointDistanceProperty, value); }
        }

        #endregion

        #region IsVerticalGridVisible property

        /// <summary>
        /// Switches the vertical (X axis) grid lines on or off; the two pens below set how those
        /// lines look.
        /// </summary>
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

        #endregion
        #region MinorVerticalGridPen property

        /// <summary>
        /// Pen for the minor vertical grid lines; assigning a different Pen instance is what counts
        /// as a change.
        /// </summary>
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

        #endregion
        #region MajorVerticalGridPen property

        /// <summary>
        /// Pen for the major vertical grid lines, kept separate from the minor pen so the two can
        /// differ.
        /// </summary>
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

        #endregion
        #region IsHorizontalGridVisible property

        /// <summary>
        /// Switches the horizontal (Y axis) grid lines on or off; the two pens below set how those
        /// lines look.
        /// </summary>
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

        #endregion
        #region MinorHorizontalGridPen property

        /// <summary>
        /// Pen for the minor horizontal grid lines.
        /// </summary>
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

        #endregion
        #region MajorHorizontalGridPen property

        /// <summary>
        /// Pen for the major horizontal grid lines.
        /// </summary>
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

        #endregion
        #region IsXAxisVisible property

        /// <summary>
        /// One flag covers every X axis at once, not each axis separately.
        /// </summary>
        [Description("Indicates whether the X axis (or multiple X axes if defined) should be visible")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsXAxisVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsXAxisVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsXAxisVisibleProperty, value); }
        }

        #endregion        
        #region IsYAxisVisible property

        /// <summary>
        /// One flag covers every Y axis at once, not each axis separately.
        /// </summary>
        [Description("Indicates whether the Y axis (or multiple Y axes if defined) should be visible")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsYAxisVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsYAxisVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsYAxisVisibleProperty, value); }
        }

        #endregion
        #region XAxisNameLabelLocation property

        /// <summary>
        /// Placement of the X axis name; unlike the Y counterpart, no change callback appears for
        /// it here.
        /// </summary>
        [Description("Value defining where the X axis label is going to be drawn (on the axis, in the graph corner, etc.).")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public AxisNameLocations XAxisNameLabelLocation
        {
            // Unboxes the enum from the property store; the registered default holds until a value
            // is assigned.
            get { return (AxisNameLocations)GetValue(XAxisNameLabelLocationProperty); }
            set { SetValue(XAxisNameLabelLocationProperty, value); }
        }

        #endregion
        #region YAxisNameLabelLocation property

        /// <summary>
        /// Placement of the Y axis name; moving it to or from the Axis location triggers an axis
        /// width recalculation in the callback below.
        /// </summary>
        [Description("Value defining where the Y axis label is going to be drawn (on the axis, in the graph corner, etc.).")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public AxisNameLocations YAxisNameLabelLocation
        {
            get { return (AxisNameLocations)GetValue(YAxisNameLabelLocationProperty); }
            set { SetValue(YAxisNameLabelLocationProperty, value); }
        }

        //If the Axis setting is applied, then toggle the width adjustment of the left and right axis panels to resize the axis label appropriately
        private static void OnYAxisNameLabelLocationPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the chart comes from the pattern match; non-Chart objects
            // are ignored.
            if (!(dependencyObject is Charts.Chart chart ))
                return;

            // Continues only when the old or the new value is Axis. Corner to Axis and Axis to
            // Corner both go ahead, while a change between two non-Axis locations returns early. A
            // null old or new value fails the is check and counts as not Axis.
            if (!(e.OldValue is AxisNameLocations oldPropertyValue && oldPropertyValue == AxisNameLocations.Axis) &&
                !(e.NewValue is AxisNameLocations newPropertyValue && newPropertyValue == AxisNameLocations.Axis))
                return;

            // The work is queued, not run inline, so it happens after this callback returns;
            // DataBind priority places it ahead of Render in the dispatcher queue, so it runs
            // before the next render pass. The lambda captures chart.
            chart.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // With no axes there is no width to adjust, so the queued work does nothing.
                    if (chart.axes.Any())
                    {
                        // Clears the stored widths for both side docks before recomputing, so the
                        // AdjustAxisWidth calls below start without a remembered value for Left or
                        // Right.
                        chart.lastAxisWidthDictionary.Remove(Dock.Left);
                        chart.lastAxisWidthDictionary.Remove(Dock.Right);
                        // Both sides are recomputed, because the callback does not check which
                        // side's axes hold the Y axis name.
                        chart.AdjustAxisWidth(Dock.Left);
                        chart.AdjustAxisWidth(Dock.Right);
                    }
                }), DispatcherPriority.DataBind);
        }

        #endregion
        #region XAxisNameLabelAlignment property

        /// <summary>
        /// Uses HorizontalAlignment for placement along the axis direction; for X that means left,
        /// centre or right along the horizontal axis.
        /// </summary>
        [Description("Alignment of the X axis name along the axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HorizontalAlignment XAxisNameLabelAlignment
        {
            // Unboxes the alignment enum stored in the property.
            get { return (HorizontalAlignment)GetValue(XAxisNameLabelAlignmentProperty); }
            set { SetValue(XAxisNameLabelAlignmentProperty, value); }
        }

        #endregion
        #region YAxisNameLabelAlignment property

        /// <summary>
        /// Also typed HorizontalAlignment even though the Y axis is vertical, so the value
        /// describes position along the axis and not on screen.
        /// </summary>
        [Description("Alignment of the Y axis name along the axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HorizontalAlignment YAxisNameLabelAlignment
        {
            // Unboxes the alignment enum stored in the property.
            get { return (HorizontalAlignment)GetValue(YAxisNameLabelAlignmentProperty); }
            set { SetValue(YAxisNameLabelAlignmentProperty, value); }
        }

        #endregion
        #region IsLegendVisible property

        /// <summary>
        /// Shows or hides the legend; its alignment, margin and capacity below keep their values
        /// while it is hidden.
        /// </summary>
        [Description("True to display the Legend, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsLegendVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsLegendVisibleProperty, value); }
        }

        #endregion        
        #region IsLegendMovable property

        /// <summary>
        /// Controls whether the user can drag the legend with the mouse; it does not control
        /// whether the legend is shown.
        /// </summary>
        [Description("True if the legend can be repositioned by the user using a mouse, false if it should be static")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendMovable
        {
            get { return (bool)GetValue(IsLegendMovableProperty); }
            set { SetValue(IsLegendMovableProperty, value); }
        }

        #endregion
        #region LegendAlignment property

        /// <summary>
        /// Starting corner for the legend; CornerAlignment is a corner-based enum, not a free
        /// position.
        /// </summary>
        [Description("The default legend alignment (the user will be able to move the legend freely)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CornerAlignment LegendAlignment
        {
            get { return (CornerAlignment)GetValue(LegendAlignmentProperty); }
            set { SetValue(LegendAlignmentProperty, value); }
        }

        #endregion
        #region LegendMargin property

        /// <summary>
        /// Thickness is a struct, so the getter returns a copy; changing one side of it does
        /// nothing until the whole Thickness is assigned back.
        /// </summary>
        [Description("Default Legend margin (distance from graph borders)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness LegendMargin
        {
            get { return (Thickness)GetValue(LegendMarginProperty); }
            set { SetValue(LegendMarginProperty, value); }
        }

        #endregion
        #region LegendCapacity property

        /// <summary>
        /// The item count above which the legend gets a vertical scrollbar; an int with no lower
        /// bound checked in the accessor.
        /// </summary>
        [Description("Maximum number of displayed Legend items which will not cause the vertical scrollbar to be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int LegendCapacity
        {
            get { return (int)GetValue(LegendCapacityProperty); }
            set { SetValue(LegendCapacityProperty, value); }
        }

        #endregion
        #region IsDraggableAlways property

        /// <summary>
        /// A flag stored independently of IsDraggableWhenStacked; the accessors do not tie the two
        /// together.
        /// </summary>
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableAlways
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsDraggableAlwaysProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsDraggableAlwaysProperty, value); }
        }

        #endregion
        #region IsDraggableWhenStacked property

        /// <summary>
        /// A separate boolean from IsDraggableAlways; each has its own dependency property, so the
        /// two can be set independently.
        /// </summary>
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableWhenStacked
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsDraggableWhenStackedProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsDraggableWhenStackedProperty, value); }
        }

        #endregion
        #region Regions property

        /// <summary>
        /// The collection object is the property value; ObservableRangeCollection raises its own
        /// notifications for item changes, while assigning a new collection goes through SetValue.
        /// </summary>
        [Description("List of region definitions to be displayed as colored regions on all Graphs' backgrounds.  The regions may overlap.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<Region> Regions
        {
            // Returns the live collection, so items added through this reference go into the
            // chart's region list.
            [DebuggerStepThrough]
            get { return (ObservableRangeCollection<Region>)GetValue(RegionsProperty); }
            [DebuggerStepThrough]
            set { SetValue(RegionsProperty, value); }
        }

        #endregion        
        #region IsBusy property

        /// <summary>
        /// A busy flag; the related animation is controlled separately by IsBusyAnimationEnabled.
        /// </summary>
        [Description("True if the chart is busy displaying the data and a 'wait' animation should be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusy
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsBusyProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsBusyProperty, value); }
        }

        #endregion
        #region IsBusyAnimationEnabled property

        /// <summary>
        /// Lets the busy state be shown without the wait animation; setting this to false leaves
        /// IsBusy itself untouched.
        /// </summary>
        [Description("True if 'wait' animation should be shown when the chart is busy displaying data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusyAnimationEnabled
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsBusyAnimationEnabledProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsBusyAnimationEnabledProperty, value); }
        }

        #endregion
        #region IsSelectionAllowed property

        /// <summary>
        /// A boolean gate for range selection; SelectedRange and SelectedRangePixels hold the
        /// current selection.
        /// </summary>
        [Description("True to allow range selection.  The default value is true.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsSelectionAllowed
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsSelectionAllowedProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsSelectionAllowedProperty, value); }
        }

        #endregion
        #region SelectionBrush property

        /// <summary>
        /// Brush used to fill the background of the selected range.
        /// </summary>
        [Description("Brush for painting the background of a selected region")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush SelectionBrush
        {
            [DebuggerStepThrough]
            get { return (Brush)GetValue(SelectionBrushProperty); }
            [DebuggerStepThrough]
            set { SetValue(SelectionBrushProperty, value); }
        }

        #endregion
        #region SelectedRange property

        /// <summary>
        /// Range is the file-level alias for Range&lt;double&gt;; this holds the selection in X
        /// axis value units.
        /// </summary>
        [Description("Selected range of values along the X axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range SelectedRange
        {
            [DebuggerStepThrough]
            get { return (Range)GetValue(SelectedRangeProperty); }
            [DebuggerStepThrough]
            set { SetValue(SelectedRangeProperty, value); }
        }

        #endregion
        #region SelectedRangePixels property

        /// <summary>
        /// The same selection in local pixel coordinates, also as Range&lt;double&gt;.
        /// </summary>
        [Description("Selected range in pixels along the X axis in local coordinates")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range SelectedRangePixels
        {
            [DebuggerStepThrough]
            get { return (Range)GetValue(SelectedRangePixelsProperty); }
            [DebuggerStepThrough]
            set { SetValue(SelectedRangePixelsProperty, value); }
        }

        #endregion
        #region PreserveZoomOnDataChange property

        /// <summary>
        /// A flag for whether the X zoom is kept when series are added or removed.
        /// </summary>
        [Description("True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data. Preserve zoom is applicable only for X axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PreserveZoomOnDataChange
        {
            get { return (bool)GetValue(PreserveZoomOnDataChangeProperty); }
            set { SetValue(PreserveZoomOnDataChangeProperty, value); }
        }

        #endregion
        #region SnapHorizontalZoomToCursor property

        /// <summary>
        /// A flag that affects keyboard zooming only, not mouse zooming.
        /// </summary>
        [Description("True to snap horizontal zoom to cursor position (if displayed) when zooming in/out using the keyboard")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool SnapHorizontalZoomToCursor
        {
            get { return (bool)GetValue(SnapHorizontalZoomToCursorProperty); }
            set { SetValue(SnapHorizontalZoomToCursorProperty, value); }
        }

        #endregion
        #region SnapVerticalZoomToZero property

        /// <summary>
        /// A flag for whether keyboard vertical zoom snaps to the 0.0 position.
        /// </summary>
        [Description("True to snap vertical zoom to 0.0 position (if displayed) when zooming in/out using the keyboard")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool SnapVerticalZoomToZero
        {
            get { return (bool)GetValue(SnapVerticalZoomToZeroProperty); }
            set { SetValue(SnapVerticalZoomToZeroProperty, value); }
        }

        #endregion
        #region ClearSavedViewsOnNewData property

        /// <summary>
        /// Controls whether saved views are cleared when a new data series is displayed.
        /// </summary>
        [Description("Indicates whether saved views should be cleared when new data series is displayed.  Default value: true.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ClearSavedViewsOnNewData
        {
            get { return (bool)GetValue(ClearSavedViewsOnNewDataProperty); }
            set { SetValue(ClearSavedViewsOnNewDataProperty, value); }
        }

        #endregion

        /// <summary>
        /// Unlike the properties above, this one carries no designer attributes; it is still a
        /// dependency property accessed through GetValue and SetValue.
        /// </summary>
        public DataSeriesCollection ZeroIndexSeriesCollection
        {
            get { return (DataSeriesCollection)GetValue(ZeroIndexSeriesCollectionProperty); }
            set { SetValue(ZeroIndexSeriesCollectionProperty, value);}
        }
        /// <summary>
        /// Change callback for the data source. It moves the collection-changed subscription from
        /// the old source to the new one, then passes the new source through CleanGraphIndex,
        /// AcceptDataSource and ShowWholeRanges in that order, all between SuspendLineUpdates and
        /// ResumeLineUpdates.
        /// </summary>
        private static void OnDataSourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The chart instance comes from the pattern match; any other sender is ignored.
            if (!(dependencyObject is Charts.Chart chart))
                return;

            // Everything up to ResumeLineUpdates runs in the suspended state, so the two calls
            // must stay paired and in this order.
            chart.SuspendLineUpdates();

            // The chart unsubscribes from the old collection first, so it stops reacting to a
            // collection it no longer displays; removing a handler that was never added does
            // nothing.
            if (e.OldValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= chart.OnDataSourceCollectionChanged;
            // Only sources that implement INotifyCollectionChanged are watched; a plain list is
            // accepted but its later item changes raise no event.
            if (e.NewValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += chart.OnDataSourceCollectionChanged;

            // Stays false unless both the old and the new source are
            // ObservableRangeCollection<IDataSeries>.
            var countDecreased = false;

            // Both sides must match the type; a null old value, as on first assignment, fails the
            // pattern and leaves the flag false.
            if (e.OldValue is ObservableRangeCollection<IDataSeries> oldDataSource && e.NewValue is ObservableRangeCollection<IDataSeries> newDataSource)
            {
                var oldDataCount = oldDataSource.Count;
                var newDataCount = newDataSource.Count;
                // For example, going from an old source of 3 series to a new one of 2 sets the
                // flag to true, while going from 2 to 3 or from 3 to 3 leaves it false.
                countDecreased = oldDataCount > newDataCount;
            }

            // A static call that receives the new source, null, and the count flag; it runs before
            // AcceptDataSource takes the new source.
            CleanGraphIndex(e.NewValue, null, countDecreased);
           
            // The chart takes the new source here, after the old subscription has been removed and
            // the new one added.
            chart.AcceptDataSource(e.NewValue);

            // Runs after AcceptDataSource, so it sees the newly accepted source and not the old
            // one.
            chart.ShowWholeRanges();
            // Ends the suspended state begun at the start of the callback.
            chart.ResumeLineUpdates();                        
        }
    }
}
