/*
 * Renders data series as lines on a templated WPF control and keeps axes, cursor, selection and
 * legend consistent with them. Series enter through DataSeriesInfos; collection and per-series
 * events register their axes, recompute ranges through UpdateRanges or RenderAppendedDataOnUI and
 * bracket the work with SuspendLineUpdates and ResumeLineUpdates so that one redraw follows.
 * UpdateLines reads axis scales on the UI thread into closures, computes subsampled and clipped
 * screen points for all lines in parallel on a background task, and posts the result to the line
 * layer; a lock-protected counter and queue flag collapse overlapping requests into the newest
 * pass. Cursor value and pixel position, and the selection in values and pixels, are converted
 * into each other through dispatched callbacks with suppression flags, those of the cursor shared
 * through the parent Chart, while helper methods cover rubber-band zoom, hit tests, scrolling and
 * disposal.
 */
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace Melmevo.Charts
{
    [TemplatePart(Name = "PART_RegionLayer", Type = typeof(RegionLayer))]
    [TemplatePart(Name = "PART_GridLayer", Type = typeof(GridLayer))]
    [TemplatePart(Name = "PART_LineLayer", Type = typeof(LineLayer))]
    [TemplatePart(Name = "PART_Overlay", Type = typeof(LineLayer))]
    [TemplatePart(Name = "PART_CursorLayer", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_CursorLine", Type = typeof(System.Windows.Shapes.Rectangle))]
    [TemplatePart(Name = "PART_LegendLayer", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_Legend", Type = typeof(Border))]
    public class Graph : Control, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Shared counter; each constructor increments it atomically, so ids are 1, 2, 3 and so on,
        /// unique across threads.
        /// </summary>
        private static int graphIdSource;
        /// <summary>
        /// Identity given once in the constructor from graphIdSource.
        /// </summary>
        private readonly int graphId;
        private GridLayer gridLayer;
        private LineLayer lineLayer;
        private Border legend;
        /// <summary>
        /// True while one of SelectedRange and SelectedRangePixels is being written from the other;
        /// both handlers and the coercion then return early, which keeps the pair from rewriting
        /// each other.
        /// </summary>
        private bool suppressSelectedRangeChange = false;
        /// <summary>
        /// Backing fields of the active axes; OnAxisIsActiveChanged writes them directly, which
        /// raises no PropertyChanged.
        /// </summary>
        private Axis activeAxisX;
        private Axis activeAxisY;
        /// <summary>
        /// 800 ms delay before the busy indicator shows; switched to single-shot in the constructor
        /// and stopped when the line layer reports rendering.
        /// </summary>
        private System.Timers.Timer busyDelayTimer = new System.Timers.Timer(800);
        /// <summary>
        /// Ranges last shown by navigation; recorded only while UpdateRanges is not running.
        /// </summary>
        private Range<double> lastDisplayedRangeX;
        private Range<double> lastDisplayedRangeY;
        /// <summary>
        /// Adorner layer taken from the template, used to attach the rubber band.
        /// </summary>
        private AdornerLayer rubberBandLayer;
        /// <summary>
        /// Rubber band of the gesture in progress, or null.
        /// </summary>
        private RubberBandAdorner rubberBandAdorner;
        private static readonly IEnumerable<Key> modifierKeys = new Key[] { Key.LeftShift, Key.RightShift, Key.LeftCtrl, Key.RightCtrl, Key.LeftAlt, Key.RightAlt, Key.LWin, Key.RWin };
        /// <summary>
        /// The default cursor is the standard arrow; grab, zoom and split cursors come from
        /// CustomCursors.
        /// </summary>
        private static readonly Cursor defaultCursor = Cursors.Arrow;
        private static readonly Cursor grabCursor = CustomCursors.Grab;
        private static readonly Cursor zoomInCursor = CustomCursors.ZoomIn;
        private static readonly Cursor zoomOutCursor = CustomCursors.ZoomOut;
        private static readonly Cursor dragCursorCursor = CustomCursors.HSplit;
        /// <summary>
        /// One LineInfo per series info; UpdateLines rebuilds it from DataSeriesInfos on every
        /// pass.
        /// </summary>
        private readonly List<LineInfo> lines = new List<LineInfo>();
        /// <summary>
        /// Registered axes; RemoveAxis drops only axes no series still lists.
        /// </summary>
        private readonly List<Axis> axes = new List<Axis>();
        /// <summary>
        /// One IsActive notifier per registered axis, created in AddAxis and disposed in Dispose.
        /// </summary>
        private readonly List<DependencyPropertyChangeNotifier> axisIsActiveNotifiers = new List<DependencyPropertyChangeNotifier>();
        /// <summary>
        /// True while a redraw pass runs, from its start in UpdateLines until the result reaches
        /// the line layer or the pass is abandoned.
        /// </summary>
        private bool updatingLines;
        /// <summary>
        /// A redraw was requested while suspended or busy; it is served when the count reaches zero
        /// or the running pass ends.
        /// </summary>
        private bool updateLinesQueued;
        /// <summary>
        /// Nesting depth of SuspendLineUpdates; redraws run only at zero.
        /// </summary>
        private int suspendLineUpdate;
        /// <summary>
        /// Guards the three redraw fields above, which the UI thread and the background task both
        /// touch; created with the name and the value 5000 shown.
        /// </summary>
        private readonly SyncLock lineUpdateLock = new SyncLock("SuspendLineUpdateLock", 5000);
        /// <summary>
        /// Set while FollowAxis syncs a mirror axis, so the mirror's range event does not call
        /// back.
        /// </summary>
        private bool suppressAxisDisplayedRangeChanged;
        /// <summary>
        /// True during UpdateRanges; its range changes are not stored as last displayed ranges.
        /// </summary>
        private bool updatingAxisRanges;

        /// <summary>
        /// Cached by ParentChart once a Chart is found.
        /// </summary>
        private Chart parentChart;

        /// <summary>
        /// Grid pens default to the system dark control colours with alpha 40 for minor and 64 for
        /// major lines, 1 px wide, and are shared as property defaults by every instance.
        /// </summary>
        private static readonly Pen defaultMinorGridPen = new Pen(new SolidColorBrush(Color.FromArgb(40, SystemColors.ControlDarkColor.R, SystemColors.ControlDarkColor.G, SystemColors.ControlDarkColor.B)), 1);
        private static readonly Pen defaultMajorGridPen = new Pen(new SolidColorBrush(Color.FromArgb(64, SystemColors.ControlDarkDarkColor.R, SystemColors.ControlDarkDarkColor.G, SystemColors.ControlDarkDarkColor.B)), 1);

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        static Graph()
        {
            // The control looks up its own default style keyed by Graph.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Graph), new FrameworkPropertyMetadata(typeof(Graph)));
            // Frozen pens are read-only and can be used from any thread, which suits a default
            // shared by all instances.
            defaultMinorGridPen.Freeze();
            defaultMajorGridPen.Freeze();
        }

        public Graph()
        {
            // Interlocked makes the increment and read one atomic step.
            graphId = Interlocked.Increment(ref graphIdSource);

            // Single-shot: each Start fires at most once, matching the stop/start in
            // SetBusyFlagWithDelay.
            busyDelayTimer.AutoReset = false;
            // Elapsed of a System.Timers.Timer is raised on a thread-pool thread here, so the
            // handler only posts to the dispatcher.
            busyDelayTimer.Elapsed += OnBusyDelayTimerElapsed;

            // Unloaded may dispose the graph, SizeChanged redraws, IsVisibleChanged rebinds the
            // bottom axis.
            Unloaded += OnUnloaded;
            Drop += Graph_Drop;
            SizeChanged += OnSizeChanged;
            IsVisibleChanged += OnIsVisibleChanged;
            // Assigning through the read-only key runs OnDataSeriesInfosPropertyChanged, which
            // hooks the new collection.
            DataSeriesInfos = new ObservableRangeCollection<DataSeriesInfo>();
            // The Regions metadata default is one collection shared by all Graph instances;
            // SetCurrentValue gives each instance its own without blocking a later binding or
            // local value.
            SetCurrentValue(RegionsProperty, new ObservableRangeCollection<Region>());
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            // Detach from the old template's line layer before looking up the new one, so a
            // replaced layer stops calling OnLineLayerRendered.
            if (lineLayer != null)
            {
                lineLayer.Rendered -= OnLineLayerRendered;
            }

            base.OnApplyTemplate();
            // Null when no adorner layer exists above the control; rubber band attachment needs
            // it.
            rubberBandLayer = AdornerLayer.GetAdornerLayer(this);

            // Missing parts give null after the cast; PART_LineLayer must exist since its event is
            // used right below.
            gridLayer = (GridLayer)Template.FindName("PART_GridLayer", this);
            lineLayer = (LineLayer)Template.FindName("PART_LineLayer", this);
            legend = (Border)Template.FindName("PART_Legend", this);

            // Remove-then-add keeps one subscription if the same layer is found again.
            lineLayer.Rendered -= OnLineLayerRendered;
            lineLayer.Rendered += OnLineLayerRendered;

            // Applies alignment and margin now that the legend exists; the property callbacks
            // returned early without it.
            SetLegendPosition(LegendAlignment, LegendMargin);

            // DefaultCursor is evaluated once here.
            Cursor = DefaultCursor;
        }

        #endregion

        #region Public Dependency Properties

        #region GraphIndex

        [Description("Graph index.  The main graph is 0, the graph directly above it is 1, etc.")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int GraphIndex
        {
            get { return (int)GetValue(GraphIndexProperty); }
            set { SetValue(GraphIndexProperty, value); }
        }
        /// <summary>
        /// Decks with a different GraphIndex count as the other graphs of a stack in UpdateRanges.
        /// </summary>
        public static readonly DependencyProperty GraphIndexProperty =
          DependencyProperty.Register("GraphIndex", typeof(int),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region DataSeriesInfos

        [Description("List of displayed data series")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesInfo> DataSeriesInfos
        {
            [DebuggerStepThrough]
            get { return (ObservableRangeCollection<DataSeriesInfo>)GetValue(DataSeriesInfosProperty); }
            [DebuggerStepThrough]
            protected set { SetValue(DataSeriesInfosPropertyKey, value); }
        }
        /// <summary>
        /// Read-only registration: only code holding this key, through the protected setter here,
        /// can replace the collection.
        /// </summary>
        public static readonly DependencyPropertyKey DataSeriesInfosPropertyKey =
          DependencyProperty.RegisterReadOnly("DataSeriesInfos", typeof(ObservableRangeCollection<DataSeriesInfo>),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                                                                    OnDataSeriesInfosPropertyChanged));
        public static readonly DependencyProperty DataSeriesInfosProperty = DataSeriesInfosPropertyKey.DependencyProperty;

        private static void OnDataSeriesInfosPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast requires the property to be set on a Graph.
            Graph graph = (Graph)dependencyObject;
            // Only the collection event and each item's PropertyChanged are removed; item
            // CollectionChanged handlers are not touched here.
            if (e.OldValue is ObservableRangeCollection<DataSeriesInfo> oldDataSeriesInfos)
            {
                oldDataSeriesInfos.CollectionChanged -= graph.OnDataSeriesInfosCollectionChanged;
                foreach (DataSeriesInfo dataSeriesInfo in oldDataSeriesInfos)
                {
                    dataSeriesInfo.PropertyChanged -= graph.OnDataSeriesInfoPropertyChanged;
                }
            }

            if (e.NewValue is ObservableRangeCollection<DataSeriesInfo> newDataSeriesInfos)
            {
                // Remove-then-add leaves exactly one subscription even for a collection already
                // hooked.
                newDataSeriesInfos.CollectionChanged -= graph.OnDataSeriesInfosCollectionChanged;
                newDataSeriesInfos.CollectionChanged += graph.OnDataSeriesInfosCollectionChanged;
                foreach (DataSeriesInfo dataSeriesInfo in newDataSeriesInfos)
                {
                    dataSeriesInfo.PropertyChanged -= graph.OnDataSeriesInfoPropertyChanged;
                    dataSeriesInfo.PropertyChanged += graph.OnDataSeriesInfoPropertyChanged;
                }
            }

            // Empty for a missing or empty collection, or for one entry that has no series or
            // whose series has a null SeriesName; a single placeholder counts as empty, two do
            // not.
            graph.Empty = graph.DataSeriesInfos == null || graph.DataSeriesInfos.Count == 0 || (graph.DataSeriesInfos.Count == 1 && (graph.DataSeriesInfos[0].DataSeries == null || graph.DataSeriesInfos[0].DataSeries.SeriesName == null));
        }

        private void OnDataSeriesInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four property names trigger a redraw.
            if (e.PropertyName == "Color" || e.PropertyName == "LineMode" || e.PropertyName == "PointRadius" || e.PropertyName == "Data")
            {
                // UpdateLines must run on the UI thread; notifications from other threads are
                // posted to the dispatcher.
                if (Dispatcher.CheckAccess())
                {
                    UpdateLines();
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(UpdateLines));
                }
            }
        }
        #endregion
        
        #region ActiveDataSeriesInfo

        [Description("Active data series")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            [DebuggerStepThrough]
            get { return (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty); }
            [DebuggerStepThrough]
            set { SetValue(ActiveDataSeriesInfoProperty, value); }
        }
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty =
          DependencyProperty.Register("ActiveDataSeriesInfo", typeof(DataSeriesInfo),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region MinMaxPen

        [Description("MinMaxPen")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MinMaxPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinMaxPenProperty, value); }
        }
        public static readonly DependencyProperty MinMaxPenProperty =
          DependencyProperty.Register("MinMaxPen", typeof(Pen),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region ThresholdLines

        [Description("List of definitions of horizontal threshold lines")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> ThresholdLines
        {
            get { return (BindingList<ThresholdLine>)GetValue(ThresholdLinesProperty); }
            set { SetValue(ThresholdLinesProperty, value); }
        }
        public static readonly DependencyProperty ThresholdLinesProperty =
          DependencyProperty.Register("ThresholdLines", typeof(BindingList<ThresholdLine>),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region VerticalThresholdLines

        [Description("List of definitions of vertical threshold lines")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> VerticalThresholdLines
        {
            get { return (BindingList<ThresholdLine>)GetValue(VerticalThresholdLinesProperty); }
            set { SetValue(VerticalThresholdLinesProperty, value); }
        }
        public static readonly DependencyProperty VerticalThresholdLinesProperty =
          DependencyProperty.Register("VerticalThresholdLines", typeof(BindingList<ThresholdLine>),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region MinLinePointDistance

        [Description("Minimum X axis distance between data points which is required to draw individual data points on a line.  If the distance is shorter, just the line will be drawn.")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinLinePointDistance
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(MinLinePointDistanceProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinLinePointDistanceProperty, value); }
        }
        /// <summary>
        /// Default 6 px; UpdateLines converts it per line into MinDrawPointStep, so at 0.5 value
        /// per pixel the step is 3.
        /// </summary>
        public static readonly DependencyProperty MinLinePointDistanceProperty =
          DependencyProperty.Register("MinLinePointDistance", typeof(double),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(6.0, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region CursorLocalPosition

        [Description("Local cursor position in pixels")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorLocalPosition
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(CursorLocalPositionProperty); }
            [DebuggerStepThrough]
            set { SetValue(CursorLocalPositionProperty, value); }
        }
        /// <summary>
        /// Binds two-way by default and starts at double.MinValue; set values are coerced into the
        /// active X axis's absolute range.
        /// </summary>
        public static readonly DependencyProperty CursorLocalPositionProperty =
          DependencyProperty.Register("CursorLocalPosition", typeof(double),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(double.MinValue,
                                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                    OnCursorLocalPositionPropertyChanged,
                                                                    OnCursorLocalPositionPropertyCoerce));


        private static void OnCursorLocalPositionPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast yields null for objects that are not a Graph; nothing happens then.
            Graph graph = dependencyObject as Graph;
            if (graph == null)
            {
                return;
            }

            // When UpdateCursorPosition writes the position from the value,
            // SuppressCursorValueChange is set and no conversion back happens.
            if (!graph.SuppressCursorValueChange)
            {
                graph.UpdateCursorValue();
            }
        }

        private static object OnCursorLocalPositionPropertyCoerce(DependencyObject dependencyObject, object value)
        {
            Graph graph = dependencyObject as Graph;
            // Without an active X axis or grid layer there is no mapping, so the value passes
            // unchanged.
            if (graph == null || graph.ActiveAxisX == null || graph.gridLayer == null)
            {
                return value;
            }

            // Pixels to value, cap to the absolute range, value back to pixels: with 0..100, a
            // position meaning 130 becomes the position of 100, and one inside the range maps back
            // to itself.
            AxisInfo axisXInfo = graph.gridLayer.GetAxisInfo(graph.ActiveAxisX);
            double coercedValue = axisXInfo.LocalPositionToValue((double)value);
            coercedValue = graph.ActiveAxisX.AbsoluteRange.Cap(coercedValue);
            return axisXInfo.ValueToLocalPosition(coercedValue);
        }

        #endregion

        #region CursorValue

        [Description("Value at which the cursor is positioned")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorValue
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(CursorValueProperty); }
            set { SetValue(CursorValueProperty, value); }
        }
        /// <summary>
        /// Binds two-way by default and starts at double.MinValue.
        /// </summary>
        public static readonly DependencyProperty CursorValueProperty =
          DependencyProperty.Register("CursorValue", typeof(double),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(double.MinValue,
                                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                    OnCursorValuePropertyChanged));

        private static void OnCursorValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = dependencyObject as Graph;
            if (graph == null)
            {
                return;
            }

            // Unless UpdateCursorValue is writing the value (SuppressCursorLocalPositionChange
            // set), the pixel position is recomputed from it; otherwise only the bottom axis's
            // displayed cursor value is refreshed through the dispatcher.
            if (!graph.SuppressCursorLocalPositionChange)
            {
                graph.UpdateCursorPosition();
            }
            else
            {
                // The null-conditional skips the post when there is no dispatcher.
                graph.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    graph.UpdateXAxisValueDisplay();
                }));
            }
        }

        #endregion

        #region CursorWidth

        [Description("The width in pixels of the cursor line")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorWidth
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(CursorWidthProperty); }
            [DebuggerStepThrough]
            set { SetValue(CursorWidthProperty, value); }
        }
        /// <summary>
        /// Default cursor line width of 1 px.
        /// </summary>
        public static readonly DependencyProperty CursorWidthProperty =
          DependencyProperty.Register("CursorWidth", typeof(double),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsCursorVisible

        [Description("True to display the cursor")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsCursorVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsCursorVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsCursorVisibleProperty, value); }
        }
        /// <summary>
        /// Visible by default; together with the navigation mode it decides DefaultCursor.
        /// </summary>
        public static readonly DependencyProperty IsCursorVisibleProperty =
          DependencyProperty.Register("IsCursorVisible", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsVerticalGridVisible
        
        [Description("True if vertical grid lines (for X axis) should be drawn")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVerticalGridVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsVerticalGridVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsVerticalGridVisibleProperty, value); }
        }
        /// <summary>
        /// AffectsRender invalidates the control's rendering whenever the value changes, as for the
        /// other grid properties.
        /// </summary>
        public static readonly DependencyProperty IsVerticalGridVisibleProperty =
          DependencyProperty.Register("IsVerticalGridVisible", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region MinorVerticalGridPen

        [Description("The pen of minor vertical grid lines (for X axis)")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorVerticalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MinorVerticalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinorVerticalGridPenProperty, value); }
        }
        /// <summary>
        /// Defaults to the shared frozen minor pen.
        /// </summary>
        public static readonly DependencyProperty MinorVerticalGridPenProperty =
          DependencyProperty.Register("MinorVerticalGridPen", typeof(Pen),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(defaultMinorGridPen,
                                                                    FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region MajorVerticalGridPen
        
        [Description("The pen of major vertical grid lines (for X axis)")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorVerticalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MajorVerticalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MajorVerticalGridPenProperty, value); }
        }
        public static readonly DependencyProperty MajorVerticalGridPenProperty =
          DependencyProperty.Register("MajorVerticalGridPen", typeof(Pen),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(defaultMajorGridPen,
                                                                    FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region IsHorizontalGridVisible

        [Description("True if horizontal grid lines (for Y axis) should be drawn")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsHorizontalGridVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsHorizontalGridVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsHorizontalGridVisibleProperty, value); }
        }
        /// <summary>
        /// Shown by default and, like the vertical grid flag, affects rendering.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalGridVisibleProperty =
          DependencyProperty.Register("IsHorizontalGridVisible", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region MinorHorizontalGridPen

        [Description("The pen of minor horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorHorizontalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MinorHorizontalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinorHorizontalGridPenProperty, value); }
        }
        /// <summary>
        /// Defaults to the shared frozen minor pen; the major pens default to the major one.
        /// </summary>
        public static readonly DependencyProperty MinorHorizontalGridPenProperty =
          DependencyProperty.Register("MinorHorizontalGridPen", typeof(Pen),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(defaultMinorGridPen,
                                                                    FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region MajorHorizontalGridPen
        
        [Description("The pen of major horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorHorizontalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(MajorHorizontalGridPenProperty); }
            [DebuggerStepThrough]
            set { SetValue(MajorHorizontalGridPenProperty, value); }
        }
        public static readonly DependencyProperty MajorHorizontalGridPenProperty =
          DependencyProperty.Register("MajorHorizontalGridPen", typeof(Pen),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(defaultMajorGridPen,
                                                                    FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region Regions

        [Description("List of region definitions to be displayed as colored regions on the Graphs's background.  The regions may overlap.")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<Region> Regions
        {
            get { return (ObservableRangeCollection<Region>)GetValue(RegionsProperty); }
            set { SetValue(RegionsProperty, value); }
        }
        /// <summary>
        /// This default instance is shared by every Graph; the constructor replaces it per instance
        /// with SetCurrentValue.
        /// </summary>
        public static readonly DependencyProperty RegionsProperty =
          DependencyProperty.Register("Regions", typeof(ObservableRangeCollection<Region>),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(new ObservableRangeCollection<Region>(),
                                                                    FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsBusy

        [Description("True if the graph is busy displaying the data and a 'wait' animation should be shown")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusy
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsBusyProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsBusyProperty, value); }
        }
        /// <summary>
        /// Starts false; set by the busy timer and cleared after rendering.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
          DependencyProperty.Register("IsBusy", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsBusyAnimationEnabled

        [Description("True if 'wait' animation should be shown when the graph is busy displaying data")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusyAnimationEnabled
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsBusyAnimationEnabledProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsBusyAnimationEnabledProperty, value); }
        }
        /// <summary>
        /// Enabled by default.
        /// </summary>
        public static readonly DependencyProperty IsBusyAnimationEnabledProperty =
          DependencyProperty.Register("IsBusyAnimationEnabled", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsStacked

        [Description("Says whether Graph is stacked or not")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsStacked
        {
            get { return (bool)GetValue(IsStackedProperty); }
            set { SetValue(IsStackedProperty, value); }
        }
        /// <summary>
        /// When true, UpdateRanges runs even with no series of its own and merges the other decks'
        /// horizontal extents.
        /// </summary>
        public static readonly DependencyProperty IsStackedProperty =
          DependencyProperty.Register("IsStacked", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsLegendVisible

        [Description("True to display the Legend, false to hide it.")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendVisible
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsLegendVisibleProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsLegendVisibleProperty, value); }
        }
        /// <summary>
        /// The legend is visible by default.
        /// </summary>
        public static readonly DependencyProperty IsLegendVisibleProperty =
          DependencyProperty.Register("IsLegendVisible", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsLegendMovable

        [Description("True if the legend can be repositioned by the user using a mouse, false if it should be static")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendMovable
        {
            get { return (bool)GetValue(IsLegendMovableProperty); }
            set { SetValue(IsLegendMovableProperty, value); }
        }
        /// <summary>
        /// The legend can be moved by default.
        /// </summary>
        public static readonly DependencyProperty IsLegendMovableProperty =
          DependencyProperty.Register("IsLegendMovable", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region LegendAlignment

        [Description("The default legend alignment (the user will be able to move the legend freely)")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CornerAlignment LegendAlignment
        {
            get { return (CornerAlignment)GetValue(LegendAlignmentProperty); }
            set { SetValue(LegendAlignmentProperty, value); }
        }
        /// <summary>
        /// Defaults to the top-right corner; changes reposition the legend at once.
        /// </summary>
        public static readonly DependencyProperty LegendAlignmentProperty =
          DependencyProperty.Register("LegendAlignment", typeof(CornerAlignment),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(CornerAlignment.TopRight,
                                                                    FrameworkPropertyMetadataOptions.None,
                                                                    OnLegendAlignmentPropertyChanged));

        private static void OnLegendAlignmentPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = dependencyObject as Graph;
            if (graph == null)
            {
                return;
            }

            // Keeps the current margin while applying the new corner.
            graph.SetLegendPosition((CornerAlignment)e.NewValue, graph.LegendMargin);
        }

        #endregion

        #region LegendMargin

        [Description("Default Legend margin (distance from graph borders)")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness LegendMargin
        {
            get { return (Thickness)GetValue(LegendMarginProperty); }
            set { SetValue(LegendMarginProperty, value); }
        }
        /// <summary>
        /// Default margin of 8 on all sides; changes reposition the legend at once.
        /// </summary>
        public static readonly DependencyProperty LegendMarginProperty =
          DependencyProperty.Register("LegendMargin", typeof(Thickness),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(new Thickness(8.0),
                                                                    FrameworkPropertyMetadataOptions.None,
                                                                    OnLegendMarginPropertyChanged));

        private static void OnLegendMarginPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = dependencyObject as Graph;
            if (graph == null)
            {
                return;
            }

            // Keeps the current corner while applying the new margin.
            graph.SetLegendPosition(graph.LegendAlignment, (Thickness)e.NewValue);
        }

        #endregion

        #region LegendCapacity

        [Description("Maximum number of displayed Legend items which will not cause the vertical scrollbar to be shown")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int LegendCapacity
        {
            get { return (int)GetValue(LegendCapacityProperty); }
            set { SetValue(LegendCapacityProperty, value); }
        }
        /// <summary>
        /// Default of 8 items.
        /// </summary>
        public static readonly DependencyProperty LegendCapacityProperty =
          DependencyProperty.Register("LegendCapacity", typeof(int),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(8, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsDraggableAlways

        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableAlways
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsDraggableAlwaysProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsDraggableAlwaysProperty, value); }
        }
        /// <summary>
        /// Off by default, as is the stacked variant below.
        /// </summary>
        public static readonly DependencyProperty IsDraggableAlwaysProperty =
          DependencyProperty.Register("IsDraggableAlways", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsDraggableWhenStacked

        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableWhenStacked
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsDraggableWhenStackedProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsDraggableWhenStackedProperty, value); }
        }
        public static readonly DependencyProperty IsDraggableWhenStackedProperty =
          DependencyProperty.Register("IsDraggableWhenStacked", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region IsSelectionAllowed

        [Description("True to allow range selection.  The default value is true.")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsSelectionAllowed
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsSelectionAllowedProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsSelectionAllowedProperty, value); }
        }

        /// <summary>
        /// Selection is allowed by default.
        /// </summary>
        public static readonly DependencyProperty IsSelectionAllowedProperty =
            DependencyProperty.Register("IsSelectionAllowed", typeof(bool),
                                        typeof(Graph),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region SelectedRange

        [Description("Selected range of values")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRange
        {
            [DebuggerStepThrough]
            get { return (Range<double>)GetValue(SelectedRangeProperty); }
            [DebuggerStepThrough]
            set { SetValue(SelectedRangeProperty, value); }
        }

        /// <summary>
        /// Starts empty; changes are mirrored into SelectedRangePixels and coerced against the
        /// active axis.
        /// </summary>
        public static readonly DependencyProperty SelectedRangeProperty =
            DependencyProperty.Register("SelectedRange", typeof(Range<double>),
                                        typeof(Graph),
                                        new FrameworkPropertyMetadata(Range<double>.Empty, FrameworkPropertyMetadataOptions.None,
                                                                      OnSelectedRangePropertyChanged,
                                                                      OnSelectedRangePropertyCoerce));

        private static void OnSelectedRangePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = dependencyObject as Graph;
            // Ignored for non-Graph objects, while a conversion is writing, or for values that are
            // not a Range<double>.
            if (graph == null || graph.suppressSelectedRangeChange || !(e.NewValue is Range<double> selection))
            {
                return;
            }

            // The pixel conversion is posted, so it runs after this change completes; the flag
            // keeps the pixel handler from converting back.
            graph.Dispatcher.BeginInvoke(new Action(() =>
            {
                graph.suppressSelectedRangeChange = true;
                graph.SelectedRangePixels = graph.SelectedRangeToPixels(selection);
                graph.suppressSelectedRangeChange = false;
            }));
        }

        private static object OnSelectedRangePropertyCoerce(DependencyObject dependencyObject, object value)
        {
            Graph graph = dependencyObject as Graph;
            // Passes through unchanged without a template or active X axis, during a conversion,
            // or for non-Range values.
            if (graph == null || graph.Template == null || graph.ActiveAxisX == null || graph.suppressSelectedRangeChange || !(value is Range<double>))
            {
                return value;
            }

            Range<double> normalizedRange = (Range<double>)value;
            // Combines the requested range with the active X axis's absolute range through Range's
            // multiplication operator.
            return normalizedRange * graph.ActiveAxisX.AbsoluteRange;
        }

        #endregion

        #region SelectedRangePixels

        [Description("Selected range in pixels")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRangePixels
        {
            [DebuggerStepThrough]
            get { return (Range<double>)GetValue(SelectedRangePixelsProperty); }
            [DebuggerStepThrough]
            set { SetValue(SelectedRangePixelsProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default and starts empty.
        /// </summary>
        public static readonly DependencyProperty SelectedRangePixelsProperty =
            DependencyProperty.Register("SelectedRangePixels", typeof(Range<double>),
                                        typeof(Graph),
                                        new FrameworkPropertyMetadata(Range<double>.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnSelectedRangePixelsPropertyChanged));

        private static void OnSelectedRangePixelsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Graph graph = dependencyObject as Graph;
            // Returns early while a conversion writes the property.
            if (graph == null || graph.suppressSelectedRangeChange)
            {
                return;
            }

            // Posted conversion into SelectedRange; the flag also makes the SelectedRange coercion
            // pass the result unchanged.
            graph.Dispatcher.BeginInvoke(new Action(() =>
            {
                graph.suppressSelectedRangeChange = true;
                graph.SelectedRange = graph.SelectedRangePixelsToValue((Range<double>)e.NewValue);
                graph.suppressSelectedRangeChange = false;
            }));
        }

        #endregion

        #region MovingWindowSize

        [Description("Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).  Setting the value of 0.0 disables the moving window.  Default value: 0.0")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MovingWindowSize
        {
            get { return (double)GetValue(MovingWindowSizeProperty); }
            set { SetValue(MovingWindowSizeProperty, value); }
        }
        /// <summary>
        /// Default 0, which turns the moving window off; any value above 0 makes horizontal axes
        /// follow the end of the data.
        /// </summary>
        public static readonly DependencyProperty MovingWindowSizeProperty =
          DependencyProperty.Register("MovingWindowSize", typeof(double),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None));
        #endregion

        #region PreserveZoomOnDataChange

        [Description("True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data")]
        [Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PreserveZoomOnDataChange
        {
            get { return (bool)GetValue(PreserveZoomOnDataChangeProperty); }
            set { SetValue(PreserveZoomOnDataChangeProperty, value); }
        }

        /// <summary>
        /// Negated into the zoomOut argument of UpdateRanges on collection changes; also decides in
        /// RemoveAxis whether an unused axis keeps its range.
        /// </summary>
        public static readonly DependencyProperty PreserveZoomOnDataChangeProperty =
          DependencyProperty.Register("PreserveZoomOnDataChange", typeof(bool),
                                      typeof(Graph),
                                      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        #endregion

        #endregion

        #region Public properties

        /// <summary>
        /// Live view of the registered axes list.
        /// </summary>
        public IEnumerable<Axis> Axes { [DebuggerStepThrough] get { return axes; } }

        /// <summary>
        /// While true, removals from DataSeriesInfos skip UpdateRanges.
        /// </summary>
        internal bool DeckUnloading { get; set; }

        public Axis ActiveAxisX
        {
            // The setter raises PropertyChanged; direct writes to the field do not.
            [DebuggerStepThrough]
            get { return activeAxisX; }
            [DebuggerStepThrough]
            internal set
            {
                activeAxisX = value;
                PropertyChanged.Raise(this, "ActiveAxisX");
            }
        }

        public Axis ActiveAxisY
        {
            [DebuggerStepThrough]
            get { return activeAxisY; }
            [DebuggerStepThrough]
            internal set
            {
                activeAxisY = value;
                PropertyChanged.Raise(this, "ActiveAxisY");
            }
        }

        public Cursor DefaultCursor
        {
            get
            {
                // Uses defaultCursor when the navigation mode is not Rectangle and the cursor is
                // visible, otherwise Cursors.Arrow; defaultCursor itself is the arrow.
                return (MouseNavigationMode)GetValue(Chart.MouseNavigationModeProperty) != MouseNavigationMode.Rectangle && IsCursorVisible ? defaultCursor : Cursors.Arrow;
            }
        }

        /// <summary>
        /// Set at the end of Dispose(bool); posted cursor updates check it.
        /// </summary>
        public bool IsDisposed { [DebuggerStepThrough] get { return isDisposed; } }

        /// <summary>
        /// Raises PropertyChanged on every assignment, changed or not; the Y counterpart below does
        /// the same.
        /// </summary>
        public Range<double> LastDisplayedRangeX
        {
            [DebuggerStepThrough]
            get { return lastDisplayedRangeX; }
            [DebuggerStepThrough]
            set
            {
                lastDisplayedRangeX = value;
                PropertyChanged.Raise(this, "LastDisplayedRangeX");
            }
        }

        public Range<double> LastDisplayedRangeY
        {
            [DebuggerStepThrough]
            get { return lastDisplayedRangeY; }
            [DebuggerStepThrough]
            set
            {
                lastDisplayedRangeY = value;
                PropertyChanged.Raise(this, "LastDisplayedRangeY");
            }
        }

        #endregion

        #region Public methods

        internal void AddAxis(Axis axis)
        {
            // Null axes are ignored; repeated registration keeps one entry, one range subscription
            // and one notifier.
            if (axis == null)
            {
                return;
            }

            if (!axes.Contains(axis))
            {
                axes.Add(axis);
            }

            // Remove-then-add keeps a single DisplayedRangeChanged subscription.
            axis.DisplayedRangeChanged -= OnAxisDisplayedRangeChanged;
            axis.DisplayedRangeChanged += OnAxisDisplayedRangeChanged;

            // The notifier calls OnAxisIsActiveChanged whenever IsActive of this axis changes.
            if (!axisIsActiveNotifiers.Any(n => n.PropertySource == axis))
            {
                axisIsActiveNotifiers.Add(new DependencyPropertyChangeNotifier(axis, Axis.IsActiveProperty, OnAxisIsActiveChanged));
            }

            if ((activeAxisX == null && axis.Orientation == Orientation.Horizontal) ||
                (activeAxisY == null && axis.Orientation == Orientation.Vertical))
            {
                // Setting IsActive runs OnAxisIsActiveChanged, which stores the axis as active, so
                // the first registered axis of each orientation becomes active.
                axis.IsActive = true;
            }
        }

        internal void ClearAxes()
        {
            // Only axes no series references are actually removed.
            RemoveAxes(axes);
        }

        private void RemoveAxes(IEnumerable<Axis> axes)
        {
            // Grid rendering is suspended for the whole batch.
            gridLayer?.SuspendRendering();
            // The copy lets RemoveAxis change the list while iterating, needed when the argument
            // is the list itself.
            foreach (Axis a in axes.ToArray())
            {
                RemoveAxis(a);
            }
            gridLayer?.ResumeRendering();
        }

        private void RemoveAxis(Axis axis)
        {
            // Unregistered axes are ignored.
            if (axis == null || !Axes.Contains(axis))
            {
                return;
            }

            gridLayer?.SuspendRendering();

            // The axis leaves the list only when no series lists it any more; the active-axis
            // handover below runs either way.
            if (!DataSeriesInfos.SelectMany(d => d.Axes).Where(a => a == axis).Any())
            {
                axis.DisplayedRangeChanged -= OnAxisDisplayedRangeChanged;
                // The absolute range is cleared unless zoom is preserved; a range of width 1
                // centred at 0.5, exactly 0..1, is cleared regardless.
                if (!PreserveZoomOnDataChange || (axis.AbsoluteRange.Width == 1.0 && axis.AbsoluteRange.Center == 0.5))
                {
                    axis.AbsoluteRange = Range<double>.Empty;
                }
                axes.Remove(axis);
            }

            if (axis.IsActive)
            {
                // Successor for an active axis: the other axis of its non-zero group first.
                Axis newActiveAxis = axis.GroupIndex == 0
                                         ? null
                                         : axes.FirstOrDefault(aa =>
                                             aa.Orientation == axis.Orientation &&
                                             aa.GroupIndex == axis.GroupIndex && aa != axis);
                if (newActiveAxis == null)
                {
                    // Otherwise the first registered axis of the same orientation in the same
                    // group, or in any group when the removed axis's group is 0.
                    newActiveAxis = axes.FirstOrDefault(ax => ax.Orientation == axis.Orientation && (ax.GroupIndex == axis.GroupIndex || axis.GroupIndex == 0));
                }
                if (newActiveAxis != null)
                {
                    newActiveAxis.IsActive = true;
                }
                else
                {
                    // With no successor the grid follows the removed axis.
                    gridLayer?.FollowAxis(axis);
                }
            }

            gridLayer?.ResumeRendering();
        }

        private void OnAxisDisplayedRangeChanged(object sender, RoutedEventArgs e)
        {
            // Ignored while FollowAxis syncs a mirror.
            if (suppressAxisDisplayedRangeChanged)
            {
                return;
            }

            // e.Source must be the Axis that raised the event.
            Axis axis = (Axis)e.Source;

            // Mirror axis and grid follow the new range first.
            FollowAxis(axis);
            
            if (axis.Orientation == Orientation.Horizontal)
            {
                // The cursor keeps its value and moves on screen. Writing the position runs
                // OnCursorLocalPositionPropertyChanged, which, unless suppressed, posts
                // UpdateCursorValue to convert the pixel back into CursorValue.
                double cursorPosition = gridLayer.GetAxisInfo(axis).ValueToLocalPosition(CursorValue);
                CursorLocalPosition = cursorPosition;

                // The selection keeps its values; only its pixels are recomputed, with the flag
                // blocking the reverse conversion.
                suppressSelectedRangeChange = true;
                SelectedRangePixels = SelectedRangeToPixels(SelectedRange);
                suppressSelectedRangeChange = false;
            }

            // Ranges set by UpdateRanges are not recorded.
            if (!updatingAxisRanges)
            {
                if (axis.Orientation == Orientation.Horizontal)
                {
                    LastDisplayedRangeX = axis.DisplayedRange;
                }
                else
                {
                    LastDisplayedRangeY = axis.DisplayedRange;
                }
            }

            // Each range change asks for a redraw, which is queued while suspended or busy.
            UpdateLines();
        }

        private void OnAxisIsActiveChanged(object sender, EventArgs e)
        {
            // Called by the IsActive notifiers; keeps at most one active axis, or one mirrored
            // pair, per orientation.
            Axis axis = sender as Axis;
            if (axis == null)
            {
                return;
            }

            // Mirror: another registered axis with the same orientation and non-zero group index.
            Axis mirrorAxis = axis.GroupIndex == 0 ? null : axes.FirstOrDefault(aa => aa.Orientation == axis.Orientation && aa.GroupIndex == axis.GroupIndex && aa != axis);
            if(mirrorAxis != null)
            {
                // Copying the state re-enters this handler for the mirror; it finds the state
                // already equal, and an unchanged value raises no notification, so the recursion
                // ends.
                mirrorAxis.IsActive = axis.IsActive;
            }

            // Only registered axes become the active axis.
            if (axis.IsActive && axes.Contains(axis))
            {
                if (axis.Orientation == Orientation.Horizontal)
                {
                    // The field takes this axis unless the mirror already holds it, so within a
                    // pair the axis stored first stays active.
                    if (activeAxisX == null || activeAxisX != mirrorAxis)
                    {
                        activeAxisX = axis;
                    }
                }
                else
                {
                    // Same rule for Y, with the mirror test first.
                    if (mirrorAxis == null || activeAxisY != mirrorAxis)
                    {
                        activeAxisY = axis;
                    }
                }

                // All other axes of this orientation except the mirror are switched off; each
                // re-enters this handler, which then only syncs that axis's mirror.
                foreach (Axis otherAxis in axes.Where(a => a.Orientation == axis.Orientation && a != axis && a != mirrorAxis))
                {
                    otherAxis.IsActive = false;
                }
            }

            // An active vertical axis is followed synchronously by the grid.
            if (axis.IsActive && axis.Orientation == Orientation.Vertical)
            {
                FollowAxis(axis);
            }
        }

        private void FollowAxis(Axis axis)
        {
            if (axis == null)
            {
                return;
            }

            // Mirror lookup as in OnAxisIsActiveChanged.
            Axis mirroredAxis = axis.GroupIndex == 0
                                    ? null
                                    : axes.FirstOrDefault(aa =>
                                                          aa.Orientation == axis.Orientation &&
                                                          aa.GroupIndex == axis.GroupIndex && aa != axis);
            if (mirroredAxis != null)
            {
                // The flag blocks the mirror's range event while SyncWith copies the range, so it
                // does not follow back.
                suppressAxisDisplayedRangeChanged = true;
                mirroredAxis.SyncWith(axis);
                suppressAxisDisplayedRangeChanged = false;
            }

            // The grid follows only once the template has supplied it.
            if (gridLayer != null)
            {
                gridLayer.FollowAxis(axis);
            }
        }

        internal AxisInfo GetAxisInfo(Axis axis)
        {
            // Null until the grid layer exists.
            if (gridLayer == null)
            {
                return null;
            }

            return gridLayer.GetAxisInfo(axis);
        }

        internal void UpdateCursorPosition()
        {
            // Posted and skipped after disposal; SuppressCursorValueChange stays set while the
            // position is written and the axis display refreshed, so no conversion back happens.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!IsDisposed)
                {
                    AxisInfo axisInfo = gridLayer.GetAxisInfo(ActiveAxisX);
                    SuppressCursorValueChange = true;
                    CursorLocalPosition = axisInfo.ValueToLocalPosition(CursorValue);
                    UpdateXAxisValueDisplay();
                    SuppressCursorValueChange = false;
                }
            }));
        }

        private void UpdateXAxisValueDisplay()
        {
            if (axes != null)
            {
                // Only the first registered bottom-docked axis shows the cursor value.
                Axis xAxis = axes.Find(c => c.Dock == Dock.Bottom);
                if (xAxis != null)
                {
                    xAxis.CursorValueToDisplay = CursorValue;
                }
            }
        }

        private void UpdateCursorValue()
        {
            // Counterpart of UpdateCursorPosition: converts the pixel position into CursorValue
            // with SuppressCursorLocalPositionChange set, so the value change does not move the
            // cursor again.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!IsDisposed)
                {
                    SuppressCursorLocalPositionChange = true;
                    CursorValue = gridLayer.GetAxisInfo(ActiveAxisX).LocalPositionToValue(CursorLocalPosition);
                    SuppressCursorLocalPositionChange = false;
                }
            }));
        }

        /// <summary>
        /// Backing field of Empty.
        /// </summary>
        private bool empty = false;
        public bool Empty
        {
            get { return empty; }
            set
            {
                // PropertyChanged only on an actual change.
                if (empty != value)
                {
                    empty = value;
                    PropertyChanged.Raise(this, "Empty");
                }
            }
        }

        private void OnDataSeriesInfosCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Lazy casts; OldItems and NewItems are null for actions without items, such as Reset
            // from ObservableCollection.
            IEnumerable<DataSeriesInfo> oldDataSeriesInfos = e.OldItems != null ? e.OldItems.Cast<DataSeriesInfo>() : null;
            IEnumerable<DataSeriesInfo> newDataSeriesInfos = e.NewItems != null ? e.NewItems.Cast<DataSeriesInfo>() : null;

            // Same Empty rule as in the property callback, after the change.
            Empty = DataSeriesInfos == null || DataSeriesInfos.Count == 0 || (DataSeriesInfos.Count == 1 && (DataSeriesInfos[0].DataSeries == null || DataSeriesInfos[0].DataSeries.SeriesName == null));

            // All work is done with redraws suspended; ResumeLineUpdates(true) at the end forces
            // one redraw.
            SuspendLineUpdates();
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Add: register the new items, then recompute ranges, zooming out unless zoom is
                // preserved.
                AddDataSeriesInfos(newDataSeriesInfos);
                UpdateRanges(!PreserveZoomOnDataChange);
            }

            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Replace pairs old and new items by position; every old item needs a line (First
                // throws otherwise) and a new item is expected at each index.
                for (int i = 0; i < oldDataSeriesInfos.Count(); i++)
                {
                    DataSeriesInfo oldSeriesInfo = oldDataSeriesInfos.ElementAt(i);
                    
                    oldSeriesInfo.CollectionChanged -= OnDataSeriesInfoCollectionChanged;
                    oldSeriesInfo.PropertyChanged -= OnDataSeriesInfoPropertyChanged;

                    DataSeriesInfo newSeriesInfo = newDataSeriesInfos.ElementAtOrDefault(i);
                    newSeriesInfo.CollectionChanged -= OnDataSeriesInfoCollectionChanged;
                    newSeriesInfo.CollectionChanged += OnDataSeriesInfoCollectionChanged;
                    newSeriesInfo.PropertyChanged -= OnDataSeriesInfoPropertyChanged;
                    newSeriesInfo.PropertyChanged += OnDataSeriesInfoPropertyChanged;

                    // The replacement line takes the old line's index.
                    LineInfo oldLineInfo = lines.First(l => l.SeriesInfo == oldSeriesInfo);
                    int index = lines.IndexOf(oldLineInfo);
                    
                    lines.RemoveAt(index);

                    if (newSeriesInfo != null)
                    {
                        lines.Insert(index, new LineInfo(newSeriesInfo));
                    }

                    // An active old item passes its role to its replacement.
                    if (this.ActiveDataSeriesInfo == oldSeriesInfo)
                    {
                        this.ActiveDataSeriesInfo = newSeriesInfo;
                    }
                }
                UpdateRanges(!PreserveZoomOnDataChange);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (oldDataSeriesInfos != null)
                {
                    foreach (DataSeriesInfo seriesInfo in oldDataSeriesInfos)
                    {
                        // RemoveAxes visits every registered axis, and RemoveAxis drops those no
                        // remaining series lists; the removed item is already out of
                        // DataSeriesInfos.
                        RemoveAxes(Axes);
                        // Removing a null found by FirstOrDefault leaves the list unchanged.
                        lines.Remove(lines.FirstOrDefault(l => l.SeriesInfo == seriesInfo));
                        seriesInfo.CollectionChanged -= OnDataSeriesInfoCollectionChanged;
                        seriesInfo.PropertyChanged -= OnDataSeriesInfoPropertyChanged;
                    }
                }

                // Ranges are left alone while DeckUnloading is set.
                if (!DeckUnloading)
                {
                    UpdateRanges(!PreserveZoomOnDataChange);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (oldDataSeriesInfos == null)
                {
                    // Reset carries no OldItems, so all series of the current lines are taken;
                    // those still in the collection are excluded from disposal at the end.
                    oldDataSeriesInfos = lines.Select(l => l.SeriesInfo).Where(s => s != null).Distinct().ToArray();
                }
                if (oldDataSeriesInfos != null)
                {
                    foreach (DataSeriesInfo dataSeriesInfo in oldDataSeriesInfos)
                    {
                        dataSeriesInfo.CollectionChanged -= OnDataSeriesInfoCollectionChanged;
                        dataSeriesInfo.PropertyChanged -= OnDataSeriesInfoPropertyChanged;
                    }
                }
                // Lines are dropped and every unreferenced axis removed, then the whole collection
                // (the sender) is registered again.
                lines.Clear();

                ClearAxes();

                AddDataSeriesInfos(sender as IEnumerable<DataSeriesInfo>);
                UpdateRanges(!PreserveZoomOnDataChange);
            }

            // The active series is cleared when its item left the collection.
            if (!DataSeriesInfos.Contains(ActiveDataSeriesInfo))
            {
                ActiveDataSeriesInfo = null;
            }

            if (oldDataSeriesInfos != null)
            {
                // Items gone from the collection are disposed once each.
                foreach (DataSeriesInfo info in oldDataSeriesInfos.Where(d => !DataSeriesInfos.Contains(d)).Distinct())
                {
                    info.Dispose();
                }
            }
            // Balances the suspend above and forces a redraw.
            ResumeLineUpdates(true);
        }

        private void AddDataSeriesInfos(IEnumerable<DataSeriesInfo> dataSeriesInfos)
        {
            // A null sequence is ignored.
            if (dataSeriesInfos == null)
            {
                return;
            }

            foreach (DataSeriesInfo seriesInfo in dataSeriesInfos)
            {
                foreach (Axis a in seriesInfo.Axes)
                {
                    AddAxis(a);
                }

                // Remove-then-add keeps single subscriptions for items registered again on Reset.
                seriesInfo.CollectionChanged -= OnDataSeriesInfoCollectionChanged;
                seriesInfo.CollectionChanged += OnDataSeriesInfoCollectionChanged;
                seriesInfo.PropertyChanged -= OnDataSeriesInfoPropertyChanged;
                seriesInfo.PropertyChanged += OnDataSeriesInfoPropertyChanged;
                // Each item gets a LineInfo at the end of the list.
                lines.Add(new LineInfo(seriesInfo));

                // While no X axis is active, the item's first horizontal axis is switched on.
                if (ActiveAxisX == null)
                {
                    Axis axisX = seriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Horizontal);
                    if (axisX == null)
                    {
                        // Fallback: the first horizontal Axis among the parent Chart's visual
                        // children; the graph is expected to sit in a Chart.
                        axisX = (from c in this.FindVisualParent<Chart>().FindVisualChildren<Axis>() where c.Orientation == Orientation.Horizontal select c).FirstOrDefault();
                    }
                    if (axisX != null)
                    {
                        axisX.IsActive = true;
                    }
                }
                if (ActiveAxisY == null)
                {
                    // Same for Y, with the parent Deck as fallback.
                    Axis axisY = seriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Vertical);
                    if (axisY == null)
                    {
                        axisY = (from c in this.FindVisualParent<Deck>().FindVisualChildren<Axis>() where c.Orientation == Orientation.Vertical select c).FirstOrDefault();
                    }
                    if (axisY != null)
                    {
                        axisY.IsActive = true;
                    }
                }
            }
        }

        private void OnDataSeriesInfoCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignored for other senders or when the series or its data is missing.
            DataSeriesInfo seriesInfo = sender as DataSeriesInfo;
            if (seriesInfo == null || seriesInfo.DataSeries == null || seriesInfo.DataSeries.Data == null)
            {
                return;
            }

            // Resumed at the end of RenderAppendedDataOnUI, so all range changes there lead to one
            // redraw.
            SuspendLineUpdates();

            // Data may change on a worker thread; the work is then posted to the application's UI
            // dispatcher.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                RenderAppendedDataOnUI(e, seriesInfo);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => RenderAppendedDataOnUI(e, seriesInfo)));
            } 
        }

        private void RenderAppendedDataOnUI(NotifyCollectionChangedEventArgs e, DataSeriesInfo seriesInfo)
        {
            // Records whether an axis range was set; if so no direct UpdateLines call follows.
            bool axisRangeUpdated = false;
            foreach (Axis axis in seriesInfo.Axes)
            {
                // Captured before the range grows, to tell whether the axis showed all data.
                bool axisIsZoomedOut = axis.IsZoomedOut;
                // Combined data range of every series on this axis.
                Range<double> dataRange = GetMinMax(axis);
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Add: the absolute range only grows by merging.
                    axis.AbsoluteRange = axis.AbsoluteRange.Merge(dataRange);
                    if (MovingWindowSize > 0.0)
                    {
                        // Horizontal axes with a moving window show its last MovingWindowSize
                        // units: absolute 0..1000 and size 100 give 900..1000; absolute 0..50
                        // gives 0..50.
                        if (axis.Dock == Dock.Bottom || axis.Dock == Dock.Top)
                        {
                            double max = axis.AbsoluteRange.Max;
                            double min = Math.Max(axis.AbsoluteRange.Min, max - MovingWindowSize);
                            axis.DisplayedRange = new Range<double>(min, max);
                            axisRangeUpdated = true;
                        }
                        else if (!seriesInfo.HasCustomYAxisRangeSet)
                        {
                            // Vertical axes without a custom range auto-scale to the data, an
                            // empty range first widened by one unit on each side.
                            if (dataRange.IsEmpty)
                            {
                                dataRange = new Range<double>(dataRange.Min - 1.0, dataRange.Max + 1.0);
                            }
                            axis.DisplayedRange = dataRange;
                        }
                    }
                    else if (axisIsZoomedOut && !axis.IsZoomedOut)
                    {
                        // Without a moving window an axis that showed all data before the merge
                        // but no longer does is zoomed out again.
                        axis.Zoom(0.0, 0.0, true);
                        axisRangeUpdated = true;
                    }
                }
                else
                {
                    // Other actions skip the axis when the data range is non-empty and equals the
                    // absolute range.
                    if (!dataRange.IsEmpty && (axis.AbsoluteRange.Contains(dataRange) && !(dataRange != axis.AbsoluteRange)))
                    {
                        continue;
                    }

                    if (MovingWindowSize > 0.0)
                    {
                        if (axis.Dock == Dock.Bottom || axis.Dock == Dock.Top)
                        {
                            // Moving window after a non-add change: horizontal axes show the last
                            // window again, vertical axes without a custom range the whole
                            // absolute range.
                            double max = axis.AbsoluteRange.Max;
                            double min = Math.Max(axis.AbsoluteRange.Min, max - MovingWindowSize);
                            axis.DisplayedRange = new Range<double>(min, max);
                        }
                        else if (!seriesInfo.HasCustomYAxisRangeSet)
                        {
                            axis.DisplayedRange = axis.AbsoluteRange;
                        }

                    }
                    else
                    {
                        // Without a moving window the absolute range becomes the data range, so it
                        // can shrink, and the axis is zoomed out over it.
                        axis.AbsoluteRange = dataRange;
                        axis.Zoom(0.0, 0.0, true);
                    }
                    // Every non-add change that gets here counts as a range update.
                    axisRangeUpdated = true;
                }
            }

            if (!axisRangeUpdated)
            {
                // No range changed: for an Add to non-arbitrary data, redraw only if the span from
                // the first to the last new item meets the displayed X range; items at 500..520
                // appended while 0..100 is shown cause none. Everything else redraws.
                if (e.Action == NotifyCollectionChangedAction.Add && seriesInfo.DataSeries.DataQuality != DataQuality.Arbitrary)
                {
                    double newItemStartX = seriesInfo.DataSeries.GetX(e.NewItems[0]);
                    double newItemEndX = seriesInfo.DataSeries.GetX(e.NewItems[e.NewItems.Count - 1]);
                    Range<double> newItemsActualRange = new Range<double>(newItemStartX, newItemEndX);
                    if (ActiveAxisX.DisplayedRange.IntersectsWith(newItemsActualRange))
                    {
                        UpdateLines();
                    }
                }
                else
                {
                    UpdateLines();
                }
            }
            // Pairs the suspend in OnDataSeriesInfoCollectionChanged; runs only a redraw queued
            // meanwhile.
            ResumeLineUpdates();
        }

        private Range<double> GetMinMax(Axis axis)
        {
            // Union, with Range's + operator starting from Empty, of MinMaxX or MinMaxY over the
            // series that use the axis.
            Range<double> dataRange = Range<double>.Empty;
            foreach (DataSeriesInfo seriesInfo in DataSeriesInfos.Where(d => Enumerable.Contains(d.Axes, axis)))
            {
                dataRange += axis.Orientation == Orientation.Horizontal ? seriesInfo.MinMaxX : seriesInfo.MinMaxY;
            }
            return dataRange;
        }

        private static void OnActiveDataSeriesChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Marks the new active series' line, activates its axes and lets the grid follow its
            // vertical axis, inside one suspended update ending in a forced redraw.
            Graph graph = dependencyObject as Graph;
            if (graph == null)
            {
                return;
            }

            graph.SuspendLineUpdates();

            IDataSeries oldActiveSeries = e.OldValue as IDataSeries;
            // The old line is deactivated only when its series is still in DataSeriesInfos.
            if (oldActiveSeries != null)
            {
                DataSeriesInfo oldSeriesInfo = graph.DataSeriesInfos.FirstOrDefault(s => s.DataSeries == oldActiveSeries);
                if (oldSeriesInfo != null)
                {
                    LineInfo oldLine = graph.lines.FirstOrDefault(l => l.SeriesInfo == oldActiveSeries);
                    if (oldLine != null)
                    {
                        oldLine.IsActive = false;
                    }
                }
            }

            IDataSeries newActiveSeries = e.NewValue as IDataSeries;
            DataSeriesInfo newActiveSeriesInfo = null;
            if (newActiveSeries != null)
            {
                // Looks up the info wrapping the new series; a series not shown here leaves it
                // null.
                newActiveSeriesInfo = graph.DataSeriesInfos.FirstOrDefault(s => s.DataSeries == newActiveSeries);
                if (newActiveSeriesInfo != null)
                {
                    // Only axes not already active are switched on.
                    if (!newActiveSeriesInfo.Axes.Contains(graph.ActiveAxisX))
                    {
                        Axis axisX = newActiveSeriesInfo.Axes.FirstOrDefault(a => a.Orientation == Orientation.Horizontal);
                        if (axisX != null)
                        {
                            axisX.IsActive = true;
                        }
                    }
                    if (!newActiveSeriesInfo.Axes.Contains(graph.ActiveAxisY))
                    {
                        Axis axisY = newActiveSeriesInfo.Axes.FirstOrDefault(a => a.Orientation == Orientation.Vertical);
                        if (axisY != null)
                        {
                            axisY.IsActive = true;
                        }
                    }
                    // The grid follows the series' first vertical axis right away.
                    Axis axisToFollow = newActiveSeriesInfo.Axes.FirstOrDefault(a => a.Orientation == Orientation.Vertical);
                    if (axisToFollow != null)
                    {
                        graph.FollowAxis(axisToFollow);
                    }

                    LineInfo newActiveLine = graph.lines.FirstOrDefault(l => l.SeriesInfo == newActiveSeries);
                    if (newActiveLine != null)
                    {
                        newActiveLine.IsActive = true;
                        graph.lines.Remove(newActiveLine);
                        graph.lines.Add(newActiveLine); //Moves the active line to the top (over other lines) 
                    }
                }
            }

            // Stores the found info, or null for a series this graph does not show.
            graph.ActiveDataSeriesInfo = newActiveSeriesInfo;

            graph.ResumeLineUpdates(true);
        }

        internal void UpdateRanges(bool zoomOut)
        {
            // Set throughout, so range changes here are not stored as last displayed ranges.
            updatingAxisRanges = true;
            // Runs with series or when stacked; otherwise all axes get empty absolute ranges.
            if (DataSeriesInfos.Any() || IsStacked)
            {
                // Per axis: union of data extents (new absolute range) and union of requested
                // displayed ranges.
                Dictionary<Axis, Range<double>> combinedAbsoluteRanges = new Dictionary<Axis, Range<double>>(axes.Count);
                Dictionary<Axis, Range<double>> combinedDisplayedRanges = new Dictionary<Axis, Range<double>>(axes.Count);

                foreach (DataSeriesInfo seriesInfo in DataSeriesInfos)
                {
                    foreach (Axis axis in seriesInfo.Axes.Where(a => a != null))
                    {
                        Range<double> minMax = axis.Orientation == Orientation.Horizontal ? seriesInfo.MinMaxX : seriesInfo.MinMaxY;
                        // Empty vertical data ranges are widened by one unit on each side.
                        if (axis.Orientation == Orientation.Vertical && minMax.IsEmpty)
                        {
                            minMax = new Range<double>(minMax.Min - 1.0, minMax.Max + 1.0);
                        }
                        if (combinedAbsoluteRanges.ContainsKey(axis))
                        {
                            combinedAbsoluteRanges[axis] = minMax.Merge(combinedAbsoluteRanges[axis]);
                        }
                        else
                        {
                            combinedAbsoluteRanges.Add(axis, minMax);
                        }

                        // Horizontal axes use DisplayedRangeX. Vertical axes use DefaultRangeY
                        // when zooming out or when both ends of ActualDisplayedRangeX are NaN,
                        // otherwise DisplayedRangeY.
                        Range<double> dataRange = axis.Orientation != Orientation.Vertical ? seriesInfo.DataSeries.DisplayedRangeX :  (!zoomOut ? !double.IsNaN(seriesInfo.DataSeries.ActualDisplayedRangeX.Min) || !double.IsNaN(seriesInfo.DataSeries.ActualDisplayedRangeX.Max) ? seriesInfo.DataSeries.DisplayedRangeY : seriesInfo.DataSeries.DefaultRangeY : seriesInfo.DataSeries.DefaultRangeY);
                        // Empty requested ranges are not recorded.
                        if (!dataRange.IsEmpty)
                        {
                            if (combinedDisplayedRanges.ContainsKey(axis))
                            {
                                combinedDisplayedRanges[axis] = dataRange.Merge(combinedDisplayedRanges[axis]);
                            }
                            else
                            {
                                combinedDisplayedRanges.Add(axis, dataRange);
                            }
                        }
                    }
                }

                // Stacked graphs merge horizontal extents and displayed ranges of series from
                // decks with another GraphIndex, so X axes cover the whole stack.
                if (IsStacked)
                {
                    Chart chart = this.FindVisualParent<Chart>();
                    if (chart != null)
                    {
                        // ToList snapshots the deck tuples before filtering.
                        foreach (DataSeriesInfo stackingSeriesInfo in chart.Decks.Select(c => new Tuple<int, ObservableRangeCollection<DataSeriesInfo>>(c.GraphIndex, c.DataSeriesInfos))
                                                                          .ToList().Where(kvp => kvp.Item1 != GraphIndex).SelectMany(kvp => kvp.Item2))
                        {
                            foreach (Axis axis in stackingSeriesInfo.Axes.Where(a => a != null && a.Orientation == Orientation.Horizontal))
                            {
                                Range<double> minMax = stackingSeriesInfo.MinMaxX;
                                if (combinedAbsoluteRanges.ContainsKey(axis))
                                {
                                    combinedAbsoluteRanges[axis] = minMax.Merge(combinedAbsoluteRanges[axis]);
                                }
                                else
                                {
                                    combinedAbsoluteRanges.Add(axis, minMax);
                                }

                                Range<double> displayedRange = stackingSeriesInfo.DataSeries.DisplayedRangeX;
                                if (!displayedRange.IsEmpty)
                                {
                                    if (combinedDisplayedRanges.ContainsKey(axis))
                                    {
                                        combinedDisplayedRanges[axis] = displayedRange.Merge(combinedDisplayedRanges[axis]);
                                    }
                                    else
                                    {
                                        combinedDisplayedRanges.Add(axis, displayedRange);
                                    }
                                }
                            }
                        }
                    }
                }

                // Absolute ranges are set before displayed ranges are checked against them.
                foreach (var range in combinedAbsoluteRanges)
                {
                    Axis axis = range.Key;
                    Range<double> r = range.Value;
                    axis.AbsoluteRange = r;
                }

                // Each referenced axis is handled once.
                foreach (Axis axis in DataSeriesInfos.SelectMany(dsi => dsi.Axes).Where(a => a != null).Distinct())
                {
                    Range<double> dataRange;
                    if (combinedDisplayedRanges.TryGetValue(axis, out dataRange))
                    {
                        // A requested range reaching outside widens the absolute range: 0..100
                        // with 50..120 becomes 0..120.
                        if (dataRange.Min < axis.AbsoluteRange.Min || dataRange.Max > axis.AbsoluteRange.Max)
                        {
                            axis.AbsoluteRange = dataRange.Merge(axis.AbsoluteRange);
                        }
                        // Requested ranges apply on zoom-out and always to vertical axes.
                        if (zoomOut || axis.Orientation == Orientation.Vertical)
                        {
                            // A requested vertical range of exactly -1..1 is merged with the
                            // current displayed range instead of replacing it.
                            if (axis.Orientation == Orientation.Vertical && dataRange.Min == -1.0 && dataRange.Max == 1.0)
                            {
                                dataRange = axis.DisplayedRange.Merge(dataRange);
                            }
                            // Assigning Empty first makes the final assignment a change even when
                            // the range is unchanged.
                            axis.DisplayedRange = Range<double>.Empty;
                            axis.DisplayedRange = dataRange;
                        }
                    }
                    else if (zoomOut)
                    {
                        // No requested range while zooming out: show the whole absolute range.
                        axis.Zoom(0.0, axis.AbsoluteRange.Min, true);
                    }
                    else if (axis.Orientation == Orientation.Vertical)
                    {
                        // Vertical axes without a request are zoomed out even when zoom is
                        // preserved.
                        axis.Zoom(0.0, axis.AbsoluteRange.Min, true);
                    }
                    else if (axis.Orientation == Orientation.Horizontal)
                    {
                        // Preferred view: the active X axis's displayed range, or the first
                        // series' PreviousXAxisRange when that range is the default value and
                        // series exist.
                        Range<double> previousRange = activeAxisX.DisplayedRange == new Range<double>() && DataSeriesInfos.Count != 0 ? DataSeriesInfos[0].PreviousXAxisRange : activeAxisX.DisplayedRange;
                        if (previousRange != new Range<double>())
                        {
                            axis.Zoom(0.0, axis.AbsoluteRange.Min, true);
                            // After zooming out, the preferred view is restored only when it lies
                            // fully inside the new absolute range.
                            if (previousRange.Min >= axis.AbsoluteRange.Min && previousRange.Max <= axis.AbsoluteRange.Max)
                            {
                                axis.DisplayedRange = Range<double>.Empty;
                                axis.DisplayedRange = previousRange;
                            }
                        }
                        else
                        {
                            axis.Zoom(0.0, axis.AbsoluteRange.Min, true);
                        }
                    }
                    else
                    {
                        FollowAxis(axis);
                    }
                }
            }
            else
            {
                // Without series on an unstacked graph every axis is emptied.
                foreach (Axis axis in Axes.Where(a => a != null))
                {
                    axis.AbsoluteRange = Range<double>.Empty;
                }
            }

            // Range changes from here on are recorded again.
            updatingAxisRanges = false;
        }

        public void SuspendLineUpdates()
        {
            // Each call needs a matching ResumeLineUpdates; meanwhile UpdateLines only queues.
            using (lineUpdateLock.Lock())
            {
                suspendLineUpdate++;
            }
        }

        public void ResumeLineUpdates(bool forceUpdate = false)
        {
            using (lineUpdateLock.Lock())
            {
                // The count never drops below zero.
                if (suspendLineUpdate > 0)
                {
                    suspendLineUpdate--;
                }

                // forceUpdate queues a redraw even if none was requested.
                if (forceUpdate)
                {
                    updateLinesQueued = true;
                }

                // Two nested suspends followed by Resume() and Resume(true) give one redraw, at
                // the second call.
                if (suspendLineUpdate == 0 && updateLinesQueued)
                {
                    // Runs now on the UI thread, otherwise posted.
                    if (Dispatcher.CheckAccess())
                    {
                        UpdateLines();
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(UpdateLines));
                    }
                }
            }
        }

        private void UpdateLines()
        {
            // Nothing happens before loading or without a line layer, and nothing is queued.
            if (!IsLoaded || lineLayer == null)
            {
                return;
            }

            // Starts the busy timer unless it is running, so repeated requests do not keep
            // delaying it.
            if (!busyDelayTimer.Enabled)
            {
                SetBusyFlagWithDelay();
            }

            //Only one update process can be in effect at one time.
            using (lineUpdateLock.Lock())
            {
                // A request during suspension or a running pass is only queued.
                if (suspendLineUpdate > 0 || updatingLines)
                {
                    updateLinesQueued = true;
                    return;
                }
  
                updatingLines = true;
                updateLinesQueued = false;
            }

            // Lines are rebuilt from DataSeriesInfos on every pass.
            lines.Clear();
            lines.AddRange(DataSeriesInfos.Select(dsi => new LineInfo(dsi)).ToArray());

            // Axis values are read here on the UI thread and captured; the background task uses
            // only the captured values.
            var linesAndAxes = lines.Select(line => 
            {
                // A line lacking an axis of one orientation uses the active axis of that
                // orientation.
                Axis xAxis = line.SeriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Horizontal) ?? ActiveAxisX;
                Axis yAxis = line.SeriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Vertical) ?? ActiveAxisY;

                bool xAxisIsRightToLeft = xAxis.IsRightToLeft;
                bool yAxisIsRightToLeft = yAxis.IsRightToLeft;
                // PixelValue is value per pixel, so its inverse turns values into pixels.
                double xAxisOneOverPixelValue = 1.0 / xAxis.PixelValue;
                double xAxisScaleOffset = xAxis.ScaleOffset;

                double yAxisOneOverPixelValue = 1.0 / yAxis.PixelValue;
                double yAxisScaleOffset = yAxis.ScaleOffset;

                // Visible axis lengths in pixels: width 50 at 0.5 per pixel gives 100 px.
                double localAxisXLength = xAxis.DisplayedRange.Width * xAxisOneOverPixelValue;
                double localAxisYLength = yAxis.DisplayedRange.Width * yAxisOneOverPixelValue;

                // Value to pixel: v / PixelValue − ScaleOffset, NaN replaced by 0, mirrored on
                // right-to-left axes; PixelValue 0.5, offset 10, v 8 give 6 px, or 94 on a
                // mirrored 100 px axis.
                Func<double, double> xValueToPhysicalPosition = v =>
                {
                    double p = v * xAxisOneOverPixelValue - xAxisScaleOffset;
                    if (p != p /* to detect NaN */)
                    {
                        p = 0.0;
                    }
                    return xAxisIsRightToLeft ? localAxisXLength - p : p;
                };

                // Y is flipped unless IsRightToLeft is set, since screen y grows downward: 6 px
                // becomes 94 on a 100 px axis.
                Func<double, double> yValueToPhysicalPosition = v =>
                {
                    double p = v * yAxisOneOverPixelValue - yAxisScaleOffset;
                    if (p != p /* to detect NaN */)
                    {
                        p = 0.0;
                    }
                    return yAxisIsRightToLeft ? p : localAxisYLength - p;
                };

                // MinLinePointDistance pixels in value units of the active X axis: 6 × 0.5 = 3.
                line.MinDrawPointStep = MinLinePointDistance * this.ActiveAxisX.PixelValue;

                // Null when the active info is not in the collection.
                var activeData = DataSeriesInfos.FirstOrDefault(dsi => dsi == ActiveDataSeriesInfo);

                return new LinesAndAxesInfo(line, xAxis, yAxis, activeData, xValueToPhysicalPosition, yValueToPhysicalPosition);
            }).ToArray();

            // Point computation runs on a background task.
            Task.Factory.StartNew(() =>
            {
                //If another update of the lines was queued behind the current update,
                //there is no point in processing this one any further.
                if (AnotherLineUpdateQueued())
                {
                    return;
                }

                // Lines are computed in parallel; each call writes only its own LineInfo.
                Parallel.ForEach(linesAndAxes, la => UpdateLine(la));

                // Snapshot handed to the line layer.
                LineInfo[] linesCopy = lines.ToArray();

                if (AnotherLineUpdateQueued())
                {
                    return;
                }

                // Hand-off posted at Render priority.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (lineLayer != null)
                    {
                        // A request that arrived meanwhile replaces this result instead of
                        // publishing it.
                        if (AnotherLineUpdateQueued())
                        {
                            return;
                        }
                        // The layer's Rendered event later renders the grid and clears the busy
                        // flag.
                        lineLayer.Lines = linesCopy;

                        // Ends the pass; a request queued while it ran starts the next one.
                        using (lineUpdateLock.Lock())
                        {
                            updatingLines = false;
                            if (updateLinesQueued)
                            {
                                UpdateLines();
                            }
                        }
                    }
                }), DispatcherPriority.Render);
            });
        }

        private bool AnotherLineUpdateQueued()
        {
            // Returns true when a newer request arrived: ends the current pass and starts the new
            // one at once, on or posted to the UI thread, so the caller must drop its results.
            using (lineUpdateLock.Lock())
            {
                if (updateLinesQueued)
                {
                    updatingLines = false;
                    if (Dispatcher.CheckAccess())
                    {
                        UpdateLines();
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(UpdateLines));
                    }
                    return true;
                }
            }
            return false;
        }

        private void UpdateLine(LinesAndAxesInfo linesAndAxes)
        {
            LineInfo line = linesAndAxes.Line;
            DataSeriesInfo seriesInfo = line.SeriesInfo;
            IDataSeries dataSeries = seriesInfo.DataSeries;

            // Read locks on the series data and its subsample data, taken in this order and
            // released in reverse in the finally block on every path.
            dataSeries.DataLock.EnterReadLock();
            seriesInfo.SubsampledDataLock.EnterReadLock();
            try
            {

            // Half a pixel in value units: 0.4 per pixel gives 0.2.
            double halfPixelValue = 0.5 * ActiveAxisX.PixelValue;
            // Last library level whose step is at most half a pixel; library steps 0.01, 0.1, 1.0
            // with limit 0.2 pick 0.1. If none qualifies, the first (raw) entry is used.
            ISubsampledDataInfo dataInfo = seriesInfo.SubsampleLibrary.LastOrDefault(di => di.Step <= halfPixelValue) ?? seriesInfo.SubsampleLibrary.FirstOrDefault();

            // A missing or empty level clears the line's points.
            if (dataInfo == null || dataInfo.Data == null || dataInfo.Data.Count == 0)
            {
                line.ScreenPoints = null;
            }
            else
            {
                IEnumerable<IDataPoint> linePoints;
                bool isFixedRate = dataSeries.DataQuality == DataQuality.FixedRate || dataSeries.DataQuality == DataQuality.FixedRateWithGaps;
                // Fixed-rate lines use the chosen level; fixed-rate points and monotonic data use
                // an index search over raw data; other data draws every raw point.
                if (isFixedRate && line.LineMode != LineMode.Points)
                {
                    linePoints = GetFixedSampleRateLinePoints(dataInfo, linesAndAxes);
                }
                else if (dataSeries.DataQuality == DataQuality.Monotonic || (line.LineMode == LineMode.Points && isFixedRate))
                {
                    linePoints = GetMonotonicLinePoints(seriesInfo.SubsampleLibrary.First(), linesAndAxes);
                }
                else
                {
                    linePoints = GetArbitraryLinePoints(seriesInfo.SubsampleLibrary.First());
                }

                // Null means the data lies outside the visible X range.
                if (linePoints == null)
                {
                    line.ScreenPoints = null;
                }
                else
                {
                    // Projects each point to pixels with the captured closures; the lazy point
                    // sequences are enumerated here, inside the read locks.
                    System.Drawing.PointF[] screenPoints = linePoints.Select(dp => new System.Drawing.PointF((float)linesAndAxes.XValueToPhysicalPosition(dp.X),
                                                                                                             (float)linesAndAxes.YValueToPhysicalPosition(dp.Y))).ToArray();
                    // Copy rounded to whole pixels.
                    line.ScreenPointCollection = screenPoints.Select(p => new System.Drawing.PointF((float)Math.Round(p.X), (float)Math.Round(p.Y))).ToArray();
                    // Flattened x, y pairs, produced lazily from the array each time they are
                    // enumerated.
                    line.ScreenPoints = screenPoints.SelectMany(p => new double[] { p.X, p.Y });
                }
            }

            }
            finally
            {
                seriesInfo.SubsampledDataLock.ExitReadLock();
                dataSeries.DataLock.ExitReadLock();
            }
        }
                        
        private System.Collections.Generic.IEnumerable<IDataPoint> GetArbitraryLinePoints(ISubsampledDataInfo dataInfo)
        {
            // Yields every raw point lazily, without clipping.
            int dataCount = dataInfo.Data.Count;
            for (int i = 0; i < dataCount; i++)
            {
                yield return dataInfo.GetDataPointAtIndex(i);
            }
        }
        
        private System.Collections.Generic.IEnumerable<IDataPoint> GetMonotonicLinePoints(ISubsampledDataInfo dataInfo, LinesAndAxesInfo linesAndAxes)
        {
            // Needs increasing X; returns the index window covering the widened view plus one
            // point beyond each edge, clipped, or null when the data lies outside.
            LineMode lineMode = linesAndAxes.Line.LineMode;
            int dataCount = dataInfo.Data.Count;

            // Reserve in pixels, converted below into value units per axis.
            double reserve = GetReserve(linesAndAxes);
            double xExpansion = reserve * linesAndAxes.XAxisPixelValue;
            double yExpansion = reserve * linesAndAxes.YAxisPixelValue;
            Range<double> expandedRangeX = new Range<double>(linesAndAxes.XAxisDisplayedRange.Min - xExpansion,
                                                             linesAndAxes.XAxisDisplayedRange.Max + xExpansion);
            Range<double> expandedRangeY = new Range<double>(linesAndAxes.YAxisDisplayedRange.Min - yExpansion,
                                                             linesAndAxes.YAxisDisplayedRange.Max + yExpansion);
            Tuple<Range<double>, Range<double>> restrictingRanges = new Tuple<Range<double>, Range<double>>(expandedRangeX, expandedRangeY);

            double xAtData_0 = dataInfo.GetXAtIndex(0);
            double xAtData_dataCount = dataInfo.GetXAtIndex(dataCount - 1);
            // The widened range does not overlap the data's X span.
            if (expandedRangeX.Min > xAtData_dataCount || expandedRangeX.Max < xAtData_0)
            {
                return null;
            }

            //Find the first and the last index (within the min/max range).
            double firstIndexD = (expandedRangeX.Min - xAtData_0) / dataInfo.Step;
            // First guess assumes even spacing: (x − first X) / Step, truncated and clamped.
            int firstIndex = firstIndexD > 0 ? (int)firstIndexD : 0;
            if (firstIndex >= dataInfo.Data.Count)
            {
                firstIndex = dataInfo.Data.Count - 1;
            }

            double lastIndexD = (expandedRangeX.Max - xAtData_0) / dataInfo.Step;
            // Same guess for the end, clamped to the last index.
            int lastIndex = lastIndexD < dataCount - 1 ? (int)lastIndexD : dataCount - 1;
            if (lastIndex < 0)
            {
                lastIndex = 0;
            }

            //Adjust the indices if the indexing was somewhere wrong.
            double xAtIndex = dataInfo.GetXAtIndex(firstIndex);
            // Forward to the first point inside, then back while points are inside, ending one
            // point before the range. X 10,20,30,… with Step 10 and range 25..55: guess 1 (X 20),
            // forward to 2, back to 1.
            while (xAtIndex < expandedRangeX.Min && firstIndex < dataCount - 1)
            {
                xAtIndex = dataInfo.GetXAtIndex(++firstIndex);
            }
            xAtIndex = dataInfo.GetXAtIndex(firstIndex);
            while (xAtIndex >= expandedRangeX.Min && firstIndex > 0)
            {
                xAtIndex = dataInfo.GetXAtIndex(--firstIndex);
            }
            if (firstIndex < 0)
            {
                firstIndex = 0;
            }

            xAtIndex = dataInfo.GetXAtIndex(lastIndex);
            // Symmetric on the right: guess 4 (X 50) moves forward to 5 (X 60), so indices 1..5
            // are taken and both edge-crossing segments are drawn.
            while (xAtIndex > expandedRangeX.Max && lastIndex > 0)
            {
                xAtIndex = dataInfo.GetXAtIndex(--lastIndex);
            }
            xAtIndex = dataInfo.GetXAtIndex(lastIndex);
            while (xAtIndex <= expandedRangeX.Max && lastIndex < dataCount - 1)
            {
                xAtIndex = dataInfo.GetXAtIndex(++lastIndex);
            }
            if (lastIndex >= dataCount)
            {
                lastIndex = dataCount - 1;
            }

            // Segments are clipped to the widened rectangle.
            var linePoints = RestrictCoordinates(GetDataRange(dataInfo, firstIndex, lastIndex), restrictingRanges);

            if (lineMode == LineMode.Points)
            {
                // Points mode also drops points outside the widened Y range.
                linePoints = linePoints.Where(p => expandedRangeY.Contains(p.Y));
            }

            return linePoints;
        }

        private static System.Collections.Generic.IEnumerable<IDataPoint> GetFixedSampleRateLinePoints(ISubsampledDataInfo dataInfo, LinesAndAxesInfo linesAndAxes)
        {
            // For evenly sampled data: computes the index span of the view and samples per pixel,
            // then builds min/max buckets or takes raw points, clipped to the widened rectangle.
            DataSeriesInfo seriesInfo = linesAndAxes.Line.SeriesInfo;
            IList dataList = dataInfo.Data;
            int dataCount = dataList.Count;

            double reserve = GetReserve(linesAndAxes);
            double xExpansion = reserve * linesAndAxes.XAxisPixelValue;
            Range<double> expandedRangeX = new Range<double>(linesAndAxes.XAxisDisplayedRange.Min - xExpansion,
                                                             linesAndAxes.XAxisDisplayedRange.Max + xExpansion);
            double yExpansion = reserve * linesAndAxes.YAxisPixelValue;
            Range<double> expandedRangeY = new Range<double>(linesAndAxes.YAxisDisplayedRange.Min - yExpansion,
                                                             linesAndAxes.YAxisDisplayedRange.Max + yExpansion);
            var restrictingRanges = new Tuple<Range<double>, Range<double>>(expandedRangeX, expandedRangeY);

            double xAtData_0 = dataInfo.GetXAtIndex(0);
            double xAtData_dataCount = dataInfo.GetXAtIndex(dataCount - 1);
            // No overlap between the widened range and the data.
            if (expandedRangeX.Min > xAtData_dataCount || expandedRangeX.Max < xAtData_0)
            {
                return null;
            }

            double min = expandedRangeX.Min;
            // The overlap ends at the last data X or the range end, whichever is smaller.
            double max = xAtData_dataCount < expandedRangeX.Max ? xAtData_dataCount : expandedRangeX.Max;

            // subsampleFactor holds the overlap width in pixels.
            double subsampleFactor = (max - min) / linesAndAxes.XAxisPixelValue;
            // Fractional indices of both ends, assuming index = (x − first X) / Step.
            double firstReserveIndex = (min - xAtData_0) / dataInfo.Step;
            double lastReserveIndex = (max - xAtData_0) / dataInfo.Step;

            // minToSearch holds samples per pixel: indices 100..500 over 100 px give 4.
            double minToSearch = (lastReserveIndex - firstReserveIndex) / subsampleFactor;
            // NaN comes from 0/0, such as a zero-width overlap with equal indices; nothing is
            // drawn.
            if (double.IsNaN(minToSearch))
            {

                return null;
            }

            if (firstReserveIndex < 0)
            {
                firstReserveIndex = 0;
            }
            if (lastReserveIndex < 0)
            {
                lastReserveIndex = 0;
            }

            // Start 1.5 buckets before the first index; past the last sample there is nothing to
            // draw.
            int firstReserveIndexInt = (int)Math.Floor(firstReserveIndex - 1.5 * minToSearch);
            int lastIndex = dataCount - 1;

            if (firstReserveIndexInt > lastIndex)
            {
                return null;
            }

            // Walks back over NaN Y values, since y == y fails only for NaN.
            while (firstReserveIndexInt > 0)
            {
                double yValue = dataInfo.GetYAtIndex(firstReserveIndexInt);
                if (yValue == yValue)
                {
                    break;
                }
                firstReserveIndexInt--;
            }

            // Realigns to whole buckets before firstReserveIndex: 50.5 with minToSearch 2 gives 47
            // first, then 50.5 − ceil(1.75)·2 = 46.5, floored to 46; negative results are clamped
            // to 0.
            firstReserveIndexInt = (int)Math.Floor(firstReserveIndex - Math.Ceiling((firstReserveIndex - firstReserveIndexInt) / minToSearch) * minToSearch);

            if (firstReserveIndexInt < 0)
            {
                firstReserveIndexInt = 0;
            }
            // End: 1.5 buckets past the last index, forward over NaN values, then aligned; 150
            // with 2 gives 153, then 150 + ceil(1.5)·2 = 154, capped at the last sample.
            int lastReserveIndexInt = (int)Math.Ceiling(lastReserveIndex + 1.5 * minToSearch);

            while (lastReserveIndexInt < lastIndex)
            {
                double yValue = dataInfo.GetYAtIndex(lastReserveIndexInt);
                if (yValue == yValue)
                {
                    break;
                }
                lastReserveIndexInt++;
            }

            lastReserveIndexInt = (int)Math.Ceiling(lastReserveIndex + Math.Ceiling((lastReserveIndexInt - lastReserveIndex) / minToSearch) * minToSearch);

            if (lastReserveIndexInt > lastIndex)
            {
                lastReserveIndexInt = lastIndex;
            }

            // Samples from the start to the end index inclusive.
            int count = lastReserveIndexInt - firstReserveIndexInt + 1;
            Range<double> activeRangeY = seriesInfo.MinMaxY;
            double minT;
            int ind;
            IDataInfo dataIn;

            // The subsampler gets the bucket width, start, count and the fractional offset of the
            // first index past the start; activeRangeY is passed by reference.
            var subsampledData = Subsampling.Subsample(minToSearch, dataInfo, firstReserveIndexInt, count, firstReserveIndex - firstReserveIndexInt, ref activeRangeY, out minT, out ind, out dataIn);
            // Min/max points when buckets came back and either a bucket spans more than one sample
            // (above 1.000001) or the level is already a subsample.
            if (subsampledData != null && subsampledData.Count > 0 && (minToSearch > 1.000001 || seriesInfo.SubsampleLibrary.First() != dataInfo))
            {
                return RestrictCoordinates(GetSubsampledPoints(subsampledData.Cast<MinMaxDataPoint>()), restrictingRanges);
            }
            else if (count <= dataCount)
            {
                // Otherwise valid raw points in the window are clipped.
                return RestrictCoordinates(GetDataRange(dataInfo, firstReserveIndexInt, lastReserveIndexInt).Where(p => p.IsValid), restrictingRanges);
            }
            else
            {
                // When the count exceeds the data, every valid point is returned unclipped.
                return dataList.Cast<object>().Select(p => dataInfo.GetDataPoint(p)).Where(d => d.IsValid);
            }
        }

        private static IEnumerable<IDataPoint> GetSubsampledPoints(IEnumerable<MinMaxDataPoint> subsampledMinMaxDisplayData)
        {
            // Expands min/max buckets into a polyline, emitting per bucket the first or first good
            // value, the minimum, the maximum and the last or last good value, each skipped when
            // equal to the previous one.
            double prevYValue;
            // Data whose Y values are all NaN gives no points.
            if (!subsampledMinMaxDisplayData.Any(p => p.Y == p.Y))
            {
                yield break;
            }

            // The input is enumerated up to three times, so it must yield the same items each
            // time.
            MinMaxDataPoint firstWithY = subsampledMinMaxDisplayData.First(p => p.Y == p.Y);
            if (firstWithY.MissingDataInfo != null && firstWithY.MissingDataInfo.IsLeadingDataMissing)
            {
                prevYValue = firstWithY.MissingDataInfo.FirstGoodValue;
            }
            else
            {
                prevYValue = firstWithY.MinY;
            }

            foreach (MinMaxDataPoint point in subsampledMinMaxDisplayData)
            {
                if (point.IsValid)
                {
                    double x = point.X;
                    double yValue = point.Y;
                    double minYValue = point.MinY;
                    double maxYValue = point.MaxY;
                    // With first good 3, Y 5, min 1, max 8 and last good 7 the bucket gives (x,3),
                    // (x,1), (x,8), (x,7).
                    if (point.MissingDataInfo != null && point.MissingDataInfo.IsFirstGoodValueValid)
                    {
                        double good = point.MissingDataInfo.FirstGoodValue;
                        yield return new DataPoint(x, good);
                        prevYValue = good;
                    }
                    else
                    {
                        yield return new DataPoint(x, yValue);
                        prevYValue = yValue;
                    }

                    // Minimum and maximum form the bucket's vertical stroke.
                    if (minYValue != prevYValue)
                    {
                        yield return new DataPoint(x, minYValue);
                        prevYValue = minYValue;
                    }

                    if (maxYValue != prevYValue)
                    {
                        yield return new DataPoint(x, maxYValue);
                        prevYValue = maxYValue;
                    }

                    // The bucket ends at its last good value when it has one, else at Y.
                    if (point.MissingDataInfo != null && point.MissingDataInfo.IsLastGoodValueValid)
                    {
                        double good = point.MissingDataInfo.LastGoodValue;
                        if (good != prevYValue)
                        {
                            yield return new DataPoint(x, good);
                            prevYValue = good;
                        }
                    }
                    else if (yValue != prevYValue)
                    {
                        yield return new DataPoint(x, yValue);
                        prevYValue = yValue;
                    }
                }
            }
        }

        private static IEnumerable<IDataPoint> RestrictCoordinates(IEnumerable<IDataPoint> dataPoints, Tuple<Range<double>, Range<double>> ranges)
        {
            // Clips a polyline with ascending X to the rectangle of the X range (Item1) and Y
            // range (Item2); stops at the first invisible point past the right edge without a
            // crossing.
            IDataPoint prevPoint = null;
            bool prevPointVisible = false;

            foreach (IDataPoint point in dataPoints)
            {
                bool pointVisible = ranges.Item1.Contains(point.X) && ranges.Item2.Contains(point.Y);
                // Fast path for the first point and for segments between two visible points.
                if (((pointVisible && prevPointVisible) || prevPoint == null))
                {
                    if (pointVisible)
                    {
                        yield return point;
                    }
                    else if (point.X >= ranges.Item1.Min)
                    {
                        // Invisible points at or right of the left edge are clamped onto the
                        // rectangle; points left of it give nothing.
                        yield return new DataPoint(ranges.Item1.Cap(point.X), ranges.Item2.Cap(point.Y));
                    }
                }
                else  //Either point is outside of the range, or prevPoint is outside of the range (or both).
                {
                    // Room for up to four crossings plus the end point.
                    IList<IDataPoint> newPoints = new List<IDataPoint>(3);
                    Range<double> xRange = new Range<double>(prevPoint.X, point.X);
                    Range<double> yRange = new Range<double>(prevPoint.Y, point.Y);

                    // Lower edge: prev (0,10), point (4,−10) and bottom 0 give x = 0 + (0 − 10)·4
                    // / (−20) = 2, so (2,0) is added if 2 lies in the X range.
                    if (yRange.Contains(ranges.Item2.Min))
                    {
                        double dx = point.X - prevPoint.X;
                        double dy = point.Y - prevPoint.Y;
                        double x = prevPoint.X + (ranges.Item2.Min - prevPoint.Y) * dx / dy;
                        if (ranges.Item1.Contains(x))
                        {
                            newPoints.Add(new DataPoint(x, ranges.Item2.Min));
                        }
                    }
                    // Upper edge, computed the same way.
                    if (yRange.Contains(ranges.Item2.Max))
                    {
                        double dx = point.X - prevPoint.X;
                        double dy = point.Y - prevPoint.Y;
                        double x = prevPoint.X + (ranges.Item2.Max - prevPoint.Y) * dx / dy;
                        if (ranges.Item1.Contains(x))
                        {
                            newPoints.Add(new DataPoint(x, ranges.Item2.Max));
                        }
                    }

                    // Left edge: the Y at the edge, kept only if inside the Y range.
                    if (xRange.Contains(ranges.Item1.Min))
                    {
                        double dx = point.X - prevPoint.X;
                        double dy = point.Y - prevPoint.Y;
                        double y = prevPoint.Y + (ranges.Item1.Min - prevPoint.X) * dy / dx;
                        if (ranges.Item2.Contains(y))
                        {
                            newPoints.Add(new DataPoint(ranges.Item1.Min, y));
                        }
                    }
                    // Right edge, computed the same way.
                    if (xRange.Contains(ranges.Item1.Max))
                    {
                        double dx = point.X - prevPoint.X;
                        double dy = point.Y - prevPoint.Y;
                        double y = prevPoint.Y + (ranges.Item1.Max - prevPoint.X) * dy / dx;
                        if (ranges.Item2.Contains(y))
                        {
                            newPoints.Add(new DataPoint(ranges.Item1.Max, y));
                        }
                    }

                    if (newPoints.Any())
                    {
                        // A visible end point follows its crossings.
                        if (pointVisible)
                        {
                            newPoints.Add(point);
                        }

                        IEnumerable<IDataPoint> sortedPoints;
                        // Crossings are ordered along the segment's Y direction.
                        if (point.Y > prevPoint.Y)
                        {
                            sortedPoints = newPoints.OrderBy(p => p.Y);
                        }
                        else if (point.Y < prevPoint.Y)
                        {
                            sortedPoints = newPoints.OrderBy(p => -p.Y);
                        }
                        else
                        {
                            sortedPoints = newPoints;
                        }
                        // Then stably by X, so equal X keep their Y order.
                        sortedPoints = sortedPoints.OrderBy(p => p.X);
                        foreach (IDataPoint p in sortedPoints)
                        {
                            yield return p;
                        }
                    }
                    else
                    {
                        if (pointVisible)
                        {
                            yield return point;
                        }
                        else
                        {
                            // With ascending X, an invisible point past the right edge without a
                            // crossing ends the clip.
                            if(point.X > ranges.Item1.Max)
                            {
                                break;
                            }
                            else if (point.X >= ranges.Item1.Min)
                            {
                                // Invisible points between the edges are clamped onto the
                                // rectangle.
                                yield return new DataPoint(ranges.Item1.Cap(point.X), ranges.Item2.Cap(point.Y));
                            }
                        }
                    }
                }

                prevPoint = point;
                prevPointVisible = pointVisible;
            }
        }

        private static double GetReserve(LinesAndAxesInfo linesAndAxes)
        {
            LineInfo line = linesAndAxes.Line;

            //Reserves: This means we have to include also the points which may be slightly outside of the displayed range 
            //(the complete FFT might span over a visible range completely, but the coordinates still need to be included).

            double reserve;
            // Points: radius, times 1.5 for the active series; radius 4, inactive, gives 4.
            if (line.LineMode == LineMode.Points)
            {
                reserve = line.PointRadius;
                if (line.SeriesInfo == linesAndAxes.ActiveDataSeriesInfo)
                {
                    reserve *= 1.5;
                }
            }
            else
            {
                reserve = 1.75 * line.LineThickness;   //At least 1.5, to be on the safe side.
                if (line.SeriesInfo == linesAndAxes.ActiveDataSeriesInfo)
                {
                    reserve += 0.5 * (line.SelectedLineThickness - line.LineThickness);
                }
            }
            // A fixed 2 px is added: radius 4 inactive gives 6, line thickness 2 with selected
            // thickness 4 on the active series gives 3.5 + 1 + 2 = 6.5.
            return reserve + 2.0;
        }

        private static IEnumerable<IDataPoint> GetDataRange(ISubsampledDataInfo dataInfo, int firstIndex, int lastIndex)
        {
            // Lazily yields firstIndex to lastIndex inclusive.
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                yield return dataInfo.GetDataPointAtIndex(i);
            }
        }

        #endregion

        #region Event handler

        private void OnLineLayerRendered(object sender, EventArgs e)
        {
            // After the lines render, the grid renders and the busy flag is cleared.
            gridLayer.Render();
            ClearBusyFlag();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The pixel mapping depends on the size, so each resize redraws.
            UpdateLines();
        }

        private void Graph_Drop(object sender, DragEventArgs e)
        {
        }

        #endregion
        
        #region Selection

        private Range<double> SelectedRangeToPixels(Range<double> selection)
        {
            // Empty selections stay empty.
            if (selection.IsEmpty)
            {
                return selection;
            }

            // Without an active X axis the result is empty.
            if (ActiveAxisX == null)
            {
                return Range<double>.Empty;
            }

            double left = ActiveAxisX.ValueToPhysicalPoint(selection.Min).X;
            // +1 includes the last pixel column: values at 40 and 80 give 40..81.
            double right = ActiveAxisX.ValueToPhysicalPoint(selection.Max).X + 1;

            return new Range<double>(left, right);
        }

        private Range<double> SelectedRangePixelsToValue(Range<double> selectedPixels)
        {
            if (selectedPixels.IsEmpty)
            {
                return selectedPixels;
            }

            double min = ActiveAxisX.PhysicalPointToValue(new Point(selectedPixels.Min, 0));
            // Removes the +1: 40..81 maps back to the values at 40 and 80; needs an active X axis.
            double max = ActiveAxisX.PhysicalPointToValue(new Point(selectedPixels.Max - 1, 0));

            return new Range<double>(min, max);
        }

        #endregion

        #region Busy Animation

        private void SetBusyFlagWithDelay()
        {
            // Restarts the 800 ms delay from zero.
            busyDelayTimer.Stop();
            busyDelayTimer.Start();
        }

        private void ClearBusyFlag()
        {
            // Cancels a pending delay so the indicator does not show after rendering.
            busyDelayTimer.Stop();
            // Cleared through the dispatcher at Input priority.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                IsBusy = false;
            }), DispatcherPriority.Input);
        }

        private void OnBusyDelayTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread after 800 ms without a render.
            busyDelayTimer.Stop();
            if (IsVisible)
            {
                // Only posts the flag change, at DataBind priority, and checks visibility again
                // when it runs.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsVisible)
                    {
                        IsBusy = true;
                    }
                }), DispatcherPriority.DataBind);
            }
        }

        #endregion

        #region Visibility Change

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On each visibility change inside a Chart, the chart's PART_BottomAxis becomes the
            // active X axis.
            Chart p = this.FindVisualParent<Chart>();
            if (p != null)
            {
                ActiveAxisX = (Axis)p.Template.FindName("PART_BottomAxis", p);
                // Added to the list if missing; unlike AddAxis no range or IsActive events are
                // hooked.
                if (!axes.Contains(ActiveAxisX))
                {
                    axes.Add(ActiveAxisX);
                }
            }

            // Any pending busy indicator is dropped.
            busyDelayTimer.Stop();
        }

        #endregion

        #region Rubber band zoom

        internal void StartRubberBandZoom(Point startPosition, ZoomOrientation zoomOrientation)
        {
            // Cancels a running gesture; the new adorner is attached later by
            // ExtendRubberbandZoom.
            CancelRubberbandZoom();
            rubberBandAdorner = new RubberBandAdorner(this, startPosition, zoomOrientation, DefaultCursor, null, null);
        }

        internal void StartRubberBandSelect(Point startPosition, ZoomOrientation zoomOrientation)
        {
            CancelRubberbandZoom();
            // Selection variant with a horizontal resize cursor.
            rubberBandAdorner = new RubberBandAdorner(this, startPosition, zoomOrientation, DefaultCursor, Cursors.SizeWE, DefaultCursor);
        }

        internal void ExtendRubberbandZoom(Point position, Point startPosition)
        {
            // Ignored without a started gesture.
            if (rubberBandAdorner == null)
            {
                return;
            }

            if (!rubberBandLayer.ContainsAdorner<RubberBandAdorner>(this))
            {
                // Attached on the first move beyond the hover size along an allowed direction.
                if ((rubberBandAdorner.Orientation != ZoomOrientation.Vertical &&
                     Math.Abs(position.X - startPosition.X) > SystemParameters.MouseHoverWidth) ||
                    (rubberBandAdorner.Orientation != ZoomOrientation.Horizontal &&
                     Math.Abs(position.Y - startPosition.Y) > SystemParameters.MouseHoverHeight))
                {
                    rubberBandLayer.Add(rubberBandAdorner);
                }
            }
            // Updates the band on every move.
            rubberBandAdorner.Animate(position, startPosition);
        }

        internal void FinishRubberbandZoom(Point position, Point startPosition, ZoomOrientation zoomOrientation)
        {
            // Nothing happens for an adorner never attached; it then stays set until the next
            // start or cancel.
            if (rubberBandAdorner == null || !rubberBandLayer.ContainsAdorner<RubberBandAdorner>(this))
            {
                return;
            }

            rubberBandAdorner.FinishAnimation();
            rubberBandLayer.Remove(rubberBandAdorner);
            rubberBandAdorner = null;
        }

        internal void CancelRubberbandZoom()
        {
            if (rubberBandAdorner == null)
            {
                return;
            }
            // Stops, detaches and forgets the adorner.
            rubberBandAdorner.FinishAnimation();
            rubberBandLayer.Remove(rubberBandAdorner);
            rubberBandAdorner = null;
        }

        internal void ClearAutoScaleY()
        {
            // A null collection is ignored; null entries and series are skipped.
            ObservableRangeCollection<DataSeriesInfo> dataSeriesInfos = DataSeriesInfos;
            if (dataSeriesInfos == null)
            {
                return;
            }

            dataSeriesInfos.ForEach(c => c?.DataSeries?.ClearAutoScale());
        }

        internal ZoomDirection? RubberbandZoom(Point position, Point zoomStartPosition, ZoomOrientation zoomOrientation)
        {
            double w = Math.Abs(position.X - zoomStartPosition.X);
            double h = Math.Abs(position.Y - zoomStartPosition.Y);
            double absoluteWidth = this.ActualWidth - 1;
            double absoluteHeight = this.ActualHeight - 1;
            // Zoom factors are full size over drag size: ActualWidth 301 and a 60 px drag give 5.
            double wFix = absoluteWidth/w;
            double hFix = absoluteHeight/h;

            // Zoom centre x·f / (f − 1) is the point that stays fixed when scaling by f maps the
            // band's left edge to 0: x 40 and f 5 give 50, and 50 + (40 − 50)·5 = 0, while 100
            // goes to 300.
            double newCenterX = Math.Min(position.X, zoomStartPosition.X)*(1 + (1/(wFix - 1)));
            double newCenterY = Math.Min(position.Y, zoomStartPosition.Y)*(1 + (1/(hFix - 1)));
            Point center = new Point(newCenterX, newCenterY);

            ZoomDirection? direction = null;

            switch (zoomOrientation)
            {
                case ZoomOrientation.Horizontal:
                    // Horizontal: drag right to zoom in; dragging left needs three times the
                    // minimum distance and zooms out.
                    if (w > SystemParameters.MinimumHorizontalDragDistance)
                    {
                        if (position.X > zoomStartPosition.X)
                        {
                            ActiveAxisX.Zoom(wFix, center);
                            direction = ZoomDirection.ZoomIn;
                        }
                        else if (w > SystemParameters.MinimumHorizontalDragDistance * 3)
                        {
                            ActiveAxisX.Zoom(double.Epsilon, 0.0, false);
                            direction = ZoomDirection.ZoomOut;
                        }
                    }
                    break;
                case ZoomOrientation.Vertical:
                    // Vertical: drag up to zoom in, down to zoom out.
                    if (h > SystemParameters.MinimumVerticalDragDistance)
                    {
                        if (position.Y < zoomStartPosition.Y)
                        {
                            ActiveAxisY.Zoom(hFix, center);
                            direction = ZoomDirection.ZoomIn;
                        }
                        else
                        {
                            ActiveAxisY.Zoom(double.Epsilon, zoomStartPosition);
                            direction = ZoomDirection.ZoomOut;
                        }
                    }
                    break;
                default:
                    // Both: zoom in needs a rightward drag with enough vertical movement; other
                    // drags beyond either threshold zoom out.
                    if (w > SystemParameters.MinimumHorizontalDragDistance || h > SystemParameters.MinimumVerticalDragDistance)
                    {
                        if (position.X > zoomStartPosition.X && h > SystemParameters.MinimumVerticalDragDistance)
                        {
                            ActiveAxisX.Zoom(wFix, center);
                            ActiveAxisY.Zoom(hFix, center);
                            direction = ZoomDirection.ZoomIn;
                        }
                        else
                        {
                            ActiveAxisX.Zoom(double.Epsilon, zoomStartPosition);
                            bool yAxisPreserved = false;
                            // A series collection behind the Y axis whose first series has a set
                            // DisplayedRangeY copies that range to every series instead of zooming
                            // Y out.
                            if (ActiveAxisY.DataContext is DataSeriesCollection)
                            {
                                DataSeriesCollection dataSeries = (DataSeriesCollection)ActiveAxisY.DataContext;
                                if (dataSeries.Count != 0 && dataSeries[0].DisplayedRangeY != default(Range<double>))
                                {
                                    yAxisPreserved = true;
                                    foreach (IDataSeries ds in dataSeries)
                                    {
                                        ds.DisplayedRangeY = dataSeries[0].DisplayedRangeY;
                                    }
                                }
                            }

                            // Otherwise Y zooms out like X.
                            if (!yAxisPreserved)
                            {
                                ActiveAxisY.Zoom(double.Epsilon, zoomStartPosition);
                            }
                            direction = ZoomDirection.ZoomOut;
                        }
                    }
                    break;
            }

            return direction;
        }

        #endregion

        #region Navigation Helper Methods

        internal bool NearSelectionBorder(Point mousePos, out double borderValue)
        {
            // An empty selection has no border.
            if (SelectedRange.IsEmpty)
            {
                borderValue = Double.NaN;
                return false;
            }

            double cp = ActiveAxisX.PhysicalPointToValue(mousePos);
            double d = SelectedRange.Center;
            // Only the border on the mouse's side of the centre is tested: selection 10..30 and
            // value 12 test 10.
            if (cp < d)
            {
                if (NearValue(mousePos.X, SelectedRange.Min))
                {
                    borderValue = SelectedRange.Min;
                    return true;
                }
            }
            else
            {
                if (NearValue(mousePos.X, SelectedRange.Max))
                {
                    borderValue = SelectedRange.Max;
                    return true;
                }
            }

            borderValue = Double.NaN;
            return false;
        }

        internal bool NearCursor(Point physicalPosition)
        {
            // Hit test within MouseHoverWidth either side of the cursor line.
            double maxDist = SystemParameters.MouseHoverWidth;
            double x = physicalPosition.X;
            return x >= CursorLocalPosition - maxDist && x <= CursorLocalPosition + maxDist;
        }

        internal bool NearVerticalThresholdLine(Point physicalPosition, ThresholdLine verticalThresholdLine)
        {
            double maxDist = SystemParameters.MouseHoverWidth;
            double x = physicalPosition.X;
            // Threshold position on the active X axis; needs the grid layer.
            double lineX = GetAxisInfo(ActiveAxisX).ValueToLocalPosition(verticalThresholdLine.Value);
            return x >= lineX - maxDist && x <= lineX + maxDist;
        }

        private bool NearValue(double physicalPositionX, double value)
        {
            // False without an active X axis.
            if (ActiveAxisX == null)
            {
                return false;
            }

            double posX = ActiveAxisX.ValueToPhysicalPoint(value).X;
            double maxDist = SystemParameters.MouseHoverWidth;
            return physicalPositionX >= posX - maxDist && physicalPositionX <= posX + maxDist;
        }

        internal ScrollDirection? NeededScrollDirection()
        {
            // Missing or locked axes never scroll.
            if (ActiveAxisX == null || ActiveAxisX.Locked)
            {
                return null;
            }

            // Past the last column with data beyond the displayed maximum: right, checked before
            // left.
            if (CursorLocalPosition > ActualWidth - 1.0)
            {
                if (ActiveAxisX.DisplayedRange.Max < ActiveAxisX.AbsoluteRange.Max)
                {
                    return ScrollDirection.Right;
                }
            }

            // Before pixel 0 with data before the displayed minimum: left.
            if (CursorLocalPosition < 0.0)
            {
                if (ActiveAxisX.DisplayedRange.Min > ActiveAxisX.AbsoluteRange.Min)
                {
                    return ScrollDirection.Left;
                }
            }
            return null;
        }

        #endregion

        private void SetLegendPosition(CornerAlignment alignment, Thickness margin)
        {
            // Nothing to do before the template provides the legend.
            if (legend == null)
            {
                return;
            }

            // Canvas prefers Top over Bottom and Left over Right, so the unused side is set to NaN
            // to let the chosen corner take effect.
            if (alignment == CornerAlignment.TopLeft || alignment == CornerAlignment.TopRight)
            {
                legend.SetValue(Canvas.TopProperty, margin.Top);
                legend.SetValue(Canvas.BottomProperty, double.NaN);
            }
            else
            {
                legend.SetValue(Canvas.BottomProperty, margin.Bottom);
                legend.SetValue(Canvas.TopProperty, double.NaN);
            }

            if (alignment == CornerAlignment.TopLeft || alignment == CornerAlignment.BottomLeft)
            {
                legend.SetValue(Canvas.LeftProperty, margin.Left);
                legend.SetValue(Canvas.RightProperty, double.NaN);
            }
            else
            {
                legend.SetValue(Canvas.RightProperty, margin.Right);
                legend.SetValue(Canvas.LeftProperty, double.NaN);
            }
        }

        private bool IsEmpty(Thickness size)
        {
            // True only when all four sides are zero.
            return (size.Bottom == 0.0 && size.Top == 0.0 && size.Left == 0.0 && size.Right == 0.0);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Graphs whose DataContext is an IEnumerable are not disposed on unload; the others
            // dispose after the event through the dispatcher.
            if (!(this.DataContext is IEnumerable))
            {
                this.Dispatcher.BeginInvoke(new Action(this.Dispose));
            }
        }

        /// <summary>
        /// Backing field of IsDisposed.
        /// </summary>
        private bool isDisposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Detaches timer and events, disposes the line layer, removes unreferenced axes,
            // clears active axes and disposes the IsActive notifiers.
            if (disposing)
            {
                busyDelayTimer.Stop();
                busyDelayTimer.Elapsed -= OnBusyDelayTimerElapsed;
                busyDelayTimer.Dispose();
                Unloaded -= OnUnloaded;
                SizeChanged -= OnSizeChanged;
                IsVisibleChanged -= OnIsVisibleChanged;

                // Per-item CollectionChanged handlers are removed from a copy of the collection.
                if (DataSeriesInfos != null)
                {
                    DataSeriesInfos.CollectionChanged -= OnDataSeriesInfosCollectionChanged;
                    foreach (DataSeriesInfo seriesInfo in DataSeriesInfos.ToArray())
                    {
                        seriesInfo.CollectionChanged -= OnDataSeriesInfoCollectionChanged;
                    }
                }

                // Drops the reference held by the dependency property.
                ActiveDataSeriesInfo = null;

                if (lineLayer != null)
                {
                    lineLayer.Dispose();
                    lineLayer = null;
                }

                // Axes still listed by a series stay in the list.
                RemoveAxes(Axes);
                activeAxisX = null;
                activeAxisY = null;

                foreach (DependencyPropertyChangeNotifier notifier in axisIsActiveNotifiers.ToArray())
                {
                    notifier.PropertyValueChanged -= OnAxisIsActiveChanged;
                    notifier.Dispose();
                }
                axisIsActiveNotifiers.Clear();
            }
            // Set even when disposing is false; posted cursor updates then do nothing.
            isDisposed = true;
        }

        internal Chart ParentChart
        {
            get
            {
                // Searches up the visual tree until a Chart is found, then caches it; returns null
                // while none is found.
                if (parentChart == null)
                {
                    parentChart = this.FindVisualParent<Chart>();
                }
                return parentChart;
            }
        }

        private bool SuppressCursorLocalPositionChange
        {
            get
            {
                // Shared through the parent Chart, so all its graphs see one flag; without a chart
                // it reads false and writes are dropped.
                if (ParentChart == null)
                {
                    return false;
                }
                return ParentChart.suppressCursorLocalPositionChange;
            }
            set
            {
                if (ParentChart != null)
                {
                    ParentChart.suppressCursorLocalPositionChange = value;
                }
            }
        }

        private bool SuppressCursorValueChange
        {
            get
            {
                // Flag for the value-to-pixel direction, shared the same way.
                if (ParentChart == null)
                {
                    return false;
                }
                return ParentChart.suppressCursorValueChange;
            }
            set
            {
                if (ParentChart != null)
                {
                    ParentChart.suppressCursorValueChange = value;
                }
            }
        }
    }
}
