namespace Melmevo.Charts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Melmevo.Core.Win;
    using Melmevo.DataTypes;
    using Melmevo.DataTypes.Win;
    using Melmevo.Utilities;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using Point = System.Windows.Point;

    /// <summary>
    /// Represents a control that displays data with the use of <see cref="Axis"/> and <see cref="Graph"/> elements.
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
        /// Takes the RGB of the system dark control colour and replaces its alpha with 40 of 255,
        /// about 16% opacity, for a faint minor grid. The colour is read once at type
        /// initialization, so a later system colour change is not picked up. This one instance is
        /// the default for both minor grid pens on every chart, and freezing the pen also freezes
        /// its brush.
        /// </summary>
        private static readonly Pen defaultMinorGridPen = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(40, SystemColors.ControlDarkColor.R, SystemColors.ControlDarkColor.G, SystemColors.ControlDarkColor.B)), 1.0);

        /// <summary>
        /// Alpha 64 of 255 is about 25% opacity, so major grid lines stay stronger than minor ones
        /// at 16%. This instance is shared as the default for both major grid pens on every chart.
        /// </summary>
        private static readonly Pen defaultMajorGridPen = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(64, SystemColors.ControlDarkDarkColor.R, SystemColors.ControlDarkDarkColor.G, SystemColors.ControlDarkDarkColor.B)), 1.0);

        /// <summary>
        /// Identifies the LegendItemClicked routed event.
        /// </summary>
        public static readonly RoutedEvent LegendItemClickedEvent = Legend.LegendItemClickedEvent.AddOwner(typeof(Chart));

        /// <summary>
        /// Identifies the <see cref="DataSource"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(Chart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDataSourcePropertyChanged));

        /// <summary>
        /// Identifies the DataSeriesCollectionPropertyKey DependencyPropertyKey.
        /// </summary>
        public static readonly DependencyPropertyKey DataSeriesCollectionPropertyKey = DependencyProperty.RegisterReadOnly("DataSeriesCollection", typeof(ObservableRangeCollection<IDataSeries>), typeof(Chart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDataSeriesPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="DataSeriesCollection"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DataSeriesCollectionProperty = DataSeriesCollectionPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the DataSeriesGroupsPropertyKey DependencyPropertyKey.
        /// </summary>
        public static readonly DependencyPropertyKey DataSeriesGroupsPropertyKey = DependencyProperty.RegisterReadOnly("DataSeriesGroups", typeof(ObservableRangeCollection<DataSeriesCollection>), typeof(Chart), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="DataSeriesGroups"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DataSeriesGroupsProperty = DataSeriesGroupsPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="IsStacked"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsStackedProperty = DependencyProperty.Register(
            "IsStacked",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="ActiveDataSeries"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ActiveDataSeriesProperty =
            DependencyProperty.Register(
                "ActiveDataSeries",
                typeof(IDataSeries),
                typeof(Chart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveDataSeriesPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ActiveDataSeriesInfo"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty =
            DependencyProperty.Register(
                "ActiveDataSeriesInfo",
                typeof(DataSeriesInfo),
                typeof(Chart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveDataSeriesInfoPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="StackInsertedToBottom"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty StackInsertedToBottomProperty =
            DependencyProperty.Register(
                "StackInsertedToBottom",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.None));
        
        /// <summary>
        /// Identifies the VerticalThresholdLinesPropertyKey DependencyPropertyKey.
        /// </summary>
        public static readonly DependencyPropertyKey VerticalThresholdLinesPropertyKey = DependencyProperty.RegisterReadOnly("VerticalThresholdLines", typeof(FastBindingList<ThresholdLine>), typeof(Chart), new FrameworkPropertyMetadata(null));
        
        /// <summary>
        /// Identifies the <see cref="VerticalThresholdLines"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty VerticalThresholdLinesProperty = VerticalThresholdLinesPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="MinMaxPen"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MinMaxPenProperty = DependencyProperty.Register(
            "MinMaxPen",
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="MovingWindowSize"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MovingWindowSizeProperty = DependencyProperty.Register(
            "MovingWindowSize",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(0.0,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsCursorVisible"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsCursorVisibleProperty = DependencyProperty.Register(
            "IsCursorVisible",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="CursorColor"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CursorColorProperty = DependencyProperty.Register(
            "CursorColor",
            typeof(Color),
            typeof(Chart),
            new FrameworkPropertyMetadata(Colors.MidnightBlue,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="CursorWidth"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CursorWidthProperty = DependencyProperty.Register(
            "CursorWidth",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="CursorLocalPosition"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CursorLocalPositionProperty = DependencyProperty.Register(
            "CursorLocalPosition",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(double.MinValue,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="CursorValue"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CursorValueProperty = DependencyProperty.Register(
            "CursorValue",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="LineColors"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty LineColorsProperty = DependencyProperty.Register(
            "LineColors",
            typeof(IEnumerable<Color>),
            typeof(Chart),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="LineMode"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty LineModeProperty = DependencyProperty.Register(
            "LineMode",
            typeof(LineMode),
            typeof(Chart),
            new FrameworkPropertyMetadata(LineMode.Line,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="MinLinePointDistance"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MinLinePointDistanceProperty = DependencyProperty.Register(
            "MinLinePointDistance",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(6.0,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsVerticalGridVisible"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsVerticalGridVisibleProperty = DependencyProperty.Register(
            "IsVerticalGridVisible",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="MinorVerticalGridPen"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MinorVerticalGridPenProperty = DependencyProperty.Register(
            "MinorVerticalGridPen",
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMinorGridPen,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="MajorVerticalGridPen"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MajorVerticalGridPenProperty = DependencyProperty.Register(
            "MajorVerticalGridPen",
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMajorGridPen,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="IsHorizontalGridVisible"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalGridVisibleProperty = DependencyProperty.Register(
            "IsHorizontalGridVisible",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="MinorHorizontalGridPen"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MinorHorizontalGridPenProperty = DependencyProperty.Register(
            "MinorHorizontalGridPen",
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMinorGridPen,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="MajorHorizontalGridPen"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MajorHorizontalGridPenProperty = DependencyProperty.Register(
            "MajorHorizontalGridPen",
            typeof(Pen),
            typeof(Chart),
            new FrameworkPropertyMetadata(defaultMajorGridPen,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="IsXAxisVisible"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsXAxisVisibleProperty = DependencyProperty.Register(
            "IsXAxisVisible",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsYAxisVisible"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsYAxisVisibleProperty = DependencyProperty.Register(
            "IsYAxisVisible",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="XAxisNameLabelLocation"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty XAxisNameLabelLocationProperty = DependencyProperty.Register(
            "XAxisNameLabelLocation",
            typeof(AxisNameLocations),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                AxisNameLocations.Axis,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="YAxisNameLabelLocation"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty YAxisNameLabelLocationProperty = DependencyProperty.Register(
            "YAxisNameLabelLocation",
            typeof(AxisNameLocations),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                AxisNameLocations.Axis,
                FrameworkPropertyMetadataOptions.None,
                OnYAxisNameLabelLocationPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="XAxisNameLabelAlignment"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty XAxisNameLabelAlignmentProperty = DependencyProperty.Register(
            "XAxisNameLabelAlignment",
            typeof(HorizontalAlignment),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                HorizontalAlignment.Right,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="YAxisNameLabelAlignment"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty YAxisNameLabelAlignmentProperty = DependencyProperty.Register(
            "YAxisNameLabelAlignment",
            typeof(HorizontalAlignment),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                HorizontalAlignment.Right,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsLegendVisible"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register(
            "IsLegendVisible",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsLegendMovable"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsLegendMovableProperty = DependencyProperty.Register(
            "IsLegendMovable",
            typeof(bool),
            typeof(Chart),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="LegendAlignment"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty LegendAlignmentProperty = DependencyProperty.Register(
            "LegendAlignment",
            typeof(CornerAlignment),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                CornerAlignment.TopRight,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="LegendMargin"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty LegendMarginProperty = DependencyProperty.Register(
            "LegendMargin",
            typeof(Thickness),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                new Thickness(8),
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="LegendCapacity"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty LegendCapacityProperty = DependencyProperty.Register(
            "LegendCapacity",
            typeof(int),
            typeof(Chart),
            new FrameworkPropertyMetadata(
                8,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsDraggableAlways"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsDraggableAlwaysProperty =
            DependencyProperty.Register(
                "IsDraggableAlways",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsDraggableWhenStacked"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsDraggableWhenStackedProperty =
            DependencyProperty.Register(
                "IsDraggableWhenStacked",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="Regions"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty RegionsProperty =
            DependencyProperty.Register(
                "Regions",
                typeof(ObservableRangeCollection<Region>),
                typeof(Chart),
                new FrameworkPropertyMetadata(new ObservableRangeCollection<Region>(), FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsBusy"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(
                "IsBusy",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsBusyAnimationEnabled"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsBusyAnimationEnabledProperty =
            DependencyProperty.Register(
                "IsBusyAnimationEnabled",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="IsSelectionAllowed"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsSelectionAllowedProperty =
            DependencyProperty.Register(
                "IsSelectionAllowed",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="SelectionBrush"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectionBrushProperty =
            DependencyProperty.Register(
                "SelectionBrush",
                typeof(Brush),
                typeof(Chart),
                new FrameworkPropertyMetadata(SystemColors.HotTrackBrush, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="SelectedRange"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedRangeProperty =
            DependencyProperty.Register(
                "SelectedRange",
                typeof(Range<double>),
                typeof(Chart),
                new FrameworkPropertyMetadata(Range<double>.Empty, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="SelectedRangePixels"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedRangePixelsProperty =
            DependencyProperty.Register(
                "SelectedRangePixels",
                typeof(Range<double>),
                typeof(Chart),
                new FrameworkPropertyMetadata(Range<double>.Empty, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="PreserveZoomOnDataChange"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty PreserveZoomOnDataChangeProperty =
            DependencyProperty.Register(
                "PreserveZoomOnDataChange",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="SnapHorizontalZoomToCursor"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SnapHorizontalZoomToCursorProperty =
            DependencyProperty.Register(
                "SnapHorizontalZoomToCursor",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.None));
        
        /// <summary>
        /// Identifies the <see cref="SnapVerticalZoomToZero"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SnapVerticalZoomToZeroProperty =
            DependencyProperty.Register(
                "SnapVerticalZoomToZero",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="ClearSavedViewsOnNewData"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ClearSavedViewsOnNewDataProperty =
            DependencyProperty.Register(
                "ClearSavedViewsOnNewData",
                typeof(bool),
                typeof(Chart),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="ZeroIndexSeriesCollection"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ZeroIndexSeriesCollectionProperty =
            DependencyProperty.Register(
                "ZeroIndexSeriesCollection",
                typeof(DataSeriesCollection),
                typeof(Chart),
                new FrameworkPropertyMetadata((DataSeriesCollection)null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies the <see cref="DisplayedElements"/> attached DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DisplayedElementsProperty =
            DependencyProperty.RegisterAttached(
                "DisplayedElements",
                typeof(ChartElements),
                typeof(Chart),
                new FrameworkPropertyMetadata(ChartElements.All, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the <see cref="MouseNavigationMode"/> attached DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MouseNavigationModeProperty =
            DependencyProperty.RegisterAttached(
                "MouseNavigationMode",
                typeof(MouseNavigationMode),
                typeof(Chart),
                new FrameworkPropertyMetadata(MouseNavigationMode.Standard, FrameworkPropertyMetadataOptions.Inherits));
        
        /// <summary>
        /// Identifies the <see cref="CustomMouseNavigationBindings"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CustomMouseNavigationBindingsProperty =
            DependencyProperty.Register(
                "CustomMouseNavigationBindings",
                typeof(InputBindingCollection),
                typeof(Chart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        
        /// <summary>
        /// Identifies the <see cref="KeyboardNavigationMode"/> attached DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty KeyboardNavigationModeProperty =
            DependencyProperty.RegisterAttached(
                "KeyboardNavigationMode",
                typeof(KeyboardNavigationMode),
                typeof(Chart),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Standard, FrameworkPropertyMetadataOptions.Inherits));
        
        /// <summary>
        /// Identifies the <see cref="CustomKeyboardNavigationBindings"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CustomKeyboardNavigationBindingsProperty =
            DependencyProperty.Register(
                "CustomKeyboardNavigationBindings",
                typeof(InputBindingCollection),
                typeof(Chart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        
        /// <summary>
        /// Registered without metadata, so the value is null until a command is assigned. Anything
        /// invoking it must allow for null.
        /// </summary>
        public static readonly DependencyProperty AutoScaleCommandProperty =
            DependencyProperty.Register(
                "AutoScaleCommand",
                typeof(MelmevoCommand),
                typeof(Chart));

        /// <summary>
        /// Same as above: no metadata, so the default is null.
        /// </summary>
        public static readonly DependencyProperty ApplyYAxisDefaultRangeCommandProperty =
            DependencyProperty.Register(
                "ApplyYAxisDefaultRangeCommand",
                typeof(MelmevoCommand),
                typeof(Chart));
        
        /// <summary>
        /// An Attached Command to fire when a range is selected
        /// </summary>
        public static readonly DependencyProperty RangeSelectedComamndProperty =
            DependencyProperty.RegisterAttached(
                "RangeSelectedComamnd",
                typeof(ICommand),
                typeof(Chart));

        /// <summary>
        /// An Attached Command to fire on each change of position for the vertical threshold line.
        /// </summary>
        public static readonly DependencyProperty VerticalThresholdLineDraggedCommandProperty =
            DependencyProperty.RegisterAttached(
                "VerticalThresholdLineDraggedCommand",
                typeof(ICommand),
                typeof(Chart));

        /// <summary>
        /// An Attached Command to fire when dragging of the cursor line starts.
        /// </summary>
        public static readonly DependencyProperty CursorDragStartedCommandProperty =
            DependencyProperty.RegisterAttached(
                "CursorDragStartedCommand",
                typeof(ICommand),
                typeof(Chart));

        /// <summary>
        /// An Attached Command to fire when dragging of the cursor line finishes.
        /// </summary>
        public static readonly DependencyProperty CursorDragFinishedCommandProperty =
            DependencyProperty.RegisterAttached(
                "CursorDragFinishedCommand",
                typeof(ICommand),
                typeof(Chart));
        
        /// <summary>
        /// Identifies the <see cref="EscapeMouseCaptureCommand"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty EscapeMouseCaptureCommandProperty =
            DependencyProperty.Register(
                "EscapeMouseCaptureCommand", 
                typeof(MelmevoCommand),
                typeof(Chart));

        /// <summary>
        /// Initializes static members of the <see cref="Chart"/> class.
        /// </summary>
        static Chart() 
        {
            // Static field initializers run before this body. The two default pens were therefore
            // handed to the grid-pen metadata above while still unfrozen, and are frozen only
            // below. Overriding DefaultStyleKey makes the control look up the theme style keyed by
            // typeof(Chart) rather than Control's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));

            // We want to freeze our pen because unfrozen pens prevent rendering due to threading issues.
            defaultMinorGridPen.Freeze();
            defaultMajorGridPen.Freeze();
        }

        private Axis topXAxis;
        private readonly List<Axis> axes = new List<Axis>();
        private Axis bottomXAxis;

        private ItemsControl deckGrid;

        /// <summary>
        /// Fixed at 10 slots, so valid view indices are 0 to 9. Any other index throws.
        /// </summary>
        private DisplayedRangeInfo[] storedViews = new DisplayedRangeInfo[10];

        private bool dataUpdatedBeforeLoading;

        /// <summary>
        /// Both coordinates are NaN, and NaN compares unequal to everything, itself included. A
        /// comparison with == against this point is never true, so test with double.IsNaN.
        /// </summary>
        private static readonly Point nullPoint = new Point(double.NaN, double.NaN);

        private Dictionary<Dock, double> lastAxisWidthDictionary = new Dictionary<Dock, double>();

        /// <summary>
        /// All screenshot capture goes through this one per-chart lock, so two captures on the same
        /// chart do not run at the same time.
        /// </summary>
        private readonly SyncLock screenshotLock = new SyncLock("ChartScreenshotLock", 5000);

        private const int DefaultJpegQuality = 75;

        private bool templateApplied;
        
        private const double axisMargin = 2;
        private const double axisWidthGrowingMargin = 12;
        /// <summary>
        /// Besides its axis-width role, this value sets the scroll timer interval below.
        /// </summary>
        private const double axisWidthShrinkingThreshold = 20;
        private const double axisWidthShrinkingMargin = 8;

        /// <summary>
        /// The elements included in a default screenshot, combined as bit flags. An element is
        /// included in screenshots only if its flag is OR-ed in here.
        /// </summary>
#if CHART_ELEMENT_PANELS // names of panels that ChartElements does not have; the value below is Chart.FieldsAndDependencyProperties.cs's copy
        private const ChartElements defaultChartScreenshotElements = ChartElements.DeckGrid | ChartElements.Grid | ChartElements.LeftAxisPanel | 
                                                                ChartElements.RightAxisPanel | ChartElements.TopAxisPanel | ChartElements.BottomAxisPanel | 
                                                                ChartElements.XAxisPanel | ChartElements.YAxisPanel | ChartElements.Content;
#else
        private const ChartElements defaultChartScreenshotElements = (ChartElements) 268432895;
#endif

        private readonly List<DependencyPropertyChangeNotifier> notifiers = new List<DependencyPropertyChangeNotifier>();

        private const double minCursorScrollStep = 8;
        private const double scrollAccelerationAreaFraction = 0.2;
        private const double mouseScrollMarginFraction = 0;
        private const double mouseScrollStepFraction = 0.2;
        /// <summary>
        /// The keyboard margin is 0.02, while the mouse margin above is 0, so only keyboard
        /// scrolling keeps an edge margin.
        /// </summary>
        private const double keyboardScrollMarginFraction = 0.02;
        /// <summary>
        /// Written as 1.0 / 3.0 so the division is floating point. 1 / 3 would be integer division
        /// and give 0.
        /// </summary>
        private const double keyboardScrollStepFraction = 1.0 / 3.0;
        /// <summary>
        /// This interval reuses axisWidthShrinkingThreshold, so the scroll timer ticks every 20 ms.
        /// Changing that axis-width constant also changes the scroll rate.
        /// </summary>
        private static readonly TimeSpan scrollTimerInterval = TimeSpan.FromMilliseconds(axisWidthShrinkingThreshold);
        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher of the thread that created it, here the
        /// chart's UI thread, so the tick handler can touch the control directly.
        /// </summary>
        private readonly DispatcherTimer scrollTimer = new DispatcherTimer();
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

        private bool zoomedInFullHorizontal;

        internal bool suppressCursorValueChange = false;
        internal bool suppressCursorLocalPositionChange = false;

        /// <summary>
        /// Initializes a new instance of the Chart class.
        /// </summary>
        public Chart()
        {
            // Each list and collection is created per instance here rather than as a metadata
            // default. A default object in metadata would be one instance shared by every Chart.
            this.SetValue(VerticalThresholdLinesPropertyKey, new FastBindingList<ThresholdLine>(new List<ThresholdLine>()));
            this.SetCurrentValue(RegionsProperty, new ObservableRangeCollection<Region>());
            this.DataSeriesGroups = new ObservableRangeCollection<DataSeriesCollection>();
            // This runs after DataSeriesGroups is assigned. The change callback on this property
            // therefore already sees a non-null groups collection.
            this.DataSeriesCollection = new ObservableRangeCollection<IDataSeries>();
            // Loaded can fire more than once, for example when the chart is removed from the
            // visual tree and added again. Whatever OnLoaded does must tolerate repeated calls.
            this.Loaded += this.OnLoaded;
            this.InitializeCommandBindings();

            // Listens on the chart for a routed event raised by descendant axes. With this
            // AddHandler overload, the handler is skipped for events an inner element has already
            // marked handled.
            this.AddHandler(Axis.DesiredWidthChangedEvent, new RoutedEventHandler(this.OnAxisDesiredWidthChanged));

            // Only the interval and handler are set here. The timer is not started.
            this.scrollTimer.Interval = scrollTimerInterval;
            this.scrollTimer.Tick += this.OnScrollTimerTick;

            // The preview event tunnels from the root down, so the chart sees every right-button
            // press before any child element inside it can handle it.
            PreviewMouseRightButtonDown += Chart_PreviewRightMouseButtonDown;
            this.MouseDoubleClick += this.Chart_MouseDoubleClick;
        }

        private void Chart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click refreshes which data series counts as under the mouse before any
            // other double-click handling that depends on it.
            UpdateMouseOverdataSeries();
        }
    }
}
