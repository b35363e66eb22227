namespace Melmevo.Charts;

using Melmevo.Core.Win;
using Melmevo.DataTypes;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public partial class Chart
{
    /// <summary>To inform the chart that a deck is busy.</summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDeckIsBusyChanged(object sender, EventArgs e)
    {
        // The chart counts as busy while any deck is busy, so it clears only once every deck
        // reports idle. With no decks, Any is false and the chart is not busy.
        this.IsBusy = this.Decks.Any(d => d.IsBusy);
    }

    /// <summary>Shows every deck with all of its series fully expanded.</summary>
    private void ShowWholeRanges()
    {
        // Before loading there is nothing to expand. The request is kept in a flag instead of
        // being dropped.
        if (!this.IsLoaded)
        {
            this.dataUpdatedBeforeLoading = true;
            return;
        }

        foreach (var deck in this.Decks)
        {
            deck.Graph.UpdateRanges(true);
        }
    }

    /// <summary>Gets the <see cref="Chart.DisplayedElementsProperty"/> of the specified object.</summary>
    /// <param name="obj">The object to which the property is attached.</param>
    /// <returns>The <see cref="Chart.DisplayedElementsProperty"/> value.</returns>
    public static ChartElements GetDisplayedElements(DependencyObject obj)
    {
        return (ChartElements)obj.GetValue(DisplayedElementsProperty);
    }

    /// <summary>Sets the <see cref="Chart.DisplayedElementsProperty"/> of the specified object.</summary>
    /// <param name="obj">The object to which the property is attached.</param>
    /// <param name="value">The new value.</param>
    public static void SetDisplayedElements(DependencyObject obj, ChartElements value)
    {
        obj.SetValue(DisplayedElementsProperty, value);
    }

    /// <summary>Gets the <see cref="Chart.MouseNavigationModeProperty"/> of the specified object.</summary>
    /// <param name="obj">The object to which the property is attached.</param>
    /// <returns>The <see cref="Chart.MouseNavigationModeProperty"/> value.</returns>
    public static MouseNavigationMode GetMouseNavigationMode(DependencyObject obj)
    {
        return (MouseNavigationMode)obj.GetValue(MouseNavigationModeProperty);
    }

    /// <summary>Sets the <see cref="Chart.MouseNavigationModeProperty"/> of the specified object.</summary>
    /// <param name="obj">The object to which the property is attached.</param>
    /// <param name="value">The new value.</param>
    public static void SetMouseNavigationMode(DependencyObject obj, MouseNavigationMode value)
    {
        obj.SetValue(MouseNavigationModeProperty, value);
    }

    /// <summary>Gets or sets the property of the current object</summary>
    [System.ComponentModel.Description("Mouse navigation mode")]
    [System.ComponentModel.Category("Common")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public MouseNavigationMode MouseNavigationMode
    {
        get { return (MouseNavigationMode)this.GetValue(MouseNavigationModeProperty); }
        set { this.SetValue(MouseNavigationModeProperty, value); }
    }

    /// <summary>Gets or sets the property of the current object</summary>
    [System.ComponentModel.Description("Collection of mouse/touch bindings used when MouseNavigationMode is set to Custom")]
    [System.ComponentModel.Category("Common")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public InputBindingCollection CustomMouseNavigationBindings
    {
        get { return (InputBindingCollection)this.GetValue(CustomMouseNavigationBindingsProperty); }
        set { this.SetValue(CustomMouseNavigationBindingsProperty, value); }
    }

    /// <summary>Gets the <see cref="Chart.KeyboardNavigationModeProperty"/> of the specified object.</summary>
    /// <param name="obj">The object to which the property is attached.</param>
    /// <returns>The <see cref="Chart.KeyboardNavigationModeProperty"/> value.</returns>
    public static KeyboardNavigationMode GetKeyboardNavigationMode(DependencyObject obj)
    {
        return (KeyboardNavigationMode)obj.GetValue(KeyboardNavigationModeProperty);
    }

    /// <summary>Sets the <see cref="Chart.KeyboardNavigationModeProperty"/> of the specified object.</summary>
    /// <param name="obj">The object to which the property is attached.</param>
    /// <param name="value">The new value.</param>
    public static void SetKeyboardNavigationMode(DependencyObject obj, KeyboardNavigationMode value)
    {
        obj.SetValue(KeyboardNavigationModeProperty, value);
    }

    /// <summary>Gets or sets the property of the current object</summary>
    [System.ComponentModel.Description("Keyboard navigation mode")]
    [System.ComponentModel.Category("Common")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public KeyboardNavigationMode KeyboardNavigationMode
    {
        get { return (KeyboardNavigationMode)this.GetValue(KeyboardNavigationModeProperty); }
        set { this.SetValue(KeyboardNavigationModeProperty, value); }
    }

    /// <summary>Gets or sets the property of the current object</summary>
    [System.ComponentModel.Description("Collection of keyboard bindings used when KeyboardNavigationMode is set to Custom")]
    [System.ComponentModel.Category("Common")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public InputBindingCollection CustomKeyboardNavigationBindings
    {
        get { return (InputBindingCollection)this.GetValue(CustomKeyboardNavigationBindingsProperty); }
        set { this.SetValue(CustomKeyboardNavigationBindingsProperty, value); }
    }

    /// <summary>Gets the list of decks in this chart</summary>
    public IEnumerable<Deck> Decks
    {
        get
        {
            // The visual tree is searched again on every access, so the result is empty until the
            // decks exist as visual children. Sorting by GraphIndex makes FirstOrDefault return
            // the deck with the lowest index, which the zoom-point helpers rely on.
            return this.FindVisualChildren<Deck>().OrderBy(d => d.GraphIndex);
        }
    }

    /// <summary>
    /// Gets and sets a boolean value that when set to true causes the data in series objects to be stored
    /// in the large object heap which may be implicitly garbage collected. This setting affects all charts.
    /// </summary>
    public static bool UseLargeObjectHeap
    {
        // Static and forwarded to Subsampling, so a change applies to every chart in the process.
        [DebuggerStepThrough]
        get
        {
            return Subsampling.UseLargeObjectHeap;
        }

        [DebuggerStepThrough]
        set
        {
            Subsampling.UseLargeObjectHeap = value;
        }
    }

    /// <summary>
    /// Gets the first of the user specified colors
    ///
    /// Users are able to specify the colors that are used, via the LineColors Property, this property
    /// returns the first colour specified.
    /// </summary>
    public Color FirstColor
    {
        get
        {
            // Red is returned when no colors are set. After the Any check, FirstOrDefault always
            // returns an actual entry.
            if (this.LineColors == null || !this.LineColors.Any()) // No colors specified return default.
            {
                return Colors.Red;
            }

            return this.LineColors.FirstOrDefault();
        }
    }

    /// <summary>
    /// Gets an array of <see cref="DisplayedRangeInfo" /> that stores the current displayed ranges of the chart.
    /// Views can subsequently restored by setting <see cref="SavedViews"/>
    /// </summary>
    public DisplayedRangeInfo[] SavedViews
    {
        // The array reference itself is returned and stored, so changes to its elements also
        // change the chart's saved views.
        [DebuggerStepThrough]
        get
        {
            return this.storedViews;
        }

        [DebuggerStepThrough]
        set
        {
            this.storedViews = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the position of the fixed point cursor on
    /// the screen (fixed point in value)
    /// </summary>
    private double DraggedObjectLocalPosition
    {
        // This is an alias for CursorLocalPosition, so writing either one changes both.
        get => CursorLocalPosition;
        set => CursorLocalPosition = value;
    }

    /// <summary>
    /// Gets or sets a value indicating the position of the fixed point cursor
    /// in cartesian space (fixed point in coordinate)
    /// </summary>
    private double DraggedObjectValue
    {
        // This is an alias for CursorValue, so writing either one changes both.
        get => CursorValue;
        set => CursorValue = value;
    }

    /// <summary>
    /// Gets a value that indicates whether the Charts.Chart object has been
    /// disposed.
    /// </summary>
    public bool IsDisposed
    {
        [DebuggerStepThrough]
        get
        {
            return this.isDisposed;
        }
    }

    /// <summary>Gets or sets the auto scale Y axis data command</summary>
    public MelmevoCommand AutoScaleCommand
    {
        get { return (MelmevoCommand)this.GetValue(AutoScaleCommandProperty); }
        set { this.SetValue(AutoScaleCommandProperty, value); }
    }

    /// <summary>Command to determine if Auto scale can be performed</summary>
    /// <param name="parameter">null</param>
    /// <returns>true if auto scale can be executed</returns>
    private bool CanAutoScale(object parameter)
    {
        return true;
    }


    /// <summary>Execute the auto scale command</summary>
    /// <param name="parameter">
    /// Index of the Graph
    /// </param>
    internal void OnAutoScale(object parameter)
    {
        {
            // The parameter must be a boxed int graph index. Any other type throws
            // InvalidCastException, and null throws NullReferenceException.
            var index = (int)parameter;
            // If no series has this GraphIndex, range stays null and the method changes nothing.
            var series = this.DataSeriesCollection.Where(c => c.GraphIndex == index).ToList();
            Range<double>? range = null;
            Range<double>? fullrange = null;

            series.ForEach(c =>
            {
                // The first series seeds both ranges, and each later series widens them through
                // Merge. The result covers the lowest and highest values of every series on the
                // graph.
                if (range == null)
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

            if (range != null)
            {
                // Adds a margin of a tenth of the visible width on each side. For example, visible
                // Y of 2..50 has width 48, so max is 54.8 and min is -2.8.
                var max = range.Value.Max + (range.Value.Width / 10.0);
                var min = range.Value.Min - (range.Value.Width / 10.0);

                // A margin that dips below zero is dropped when the data never goes negative. In
                // the example, min -2.8 becomes 2 because the full minimum is not below zero,
                // while max stays 54.8.
                if (min < 0.0)
                {
                    if (fullrange.Value.Min >= 0.0)
                    {
                        min = range.Value.Min;
                    }
                }

                // Every series on the graph gets the same range, so they share one vertical scale.
                series.ForEach(c => c.SetAutoScaleY(new Range<double>(min, max)));
            }
        }
    }

    /// <summary>Gets or sets the Apply Y axis default range</summary>
    public MelmevoCommand ApplyYAxisDefaultRangeCommand
    {
        get { return (MelmevoCommand)this.GetValue(ApplyYAxisDefaultRangeCommandProperty); }
        set { this.SetValue(ApplyYAxisDefaultRangeCommandProperty, value); }
    }

    /// <summary>Command to determine if Apply Y axis default range can be performed</summary>
    /// <param name="parameter">null</param>
    /// <returns>true</returns>
    private bool CanApplyYAxisDefaultRange(object parameter)
    {
        return true;
    }

    /// <summary>Execute the Apply Y axis default range</summary>
    /// <param name="parameter">Not Used.</param>
    private void OnApplyYAxisDefaultRange(object parameter)
    {
        // Each vertical axis must have a DataSeriesCollection as its DataContext. The hard cast
        // throws on any other type.
        var axesY = this.axes.Where(a => a.Orientation == Orientation.Vertical);
        foreach (var axisControl in axesY)
        {
            var dataSeriesCollection = ((DataSeriesCollection)axisControl.DataContext);
            if (dataSeriesCollection.Count > 0)
            {
                // The first series' DefaultRangeY is applied to every series on the axis. If it
                // equals default(Range<double>), the axis keeps its current ranges.
                if (dataSeriesCollection[0].DefaultRangeY != default(Range<double>))
                {
                    foreach (var dataSeries in dataSeriesCollection)
                    {
                        dataSeries.DisplayedRangeY = dataSeriesCollection[0].DefaultRangeY;
                    }
                }
            }
        }
    }

    /// <summary>Gets or sets the range selection command</summary>
    public ICommand RangeSelectedComamnd
    {
        get { return (ICommand)this.GetValue(RangeSelectedComamndProperty); }
        set { this.SetValue(RangeSelectedComamndProperty, value); }
    }
    /// <summary>Gets or sets the Vertical Threshold Line command</summary>
    public ICommand VerticalThresholdLineDraggedCommand
    {
        get { return (ICommand)this.GetValue(VerticalThresholdLineDraggedCommandProperty); }
        set { this.SetValue(VerticalThresholdLineDraggedCommandProperty, value); }
    }
    /// <summary>Gets or sets the cursor drag started command</summary>
    public ICommand CursorDragStartedCommand
    {
        get { return (ICommand)this.GetValue(CursorDragStartedCommandProperty); }
        set { this.SetValue(CursorDragStartedCommandProperty, value); }
    }

    /// <summary>Gets or sets the cursor drag finished command</summary>
    public ICommand CursorDragFinishedCommand
    {
        get { return (ICommand)this.GetValue(CursorDragFinishedCommandProperty); }
        set { this.SetValue(CursorDragFinishedCommandProperty, value); }
    }

    private void CommandZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // If the parameter is not a ZoomArgs, CanExecute stays false.
        var args = e.Parameter as ZoomArgs;
        if (args == null)
            return;

        e.CanExecute = CanZoom(e.OriginalSource, args.Direction, args.Orientation);
    }

    private void CommandZoomInHorizontal_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // After a full horizontal zoom-in, stepwise horizontal zoom-in stays disabled until a
        // later horizontal or combined zoom clears the flag.
        e.CanExecute = !this.zoomedInFullHorizontal && CanZoom(e.OriginalSource, ZoomDirection.ZoomIn, ZoomOrientation.Horizontal);
    }

    private void CommandZoomOutHorizontal_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomOut, ZoomOrientation.Horizontal);
    }

    private void CommandZoomInVertical_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomIn, ZoomOrientation.Vertical);
    }

    private void CommandZoomOutVertical_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomOut, ZoomOrientation.Vertical);
    }

    private void CommandZoomOut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = CanZoom(e.OriginalSource, ZoomDirection.ZoomOut, ZoomOrientation.Both);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Originally written and analysed")]
    private void CommandZoom_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var args = e.Parameter as ZoomArgs;
        if (args == null)
            return;

        Zoom(e.OriginalSource as FrameworkElement, args);
    }

    private void CommandZoomInHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // With no decks there is nothing to zoom, so the handler returns before looking for a zoom
        // point.
        if (!this.Decks.Any())
            return; // No Decks Do Nothing

        // Get the first Cursor if snap is enabled and someone has clicked with the context menu
        var point = GetHorizontalZoomPoint();
        // Any non-null command parameter selects the slow ratio. A null parameter uses the normal
        // keyboard ratio.
        var ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomIn, ratio, point));
    }

    private void CommandZoomOutHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        if (!this.Decks.Any())
            return; // No Decks Do Nothing

        // Get the first Cursor if snap is enabled and someone has clicked with the context menu
        var point = GetHorizontalZoomPoint();
        var ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomOut, ratio, point));
    }

    private void CommandZoomInVertical_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Get the first Cursor if snap is enabled and someone has clicked with the context menu
        var point = GetVerticalZoomPoint();
        var ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomIn, ratio, point));
    }

    private void CommandZoomOutVertical_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Get the first Cursor if snap is enabled and someone has clicked with the context menu
        var point = GetVerticalZoomPoint();
        var ratio = e.Parameter != null ? ChartNavigation.KeyboardSlowZoomRatio : ChartNavigation.KeyboardZoomRatio;
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomOut, ratio, point));
    }

    private void CommandZoomInFullHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
    {

        // Get the first Cursor if snap is enabled and someone has clicked with the context menu
        var point = GetHorizontalZoomPoint();
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomIn, double.MaxValue, point));
        // The flag must be set after Zoom, because Zoom clears it for horizontal zooms. Setting it
        // first would be undone at once, and the zoom-in-horizontal command would stay enabled.
        this.zoomedInFullHorizontal = true;
    }

    private void CommandZoomOutFullHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // No snap point is computed for a full zoom-out. ZoomAxis takes its default-range path
        // only for ratio double.MaxValue, ZoomOut and a location whose coordinates are NaN.
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Horizontal, ZoomDirection.ZoomOut, double.MaxValue, nullPoint));
    }

    private void CommandZoomInFullVertical_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Get the first Cursor if snap is enabled and someone has clicked with the context menu
        var point = GetVerticalZoomPoint();
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomIn, double.MaxValue, point));
    }

    private void CommandZoomOutFullVertical_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Vertical, ZoomDirection.ZoomOut, double.MaxValue, nullPoint));
    }

    private void CommandZoomOutFull_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        Zoom(e.OriginalSource as FrameworkElement, new ZoomArgs(ZoomOrientation.Both, ZoomDirection.ZoomOut, double.MaxValue, nullPoint));
    }
}
