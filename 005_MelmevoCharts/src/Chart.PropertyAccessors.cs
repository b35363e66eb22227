/*
 * Exposes the chart's settings as CLR properties, each a thin wrapper that reads and writes a
 * dependency property through GetValue and SetValue, so bindings, styles and code all work on the
 * same stored value. Two static callbacks keep the active series and its DataSeriesInfo pointing
 * at each other: a change to one is turned into the other and assigned back on the chart. A third
 * callback reacts when the Y axis name moves onto or off the axis by queuing a width recalculation
 * for the left and right docks on the dispatcher. Most properties carry designer attributes that
 * list them under "Common" in a property grid and mark their values for serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Melmevo.Core;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Linq;
using WB = System.Windows.Data.Binding;
using Mouse = System.Windows.Input.Mouse;

namespace Melmevo.Charts
{
    public partial class Chart : Control
    {
        /// <summary>
        /// Change handler for the active series: it looks for the DataSeriesInfo that wraps the new
        /// series and stores it in ActiveDataSeriesInfo. Together with
        /// OnActiveDataSeriesInfoPropertyChanged below, the two values are kept consistent in both
        /// directions. A round trip settles after one pass, because WPF raises no change callback
        /// when SetValue stores a reference equal to the current one.
        /// </summary>
        private static void OnActiveDataSeriesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The handler is static and shared, so it has to recover the instance from the sender;
            // any other sender is ignored.
            var chart = dependencyObject as Chart;
            if (chart == null) return;
            var newSeries = e.NewValue as IDataSeries;
            // Searches every deck's DataSeriesInfos in order and takes the first whose DataSeries
            // is the same object as the new series. The casts to object force a reference
            // comparison, so an overloaded == on the series type cannot match a different but
            // equal-looking series. If the same series is wrapped in two decks, the first deck
            // wins. A null new value, or a series not held by any deck, gives a null info.
            chart.ActiveDataSeriesInfo = newSeries != null ? chart.Decks.SelectMany(d => d.DataSeriesInfos).FirstOrDefault(dsi => (object)dsi.DataSeries == (object)newSeries) : null;
        }

        /// <summary>
        /// Holds the wrapper record for the active series rather than the series itself, so callers
        /// can reach the deck-side metadata without searching for it.
        /// </summary>
        [Description("ActiveDataSeriesInfo")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get => (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty);
            set => SetValue(ActiveDataSeriesInfoProperty, value);
        }

        /// <summary>
        /// Reverse direction of the pair: when the active info changes, the chart's active series
        /// becomes the series wrapped by that info. Clearing the info also clears the active
        /// series.
        /// </summary>
        private static void OnActiveDataSeriesInfoPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var chart = dependencyObject as Chart;
            if (chart == null) return;

            // The "as" cast turns any value that is not a DataSeriesInfo into null, so the active
            // series is cleared rather than an exception being thrown.
            var dataSeriesInfo = e.NewValue as DataSeriesInfo;
            chart.ActiveDataSeries = dataSeriesInfo == null ? null : dataSeriesInfo.DataSeries;
        }

        [Description("Says whether Graph is stacked at bottom or not")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool StackInsertedToBottom
        {
            // The unboxing cast requires the stored value to be a bool; a null or differently
            // typed value would throw here.
            get => (bool)GetValue(StackInsertedToBottomProperty);
            set => SetValue(StackInsertedToBottomProperty, value);
        }

        /// <summary>
        /// The whole list object can be replaced through this setter; that is a different change
        /// from adding or removing items in the current list.
        /// </summary>
        [Description("List of definitions of vertical threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FastBindingList<ThresholdLine> VerticalThresholdLines
        {
            get => (FastBindingList<ThresholdLine>)GetValue(VerticalThresholdLinesProperty);
            set => SetValue(VerticalThresholdLinesProperty, value);
        }

        [Description("MinMaxPen")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            // DebuggerStepThrough makes the debugger step over these one-line accessors instead of
            // into them; it has no effect at run time.
            [DebuggerStepThrough] get => (Pen)GetValue(MinMaxPenProperty);
            [DebuggerStepThrough] set => SetValue(MinMaxPenProperty, value);
        }

        /// <summary>
        /// Attribute text describes a value width, in X axis units, of a window that follows the
        /// end of the axis, with 0.0 meaning off.
        /// </summary>
        [Description("Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).  Setting the value of 0.0 disables the moving window.  Default value: 0.0")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MovingWindowSize
        {
            // Read as an unboxed double; the dependency property must therefore hold a double
            // value and never null.
            get => (double)GetValue(MovingWindowSizeProperty);
            set => SetValue(MovingWindowSizeProperty, value);
        }

        [Description("True to display the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsCursorVisible
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsCursorVisibleProperty);
            [DebuggerStepThrough] set => SetValue(IsCursorVisibleProperty, value);
        }

        [Description("The color of the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color CursorColor
        {
            [DebuggerStepThrough] get => (Color)GetValue(CursorColorProperty);
            [DebuggerStepThrough] set => SetValue(CursorColorProperty, value);
        }

        [Description("The width in pixels of the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorWidth
        {
            [DebuggerStepThrough] get => (double)GetValue(CursorWidthProperty);
            [DebuggerStepThrough] set => SetValue(CursorWidthProperty, value);
        }

        /// <summary>
        /// Pixel position of the cursor in the chart's local coordinates; CursorValue below holds
        /// the cursor as a value on the X axis.
        /// </summary>
        [Description("Local cursor position in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorLocalPosition
        {
            [DebuggerStepThrough] get => (double)GetValue(CursorLocalPositionProperty);
            [DebuggerStepThrough] set => SetValue(CursorLocalPositionProperty, value);
        }

        [Description("Cursor value along the X axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorValue
        {
            get => (double)GetValue(CursorValueProperty);
            set => SetValue(CursorValueProperty, value);
        }

        /// <summary>
        /// The getter returns whatever sequence was stored, without copying it, so later changes to
        /// a mutable collection passed in remain visible through this property.
        /// </summary>
        [Description("The default list of colors used for consecutive lines or point sets")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEnumerable<Color> LineColors
        {
            [DebuggerStepThrough] get => (IEnumerable<Color>)GetValue(LineColorsProperty);
            [DebuggerStepThrough] set => SetValue(LineColorsProperty, value);
        }

        [Description("The graphical way in which the data is going to be displayed: line, points, line and points")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public LineMode LineMode
        {
            // Unboxed to the LineMode enum; a stored integer outside the defined members would
            // still unbox without error.
            [DebuggerStepThrough] get => (LineMode)GetValue(LineModeProperty);
            [DebuggerStepThrough] set => SetValue(LineModeProperty, value);
        }

        [Description("Minimum X axis distance between data points which is required to draw individual data points on a line.  If the distance is shorter, just the line will be drawn.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinLinePointDistance
        {
            [DebuggerStepThrough] get => (double)GetValue(MinLinePointDistanceProperty);
            [DebuggerStepThrough] set => SetValue(MinLinePointDistanceProperty, value);
        }

        [Description("True if vertical grid lines (for X axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVerticalGridVisible
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsVerticalGridVisibleProperty);
            [DebuggerStepThrough] set => SetValue(IsVerticalGridVisibleProperty, value);
        }

        /// <summary>
        /// Minor and major grid pens are separate values, so each can be set, styled or bound on
        /// its own.
        /// </summary>
        [Description("The pen of minor vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorVerticalGridPen
        {
            [DebuggerStepThrough] get => (Pen)GetValue(MinorVerticalGridPenProperty);
            [DebuggerStepThrough] set => SetValue(MinorVerticalGridPenProperty, value);
        }

        [Description("The pen of major vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorVerticalGridPen
        {
            [DebuggerStepThrough] get => (Pen)GetValue(MajorVerticalGridPenProperty);
            [DebuggerStepThrough] set => SetValue(MajorVerticalGridPenProperty, value);
        }

        [Description("True if horizontal grid lines (for Y axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsHorizontalGridVisible
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsHorizontalGridVisibleProperty);
            [DebuggerStepThrough] set => SetValue(IsHorizontalGridVisibleProperty, value);
        }

        [Description("The pen of minor horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorHorizontalGridPen
        {
            [DebuggerStepThrough] get => (Pen)GetValue(MinorHorizontalGridPenProperty);
            [DebuggerStepThrough] set => SetValue(MinorHorizontalGridPenProperty, value);
        }

        [Description("The pen of major horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorHorizontalGridPen
        {
            [DebuggerStepThrough] get => (Pen)GetValue(MajorHorizontalGridPenProperty);
            [DebuggerStepThrough] set => SetValue(MajorHorizontalGridPenProperty, value);
        }

        [Description("Indicates whether the X axis (or multiple X axes if defined) should be visible")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsXAxisVisible
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsXAxisVisibleProperty);
            [DebuggerStepThrough] set => SetValue(IsXAxisVisibleProperty, value);
        }

        [Description("Indicates whether the Y axis (or multiple Y axes if defined) should be visible")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsYAxisVisible
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsYAxisVisibleProperty);
            [DebuggerStepThrough] set => SetValue(IsYAxisVisibleProperty, value);
        }

        /// <summary>
        /// Only the Y axis counterpart below has a change handler in this part of the class;
        /// changing this value starts no width recalculation here.
        /// </summary>
        [Description("Value defining where the X axis label is going to be drawn (on the axis, in the graph corner, etc.).")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public AxisNameLocations XAxisNameLabelLocation
        {
            get => (AxisNameLocations)GetValue(XAxisNameLabelLocationProperty);
            set => SetValue(XAxisNameLabelLocationProperty, value);
        }

        [Description("Value defining where the Y axis label is going to be drawn (on the axis, in the graph corner, etc.).")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public AxisNameLocations YAxisNameLabelLocation
        {
            get => (AxisNameLocations)GetValue(YAxisNameLabelLocationProperty);
            set => SetValue(YAxisNameLabelLocationProperty, value);
        }

        /// <summary>
        /// Runs only when the Y axis name moves onto or off the axis itself. Placing the name on
        /// the axis can change how much room the side axes need, so their widths are recomputed.
        /// </summary>
        private static void OnYAxisNameLabelLocationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var chart = dependencyObject as Chart;
            // Returns early unless the old or the new value is AxisNameLocations.Axis. For
            // example, Axis to any other location passes and so does any location to Axis, while a
            // change between two non-Axis locations returns because neither side matches. The "is"
            // checks guard the casts, so a null or non-enum value counts as not Axis instead of
            // throwing.
            if (chart == null || ((!(e.OldValue is AxisNameLocations) || (AxisNameLocations)e.OldValue != AxisNameLocations.Axis) && (!(e.NewValue is AxisNameLocations) || (AxisNameLocations)e.NewValue != AxisNameLocations.Axis)))
                return;

            // The work is queued rather than run inline, so it happens after the current property
            // change finishes, at DataBind priority, once pending higher-priority dispatcher work
            // has run. The lambda captures the chart, and the checks inside it use the chart's
            // state at the time it runs, not at the time it was queued.
            chart.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        // With no axes there is nothing to size; the check is made inside the
                        // queued action so axes added or removed before it runs are taken into
                        // account.
                        if (chart.axes.Any())
                        {
                            // Drops the remembered widths for both side docks first, so each
                            // AdjustAxisWidth call below starts without a stored previous width
                            // for its side.
                            chart.lastAxisWidthDictionary.Remove(Dock.Left);
                            chart.lastAxisWidthDictionary.Remove(Dock.Right);
                            // Both sides are adjusted because the Y axes are placed at either the
                            // left or the right dock, and the change may affect either side.
                            chart.AdjustAxisWidth(Dock.Left);
                            chart.AdjustAxisWidth(Dock.Right);
                        }
                    }),
                DispatcherPriority.DataBind);
        }

        [Description("Alignment of the X axis name along the axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HorizontalAlignment XAxisNameLabelAlignment
        {
            get => (HorizontalAlignment)GetValue(XAxisNameLabelAlignmentProperty);
            set => SetValue(XAxisNameLabelAlignmentProperty, value);
        }

        [Description("Alignment of the Y axis name along the axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HorizontalAlignment YAxisNameLabelAlignment
        {
            get => (HorizontalAlignment)GetValue(YAxisNameLabelAlignmentProperty);
            set => SetValue(YAxisNameLabelAlignmentProperty, value);
        }

        [Description("True to display the Legend, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendVisible
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsLegendVisibleProperty);
            [DebuggerStepThrough] set => SetValue(IsLegendVisibleProperty, value);
        }

        [Description("True if the legend can be repositioned by the user using a mouse, false if it should be static")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendMovable
        {
            get => (bool)GetValue(IsLegendMovableProperty);
            set => SetValue(IsLegendMovableProperty, value);
        }

        /// <summary>
        /// Starting corner for the legend; per its description, the user can still move it freely
        /// afterwards.
        /// </summary>
        [Description("The default legend alignment (the user will be able to move the legend freely)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CornerAlignment LegendAlignment
        {
            get => (CornerAlignment)GetValue(LegendAlignmentProperty);
            set => SetValue(LegendAlignmentProperty, value);
        }

        [Description("Default Legend margin (distance from graph borders)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness LegendMargin
        {
            get => (Thickness)GetValue(LegendMarginProperty);
            set => SetValue(LegendMarginProperty, value);
        }

        [Description("Maximum number of displayed Legend items which will not cause the vertical scrollbar to be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int LegendCapacity
        {
            // Unboxed as int; the value is a count of legend items, and its description says a
            // scrollbar appears only when more items than this are shown.
            get => (int)GetValue(LegendCapacityProperty);
            set => SetValue(LegendCapacityProperty, value);
        }

        /// <summary>
        /// This property and IsDraggableWhenStacked share the same description text, so their
        /// separate roles are defined by the code that reads them, not by the attribute.
        /// </summary>
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableAlways
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsDraggableAlwaysProperty);
            [DebuggerStepThrough] set => SetValue(IsDraggableAlwaysProperty, value);
        }

        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableWhenStacked
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsDraggableWhenStackedProperty);
            [DebuggerStepThrough] set => SetValue(IsDraggableWhenStackedProperty, value);
        }

        /// <summary>
        /// An ObservableRangeCollection lets a caller watch additions and removals; assigning a new
        /// collection replaces the whole set of regions.
        /// </summary>
        [Description("List of region definitions to be displayed as colored regions on all Graphs' backgrounds.  The regions may overlap.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<Region> Regions
        {
            [DebuggerStepThrough] get => (ObservableRangeCollection<Region>)GetValue(RegionsProperty);
            [DebuggerStepThrough] set => SetValue(RegionsProperty, value);
        }

        [Description("True if the chart is busy displaying the data and a 'wait' animation should be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusy
        {
            // Only stores the flag; whether an animation is then shown also depends on
            // IsBusyAnimationEnabled below.
            [DebuggerStepThrough] get => (bool)GetValue(IsBusyProperty);
            [DebuggerStepThrough] set => SetValue(IsBusyProperty, value);
        }

        [Description("True if 'wait' animation should be shown when the chart is busy displaying data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusyAnimationEnabled
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsBusyAnimationEnabledProperty);
            [DebuggerStepThrough] set => SetValue(IsBusyAnimationEnabledProperty, value);
        }

        [Description("True to allow range selection.  The default value is true.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsSelectionAllowed
        {
            [DebuggerStepThrough] get => (bool)GetValue(IsSelectionAllowedProperty);
            [DebuggerStepThrough] set => SetValue(IsSelectionAllowedProperty, value);
        }

        [Description("Brush for painting the background of a selected region")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush SelectionBrush
        {
            [DebuggerStepThrough] get => (Brush)GetValue(SelectionBrushProperty);
            [DebuggerStepThrough] set => SetValue(SelectionBrushProperty, value);
        }

        /// <summary>
        /// The selection is stored in two forms: this one in X axis values, and SelectedRangePixels
        /// below in local pixels. Each is a separate dependency property with its own value.
        /// </summary>
        [Description("Selected range of values along the X axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRange
        {
            [DebuggerStepThrough] get => (Range<double>)GetValue(SelectedRangeProperty);
            [DebuggerStepThrough] set => SetValue(SelectedRangeProperty, value);
        }

        /// <summary>
        /// Range&lt;double&gt; in local pixel coordinates along the X axis, the same units as
        /// CursorLocalPosition.
        /// </summary>
        [Description("Selected range in pixels along the X axis in local coordinates")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRangePixels
        {
            [DebuggerStepThrough] get => (Range<double>)GetValue(SelectedRangePixelsProperty);
            [DebuggerStepThrough] set => SetValue(SelectedRangePixelsProperty, value);
        }

        /// <summary>
        /// Per its description, this applies only to the X axis; Y axis zoom is not preserved by
        /// this setting.
        /// </summary>
        [Description("True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data. Preserve zoom is applicable only for X axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PreserveZoomOnDataChange
        {
            get => (bool)GetValue(PreserveZoomOnDataChangeProperty);
            set => SetValue(PreserveZoomOnDataChangeProperty, value);
        }

        [Description("True to snap horizontal zoom to cursor position (if displayed) when zooming in/out using the keyboard")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool SnapHorizontalZoomToCursor
        {
            // Affects only keyboard zooming, as its description says; this accessor stores the
            // flag and does nothing else.
            get => (bool)GetValue(SnapHorizontalZoomToCursorProperty);
            set => SetValue(SnapHorizontalZoomToCursorProperty, value);
        }

        [Description("True to snap vertical zoom to 0.0 position (if displayed) when zooming in/out using the keyboard")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool SnapVerticalZoomToZero
        {
            get => (bool)GetValue(SnapVerticalZoomToZeroProperty);
            set => SetValue(SnapVerticalZoomToZeroProperty, value);
        }

        [Description("Indicates whether saved views should be cleared when new data series is displayed.  Default value: true.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ClearSavedViewsOnNewData
        {
            get => (bool)GetValue(ClearSavedViewsOnNewDataProperty);
            set => SetValue(ClearSavedViewsOnNewDataProperty, value);
        }

        /// <summary>
        /// Unlike the other properties here, this one carries no Description, Category, Browsable
        /// or serialization attributes, so a property grid shows it under its default category with
        /// no description text.
        /// </summary>
        public DataSeriesCollection ZeroIndexSeriesCollection
        {
            get => (DataSeriesCollection)GetValue(ZeroIndexSeriesCollectionProperty);
            set => SetValue(ZeroIndexSeriesCollectionProperty, value);
        }
    }
}
