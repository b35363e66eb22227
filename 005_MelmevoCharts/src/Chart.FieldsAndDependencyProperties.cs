/*
 * Holds the Chart control's per-instance state, its tuning constants and the dependency properties
 * that make up its bindable surface, plus its static and instance constructors. The static
 * constructor points the control at its default style and freezes the two default grid pens, which
 * every chart shares through property metadata. Each instance constructor gives the chart its own
 * threshold-line, region, group and series collections. It also subscribes to Loaded, the
 * axis-width routed event, the scroll timer's Tick, right-button preview and double-click. The
 * last two handlers copy each deck's IsMouseOver state onto the DataSeriesCollection bound to that
 * deck, so the flag matches the pointer at the moment of a right-click or double-click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Melmevo.Core.Win;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.Charts;

/// <summary>
///     Defines the graph which implements several graphs overlaid onto on another.
/// </summary>
[TemplatePart(Name = "PART_TopAxisPanel", Type = typeof(StackPanel))]
[TemplatePart(Name = "PART_TopAxis", Type = typeof(Axis))]
[TemplatePart(Name = "PART_BottomAxisPanel", Type = typeof(StackPanel))]
[TemplatePart(Name = "PART_BottomAxisPanel", Type = typeof(Axis))]
[TemplatePart(Name = "PART_SelectionLayer", Type = typeof(Rectangle))]
[TemplatePart(Name = "PART_SelectionRectangle", Type = typeof(Rectangle))]
[TemplatePart(Name = "PART_MarkerLayer", Type = typeof(Canvas))]
public partial class Chart : Control
{
    /// <summary>
    /// The list reference is readonly and created once, so code can add and remove axes but never
    /// swap in a different list.
    /// </summary>
    private readonly List<Axis> axes = [];
    private Axis topXAxis;
    private Axis bottomXAxis;
    private ItemsControl deckGrid;
    /// <summary>
    /// Keyed by Dock, so it keeps at most one remembered width per side of the chart; writing the
    /// same side again replaces the earlier width.
    /// </summary>
    private Dictionary<Dock, double> lastAxisWidthDictionary = [];
    /// <summary>
    /// Both coordinates are NaN, and NaN is unequal to every value, itself included. A test against
    /// this point must therefore use double.IsNaN on the coordinates; == or Equals on the doubles
    /// would never match.
    /// </summary>
    private static readonly Point nullPoint = new(double.NaN, double.NaN);
    private bool dataUpdatedBeforeLoading;

    /// <summary>
    /// A readonly per-instance lock, so two charts never contend on the same screenshot lock.
    /// </summary>
    private readonly SyncLock screenshotLock = new("ChartScreenshotLock", 5000);

    /// <summary>
    ///     The default JPEG quality for chart screenshots.
    /// </summary>
    private const int DefaultJpegQuality = 75;

    private bool templateApplied;

    private const double axisMargin = 2.0;
    private const double axisWidthGrowingMargin = 12.0;
    private const double axisWidthShrinkingThreshold = 20.0;
    private const double axisWidthShrinkingMargin = 8.0;

    /// <summary>
    /// The alpha of 40 out of 255 gives about 16% opacity over the ControlDark color's RGB. The
    /// system color is read once, when the type is initialized, so later system theme changes do
    /// not alter this pen.
    /// </summary>
    private static readonly Pen defaultMinorGridPen =
        new(new SolidColorBrush(Color.FromArgb(40, SystemColors.ControlDarkColor.R,
            SystemColors.ControlDarkColor.G, SystemColors.ControlDarkColor.B)), 1.0);

    /// <summary>
    /// The alpha of 64 out of 255 gives about 25% opacity over the darker ControlDarkDark color, so
    /// major grid lines show more strongly than minor ones drawn with the pen above.
    /// </summary>
    private static readonly Pen defaultMajorGridPen =
        new(new SolidColorBrush(Color.FromArgb(64, SystemColors.ControlDarkDarkColor.R,
            SystemColors.ControlDarkDarkColor.G, SystemColors.ControlDarkDarkColor.B)), 1.0);

    private const double minCursorScrollStep = 8.0;
    private const double scrollAccelerationAreaFraction = 0.2;
    private const double mouseScrollMarginFraction = 0.0;
    private const double mouseScrollStepFraction = 0.2;
    private const double keyboardScrollMarginFraction = 0.02;
    private const double keyboardScrollStepFraction = 1.0 / 3.0;
    /// <summary>
    /// At 20 ms per tick the scroll timer fires about 50 times a second while it runs.
    /// </summary>
    private static readonly TimeSpan scrollTimerInterval = TimeSpan.FromMilliseconds(20);

    private Graph scrollTimerGraph;
    private Graph panGraph;
    private Axis panAxis;
    private Graph moveCursorGraph;
    private double moveCursorStartValue;
    private Graph moveVerticalThresholdGraph;
    private double moveVerticalThresholdStartValue;
    private ThresholdLine moveVerticalThresholdActiveLine;
    private Graph translateGraph;
    private Axis translateAxis;
    private bool isDisposed;

    /// <summary>
    ///     Register a routed event for the event raised when the user selects a legend item.
    /// </summary>
    public static readonly RoutedEvent LegendItemClickedEvent = Legend.LegendItemClickedEvent.AddOwner(typeof(Chart));

    /// <summary>
    /// Keeping the notifiers in a readonly field holds a reference to each of them for as long as
    /// the chart itself is reachable.
    /// </summary>
    private readonly List<DependencyPropertyChangeNotifier> notifiers = [];

    /// <summary>
    /// Typed as object, so any value can be assigned without a type check at this level; every
    /// change, including a change to null, goes to OnDataSourcePropertyChanged.
    /// </summary>
    public static readonly DependencyProperty DataSourceProperty =
        DependencyProperty.Register(
            nameof(DataSource),
            typeof(object),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDataSourcePropertyChanged));

    /// <summary>
    /// The key is public, so code outside the class can still set the value through it; the
    /// read-only registration only stops callers who hold just the DependencyProperty.
    /// OnDataSeriesPropertyChanged runs when a different collection instance is stored, not when
    /// items are added to or removed from the current one.
    /// </summary>
    public static readonly DependencyPropertyKey DataSeriesCollectionPropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(DataSeriesCollection),
            typeof(ObservableRangeCollection<IDataSeries>),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDataSeriesPropertyChanged));

    /// <summary>
    /// Public read handle for the collection, usable for bindings and GetValue; SetValue through it
    /// throws because the property is read-only.
    /// </summary>
    public static readonly DependencyProperty DataSeriesCollectionProperty =
        DataSeriesCollectionPropertyKey.DependencyProperty;

    /// <summary>
    /// No change callback is registered, so replacing the groups collection triggers no chart logic
    /// of its own.
    /// </summary>
    public static readonly DependencyPropertyKey DataSeriesGroupsPropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(DataSeriesGroups),
            typeof(ObservableRangeCollection<DataSeriesCollection>),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty DataSeriesGroupsProperty = DataSeriesGroupsPropertyKey.DependencyProperty;

    public static readonly DependencyProperty IsStackedProperty =
        DependencyProperty.Register(
            nameof(IsStacked),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// BindsTwoWayByDefault makes a plain XAML binding TwoWay, so a series activated inside the
    /// chart flows back to the bound source. Every change runs OnActiveDataSeriesPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty ActiveDataSeriesProperty =
        DependencyProperty.Register(
            nameof(ActiveDataSeries),
            typeof(IDataSeries),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnActiveDataSeriesPropertyChanged));

    /// <summary>
    /// Two-way by default like ActiveDataSeries; its changes go to
    /// OnActiveDataSeriesInfoPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty ActiveDataSeriesInfoProperty =
        DependencyProperty.Register(
            nameof(ActiveDataSeriesInfo),
            typeof(DataSeriesInfo),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnActiveDataSeriesInfoPropertyChanged));

    public static readonly DependencyProperty StackInsertedToBottomProperty =
        DependencyProperty.Register(
            nameof(StackInsertedToBottom),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Read-only and seeded in the instance constructor, so each chart starts with its own empty
    /// list instead of a shared default.
    /// </summary>
    public static readonly DependencyPropertyKey VerticalThresholdLinesPropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(VerticalThresholdLines),
            typeof(FastBindingList<ThresholdLine>),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty VerticalThresholdLinesProperty =
        VerticalThresholdLinesPropertyKey.DependencyProperty;

    public static readonly DependencyProperty MinMaxPenProperty =
        DependencyProperty.Register(
            nameof(MinMaxPen),
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Defaults to 0.0.
    /// </summary>
    public static readonly DependencyProperty MovingWindowSizeProperty =
        DependencyProperty.Register(
            nameof(MovingWindowSize),
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsCursorVisibleProperty =
        DependencyProperty.Register(
            nameof(IsCursorVisible),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// AffectsRender makes WPF invalidate the chart's rendering whenever the cursor color changes.
    /// </summary>
    public static readonly DependencyProperty CursorColorProperty =
        DependencyProperty.Register(
            nameof(CursorColor),
            typeof(Color),
            typeof(Chart),
            new FrameworkPropertyMetadata(Colors.MidnightBlue, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty CursorWidthProperty =
        DependencyProperty.Register(
            nameof(CursorWidth),
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata((double) 1, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// The default double.MinValue acts as a value that no real on-screen position takes. Bindings
    /// default to TwoWay.
    /// </summary>
    public static readonly DependencyProperty CursorLocalPositionProperty =
        DependencyProperty.Register(
            nameof(CursorLocalPosition),
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(double.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    internal bool suppressCursorValueChange;
    internal bool suppressCursorLocalPositionChange;

    /// <summary>
    /// Two-way by default, so cursor moves made in the chart reach a bound view model without
    /// Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty CursorValueProperty =
        DependencyProperty.Register(
            nameof(CursorValue),
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty LineColorsProperty =
        DependencyProperty.Register(
            nameof(LineColors),
            typeof(IEnumerable<Color>),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty LineModeProperty =
        DependencyProperty.Register(
            nameof(LineMode),
            typeof(LineMode),
            typeof(Chart),
            new FrameworkPropertyMetadata(LineMode.Line, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Defaults to 6.0.
    /// </summary>
    public static readonly DependencyProperty MinLinePointDistanceProperty =
        DependencyProperty.Register(
            nameof(MinLinePointDistance),
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(6.0, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Together with the grid pen properties below, AffectsRender means toggling visibility or
    /// swapping a pen triggers a redraw.
    /// </summary>
    public static readonly DependencyProperty IsVerticalGridVisibleProperty =
        DependencyProperty.Register(
            nameof(IsVerticalGridVisible),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// The default is the shared frozen static pen. A caller who wants a different look must assign
    /// a new Pen; changing the default instance throws because it is frozen.
    /// </summary>
    public static readonly DependencyProperty MinorVerticalGridPenProperty =
        DependencyProperty.Register(
            nameof(MinorVerticalGridPen),
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMinorGridPen, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty MajorVerticalGridPenProperty =
        DependencyProperty.Register(
            nameof(MajorVerticalGridPen),
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMajorGridPen, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty IsHorizontalGridVisibleProperty =
        DependencyProperty.Register(
            nameof(IsHorizontalGridVisible),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty MinorHorizontalGridPenProperty =
        DependencyProperty.Register(
            nameof(MinorHorizontalGridPen),
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMinorGridPen, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Major and minor horizontal pens share the same two static defaults as the vertical ones, so
    /// both grid directions look alike unless a pen is overridden.
    /// </summary>
    public static readonly DependencyProperty MajorHorizontalGridPenProperty =
        DependencyProperty.Register(
            nameof(MajorHorizontalGridPen),
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMajorGridPen, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty IsXAxisVisibleProperty =
        DependencyProperty.Register(
            nameof(IsXAxisVisible),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsYAxisVisibleProperty =
        DependencyProperty.Register(
            nameof(IsYAxisVisible),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty XAxisNameLabelLocationProperty =
        DependencyProperty.Register(
            nameof(XAxisNameLabelLocation),
            typeof(AxisNameLocations),
            typeof(Chart),
            new FrameworkPropertyMetadata(AxisNameLocations.Axis, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Only the Y-axis label location has a change callback; changing the X-axis location runs no
    /// chart code of its own.
    /// </summary>
    public static readonly DependencyProperty YAxisNameLabelLocationProperty =
        DependencyProperty.Register(
            nameof(YAxisNameLabelLocation),
            typeof(AxisNameLocations),
            typeof(Chart),
            new FrameworkPropertyMetadata(AxisNameLocations.Axis, FrameworkPropertyMetadataOptions.None,
                OnYAxisNameLabelLocationPropertyChanged));

    public static readonly DependencyProperty XAxisNameLabelAlignmentProperty =
        DependencyProperty.Register(
            nameof(XAxisNameLabelAlignment),
            typeof(HorizontalAlignment),
            typeof(Chart),
            new FrameworkPropertyMetadata(HorizontalAlignment.Right, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty YAxisNameLabelAlignmentProperty =
        DependencyProperty.Register(
            nameof(YAxisNameLabelAlignment),
            typeof(HorizontalAlignment),
            typeof(Chart),
            new FrameworkPropertyMetadata(HorizontalAlignment.Right, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsLegendVisibleProperty =
        DependencyProperty.Register(
            nameof(IsLegendVisible),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsLegendMovableProperty =
        DependencyProperty.Register(
            nameof(IsLegendMovable),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty LegendAlignmentProperty =
        DependencyProperty.Register(
            nameof(LegendAlignment),
            typeof(CornerAlignment),
            typeof(Chart),
            new FrameworkPropertyMetadata(CornerAlignment.TopRight, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty LegendMarginProperty =
        DependencyProperty.Register(
            nameof(LegendMargin),
            typeof(Thickness),
            typeof(Chart),
            new FrameworkPropertyMetadata(new Thickness(8), FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Defaults to 8.
    /// </summary>
    public static readonly DependencyProperty LegendCapacityProperty =
        DependencyProperty.Register(
            nameof(LegendCapacity),
            typeof(int),
            typeof(Chart),
            new FrameworkPropertyMetadata(8, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsDraggableAlwaysProperty =
        DependencyProperty.Register(
            nameof(IsDraggableAlways),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsDraggableWhenStackedProperty =
        DependencyProperty.Register(
            nameof(IsDraggableWhenStacked),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty RegionsProperty =
        DependencyProperty.Register(
            nameof(Regions),
            typeof(ObservableRangeCollection<Region>),
            typeof(Chart),
            new FrameworkPropertyMetadata(new ObservableRangeCollection<Region>(), FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsBusyProperty =
        DependencyProperty.Register(
            nameof(IsBusy),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsBusyAnimationEnabledProperty =
        DependencyProperty.Register(
            nameof(IsBusyAnimationEnabled),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty IsSelectionAllowedProperty =
        DependencyProperty.Register(
            nameof(IsSelectionAllowed),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// The default is the system HotTrackBrush, so the selection color follows the desktop color
    /// scheme that is current when the metadata is created.
    /// </summary>
    public static readonly DependencyProperty SelectionBrushProperty =
        DependencyProperty.Register(
            nameof(SelectionBrush),
            typeof(Brush),
            typeof(Chart),
            new FrameworkPropertyMetadata(SystemColors.HotTrackBrush, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Both the value range and the pixel range start as Range&lt;double&gt;.Empty and change
    /// independently of each other.
    /// </summary>
    public static readonly DependencyProperty SelectedRangeProperty =
        DependencyProperty.Register(
            nameof(SelectedRange),
            typeof(Range<double>),
            typeof(Chart),
            new FrameworkPropertyMetadata(Range<double>.Empty, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty SelectedRangePixelsProperty =
        DependencyProperty.Register(
            nameof(SelectedRangePixels),
            typeof(Range<double>),
            typeof(Chart),
            new FrameworkPropertyMetadata(Range<double>.Empty, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty PreserveZoomOnDataChangeProperty =
        DependencyProperty.Register(
            nameof(PreserveZoomOnDataChange),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty SnapHorizontalZoomToCursorProperty =
        DependencyProperty.Register(
            nameof(SnapHorizontalZoomToCursor),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty SnapVerticalZoomToZeroProperty =
        DependencyProperty.Register(
            nameof(SnapVerticalZoomToZero),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty ClearSavedViewsOnNewDataProperty =
        DependencyProperty.Register(
            nameof(ClearSavedViewsOnNewData),
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

    public static readonly DependencyProperty ZeroIndexSeriesCollectionProperty =
        DependencyProperty.Register(
            nameof(ZeroIndexSeriesCollection),
            typeof(DataSeriesCollection),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// Registered as attached with Inherits, so the value set on the chart flows down the element
    /// tree and descendants can read it without a binding.
    /// </summary>
    public static readonly DependencyProperty DisplayedElementsProperty =
        DependencyProperty.RegisterAttached(
            nameof(DisplayedElements),
            typeof(ChartElements),
            typeof(Chart),
            new FrameworkPropertyMetadata(ChartElements.All, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Inherits lets nested elements pick up the chart's mouse navigation mode through property
    /// value inheritance, unless they set their own.
    /// </summary>
    public static readonly DependencyProperty MouseNavigationModeProperty =
        DependencyProperty.RegisterAttached(
            nameof(MouseNavigationMode),
            typeof(MouseNavigationMode),
            typeof(Chart),
            new FrameworkPropertyMetadata(MouseNavigationMode.Standard, FrameworkPropertyMetadataOptions.Inherits));

    public static readonly DependencyProperty CustomMouseNavigationBindingsProperty =
        DependencyProperty.Register(
            nameof(CustomMouseNavigationBindings),
            typeof(InputBindingCollection),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Inherits works here the same way as for the mouse mode above.
    /// </summary>
    public static readonly DependencyProperty KeyboardNavigationModeProperty =
        DependencyProperty.RegisterAttached(
            nameof(KeyboardNavigationMode),
            typeof(KeyboardNavigationMode),
            typeof(Chart),
            new FrameworkPropertyMetadata(KeyboardNavigationMode.Standard, FrameworkPropertyMetadataOptions.Inherits));

    public static readonly DependencyProperty CustomKeyboardNavigationBindingsProperty =
        DependencyProperty.Register(
            nameof(CustomKeyboardNavigationBindings),
            typeof(InputBindingCollection),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Registered without metadata, so the default is null until a command is assigned.
    /// </summary>
    public static readonly DependencyProperty AutoScaleCommandProperty =
        DependencyProperty.Register(nameof(AutoScaleCommand), typeof(MelmevoCommand), typeof(Chart));

    public static readonly DependencyProperty RangeSelectedComamndProperty =
        DependencyProperty.RegisterAttached(nameof(RangeSelectedComamnd), typeof(ICommand), typeof(Chart));

    public static readonly DependencyProperty VerticalThresholdLineDraggedCommandProperty =
        DependencyProperty.RegisterAttached(nameof(VerticalThresholdLineDraggedCommand), typeof(ICommand),
            typeof(Chart));

    public static readonly DependencyProperty CursorDragStartedCommandProperty =
        DependencyProperty.RegisterAttached(nameof(CursorDragStartedCommand), typeof(ICommand), typeof(Chart));

    public static readonly DependencyProperty CursorDragFinishedCommandProperty =
        DependencyProperty.RegisterAttached(nameof(CursorDragFinishedCommand), typeof(ICommand), typeof(Chart));

    public static readonly DependencyProperty EscapeMouseCaptureCommandProperty =
        DependencyProperty.Register(nameof(EscapeMouseCaptureCommand), typeof(MelmevoCommand), typeof(Chart));
    /// <summary>
    /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so the tick
    /// handler can touch the chart's elements directly. It is only configured in the constructor
    /// and does not run until Start is called.
    /// </summary>
    private readonly DispatcherTimer scrollTimer = new();
    /// <summary>
    /// Ten slots, allocated up front.
    /// </summary>
    private DisplayedRangeInfo[] storedViews = new DisplayedRangeInfo[10];

    /// <summary>
    ///     The chart elements included in screenshots by default.
    /// </summary>
    private const ChartElements defaultChartScreenshotElements = (ChartElements) 268432895;

    /// <summary>
    ///     Initializes static members of the <see cref="Chart" /> class.
    /// </summary>
    static Chart()
    {
        // Makes WPF look up the theme style keyed by typeof(Chart); that style supplies the
        // control template with the PART_ elements named in the attributes.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
        // Freezing makes the shared pens immutable and usable from any thread. It is also what
        // lets one instance serve as the metadata default for every chart; any attempt to modify
        // them afterwards throws.
        defaultMinorGridPen.Freeze();
        defaultMajorGridPen.Freeze();
    }

    private bool zoomedInFullHorizontal;

    /// <summary>
    ///     Initializes a new instance of the <see cref="Chart" /> class.
    /// </summary>
    public Chart()
    {
        // A read-only property can only be set through its key. Each chart gets a fresh, empty
        // list here.
        SetValue(VerticalThresholdLinesPropertyKey,
            new FastBindingList<ThresholdLine>(new List<ThresholdLine>()));
        // Each chart gets its own regions collection so that charts never share regions.
        SetCurrentValue(RegionsProperty, new ObservableRangeCollection<Region>());
        // Created per instance so that two charts never share group or series lists.
        DataSeriesGroups = new ObservableRangeCollection<DataSeriesCollection>();
        DataSeriesCollection = new ObservableRangeCollection<IDataSeries>();
        // Load-time work runs through OnLoaded.
        Loaded += OnLoaded;
        InitializeCommandBindings();
        // AddHandler takes a Delegate, so the method group is cast to RoutedEventHandler to fix
        // its delegate type.
        AddHandler(Axis.DesiredWidthChangedEvent, (RoutedEventHandler) OnAxisDesiredWidthChanged);
        // The interval and the Tick handler are set together here; starting the timer is left to
        // the scroll logic.
        scrollTimer.Interval = scrollTimerInterval;
        scrollTimer.Tick += OnScrollTimerTick;
        // The Preview event tunnels from the root toward the clicked element. The mouse-over flags
        // are therefore refreshed before child elements handle the same right-click.
        PreviewMouseRightButtonDown += Chart_PreviewRightMouseButtonDown;
        MouseDoubleClick += Chart_MouseDoubleClick;
    }
    /// <summary>
    /// Refreshes the flags on a double-click, so handlers that run afterwards see which deck's
    /// series were under the pointer.
    /// </summary>
    private void Chart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        UpdateMouseOverdataSeries();
    }
    private void Chart_PreviewRightMouseButtonDown(object sender, MouseButtonEventArgs e)
    {

        UpdateMouseOverdataSeries();
    }
    /// <summary>
    /// Walks every deck and copies the WPF IsMouseOver value, which is true when the pointer is
    /// over the deck or any of its descendants, onto the deck's DataSeriesCollection. Flags are set
    /// to false as well as true, so a deck that was hovered before is cleared. Decks whose
    /// DataContext is not a DataSeriesCollection are skipped.
    /// </summary>
    private void UpdateMouseOverdataSeries()
    {
        // When Decks is null the method does nothing and leaves all flags as they were.
        if (Decks != null)
        {
            foreach (var deck in Decks)
            {
                if (deck.DataContext is DataSeriesCollection dataSeriesCollection)
                {
                    dataSeriesCollection.IsMouseOver= deck.IsMouseOver;
                }
            }
        }
    }
}
