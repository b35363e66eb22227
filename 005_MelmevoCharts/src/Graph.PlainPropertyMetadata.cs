/*
 * Draws data series as lines on a templated WPF control and keeps its axes, cursor, selection and
 * legend in step with them. Series arrive through the DataSeriesInfos collection. Collection and
 * per-series events register the series' axes, hook their change events and recompute ranges
 * through UpdateRanges or RenderAppendedDataOnUI, with redraws suspended while they work.
 * UpdateLines reads each line's axis scale on the UI thread and computes clipped, subsampled
 * screen points for all lines in parallel on a background task. It hands the result to the line
 * layer at Render priority, and a lock-guarded counter and queue flag collapse overlapping redraw
 * requests into the newest one. Cursor value and pixel position, and the selection in values and
 * in pixels, are converted into each other through dispatched callbacks guarded by suppression
 * flags, while mouse helpers handle rubber-band zoom, hit tests and scrolling, and Dispose
 * detaches everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Melmevo.WPF.Utilities;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.DataTypes.Win;
using Melmevo.WPF.Controls;

namespace Melmevo.Charts
{
    /// <summary>
    /// This is a container for multiple <see cref="Axis"/> and multiple <see cref="IDataSeries"/> objects.
    /// </summary>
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
        /// Counter shared by every Graph instance. The constructor increments it with Interlocked,
        /// so ids start at 1 and stay unique even when graphs are created on several threads at
        /// once.
        /// </summary>
        private static int graphIdSource;

        /// <summary>
        /// Identity given once in the constructor: the first Graph gets 1, the second 2, and so on.
        /// </summary>
        private readonly int graphId;

        /// <summary>
        /// One LineInfo per entry of DataSeriesInfos. UpdateLines clears and rebuilds it from the
        /// collection on every pass, so between passes its order follows the collection. The
        /// collection and active-series handlers also insert, remove or reorder entries.
        /// </summary>
        private readonly List<LineInfo> lines = new List<LineInfo>();
        /// <summary>
        /// Every axis registered through AddAxis, plus the chart's bottom axis added on visibility
        /// changes. RemoveAxis takes an axis out only when no series in DataSeriesInfos still lists
        /// it.
        /// </summary>
        private readonly List<Axis> axes = new List<Axis>();
        
        /// <summary>
        /// One notifier per registered axis, watching Axis.IsActiveProperty and calling
        /// OnAxisIsActiveChanged. AddAxis checks PropertySource before creating one, so an axis is
        /// never watched twice. Dispose detaches and disposes them all.
        /// </summary>
        private readonly List<Melmevo.Utilities.DependencyPropertyChangeNotifier> axisIsActiveNotifiers = new List<Melmevo.Utilities.DependencyPropertyChangeNotifier>();

        private GridLayer gridLayer;
        private LineLayer lineLayer;
        private Border legend;

        /// <summary>
        /// True while code converts between SelectedRange and SelectedRangePixels. Both change
        /// handlers and the SelectedRange coercion return early while it is set, which stops the
        /// two properties from rewriting each other in a loop.
        /// </summary>
        private bool suppressSelectedRangeChange;

        /// <summary>
        /// Backing fields of ActiveAxisX and ActiveAxisY. OnAxisIsActiveChanged writes these fields
        /// directly, which raises no PropertyChanged; only the property setters raise it.
        /// </summary>
        private Axis activeAxisX;
        private Axis activeAxisY;
        /// <summary>
        /// Ranges last shown by navigation; OnAxisDisplayedRangeChanged records them only while
        /// UpdateRanges is not running, so recomputed ranges do not overwrite them.
        /// </summary>
        private Range<double> lastDisplayedRangeX;
        private Range<double> lastDisplayedRangeY;

        /// <summary>
        /// Adorner layer found in OnApplyTemplate; the rubber band adorner is added to it only
        /// after the mouse has moved far enough.
        /// </summary>
        private AdornerLayer rubberBandLayer;
        /// <summary>
        /// Adorner of the rubber band gesture in progress, or null when there is none. The start
        /// methods create it, and Finish or Cancel detach it and reset it to null.
        /// </summary>
        private RubberBandAdorner rubberBandAdorner;

        private static readonly IEnumerable<Key> modifierKeys = new[]
        {
            Key.LeftShift,
            Key.RightShift,
            Key.LeftAlt,
            Key.RightAlt,
            Key.LeftCtrl,
            Key.RightCtrl,
            Key.LWin,
            Key.RWin
        };

        /// <summary>
        /// Filled in the static constructor from cursor files embedded in the assembly and shared
        /// by all instances.
        /// </summary>
        private static readonly Cursor defaultCursor;
        private static readonly Cursor grabCursor;
        private static readonly Cursor zoomInCursor;
        private static readonly Cursor zoomOutCursor;
        private static readonly Cursor dragCursorCursor;

        private static readonly Pen defaultMinorGridPen;
        private static readonly Pen defaultMajorGridPen;

        /// <summary>
        /// Guards suspendLineUpdate, updatingLines and updateLinesQueued, which are read and
        /// written both on the UI thread and on the background task started by UpdateLines. It is
        /// created with the name and the value 5000 shown.
        /// </summary>
        private readonly Melmevo.DataTypes.Win.SyncLock lineUpdateLock = new Melmevo.DataTypes.Win.SyncLock("SuspendLineUpdateLock", 5000);

        /// <summary>
        /// True from the moment UpdateLines claims a pass until the result is handed to the line
        /// layer or AnotherLineUpdateQueued abandons the pass; while it is true, further requests
        /// are only queued.
        /// </summary>
        private bool updatingLines;

        /// <summary>
        /// Set when a redraw was requested while updates were suspended or a pass was running. The
        /// next ResumeLineUpdates that reaches zero, the end of the running pass or
        /// AnotherLineUpdateQueued turns it into a new pass.
        /// </summary>
        private bool updateLinesQueued;

        /// <summary>
        /// Nesting depth of SuspendLineUpdates calls; redraws run only at zero. ResumeLineUpdates
        /// never lets it go below zero, so an unmatched resume has no effect on the count.
        /// </summary>
        private int suspendLineUpdate;

        /// <summary>
        /// Busy indicator delay of 800 ms. With AutoReset turned off in the constructor it fires at
        /// most once per Start. It is restarted when a redraw begins and stopped when the line
        /// layer reports rendering, so IsBusy is raised only for redraws that take longer than the
        /// delay.
        /// </summary>
        private System.Timers.Timer busyDelayTimer = new System.Timers.Timer(800);

        /// <summary>
        /// Set while FollowAxis copies one axis's range to its mirror. The mirror's
        /// DisplayedRangeChanged is then ignored, so the mirror does not sync back and redraw a
        /// second time.
        /// </summary>
        private bool suppressAxisDisplayedRangeChanged;

        /// <summary>
        /// True for the whole run of UpdateRanges; range changes it causes are then not stored in
        /// LastDisplayedRangeX or LastDisplayedRangeY.
        /// </summary>
        private bool updatingAxisRanges;

        /// <summary>
        /// Cached by the ParentChart getter once a Chart is found above the graph.
        /// </summary>
        private Chart parentChart;
        #endregion

        /// <summary>
        /// Backing field of Empty; see the Empty rule computed from DataSeriesInfos.
        /// </summary>
        private bool empty;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the Graph class.
        /// </summary>
        public Graph()
        {
            // Interlocked makes the increment and read a single atomic step, so two graphs built
            // at the same time never get the same id.
            this.graphId = System.Threading.Interlocked.Increment(ref Graph.graphIdSource);

            // Single-shot mode matches SetBusyFlagWithDelay, which stops and starts the timer for
            // every new redraw.
            this.busyDelayTimer.AutoReset = false;
            // Elapsed of a System.Timers.Timer is raised on a thread-pool thread here, so the
            // handler only posts the IsBusy change to the dispatcher.
            this.busyDelayTimer.Elapsed += this.OnBusyDelayTimerElapsed;
            // Unloaded may dispose the graph, SizeChanged redraws for the new pixel size, and
            // IsVisibleChanged rebinds the chart's bottom axis as active X axis.
            this.Unloaded += this.OnUnloaded;
            this.Drop += new DragEventHandler(Graph_Drop);

            this.SizeChanged += this.OnSizeChanged;
            this.IsVisibleChanged += this.OnIsVisibleChanged;

            // Assigning through the read-only key runs OnDataSeriesInfosPropertyChanged, which
            // subscribes to this new collection's CollectionChanged event.
            this.DataSeriesInfos = new ObservableRangeCollection<DataSeriesInfo>();
        }
        #endregion //Constructors

        #region Methods

        #region Public
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.  In simplest terms, this means the method is called just before a UI element displays in an application.  For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detach from the previous template's line layer first; otherwise a replaced template
            // would leave the old layer calling OnLineLayerRendered.
            if (this.lineLayer != null)
            {
                this.lineLayer.Rendered -= this.OnLineLayerRendered;
            }

            base.OnApplyTemplate();

            // Returns null when no adorner layer exists above the control; rubber band attachment
            // needs it to be present.
            this.rubberBandLayer = AdornerLayer.GetAdornerLayer(this);

            // A missing template part gives null after the cast. PART_LineLayer has to exist,
            // because its Rendered event is used right below without a check.
            this.gridLayer = (GridLayer)this.Template.FindName("PART_GridLayer", this);
            this.lineLayer = (LineLayer)this.Template.FindName("PART_LineLayer", this);
            this.legend = (Border)this.Template.FindName("PART_Legend", this);

            // Removing before adding keeps a single subscription when the same layer is found
            // again on a later template application.
            this.lineLayer.Rendered -= this.OnLineLayerRendered;
            this.lineLayer.Rendered += this.OnLineLayerRendered;

            // The legend part exists only from here on; the alignment and margin callbacks return
            // early while legend is null, so the position is applied now.
            this.SetLegendPosition(this.LegendAlignment, this.LegendMargin);

            // The choice between the custom default cursor and the arrow is made from the current
            // navigation mode and IsCursorVisible.
            this.Cursor = this.DefaultCursor;
        }
        #endregion //Public
        #endregion //Methods

        #region Dependency Properties

        #region GraphIndex

        /// <summary>
        /// Identifies the <see cref="GraphIndex"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GraphIndexProperty = DependencyProperty.Register("GraphIndex", typeof(int), typeof(Graph), new UIPropertyMetadata(0));

        /// <summary>
        /// Graph index. The main graph is 0, the graph directly above it is 1, etc.
        /// </summary>
        [Description("Graph index.  The main graph is 0, the graph directly above it is 1, etc.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int GraphIndex
        {
            // UpdateRanges treats decks whose GraphIndex differs from this value as the other
            // graphs of a stack.
            get { return (int)GetValue(GraphIndexProperty); }
            set { SetValue(GraphIndexProperty, value);}
        }
        #endregion

        #region DataSeriesInfos

        /// <summary>
        /// Identifies the <see cref="DataSeriesInfos"/> dependency property.
        /// </summary>
        public static readonly DependencyPropertyKey DataSeriesInfosPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "DataSeriesInfos",
            typeof(ObservableRangeCollection<DataSeriesInfo>),
            typeof(Graph),
            new UIPropertyMetadata(null, OnDataSeriesInfosPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="DataSeriesInfos"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataSeriesInfosProperty = DataSeriesInfosPropertyKey.DependencyProperty;
        
        /// <summary>
        /// List of displayed data series.
        /// </summary>
        [Description("List of displayed data series")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesInfo> DataSeriesInfos
        {
            // Callers can only read the collection; this class and subclasses replace it through
            // DataSeriesInfosPropertyKey.
            [DebuggerStepThrough]
            get { return (ObservableRangeCollection<DataSeriesInfo>)this.GetValue(DataSeriesInfosProperty); }
            [DebuggerStepThrough]
            protected set { this.SetValue(Graph.DataSeriesInfosPropertyKey, value); }
        }
        /// <summary>
        /// Called when <see cref="DataSeriesInfosProperty"/> has changed.
        /// </summary>
        /// <param name="dependencyObject">The object on which the property has changed.</param>
        /// <param name="e">An object of <see cref="DependencyPropertyChangedEventArgs"/>, containing information about the dependency property address.</param>
        private static void OnDataSeriesInfosPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Moves subscriptions from the old collection to the new one and recomputes Empty; the
            // cast requires the property to be set on a Graph.
            var graph = (Graph)dependencyObject;

            // Only the collection's CollectionChanged and each item's PropertyChanged are removed
            // here; per-item CollectionChanged handlers are not touched by this callback.
            if (e.OldValue is ObservableRangeCollection<DataSeriesInfo> oldDataSeriesInfos)
            {
                oldDataSeriesInfos.CollectionChanged -= graph.OnDataSeriesInfosCollectionChanged;
                foreach (var dataSeriesInfo in oldDataSeriesInfos)
                {
                    dataSeriesInfo.PropertyChanged -= graph.OnDataSeriesInfoPropertyChanged;
                }
            }

            if (e.NewValue is ObservableRangeCollection<DataSeriesInfo> newDataSeriesInfos)
            {
                // Removing before adding guarantees exactly one subscription even if this
                // collection or its items were already hooked.
                newDataSeriesInfos.CollectionChanged -= graph.OnDataSeriesInfosCollectionChanged;
                newDataSeriesInfos.CollectionChanged += graph.OnDataSeriesInfosCollectionChanged;

                foreach (var dataSeriesInfo in newDataSeriesInfos)
                {
                    dataSeriesInfo.PropertyChanged -= graph.OnDataSeriesInfoPropertyChanged;
                    dataSeriesInfo.PropertyChanged += graph.OnDataSeriesInfoPropertyChanged;
                }
            }

            // Empty is true for a missing or empty collection, or for exactly one entry that has
            // no series or whose series has a null SeriesName. One such placeholder entry counts
            // as empty; two such entries do not.
            graph.Empty = graph.DataSeriesInfos == null
                || graph.DataSeriesInfos.Count == 0
                || (graph.DataSeriesInfos.Count == 1
                    && (graph.DataSeriesInfos[0].DataSeries == null || graph.DataSeriesInfos[0].DataSeries.SeriesName == null));
        }

        /// <summary>
        /// Only colour, line mode, point radius and data changes trigger a redraw; other property
        /// changes of a series info are ignored.
        /// </summary>
        private void OnDataSeriesInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Color" || e.PropertyName == "LineMode" || e.PropertyName == "PointRadius" || e.PropertyName == "Data")
            {
                // The notification may come from a worker thread. UpdateLines reads dependency
                // properties and must run on the UI thread, so off-thread notifications are posted
                // at Normal priority.
                if (this.Dispatcher.CheckAccess())
                {
                    this.UpdateLines();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(
                            () => this.UpdateLines()),
                            DispatcherPriority.Normal);
                }
            }
        }
        #endregion

        #region ActiveDataSeriesInfo Property

        /// <summary>
        /// Identifies the <see cref="ActiveDataSeriesInfo"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register(
            "ActiveDataSeriesInfo",
            typeof(DataSeriesInfo),
            typeof(Graph));

        /// <summary>
        /// Active data series.
        /// </summary>
        [Description("Active data series")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            [DebuggerStepThrough]
            get { return (DataSeriesInfo)this.GetValue(ActiveDataSeriesInfoProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(ActiveDataSeriesInfoProperty, value); }
        }
        #endregion

        #region MinMaxPen Property

        /// <summary>
        /// Identifies the <see cref="MinMaxPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinMaxPenProperty = DependencyProperty.Register("MinMaxPen", typeof(Pen), typeof(Graph));
        
        /// <summary>
        /// MinMaxPen
        /// </summary>
        [Description("MinMaxPen")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            [DebuggerStepThrough]
            get { return (Pen)this.GetValue(MinMaxPenProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MinMaxPenProperty, value); }
        }
        #endregion

        #region ThresholdLines Property

        /// <summary>
        /// Identifies the <see cref="ThresholdLines"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThresholdLinesProperty = DependencyProperty.Register("ThresholdLines", typeof(BindingList<ThresholdLine>), typeof(Graph));

        /// <summary>
        /// List of definitions of horizontal threshold lines.
        /// </summary>
        [Description("List of definitions of horizontal threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> ThresholdLines
        {
            get { return (BindingList<ThresholdLine>)this.GetValue(ThresholdLinesProperty); }
            set { this.SetValue(ThresholdLinesProperty, value); }
        }
        #endregion

        #region VerticalThresholdLines Property

        /// <summary>
        /// Identifies the <see cref="VerticalThresholdLines"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalThresholdLinesProperty = DependencyProperty.Register("VerticalThresholdLines", typeof(BindingList<ThresholdLine>), typeof(Graph));

        /// <summary>
        /// List of definitions of vertical threshold lines.
        /// </summary>
        [Description("List of definitions of vertical threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> VerticalThresholdLines
        {
            get { return (BindingList<ThresholdLine>)this.GetValue(VerticalThresholdLinesProperty); }
            set { this.SetValue(VerticalThresholdLinesProperty, value); }
        }
        #endregion

        #region MinLinePointDistance

        /// <summary>
        /// Identifies the <see cref="MinLinePointDistance"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinLinePointDistanceProperty = DependencyProperty.Register("MinLinePointDistance", typeof(double), typeof(Graph));

        /// <summary>
        /// Minimum X axis distance between data points which is required to draw individual data points on a line.
        /// If the distance is shorter, just the line will be drawn.
        /// </summary>
        [Description("Minimum X axis distance between data points which is required to draw individual data points on a line.  If the distance is shorter, just the line will be drawn.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinLinePointDistance
        {
            // Converted in UpdateLines into MinDrawPointStep for each line; registered without
            // metadata, it starts at 0.
            [DebuggerStepThrough]
            get { return (double)this.GetValue(MinLinePointDistanceProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MinLinePointDistanceProperty, value); }
        }
        #endregion

        #region CursorLocalPosition Property

        /// <summary>
        /// Identifies the <see cref="CursorLocalPosition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CursorLocalPositionProperty = DependencyProperty.Register(
            "CursorLocalPosition",
            typeof(double),
            typeof(Graph),
            new FrameworkPropertyMetadata(OnCursorLocalPositionPropertyChanged, OnCursorLocalPositionPropertyCoerce));

        /// <summary>
        /// Local cursor position in pixels.
        /// </summary>
        [Description("Local cursor position in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorLocalPosition
        {
            [DebuggerStepThrough]
            get { return (double)this.GetValue(CursorLocalPositionProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(CursorLocalPositionProperty, value); }
        }
        /// <summary>
        /// Called when the <see cref="CursorLocalPosition"/> property has changed.
        /// </summary>
        /// <param name="dependencyObject">The object on which the property has changed.</param>
        /// <param name="e">An object of <see cref="DependencyPropertyChangedEventArgs"/>, containing information about the dependency property address.</param>
        private static void OnCursorLocalPositionPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast yields null for objects that are not a Graph; nothing happens then.
            var graph = dependencyObject as Graph;

            if (graph == null)
            {
                return;
            }

            // When the change comes from UpdateCursorPosition, which converts value to pixels,
            // SuppressCursorValueChange is set and the pixel position is not converted back into a
            // value; this stops the two properties from rewriting each other.
            if (!graph.SuppressCursorValueChange)
            {
                graph.UpdateCursorValue();
            }
        }
        /// <summary>
        /// Called when the value of the <see cref="CursorLocalPosition"/> property is required.
        /// </summary>
        /// <param name="dependencyObject">The object for which the value is required.</param>
        /// <param name="value">No description available.</param>
        /// <returns>
        /// Returns the new property value.
        /// </returns>
        private static object OnCursorLocalPositionPropertyCoerce(DependencyObject dependencyObject, object value)
        {
            // Keeps the cursor within the data: the pixel position is clamped so its value lies
            // inside the active X axis's absolute range.
            var graph = dependencyObject as Graph;

            // Before the template supplies a grid layer or an X axis becomes active there is no
            // mapping, so the value passes through unchanged.
            if (graph == null || graph.ActiveAxisX == null || graph.gridLayer == null)
            {
                return value;
            }

            // Pixels to value, cap, value back to pixels. With an absolute range 0..100, a
            // position whose value would be 130 becomes the position of 100; a position inside the
            // range maps back to itself.
            AxisInfo axisInfo = graph.gridLayer.GetAxisInfo(graph.ActiveAxisX);
            double absoluteValue = axisInfo.LocalPositionToValue((double)value);

            absoluteValue = graph.ActiveAxisX.AbsoluteRange.Cap(absoluteValue);

            return axisInfo.ValueToLocalPosition(absoluteValue);
        }
        #endregion

        #region CursorValue Property

        /// <summary>
        /// Identifies the <see cref="CursorValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CursorValueProperty = DependencyProperty.Register("CursorValue", typeof(double), typeof(Graph), new PropertyMetadata(OnCursorValuePropertyChanged));

        /// <summary>
        /// Value at which the cursor is positioned.
        /// </summary>
        [Description("Value at which the cursor is positioned")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorValue
        {
            [DebuggerStepThrough]
            get { return (double)this.GetValue(CursorValueProperty); }
            set { this.SetValue(CursorValueProperty, value); }
        }

        /// <summary>
        /// Called when the <see cref="CursorValue"/> property has changed.
        /// </summary>
        /// <param name="dependencyObject">The object on which the property has changed.</param>
        /// <param name="e">An object of <see cref="DependencyPropertyChangedEventArgs"/>, containing information about the dependency property address.</param>
        private static void OnCursorValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast yields null for objects that are not a Graph; nothing happens then.
            var graph = dependencyObject as Graph;

            if (graph == null)
            {
                return;
            }

            // Unless the new value was written by UpdateCursorValue, which converts pixels to a
            // value with SuppressCursorLocalPositionChange set, the pixel position is recomputed
            // from the value. In the suppressed case only the bottom axis's displayed cursor value
            // is refreshed, posted to the dispatcher.
            if (!graph.SuppressCursorLocalPositionChange)
            {
                graph.UpdateCursorPosition();
            }
            else
            {
                // The null-conditional skips the post when the object has no dispatcher.
                graph.Dispatcher?.BeginInvoke(() =>
                {
                    graph.UpdateXAxisValueDisplay();
                });
            }
        }
        #endregion

        #region CursorWidth

        /// <summary>
        /// Identifies the <see cref="CursorWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CursorWidthProperty = DependencyProperty.Register("CursorWidth", typeof(double), typeof(Graph));

        /// <summary>
        /// The width in pixels of the cursor line.
        /// </summary>
        [Description("The width in pixels of the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorWidth
        {
            [DebuggerStepThrough]
            get { return (double)this.GetValue(CursorWidthProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(CursorWidthProperty, value); }
        }
        #endregion

        #region IsCursorVisible

        /// <summary>
        /// Identifies the <see cref="IsCursorVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCursorVisibleProperty = DependencyProperty.Register("IsCursorVisible", typeof(bool), typeof(Graph), new PropertyMetadata());

        /// <summary>
        /// True to display the cursor.
        /// </summary>
        [Description("True to display the cursor")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsCursorVisible
        {
            // Registered with an empty metadata, so it starts false; together with the navigation
            // mode it decides DefaultCursor.
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsCursorVisibleProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsCursorVisibleProperty, value); }
        }
        #endregion

        #region IsVerticalGridVisible

        /// <summary>
        /// Identifies the <see cref="IsVerticalGridVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVerticalGridVisibleProperty = DependencyProperty.Register("IsVerticalGridVisible", typeof(bool), typeof(Graph), new PropertyMetadata(true));

        /// <summary>
        /// True if vertical grid lines (for X axis) should be drawn.
        /// </summary>
        [Description("True if vertical grid lines (for X axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVerticalGridVisible
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsVerticalGridVisibleProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsVerticalGridVisibleProperty, value); }
        }
        #endregion

        #region MinorVerticalGridPen

        /// <summary>
        /// Identifies the <see cref="MinorVerticalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinorVerticalGridPenProperty = DependencyProperty.Register("MinorVerticalGridPen", typeof(Pen), typeof(Graph));

        /// <summary>
        /// The pen of minor vertical grid lines (for X axis).
        /// </summary>
        [Description("The pen of minor vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorVerticalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)this.GetValue(MinorVerticalGridPenProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MinorVerticalGridPenProperty, value); }
        }
        #endregion

        #region MajorVerticalGridPen

        /// <summary>
        /// Identifies the <see cref="MajorVerticalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MajorVerticalGridPenProperty = DependencyProperty.Register("MajorVerticalGridPen", typeof(Pen), typeof(Graph));

        /// <summary>
        /// The pen of major vertical grid lines (for X axis).
        /// </summary>
        [Description("The pen of major vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorVerticalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)this.GetValue(MajorVerticalGridPenProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MajorVerticalGridPenProperty, value); }
        }
        #endregion

        #region IsHorizontalGridVisible

        /// <summary>
        /// Identifies the <see cref="IsHorizontalGridVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalGridVisibleProperty = DependencyProperty.Register("IsHorizontalGridVisible", typeof(bool), typeof(Graph), new PropertyMetadata(true));

        /// <summary>
        /// True if horizontal grid lines (for Y axis) should be drawn.
        /// </summary>
        [Description("True if horizontal grid lines (for Y axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsHorizontalGridVisible
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsHorizontalGridVisibleProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsHorizontalGridVisibleProperty, value); }
        }
        #endregion

        #region MinorHorizontalGridPen

        /// <summary>
        /// Identifies the <see cref="MinorHorizontalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinorHorizontalGridPenProperty = DependencyProperty.Register("MinorHorizontalGridPen", typeof(Pen), typeof(Graph));

        /// <summary>
        /// The pen of minor horizontal grid lines (for Y axis).
        /// </summary>
        [Description("The pen of minor horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorHorizontalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)this.GetValue(MinorHorizontalGridPenProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MinorHorizontalGridPenProperty, value); }
        }
        #endregion

        #region MajorHorizontalGridPen

        /// <summary>
        /// Identifies the <see cref="MajorHorizontalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MajorHorizontalGridPenProperty = DependencyProperty.Register("MajorHorizontalGridPen", typeof(Pen), typeof(Graph));

        /// <summary>
        /// The pen of major horizontal grid lines (for Y axis).
        /// </summary>
        [Description("The pen of major horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorHorizontalGridPen
        {
            [DebuggerStepThrough]
            get { return (Pen)this.GetValue(MajorHorizontalGridPenProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MajorHorizontalGridPenProperty, value); }
        }
        #endregion

        #region Regions

        /// <summary>
        /// Identifies the <see cref="Regions"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RegionsProperty = DependencyProperty.Register("Regions", typeof(ObservableRangeCollection<Region>), typeof(Graph));

        /// <summary>
        /// List of region definitions to be displayed as colored regions on the Graphs's background.
        /// The regions may overlap.
        /// </summary>
        [Description("List of region definitions to be displayed as colored regions on the Graphs's background.  The regions may overlap.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<Region> Regions
        {
            // Registered without a default value, so it is null until assigned.
            get { return (ObservableRangeCollection<Region>)this.GetValue(RegionsProperty); }
            set { this.SetValue(RegionsProperty, value); }
        }
        #endregion

        #region Cursor Change Suppression

        /// <summary>
        /// Flag stored on the parent Chart, so every graph inside the same chart reads and writes
        /// the same value. Without a parent chart it reads false and writes are dropped, so no
        /// suppression takes place.
        /// </summary>
        private bool SuppressCursorLocalPositionChange
        {
            get
            {
                if (this.ParentChart == null)
                {
                    return false;
                }

                return this.ParentChart.suppressCursorLocalPositionChange;
            }
            set
            {
                if (this.ParentChart != null)
                {
                    this.ParentChart.suppressCursorLocalPositionChange = value;
                }
            }
        }

        /// <summary>
        /// Counterpart flag for the other direction: set while a pixel position is being written
        /// from a value, so the position handler does not convert back. Also shared through the
        /// parent Chart.
        /// </summary>
        private bool SuppressCursorValueChange
        {
            get
            {
                if (this.ParentChart == null)
                {
                    return false;
                }

                return this.ParentChart.suppressCursorValueChange;
            }
            set
            {
                if (this.ParentChart != null)
                {
                    this.ParentChart.suppressCursorValueChange = value;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree until a Chart is found and caches it from then on; while the
        /// graph is not yet inside a chart it returns null and retries on the next access.
        /// </summary>
        internal Chart ParentChart
        {
            get
            {
                if (this.parentChart == null)
                {
                    this.parentChart = this.FindVisualParent<Chart>();
                }

                return this.parentChart;
            }
        }
        #endregion

        #region IsBusy

        /// <summary>
        /// Idenfifies the <see cref="IsBusy"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(Graph));

        /// <summary>
        /// True if the graph is busy displaying the data and a 'wait' animation should be shown.
        /// </summary>
        [Description("True if the graph is busy displaying the data and a 'wait' animation should be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusy
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsBusyProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsBusyProperty, value); }
        }
        #endregion

        #region IsBusyAnimationEnabled

        /// <summary>
        /// Idenfifies the <see cref="IsBusyAnimationEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBusyAnimationEnabledProperty = DependencyProperty.Register("IsBusyAnimationEnabled", typeof(bool), typeof(Graph), new UIPropertyMetadata(true));
        
        /// <summary>
        /// True if 'wait' animation should be shown when the graph is busy displaying data.
        /// </summary>
        [Description("True if 'wait' animation should be shown when the graph is busy displaying data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusyAnimationEnabled
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsBusyAnimationEnabledProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsBusyAnimationEnabledProperty, value); }
        }
        #endregion

        #region IsStacked Property

        /// <summary>
        /// Identifies the <see cref="IsStacked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsStackedProperty = DependencyProperty.Register("IsStacked", typeof(bool), typeof(Graph));

        /// <summary>
        /// Says whether Graph is stacked or not.
        /// </summary>
        [Description("Says whether Graph is stacked or not")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsStacked
        {
            // When true, UpdateRanges runs even without series of its own and also merges the
            // horizontal extents of series from the chart's other decks.
            get { return (bool)this.GetValue(IsStackedProperty); }
            set { this.SetValue(IsStackedProperty, value); }
        }
        #endregion

        #region IsLegendVisible

        /// <summary>
        /// Identifies the <see cref="IsLegendVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register("IsLegendVisible", typeof(bool), typeof(Graph), new UIPropertyMetadata(false));

        /// <summary>
        /// True to display the Legend, false to hide it.
        /// </summary>
        [Description("True to display the Legend, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendVisible
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsLegendVisibleProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsLegendVisibleProperty, value); }
        }
        #endregion

        #region LegendMovable

        /// <summary>
        /// Identifies the <see cref="IsLegendMovable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLegendMovableProperty = DependencyProperty.Register("IsLegendMovable", typeof(bool), typeof(Graph), new UIPropertyMetadata(false));

        /// <summary>
        /// True if the legend can be repositioned by the user using a mouse, false if it should be static.
        /// </summary>
        [Description("True if the legend can be repositioned by the user using a mouse, false if it should be static")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendMovable
        {
            get { return (bool)this.GetValue(IsLegendMovableProperty); }
            set { this.SetValue(IsLegendMovableProperty, value); }
        }
        #endregion

        #region LegendAlignment

        /// <summary>
        /// Identifies the <see cref="LegendAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LegendAlignmentProperty = DependencyProperty.Register(
            "LegendAlignment",
            typeof(CornerAlignment),
            typeof(Graph),
            new PropertyMetadata(CornerAlignment.TopLeft, Graph.OnLegendAlignmentPropertyChanged));

        /// <summary>
        /// The default legend alignment (the user will be able to move the legend freely).
        /// </summary>
        [Description("The default legend alignment (the user will be able to move the legend freely)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CornerAlignment LegendAlignment
        {
            get { return (CornerAlignment)this.GetValue(LegendAlignmentProperty); }
            set { this.SetValue(LegendAlignmentProperty, value); }
        }
        /// <summary>
        /// Called when the <see cref="LegendAlignment"/> property has changed.
        /// </summary>
        /// <param name="dependencyObject">The object on which the property has changed.</param>
        /// <param name="e">An object of <see cref="DependencyPropertyChangedEventArgs"/>, containing information about the dependency property address.</param>
        private static void OnLegendAlignmentPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var graph = dependencyObject as Graph;

            if (graph == null)
            {
                return;
            }

            // Repositions the legend at once, keeping the current margin.
            graph.SetLegendPosition((CornerAlignment)e.NewValue, graph.LegendMargin);
        }
        #endregion

        #region LegendMargin

        /// <summary>
        /// Identifies the <see cref="LegendMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LegendMarginProperty = DependencyProperty.Register("LegendMargin", typeof(Thickness), typeof(Graph), new PropertyMetadata(new Thickness(15), Graph.OnLegendMarginPropertyChanged));
        
        /// <summary>
        /// Default Legend margin (distance from graph borders).
        /// </summary>
        [Description("Default Legend margin (distance from graph borders)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness LegendMargin
        {
            get { return (Thickness)this.GetValue(LegendMarginProperty); }
            set { this.SetValue(LegendMarginProperty, value); }
        }
        /// <summary>
        /// Called when the <see cref="LegendMargin"/> property has changed.
        /// </summary>
        /// <param name="dependencyObject">The object on which the property has changed.</param>
        /// <param name="e">An object of <see cref="DependencyPropertyChangedEventArgs"/>, containing information about the dependency property address.</param>
        private static void OnLegendMarginPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var graph = dependencyObject as Graph;

            if (graph == null)
            {
                return;
            }

            // Repositions the legend at once, keeping the current alignment.
            graph.SetLegendPosition(graph.LegendAlignment, (Thickness)e.NewValue);
        }
        #endregion

        #region LegendCapacity

        /// <summary>
        /// Identifies the <see cref="LegendCapacity"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LegendCapacityProperty = DependencyProperty.Register("LegendCapacity", typeof(int), typeof(Graph), new UIPropertyMetadata(9, null, null));

        /// <summary>
        /// Maximum number of displayed Legend items which will not cause the vertical scrollbar to be shown.
        /// </summary>
        [Description("Maximum number of displayed Legend items which will not cause the vertical scrollbar to be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int LegendCapacity
        {
            get { return (int)this.GetValue(LegendCapacityProperty); }
            set { this.SetValue(LegendCapacityProperty, value); }
        }
        #endregion

        #region IsDraggableAlways

        /// <summary>
        /// Identifies the <see cref="IsDraggableAlways"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggableAlwaysProperty = DependencyProperty.Register("IsDraggableAlways", typeof(bool), typeof(Graph), new PropertyMetadata(true));

        /// <summary>
        /// True to display the DraggableImage, false to hide it.
        /// </summary>
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableAlways
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsDraggableAlwaysProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsDraggableAlwaysProperty, value); }
        }
        #endregion

        #region IsDraggableWhenStacked

        /// <summary>
        /// Identifies the <see cref="IsDraggableWhenStacked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggableWhenStackedProperty = DependencyProperty.Register("IsDraggableWhenStacked", typeof(bool), typeof(Graph), new PropertyMetadata(true));

        /// <summary>
        /// True to display the DraggableImage, false to hide it.
        /// </summary>
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableWhenStacked
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsDraggableWhenStackedProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsDraggableWhenStackedProperty, value); }
        }
        #endregion //IsDraggableWhenStacked Property

        #region IsSelectionAllowed

        /// <summary>
        /// Identifies the <see cref="IsSelectionAllowed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectionAllowedProperty = DependencyProperty.Register("IsSelectionAllowed", typeof(bool), typeof(Graph), new PropertyMetadata(true));

        /// <summary>
        /// True to allow range selection.
        /// The default value is true.
        /// </summary>
        [Description("True to allow range selection.  The default value is true.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsSelectionAllowed
        {
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsSelectionAllowedProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsSelectionAllowedProperty, value); }
        }
        #endregion

        #region SelectedRange

        /// <summary>
        /// Identifies the <see cref="SelectedRange"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedRangeProperty = DependencyProperty.Register(
            "SelectedRange",
            typeof(Range<double>),
            typeof(Graph),
            new FrameworkPropertyMetadata(OnSelectedRangePropertyChanged, OnSelectedRangePropertyCoerce));

        /// <summary>
        /// Selected range of values.
        /// </summary>
        [Description("Selected range of values")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRange
        {
            [DebuggerStepThrough]
            get { return (Range<double>)this.GetValue(SelectedRangeProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(SelectedRangeProperty, value); }
        }
        /// <summary>
        /// Called when the <see cref="SelectedRange"/> property has changed.
        /// </summary>
        /// <param name="dependencyObject">The object on which the property has changed.</param>
        /// <param name="e">An object of <see cref="DependencyPropertyChangedEventArgs"/>, containing information about the dependency property address.</param>
        private static void OnSelectedRangePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Returns early while a conversion is writing the property, so the pixel update below
            // does not call back into this handler.
            var graph = dependencyObject as Graph;

            if (graph == null || graph.suppressSelectedRangeChange)
            {
                return;
            }

            // Values that are not a Range<double> are ignored.
            if (!(e.NewValue is Range<double> selection))
            {
                return;
            }

            // The conversion is posted rather than run inline, so it runs after the current
            // property change and coercion finish; the flag around the assignment keeps
            // OnSelectedRangePixelsPropertyChanged from converting back.
            graph.Dispatcher.BeginInvoke(() =>
            {
                graph.suppressSelectedRangeChange = true;
                graph.SelectedRangePixels = graph.SelectedRangeToPixels(selection);
                graph.suppressSelectedRangeChange = false;
            });
        }
        /// <summary>
        /// Called when the value of the <see cref="SelectedRange"/> property is required.
        /// </summary>
        /// <param name="dependencyObject">The object for which the value is required.</param>
        /// <param name="value">No description available.</param>
        /// <returns>
        /// Returns the new property value.
        /// </returns>
        private static object OnSelectedRangePropertyCoerce(DependencyObject dependencyObject, object value)
        {
            // Passes the value through unchanged without a template or active X axis, during a
            // conversion, or for values that are not a Range<double>.
            var graph = dependencyObject as Graph;

            if (graph == null || graph.Template == null || graph.ActiveAxisX == null || graph.suppressSelectedRangeChange || !(value is Range<double>))
            {
                return value;
            }

            var selectedRange = (Range<double>)value;
            
            // Combines the requested selection with the active X axis's absolute range through
            // Range's multiplication operator.
            return selectedRange * graph.ActiveAxisX.AbsoluteRange;
        }
        #endregion //SelectedRange

        #region SelectedRangePixels

        /// <summary>
        /// Identifies the <see cref="SelectedRangePixels"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedRangePixelsProperty = DependencyProperty.Register(
            "SelectedRangePixels",
            typeof(Range<double>),
            typeof(Graph),
            new PropertyMetadata(OnSelectedRangePixelsPropertyChanged));

        /// <summary>
        /// Selected range in pixels.
        /// </summary>
        [Description("Selected range in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRangePixels
        {
            [DebuggerStepThrough]
            get { return (Range<double>)this.GetValue(SelectedRangePixelsProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(SelectedRangePixelsProperty, value); }
        }
        /// <summary>
        /// Called when the <see cref="SelectedRangePixels"/> property has changed.
        /// </summary>
        /// <param name="dependencyObject">The object on which the property has changed.</param>
        /// <param name="e">An object of <see cref="DependencyPropertyChangedEventArgs"/>, containing information about the dependency property address.</param>
        private static void OnSelectedRangePixelsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Counterpart of OnSelectedRangePropertyChanged: a pixel range set from outside is
            // posted for conversion into SelectedRange, with the flag set so that neither handler
            // converts back.
            var graph = dependencyObject as Graph;

            if (graph == null || graph.suppressSelectedRangeChange)
            {
                return;
            }

            graph.Dispatcher.BeginInvoke(() =>
            {
                graph.suppressSelectedRangeChange = true;
                // The flag also makes the SelectedRange coercion return the converted value
                // unchanged.
                graph.SelectedRange = graph.SelectedRangePixelsToValue((Range<double>)e.NewValue);
                graph.suppressSelectedRangeChange = false;
            });
        }
        #endregion //SelectedRangePixels

        #region MovingWindowSize Property

        /// <summary>
        /// Identifies the <see cref="MovingWindowSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MovingWindowSizeProperty = DependencyProperty.Register("MovingWindowSize", typeof(double), typeof(Graph), new PropertyMetadata(0.0));

        /// <summary>
        /// Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).
        /// Setting the value of 0.0 disables the moving window.
        /// Default value: 0.0
        /// </summary>
        [Description("Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).  Setting the value of 0.0 disables the moving window.  Default value: 0.0")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MovingWindowSize
        {
            // Read by RenderAppendedDataOnUI: any value above 0 makes horizontal axes show the
            // last MovingWindowSize units of the data, and 0 turns this off.
            get { return (double)this.GetValue(MovingWindowSizeProperty); }
            set { this.SetValue(MovingWindowSizeProperty, value); }
        }
        #endregion

        #region PreserveZoomOnDataChange

        /// <summary>
        /// Identifies the <see cref="PreserveZoomOnDataChange"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PreserveZoomOnDataChangeProperty = DependencyProperty.Register(
            "PreserveZoomOnDataChange",
            typeof(bool),
            typeof(Graph),
            new PropertyMetadata(false));

        /// <summary>
        /// True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data.
        /// </summary>
        [Description("True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PreserveZoomOnDataChange
        {
            // Negated into the zoomOut argument of UpdateRanges on every collection change, and
            // decides in RemoveAxis whether an axis no series uses keeps its absolute range.
            get { return (bool)this.GetValue(PreserveZoomOnDataChangeProperty); }
            set { this.SetValue(PreserveZoomOnDataChangeProperty, value); }
        }
        #endregion

        #endregion //Dependency Properties

        #region Properties

        #region Internal

        #region Axes

        /// <summary>
        /// Gets the attached axes.
        /// </summary>
        public IEnumerable<Axis> Axes
        {
            [DebuggerStepThrough]
            get { return this.axes; }
        }
        #endregion //Axes

        /// <summary>
        /// While true, removals from DataSeriesInfos skip UpdateRanges, so the remaining axes keep
        /// their ranges.
        /// </summary>
        internal bool DeckUnloading { get; set; }
        #endregion //Internal

        #region Public

        #region ActiveAxisX Property
        /// <summary>
        /// Gets the active x axis.
        /// </summary>
        public Axis ActiveAxisX
        {
            // The setter raises PropertyChanged; code that writes activeAxisX directly, as
            // OnAxisIsActiveChanged does, does not.
            [DebuggerStepThrough]
            get { return this.activeAxisX; }
            [DebuggerStepThrough]
            internal set
            {
                this.activeAxisX = value;

                PropertyChanged.Raise(this, "ActiveAxisX");
            }
        }
        #endregion

        #region ActiveAxisY Property

        /// <summary>
        /// Gets the active y axis.
        /// </summary>
        public Axis ActiveAxisY
        {
            // Same rule as ActiveAxisX: only the setter raises PropertyChanged.
            [DebuggerStepThrough]
            get { return this.activeAxisY; }
            [DebuggerStepThrough]
            internal set
            {
                this.activeAxisY = value;

                PropertyChanged.Raise(this, "ActiveAxisY");
            }
        }
        #endregion

        #region DefaultCursor Property

        /// <summary>
        /// Gets the default cursor.
        /// </summary>
        public Cursor DefaultCursor
        {
            // The custom default cursor is used only when mouse navigation is not Disabled and the
            // cursor line is visible; in every other case the standard arrow is returned.
            get
            {
                if ((MouseNavigationMode)this.GetValue(Chart.MouseNavigationModeProperty) != MouseNavigationMode.Disabled && this.IsCursorVisible)
                {
                    return Graph.defaultCursor;
                }
                else
                {
                    return Cursors.Arrow;
                }
            }
        }
        #endregion

        #region IsDisposed

        private bool isDisposed;

        /// <summary>
        /// Gets a value indicating whether this object is disposed.
        /// </summary>
        public bool IsDisposed
        {
            // Set at the end of Dispose(bool); the posted cursor conversions check it before
            // touching the grid layer.
            [DebuggerStepThrough]
            get { return this.isDisposed; }
        }
        #endregion //IsDisposed

        #region LastDisplayedRangeX

        /// <summary>
        /// Gets or sets the last displayed range values of the x axis.
        /// </summary>
        public Range<double> LastDisplayedRangeX
        {
            // The setter raises PropertyChanged on every assignment, even when the range is
            // unchanged.
            [DebuggerStepThrough]
            get { return this.lastDisplayedRangeX; } 
            [DebuggerStepThrough]
            set { this.lastDisplayedRangeX = value;
            PropertyChanged.Raise(this, "LastDisplayedRangeX");
            }
        }
        #endregion //LastDisplayedRangeX Property

        #region LastDisplayedRangeY

        /// <summary>
        /// Gets or sets the last displayed range values of the y axis.
        /// </summary>
        public Range<double> LastDisplayedRangeY
        {
            [DebuggerStepThrough]
            get { return this.lastDisplayedRangeY; }
            [DebuggerStepThrough]
            set { 
                this.lastDisplayedRangeY = value;
                PropertyChanged.Raise(this, "LastDisplayedRangeY");
                }
        }
        #endregion //LastDisplayedRangeY Property


        #endregion //Public
        #endregion //Properties

        #region Methods

        #region Internal

        /// <summary>
        /// Adds the specified <see cref="Axis"/> object to this <see cref="Graph"/> object.
        /// </summary>
        /// <param name="axis">Axis object to add.</param>
        internal void AddAxis(Axis axis)
        {
            // Null axes are ignored. Adding the same axis twice keeps one list entry, one
            // DisplayedRangeChanged subscription and one IsActive notifier.
            if (axis == null)
                return;


            if (!this.axes.Contains(axis))
            {
                this.axes.Add(axis);
            }

            // Remove-then-add makes repeated registration of the same axis leave a single
            // subscription.
            axis.DisplayedRangeChanged -= this.OnAxisDisplayedRangeChanged;
            axis.DisplayedRangeChanged += this.OnAxisDisplayedRangeChanged;

            // The notifier calls OnAxisIsActiveChanged whenever IsActive of this axis changes.
            if (!this.axisIsActiveNotifiers.Any(n => n.PropertySource == axis))
            {
                this.axisIsActiveNotifiers.Add(new Melmevo.Utilities.DependencyPropertyChangeNotifier(axis, Axis.IsActiveProperty, this.OnAxisIsActiveChanged));
            }

            //Set added axis as active:
            if ((this.activeAxisX == null && axis.Orientation == Orientation.Horizontal) ||
                (this.activeAxisY == null && axis.Orientation == Orientation.Vertical))
            {
                // Going through IsActive runs OnAxisIsActiveChanged, which stores the axis in
                // activeAxisX or activeAxisY; in this way the first horizontal and the first
                // vertical axis registered become active.
                axis.IsActive = true;
            }
        }

        internal void ClearAxes()
        {
            // Passes the live list; RemoveAxes copies it before iterating, and only axes that no
            // series still references are actually removed.
            RemoveAxes(this.axes);
        }

        private void RemoveAxes(IEnumerable<Axis> axes)
        {
            // Grid rendering is suspended around the whole batch and resumed once at the end.
            gridLayer?.SuspendRendering();
            // The array copy lets RemoveAxis change the axes list while the loop runs, which
            // matters when the argument is that list itself.
            foreach (var axis in axes.ToArray())
            {
                RemoveAxis(axis);
            }
            gridLayer?.ResumeRendering();
        }

        private void RemoveAxis(Axis axis)
        {
            // Axes that are not registered are ignored.
            if (axis == null || !Axes.Contains(axis))
            {
                return;
            }

            gridLayer?.SuspendRendering();

            // An axis is unregistered only when no series in DataSeriesInfos still lists it; an
            // axis in use stays registered, though the active-axis handling below still runs for
            // it.
            if (!DataSeriesInfos.SelectMany(d => d.Axes).Where(a => a == axis).Any())
            {
                axis.DisplayedRangeChanged -= OnAxisDisplayedRangeChanged;
                // The absolute range is cleared unless zoom is preserved; a range of width 1
                // centred on 0.5, that is exactly 0..1, is cleared in either case.
                if (!this.PreserveZoomOnDataChange
                   || (axis.AbsoluteRange.Width == 1 && axis.AbsoluteRange.Center == .5d)
                )
                {
                    axis.AbsoluteRange = Range<double>.Empty;
                }
                this.axes.Remove(axis);
            }

            // A removed active axis hands its role on. With a non-zero group the other axis of
            // that group is tried first; otherwise the first registered axis of the same
            // orientation in the same group, or in any group when the removed axis's group is 0.
            // Without a candidate the grid follows the removed axis itself.
            if (axis.IsActive)
            {
                var newActiveAxis = axis.GroupIndex != 0 ? axes.FirstOrDefault(aa => aa.Orientation == axis.Orientation && aa.GroupIndex == axis.GroupIndex && aa != axis) : null;
                if (newActiveAxis == null)
                {
                    newActiveAxis = axes.FirstOrDefault(ax => ax.Orientation == axis.Orientation && (ax.GroupIndex == axis.GroupIndex || axis.GroupIndex == 0));
                }

                if (newActiveAxis != null)
                {
                    newActiveAxis.IsActive = true;
                }
                else
                {
                    gridLayer?.FollowAxis(axis);
                }
            }

            gridLayer?.ResumeRendering();
        }

        private void OnAxisDisplayedRangeChanged(object sender, RoutedEventArgs e)
        {
            // Ignored while FollowAxis is copying a range to a mirror axis.
            if (suppressAxisDisplayedRangeChanged)
            {
                return;
            }

            // e.Source is expected to be the Axis that raised the event; the direct cast throws
            // otherwise.
            var axis = (Axis)e.Source;

            // The mirror axis and the grid follow the new range before positions that depend on it
            // are recomputed.
            FollowAxis(axis);

            //Refresh appropriate value:
            if (axis.Orientation == Orientation.Horizontal)
            {
                // For a horizontal axis the cursor keeps its value and moves on screen: the value
                // is mapped to the new pixel position with SuppressCursorValueChange set, so
                // writing the position does not recompute the value.
                double position = this.gridLayer.GetAxisInfo(axis).ValueToLocalPosition(this.CursorValue);
                this.SuppressCursorValueChange = true;
                this.CursorLocalPosition = position;
                this.SuppressCursorValueChange = false;

                // The selection likewise keeps its values; only its pixel range is recalculated,
                // with the flag blocking the reverse conversion.
                this.suppressSelectedRangeChange = true;
                this.SelectedRangePixels = this.SelectedRangeToPixels(this.SelectedRange);
                this.suppressSelectedRangeChange = false;
            }

            // Ranges set during UpdateRanges are not recorded as the last displayed ranges.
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

            // Each range change asks for a redraw; UpdateLines only queues it while updates are
            // suspended or a pass is running.
            this.UpdateLines();
        }

        private void OnAxisIsActiveChanged(object sender, EventArgs e)
        {
            // Called by the IsActive notifiers; keeps at most one active axis, or one mirrored
            // pair, per orientation among the registered axes.
            var axis = sender as Axis;
            if (axis == null)
            {
                return;
            }

            // The mirror is another registered axis with the same orientation and the same group
            // index; group 0 means the axis has no mirror.
            Axis mirrorAxis = axis.GroupIndex != 0 ? axes.FirstOrDefault(aa => aa.Orientation == axis.Orientation && aa.GroupIndex == axis.GroupIndex && aa != axis) : null;

            if (mirrorAxis != null)
            {
                // The mirror takes the same state. That assignment runs this handler for the
                // mirror, which finds this axis as its own mirror already in the same state;
                // setting an unchanged value raises no notification, so the recursion stops.
                mirrorAxis.IsActive = axis.IsActive;
            }

            // Only registered axes can become the active axis; an axis switched on before AddAxis
            // registered it leaves the fields as they are.
            if (axis.IsActive && this.axes.Contains(axis))
            {
                if (axis.Orientation == Orientation.Horizontal)
                {
                    // The field takes this axis unless the mirror already holds it, so within a
                    // mirrored pair whichever axis was stored first stays the active one.
                    if (activeAxisX == null || activeAxisX != mirrorAxis)
                    {
                        activeAxisX = axis;
                    }
                }
                else if (mirrorAxis == null || activeAxisY != mirrorAxis)
                {
                    // Vertical axes follow the same rule, with the mirror test written first.
                    activeAxisY = axis;
                }

                // Every other axis of this orientation except the mirror is switched off; each of
                // those assignments re-enters this handler, which for a switched-off axis only
                // syncs its own mirror.
                foreach (var notActiveAxis in this.axes.Where(a => a.Orientation == axis.Orientation && a != axis && a != mirrorAxis))
                {
                    notActiveAxis.IsActive = false;
                }
            }

            //This should not be done asynchronously because it displays a following grid
            //and could interfere when grid lines are being drawn (on a different thread).
            if (axis.IsActive && axis.Orientation == Orientation.Vertical)
            {
                this.FollowAxis(axis);
            }
        }

        private void FollowAxis(Axis axis)
        {
            // Null axes are ignored.
            if (axis == null)
            {
                return;
            }

            // Mirror lookup as in OnAxisIsActiveChanged: same orientation and group, group 0
            // meaning none.
            var mirrorAxis = axis.GroupIndex != 0 ? axes.FirstOrDefault(aa => aa.Orientation == axis.Orientation && aa.GroupIndex == axis.GroupIndex && aa != axis) : null;

            if (mirrorAxis != null)
            {
                // The flag blocks OnAxisDisplayedRangeChanged while SyncWith changes the mirror's
                // range, so the mirror does not follow back.
                suppressAxisDisplayedRangeChanged = true;
                mirrorAxis.SyncWith(axis);
                suppressAxisDisplayedRangeChanged = false;
            }

            // When the template has supplied a grid layer, it takes its grid lines from this axis.
            gridLayer?.FollowAxis(axis);
        }

        internal AxisInfo GetAxisInfo(Axis axis)
        {
            // Returns null until the template has supplied the grid layer.
            return gridLayer == null ? null : gridLayer.GetAxisInfo(axis);
        }

        internal void UpdateCursorPosition()
        {
            // Posted to the dispatcher and skipped once the graph is disposed.
            // SuppressCursorValueChange stays set while the position is written and the axis
            // display refreshed, so OnCursorLocalPositionPropertyChanged does not convert the
            // position back into a value.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (!this.IsDisposed)
                {
                    var axisInfo = this.gridLayer.GetAxisInfo(this.ActiveAxisX);
                    this.SuppressCursorValueChange = true;
                    this.CursorLocalPosition = axisInfo.ValueToLocalPosition(this.CursorValue);
                    this.UpdateXAxisValueDisplay();
                    this.SuppressCursorValueChange = false;
                }
            });
        }


        /// <summary>
        /// Update displayed value on the attached X axis
        /// </summary>
        private void UpdateXAxisValueDisplay()
        {
            if (this.axes != null)
            {
                // Only the first registered axis docked at the bottom shows the cursor value; axes
                // docked elsewhere are not updated.
                Axis axis = this.axes.Find(c => c.Dock == Dock.Bottom);

                if (axis != null)
                {
                    axis.CursorValueToDisplay = this.CursorValue;
                }
            }
        }

        private void UpdateCursorValue()
        {
            // Counterpart of UpdateCursorPosition: converts the pixel position into CursorValue on
            // the dispatcher, with SuppressCursorLocalPositionChange set so the new value does not
            // move the cursor again.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (!this.IsDisposed)
                {
                    Melmevo.Charts.AxisInfo axisInfo = this.gridLayer.GetAxisInfo(this.ActiveAxisX);
                    this.SuppressCursorLocalPositionChange = true;
                    this.CursorValue = axisInfo.LocalPositionToValue(this.CursorLocalPosition);
                    this.SuppressCursorLocalPositionChange = false;
                }
            });

        }

        public bool Empty
        {
            get { return empty; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (empty != value)
                {
                    empty = value;
                    this.PropertyChanged.Raise(this, "Empty");
                }
            }
        }
        #endregion

        #region Event Handling

        private void OnDataSeriesInfosCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Lazy casts over the event items; OldItems and NewItems are null for actions without
            // items, such as the Reset raised by ObservableCollection.
            IEnumerable<DataSeriesInfo> oldSeriesInfos = e.OldItems == null ? null : e.OldItems.Cast<DataSeriesInfo>();
            IEnumerable<DataSeriesInfo> newSeriesInfos = e.NewItems == null ? null : e.NewItems.Cast<DataSeriesInfo>();

            // Same Empty rule as in OnDataSeriesInfosPropertyChanged, evaluated after the change.
            this.Empty = this.DataSeriesInfos == null
                || this.DataSeriesInfos.Count == 0
                || (this.DataSeriesInfos.Count == 1
                    && (this.DataSeriesInfos[0].DataSeries == null || this.DataSeriesInfos[0].DataSeries.SeriesName == null));

            // Everything below runs with redraws suspended; the ResumeLineUpdates(true) at the end
            // forces exactly one redraw however many ranges changed.
            this.SuspendLineUpdates();

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Add: register the new items' axes and hooks, then recompute ranges, zooming out
                // to the full data unless PreserveZoomOnDataChange is set.
                this.AddDataSeriesInfos(newSeriesInfos);
                this.UpdateRanges(!this.PreserveZoomOnDataChange);
            }

            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Replace pairs old and new items by position. Each old item must have a line,
                // since First throws otherwise, and a new item is expected at every index of the
                // old items.
                for (int i = 0; i < oldSeriesInfos.Count(); i++)
                {
                    DataSeriesInfo oldSeriesInfo = oldSeriesInfos.ElementAt(i);
                    oldSeriesInfo.CollectionChanged -= this.OnDataSeriesInfoCollectionChanged;
                    oldSeriesInfo.PropertyChanged -= this.OnDataSeriesInfoPropertyChanged;

                    DataSeriesInfo dataSeriesInfo = newSeriesInfos.ElementAtOrDefault(i);
                    dataSeriesInfo.CollectionChanged -= this.OnDataSeriesInfoCollectionChanged;
                    dataSeriesInfo.CollectionChanged += this.OnDataSeriesInfoCollectionChanged;

                    dataSeriesInfo.PropertyChanged -= this.OnDataSeriesInfoPropertyChanged;
                    dataSeriesInfo.PropertyChanged += this.OnDataSeriesInfoPropertyChanged;

                    // The replacement line takes the old line's index, so the list order is kept.
                    var line = this.lines.First(l => l.SeriesInfo == oldSeriesInfo);
                    var index = this.lines.IndexOf(line);

                    this.lines.RemoveAt(index);
                    if(dataSeriesInfo != null)
                    {
                        this.lines.Insert(index, new LineInfo(dataSeriesInfo));
                    }

                    // An active old item hands its active state to its replacement.
                    if (this.ActiveDataSeriesInfo == oldSeriesInfo)
                    {
                        this.ActiveDataSeriesInfo = dataSeriesInfo;
                    }
                }

                // Ranges are recomputed once after all pairs are replaced.
                this.UpdateRanges(!this.PreserveZoomOnDataChange);
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (oldSeriesInfos != null)
                {
                    foreach (var seriesInfo in oldSeriesInfos)
                    {
                        // RemoveAxes walks every registered axis, and RemoveAxis drops those no
                        // remaining series lists; the removed item is already gone from
                        // DataSeriesInfos when this handler runs.
                        this.RemoveAxes(this.Axes);
                        // Removing a null found by FirstOrDefault leaves the list unchanged.
                        this.lines.Remove(this.lines.FirstOrDefault(l => l.SeriesInfo == seriesInfo));
                        seriesInfo.CollectionChanged -= this.OnDataSeriesInfoCollectionChanged;
                        seriesInfo.PropertyChanged -= this.OnDataSeriesInfoPropertyChanged;
                    }
                }

                // Range recalculation is skipped while DeckUnloading is set.
                if (!this.DeckUnloading)
                {
                    this.UpdateRanges(!this.PreserveZoomOnDataChange);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset from ObservableCollection carries no OldItems, so the previous items are
                // recovered from lines whose series info is no longer in the collection.
                if (oldSeriesInfos == null)
                {
                    oldSeriesInfos = this.lines.Select(l => l.SeriesInfo).Where(s => s != null && !this.DataSeriesInfos.Contains(s)).Distinct().ToArray();
                }

                if (oldSeriesInfos != null)
                {
                    foreach (var oldSeriesInfo in oldSeriesInfos)
                    {
                        oldSeriesInfo.CollectionChanged -= this.OnDataSeriesInfoCollectionChanged;
                        oldSeriesInfo.PropertyChanged -= this.OnDataSeriesInfoPropertyChanged;
                    }
                }

                // Lines and every axis no series references are dropped, then all items now in the
                // collection, taken from the sender, are registered again as if newly added.
                this.lines.Clear();
                this.ClearAxes();

                this.AddDataSeriesInfos(sender as IEnumerable<DataSeriesInfo>);
                this.UpdateRanges(!this.PreserveZoomOnDataChange);
            }

            // The active series is cleared when its item is no longer in the collection.
            if (!this.DataSeriesInfos.Contains(ActiveDataSeriesInfo))
            {
                ActiveDataSeriesInfo = null;
            }

            if (oldSeriesInfos != null)
            {
                // Removed items that did not come back are disposed; Distinct disposes an item
                // listed twice only once.
                foreach (DataSeriesInfo seriesInfo in oldSeriesInfos.Where(d => !DataSeriesInfos.Contains(d)).Distinct())
                {
                    seriesInfo.Dispose();
                }
            }

            // Balances the SuspendLineUpdates above and forces one redraw.
            this.ResumeLineUpdates(true);
        }

        private void AddDataSeriesInfos(IEnumerable<DataSeriesInfo> dataSeriesInfos)
        {
            // A null sequence is ignored.
            if (dataSeriesInfos == null)
            {
                return;
            }

            foreach (var seriesInfo in dataSeriesInfos)
            {
                //Filling axes:
                foreach (var axis in seriesInfo.Axes)
                {
                    // Registers each axis of the series; AddAxis skips nulls and repeated axes and
                    // may activate the first axis of each orientation.
                    this.AddAxis(axis);
                }

                // Remove-then-add keeps a single subscription when an item is registered again, as
                // happens on Reset.
                seriesInfo.CollectionChanged -= this.OnDataSeriesInfoCollectionChanged;
                seriesInfo.CollectionChanged += this.OnDataSeriesInfoCollectionChanged;

                seriesInfo.PropertyChanged -= this.OnDataSeriesInfoPropertyChanged;
                seriesInfo.PropertyChanged += this.OnDataSeriesInfoPropertyChanged;

                // Each item gets a LineInfo at the end of the list.
                this.lines.Add(new LineInfo(seriesInfo));

                //Set first found data series axis as active with crawler priority:
                if (this.ActiveAxisX == null)
                {
                    // Activation goes through IsActive and OnAxisIsActiveChanged; the search
                    // repeats for later items as long as no X axis has become active.
                    Axis horizontalAxis = seriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Horizontal);
                    if (horizontalAxis == null)
                    {
                        // The fallback searches the visual children of the parent Chart and
                        // expects the graph to sit inside one.
                        horizontalAxis = this.FindVisualParent<Chart>()
                            .FindVisualChildren<Axis>().FirstOrDefault(a => a.Orientation == Orientation.Horizontal);
                    }
                    if (horizontalAxis != null)
                    {
                        horizontalAxis.IsActive = true;
                    }
                }

                if (this.ActiveAxisY == null)
                {
                    // Same rule for Y, with the parent Deck searched as fallback.
                    Axis verticalAxis = seriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Vertical);
                    if (verticalAxis == null)
                    {
                        verticalAxis = this.FindVisualParent<Deck>()
                            .FindVisualChildren<Axis>().FirstOrDefault(a => a.Orientation == Orientation.Vertical);
                    }
                    if (verticalAxis != null)
                    {
                        verticalAxis.IsActive = true;
                    }
                }
            }
        }

        private void OnDataSeriesInfoCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handles changes of the data inside one series; ignored for senders that are not a
            // DataSeriesInfo or when the series or its data is missing.
            if (!(sender is DataSeriesInfo seriesInfo) || seriesInfo.DataSeries == null || seriesInfo.DataSeries.Data == null)
            {
                return;
            }

            // Suspended here and resumed at the end of RenderAppendedDataOnUI, so range changes
            // made there produce a single redraw.
            this.SuspendLineUpdates();
            // Data may change on a worker thread; the work then runs through the application's UI
            // dispatcher, where axis properties can be written.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                RenderAppendedDataOnUI(e, seriesInfo);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(() => RenderAppendedDataOnUI(e, seriesInfo));
            }

        }

        private void RenderAppendedDataOnUI(NotifyCollectionChangedEventArgs e, DataSeriesInfo seriesInfo)
        {
            // Records whether any axis range was set below; if so, no direct UpdateLines call is
            // made at the end.
            bool rangesUpdated = false;

            foreach (var axis in seriesInfo.Axes)
            {
                // Captured before the absolute range grows, to tell whether the axis was showing
                // all data before the change.
                bool wasZoomedOut = axis.IsZoomedOut;

                //Fetching min max values of the attached data series:
                var minMax = GetMinMax(axis);

                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Add: the combined range of all series on this axis is merged into the
                    // absolute range, which therefore only grows.
                    axis.AbsoluteRange = axis.AbsoluteRange.Merge(minMax);

                    if (MovingWindowSize > 0.0)
                    {
                        // Moving window on a horizontal axis (docked top or bottom): show the last
                        // MovingWindowSize units. Absolute 0..1000 with size 100 gives 900..1000;
                        // absolute 0..50 caps the start at 0 and gives 0..50.
                        if (((axis.Dock == Dock.Bottom) || (axis.Dock == Dock.Top)))
                        {
                            double displayedMax = axis.AbsoluteRange.Max;
                            double newDisplayedMin = Math.Max(axis.AbsoluteRange.Min, displayedMax - MovingWindowSize);
                            axis.DisplayedRange = new Range<double>(newDisplayedMin, displayedMax);

                            rangesUpdated = true;
                        }
                        else
                        {
                            // "Auto-scale" Y

                            if (!seriesInfo.HasCustomYAxisRangeSet)
                            {
                                // Vertical axes auto-scale to the data range unless the series has
                                // a custom Y range; an empty data range is first widened by one
                                // unit on each side.
                                if (minMax.IsEmpty)
                                {
                                    minMax = new Range<double>(minMax.Min - 1, minMax.Max + 1);
                                }

                                axis.DisplayedRange = minMax;
                            }
                        }
                    }
                    else if (wasZoomedOut && !axis.IsZoomedOut)
                    {
                        // No moving window: an axis that showed all data before the merge but no
                        // longer does is zoomed out again with Zoom(0, 0, true).
                        axis.Zoom(0, 0, true);
                        rangesUpdated = true;
                    }
                }
                else
                {
                    // Other actions skip the axis when the data range is non-empty and equal to
                    // the current absolute range.
                    if (!minMax.IsEmpty)
                    {
                        if (axis.AbsoluteRange.Contains(minMax) && !(minMax != axis.AbsoluteRange))
                        {
                            continue;
                        }
                    }

                    if (this.MovingWindowSize > 0.0)
                    {
                        if (((axis.Dock == Dock.Bottom) || (axis.Dock == Dock.Top)))
                        {
                            // After a non-add change with a moving window, horizontal axes again
                            // show the last window of the absolute range, and vertical axes
                            // without a custom range show the whole absolute range.
                            double displayedMax = axis.AbsoluteRange.Max;
                            double newDisplayedMin = Math.Max(axis.AbsoluteRange.Min, displayedMax - MovingWindowSize);
                            axis.DisplayedRange = new Range<double>(newDisplayedMin, displayedMax);
                        }
                        else
                        {
                            if (!seriesInfo.HasCustomYAxisRangeSet)
                            {
                                axis.DisplayedRange = axis.AbsoluteRange;
                            }
                        }
                    }
                    else
                    {
                        //Extend the stuff:
                        axis.AbsoluteRange = minMax;
                        // Without a moving window the absolute range is replaced by the data
                        // range, so it can also shrink, and the axis is zoomed out over it.
                        axis.Zoom(0, 0, true);
                    }

                    // Every non-add change that gets this far counts as a range update.
                    rangesUpdated = true;
                }
            }

            if (!rangesUpdated)
            {
                // No range changed. For an Add to ordered data (quality other than Arbitrary),
                // redraw only if the X span from the first to the last new item intersects the
                // active X axis's displayed range; items at 500..520 appended while 0..100 is
                // shown cause no redraw. Other actions and arbitrary data always redraw.
                if (e.Action == NotifyCollectionChangedAction.Add && seriesInfo.DataSeries.DataQuality != DataQuality.Arbitrary)
                {
                    double smallestXValue = seriesInfo.DataSeries.GetX(e.NewItems[0]);
                    double greatestXValue = seriesInfo.DataSeries.GetX(e.NewItems[e.NewItems.Count - 1]);
                    Range<double> addedDataXRange = new Range<double>(smallestXValue, greatestXValue);

                    bool updateLines = ActiveAxisX.DisplayedRange.IntersectsWith(addedDataXRange);

                    if (updateLines)
                    {
                        this.UpdateLines();
                    }
                }
                else
                {
                    UpdateLines();
                }
            }

            // Pairs the SuspendLineUpdates of OnDataSeriesInfoCollectionChanged; without
            // forceUpdate it only runs a redraw that was queued meanwhile.
            this.ResumeLineUpdates();
        }

        private Range<double> GetMinMax(Axis axis)
        {
            // Union, through Range's + operator, of MinMaxX for a horizontal axis or MinMaxY for a
            // vertical one over every series using the axis; with no such series the result stays
            // Empty.
            Range<double> result = Range<double>.Empty;
            foreach (var dataSeriesInfo in this.DataSeriesInfos.Where(d => d.Axes.Contains(axis)))
            {
                result += (axis.Orientation == Orientation.Horizontal) ? dataSeriesInfo.MinMaxX : dataSeriesInfo.MinMaxY;
            }

            return result;
        }

        private static void OnActiveDataSeriesChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Marks the line of the newly active series, activates its axes and makes the grid
            // follow its vertical axis, all inside one suspended update that ends in a forced
            // redraw.
            var graph = dependencyObject as Graph;

            if (graph == null)
            {
                return;
            }

            graph.SuspendLineUpdates();

            var oldActiveSeries = e.OldValue as IDataSeries;

            // The old series is only deactivated while it is still part of DataSeriesInfos.
            if (oldActiveSeries != null && graph.DataSeriesInfos.FirstOrDefault(s => s.DataSeries == oldActiveSeries) != null)
            {
                var oldActiveLine = graph.lines.FirstOrDefault(l => l.SeriesInfo == oldActiveSeries);
                if (oldActiveLine != null)
                {
                    oldActiveLine.IsActive = false;
                }
            }

            var newActiveSeries = e.NewValue as IDataSeries;
            DataSeriesInfo newActiveSeriesInfo = null;
            
            if (newActiveSeries != null)
            {
                // Looks up the series info wrapping the new series; a series that is not shown in
                // this graph leaves the info null.
                newActiveSeriesInfo = graph.DataSeriesInfos.FirstOrDefault(s => s.DataSeries == newActiveSeries);
                if (newActiveSeriesInfo != null)
                {
                    //Set new series axes as active, if they are not:
                    if (!newActiveSeriesInfo.Axes.Contains(graph.ActiveAxisX))
                    {
                        // Only an axis not already active is switched on; IsActive goes through
                        // OnAxisIsActiveChanged.
                        Axis horizontalAxis = newActiveSeriesInfo.Axes.FirstOrDefault(a => a.Orientation == Orientation.Horizontal);
                        if (horizontalAxis != null)
                        {
                            horizontalAxis.IsActive = true;
                        }
                    }

                    if (!newActiveSeriesInfo.Axes.Contains(graph.ActiveAxisY))
                    {
                        Axis verticalAxis = newActiveSeriesInfo.Axes.FirstOrDefault(a => a.Orientation == Orientation.Vertical);
                        if (verticalAxis != null)
                        {
                            verticalAxis.IsActive = true;
                        }
                    }

                    //This should not be done asynchronously because it displays a following grid
                    //and could interfere when grid lines are being drawn (on a different thread).
                    Axis followedAxis = newActiveSeriesInfo.Axes.FirstOrDefault(a => a.Orientation == Orientation.Vertical);
                    if (followedAxis != null)
                    {
                        graph.FollowAxis(followedAxis);
                    }

                    var newActiveLine = graph.lines.FirstOrDefault(l => l.SeriesInfo == newActiveSeries);

                    if (newActiveLine != null)
                    {
                        newActiveLine.IsActive = true;
                        // The active line is moved to the end of lines.
                        graph.lines.Remove(newActiveLine);
                        graph.lines.Add(newActiveLine);
                    }
                }
            }

            // Stores the info found for the new series, or null when the series is not one of this
            // graph's.
            graph.ActiveDataSeriesInfo = newActiveSeriesInfo;

            graph.ResumeLineUpdates(true);
        }

        internal void UpdateRanges(bool zoomOut)
        {
            // Set for the whole method so OnAxisDisplayedRangeChanged does not store the ranges
            // set here as last displayed ranges.
            updatingAxisRanges = true;
            // Runs when there is at least one series or the graph is stacked; otherwise every
            // registered axis gets an empty absolute range.
            if (DataSeriesInfos.Any() || IsStacked)
            {
                // Per axis, the union of the series' data extents (the new absolute range) and of
                // the displayed ranges the series request.
                Dictionary<Axis, Range<double>> minMaxRanges = new Dictionary<Axis, Range<double>>(this.axes.Count);
                Dictionary<Axis, Range<double>> displayedRanges = new Dictionary<Axis, Range<double>>(this.axes.Count);
                
                foreach (var dataSeriesInfo in this.DataSeriesInfos)
                {
                    foreach (var axis in dataSeriesInfo.Axes.Where(a => a != null))
                    {
                        var minMax = axis.Orientation == Orientation.Horizontal ? dataSeriesInfo.MinMaxX : dataSeriesInfo.MinMaxY;

                        // An empty vertical data range is widened by one unit on each side before
                        // merging.
                        if (axis.Orientation == Orientation.Vertical && minMax.IsEmpty)
                        {
                            minMax = new Range<double>(minMax.Min - 1, minMax.Max + 1);
                        }

                        if (minMaxRanges.ContainsKey(axis))
                        {
                            minMaxRanges[axis] = minMax.Merge(minMaxRanges[axis]);
                        }
                        else
                        {
                            minMaxRanges.Add(axis, minMax);
                        }

                        // Horizontal axes use the series' DisplayedRangeX. Vertical axes use
                        // DefaultRangeY when zooming out or when either end of
                        // ActualDisplayedRangeX is NaN, otherwise DisplayedRangeY. Empty ranges
                        // are not recorded.
                        var displayedRange = axis.Orientation == Orientation.Horizontal ? dataSeriesInfo.DataSeries.DisplayedRangeX : (zoomOut || double.IsNaN(dataSeriesInfo.DataSeries.ActualDisplayedRangeX.Min) || double.IsNaN(dataSeriesInfo.DataSeries.ActualDisplayedRangeX.Max) ? dataSeriesInfo.DataSeries.DefaultRangeY : dataSeriesInfo.DataSeries.DisplayedRangeY);
                        if (!displayedRange.IsEmpty)
                        {
                            if (displayedRanges.ContainsKey(axis))
                            {
                                displayedRanges[axis] = displayedRange.Merge(displayedRanges[axis]);
                            }
                            else
                            {
                                displayedRanges.Add(axis, displayedRange);
                            }
                        }
                    }
                }

                // Stacked graphs also merge the horizontal extents and displayed ranges of series
                // in the chart's decks with a different GraphIndex, so their X axes cover the data
                // of the whole stack.
                if (IsStacked)
                {
                    var chart = this.FindVisualParent<Chart>();

                    if (chart != null)
                    {
                        // ToList takes a snapshot of the decks before filtering.
                        foreach (DataSeriesInfo dataSeriesInfo in chart.Decks.ToList().Select(c => new Tuple<int, ObservableRangeCollection<DataSeriesInfo>>(c.GraphIndex, c.DataSeriesInfos)).Where(kvp => kvp.Item1 != this.GraphIndex).SelectMany(kvp => kvp.Item2))
                        {
                            foreach (var axis in dataSeriesInfo.Axes.Where(a => a != null && a.Orientation == Orientation.Horizontal))
                            {
                                var minMax = dataSeriesInfo.MinMaxX;
                                if (minMaxRanges.ContainsKey(axis))
                                {
                                    minMaxRanges[axis] = minMax.Merge(minMaxRanges[axis]);
                                }
                                else
                                {
                                    minMaxRanges.Add(axis, minMax);
                                }

                                var displayedRange = dataSeriesInfo.DataSeries.DisplayedRangeX;
                                if (!displayedRange.IsEmpty)
                                {
                                    if (displayedRanges.ContainsKey(axis))
                                    {
                                        displayedRanges[axis] = displayedRange.Merge(displayedRanges[axis]);
                                    }
                                    else
                                    {
                                        displayedRanges.Add(axis, displayedRange);
                                    }
                                }
                            }
                        }
                    }
                }
                
                //Updating zoom values according to the newly gathered data:
                foreach (var kvp in minMaxRanges)
                {
                    // Absolute ranges are set first, so the displayed ranges below are compared
                    // with the new values.
                    var axis = kvp.Key;
                    var absoluteRange = kvp.Value;
                    axis.AbsoluteRange = absoluteRange;
                }

                // Each axis referenced by a series is handled once.
                foreach (var axis in this.DataSeriesInfos.SelectMany(dsi => dsi.Axes).Where(a => a != null).Distinct())
                {
                    Range<double> displayedRange;

                    if (displayedRanges.TryGetValue(axis, out displayedRange))
                    {
                        // A requested displayed range reaching outside the absolute range widens
                        // the absolute range: absolute 0..100 with a request of 50..120 becomes
                        // 0..120.
                        if (displayedRange.Min < axis.AbsoluteRange.Min || displayedRange.Max > axis.AbsoluteRange.Max)
                        {
                            axis.AbsoluteRange = displayedRange.Merge(axis.AbsoluteRange);
                        }
                        // Requested ranges are applied when zooming out, and always for vertical
                        // axes; horizontal axes otherwise keep their current view.
                        if (zoomOut || axis.Orientation == Orientation.Vertical)
                        {
                            // A requested vertical range of exactly -1..1 is merged with the
                            // axis's current displayed range instead of replacing it.
                            if (axis.Orientation == Orientation.Vertical && displayedRange.Min == -1 && displayedRange.Max == 1)
                            {
                                displayedRange = axis.DisplayedRange.Merge(displayedRange);
                            }

                            // Assigning Empty first makes the final assignment a change even when
                            // the range equals the current one.
                            axis.DisplayedRange = Range<double>.Empty;
                            axis.DisplayedRange = displayedRange;
                        }
                    }
                    else if (zoomOut)
                    {
                        // No requested range and zooming out: zoom out over the absolute range
                        // with Zoom(0, AbsoluteRange.Min, true).
                        axis.Zoom(0, axis.AbsoluteRange.Min, true);
                    }
                    else if (axis.Orientation == Orientation.Vertical)
                    {
                        // Vertical axes without a requested range are zoomed out the same way even
                        // when zoom is preserved.
                        axis.Zoom(0, axis.AbsoluteRange.Min, true);
                    }
                    else if (axis.Orientation == Orientation.Horizontal)
                    {
                        //Revert back to previous zoom level:
                        var preferredRange = this.activeAxisX.DisplayedRange == default(Range<double>) && this.DataSeriesInfos.Count > 0 ? this.DataSeriesInfos[0].PreviousXAxisRange : this.activeAxisX.DisplayedRange;
                        // The preferred view is the active X axis's displayed range or, when that
                        // is the default value and series exist, the first series'
                        // PreviousXAxisRange. The axis is zoomed out and the preferred view
                        // restored only when it lies fully inside the new absolute range.
                        if (preferredRange != default(Range<double>))
                        {
                            axis.Zoom(0, axis.AbsoluteRange.Min, true);

                            if (preferredRange.Min >= axis.AbsoluteRange.Min && preferredRange.Max <= axis.AbsoluteRange.Max)
                            {
                                axis.DisplayedRange = Range<double>.Empty;
                                axis.DisplayedRange = preferredRange;
                            }
                        }
                        else
                        {
                            axis.Zoom(0, axis.AbsoluteRange.Min, true);
                        }
                    }
                    else
                    {
                        this.FollowAxis(axis);
                    }

                }
            }
            else
            {
                // Without series on an unstacked graph every registered axis is emptied.
                foreach (var axis in Axes.Where(a => a != null))
                {
                    axis.AbsoluteRange = Range<double>.Empty;
                }
            }
            updatingAxisRanges = false;
        }

        public void SuspendLineUpdates()
        {
            // Each call must be matched by one ResumeLineUpdates; until the count is back at zero,
            // UpdateLines only records a queued request.
            using (this.lineUpdateLock.Lock())
            {
                suspendLineUpdate++;
            }
        }

        public void ResumeLineUpdates(bool forceUpdate = false)
        {
            using (this.lineUpdateLock.Lock())
            {
                // Decrements the count without going below zero.
                if (suspendLineUpdate > 0)
                {
                    suspendLineUpdate--;
                }

                // forceUpdate queues a redraw even when nobody requested one.
                if (forceUpdate)
                {
                    this.updateLinesQueued = true;
                }

                // Two nested suspends followed by Resume() and Resume(true) produce a single
                // redraw, at the second call.
                if (suspendLineUpdate == 0 && this.updateLinesQueued)
                {
                    // On the UI thread the redraw starts now; from another thread it is posted at
                    // Normal priority.
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.UpdateLines();
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(
                            new Action(
                                () => this.UpdateLines()),
                                DispatcherPriority.Normal);
                    }
                }
            }
        }

        private void UpdateLines()
        {
            // Before the control is loaded or has its line layer nothing happens, and the request
            // is not queued either.
            if (!this.IsLoaded || this.lineLayer == null)
            {
                return;
            }

            // Starts the busy timer unless it is already running, so a stream of redraw requests
            // does not keep pushing the indicator back.
            if (!this.busyDelayTimer.Enabled)
            {
                SetBusyFlagWithDelay();
            }

            // Checking and claiming the single pass happen atomically under the lock.
            using (this.lineUpdateLock.Lock())
            {
                if (suspendLineUpdate > 0 || this.updatingLines)
                {
                    this.updateLinesQueued = true;
                    return;
                }
                this.updatingLines = true;
                this.updateLinesQueued = false;
            }

            // Lines are rebuilt from DataSeriesInfos on every pass, so the list mirrors the
            // collection's content and order.
            lines.Clear();
            lines.AddRange(DataSeriesInfos.Select(dsi => new LineInfo(dsi)).ToArray());

            // Axis values are read here on the UI thread and captured in locals and closures; the
            // background task uses only these captured values.
            var linesAndAxes = lines.Select(line =>
            {
                // A line lacking an axis of one orientation uses the graph's active axis of that
                // orientation.
                var xAxis = line.SeriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Horizontal) ?? this.ActiveAxisX;
                var yAxis = line.SeriesInfo.Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Vertical) ?? this.ActiveAxisY;
                var xAxisIsRightToLeft = xAxis.IsRightToLeft;
                var yAxisIsRightToLeft = yAxis.IsRightToLeft;
                // Find 1/p: the scale factor from physical to logical coordinates.
                var xAxisOneOverPixelValue = 1.0 / xAxis.PixelValue;
                var xAxisScaleOffset = xAxis.ScaleOffset;
                var yAxisOneOverPixelValue = 1.0 / yAxis.PixelValue;
                var yAxisScaleOffset = yAxis.ScaleOffset;
                // Visible axis lengths in pixels: displayed width divided by value per pixel, so a
                // width of 50 at 0.5 per pixel gives 100 px.
                var localAxisXLength = xAxis.DisplayedRange.Width * xAxisOneOverPixelValue;
                var localAxisYLength = yAxis.DisplayedRange.Width * yAxisOneOverPixelValue;
                // Value to pixel: v / PixelValue − ScaleOffset, NaN replaced by 0, mirrored as
                // length − p on a right-to-left axis. PixelValue 0.5, ScaleOffset 10 and v 8 give
                // 6 px, or 94 px on a mirrored 100 px axis.
                Func<double, double> xValueToPhysicalPosition =
                    (v) => 
                    {
                        var position = v * xAxisOneOverPixelValue - xAxisScaleOffset;
                        if (double.IsNaN(position))
                        {
                            position = 0.0;
                        }
                        if (xAxisIsRightToLeft)
                        {
                            return localAxisXLength - position;
                        }
                        else
                        {
                            return position;
                        }
                    };
                // Y is flipped by default because screen y grows downward: the same 6 px becomes
                // 94 on a 100 px axis. With IsRightToLeft set the flip is dropped and 6 is
                // returned.
                Func<double, double> yValueToPhysicalPosition =
                    (v) => 
                    {
                        var position = v * yAxisOneOverPixelValue - yAxisScaleOffset;
                        if (double.IsNaN(position))
                        {
                            position = 0.0;
                        }
                        if (yAxisIsRightToLeft)
                        {
                            return position;                            
                        }
                        else
                        {
                            return localAxisYLength - position;
                        }
                    };
                // Minimum point spacing in value units: MinLinePointDistance pixels times the
                // active X axis's value per pixel, so 6 px at 0.5 gives 3.
                line.MinDrawPointStep = MinLinePointDistance * ActiveAxisX.PixelValue;
                // Null when the active series info is not in the collection; GetReserve then
                // treats no line as active.
                var activeDataSeriesInfo = DataSeriesInfos.FirstOrDefault(dsi => dsi == ActiveDataSeriesInfo);

                return new LinesAndAxesInfo(
                    line,
                    xAxis,
                    yAxis,
                    activeDataSeriesInfo,
                    xValueToPhysicalPosition,
                    yValueToPhysicalPosition);
            }).ToArray();

            // The heavy work leaves the UI thread. The task looks for a newer request before and
            // after computing, so outdated passes stop early.
            Task.Factory.StartNew(() =>
            {
                if (AnotherLineUpdateQueued())
                {
                    return;
                }

                // Lines are computed in parallel; each UpdateLine call writes only to its own
                // LineInfo.
                Parallel.ForEach(linesAndAxes, la => this.UpdateLine(la));

                // Snapshot of the list to hand to the line layer.
                LineInfo[] linesCopy = lines.ToArray();
                if (AnotherLineUpdateQueued())
                {
                    return;
                }

                // The hand-off is posted at Render priority, ahead of lower-priority dispatcher
                // work.
                Dispatcher.BeginInvoke(() =>
                {
                    if (lineLayer != null)
                    {
                        // A request that arrived while the points were computed replaces this
                        // result instead of publishing it.
                        if (AnotherLineUpdateQueued())
                        {
                            return;
                        }

                        // Publishes the snapshot; the layer's Rendered event later renders the
                        // grid and clears the busy flag.
                        lineLayer.Lines = linesCopy;

                        // The pass ends here; a request queued while it ran starts the next pass.
                        using (this.lineUpdateLock.Lock())
                        {
                            updatingLines = false;
                            if (updateLinesQueued)
                            {
                                UpdateLines();
                            }
                        }
                    }
                }, DispatcherPriority.Render);
            });
        }

        private bool AnotherLineUpdateQueued()
        {
            // Returns true when a newer redraw was requested during the current pass. It ends the
            // current pass and starts the newer one right away, on the UI thread or posted to it,
            // so the caller must discard its own results.
            using (this.lineUpdateLock.Lock())
            {
                if (this.updateLinesQueued)
                {
                    updatingLines = false;
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.UpdateLines();
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(
                            new Action(
                                () => this.UpdateLines()),
                                DispatcherPriority.Normal);
                    }

                    return true;
                }
            }

            return false;
        }

        private void UpdateLine(LinesAndAxesInfo linesAndAxes)
        {
            var line = linesAndAxes.Line;
            var info = line.SeriesInfo;
            var dataSeries = info.DataSeries;

            // Read locks on the series data and on its subsample data are always taken in this
            // order and released in reverse, on the early returns, at the end and in the catch
            // block, which rethrows.
            dataSeries.DataLock.EnterReadLock();
            info.SubsampledDataLock.EnterReadLock();
            try
            {

            // Half the active X axis's value per pixel: a subsample level qualifies when its step
            // is at most this, so 0.4 per pixel gives a limit of 0.2.
            var halfPixelValue = 0.5 * this.ActiveAxisX.PixelValue;

            // Find the first info with step smaller than or equal.
            // The first element of SubSampleLibrary is raw data.
            var index = info.SubsampleLibrary.LastOrDefault(di => (di.Step <= halfPixelValue )) // Use last reversed
                        ?? info.SubsampleLibrary.FirstOrDefault();  // or if not found, use the first.

            // With library steps 0.01, 0.1 and 1.0 in that order and a limit of 0.2, LastOrDefault
            // picks the 0.1 level; if no level qualifies the first, raw, entry is used. A missing
            // or empty level clears the line's points.
            if (index == null || index.Data == null || index.Data.Count == 0)
            {
                line.ScreenPoints = null;
                info.SubsampledDataLock.ExitReadLock();
                dataSeries.DataLock.ExitReadLock();
                return;
            }

            IEnumerable<IDataPoint> dataPoints;

            // Fixed-rate series, with or without gaps, drawn as lines use the chosen subsample
            // level; fixed-rate points and monotonic series use an index search over the raw data;
            // anything else draws all raw points.
            bool isFixedSampleRate = dataSeries.DataQuality == DataQuality.FixedRate || dataSeries.DataQuality == DataQuality.FixedRateWithGaps;
            if (isFixedSampleRate && line.LineMode != LineMode.Points)
            {
                dataPoints = GetFixedSampleRateLinePoints(index, linesAndAxes);
            }
            else if (dataSeries.DataQuality == DataQuality.Monotonic || (line.LineMode == LineMode.Points & isFixedSampleRate))
            {
                // Always use non-subsampled data for points display
                dataPoints = GetMonotonicLinePoints(info.SubsampleLibrary.First(), linesAndAxes);
            }
            else
            {
                // Always use non-subsampled data for points display
                dataPoints = GetArbitraryLinePoints(info.SubsampleLibrary.First());
            }

            // Null means the data lies wholly outside the visible X range; the line is cleared.
            if (dataPoints == null)
            {
                line.ScreenPoints = null;
                info.SubsampledDataLock.ExitReadLock();
                dataSeries.DataLock.ExitReadLock();
                return;
            }

            // Projects each point to pixels with the closures captured on the UI thread; the lazy
            // point sequences are read here, still inside the read locks.
            var converted = dataPoints.Select(dp =>
            {
                var x = (float)linesAndAxes.XValueToPhysicalPosition(dp.X);
                var y = (float)linesAndAxes.YValueToPhysicalPosition(dp.Y);
                return new System.Drawing.PointF(x, y);
            }).ToArray();

            // Copy of the pixel points rounded to whole pixels.
            line.ScreenPointCollection = converted
                .Select(dp => new System.Drawing.PointF((float)Math.Round(dp.X), (float)Math.Round(dp.Y))).ToArray();

            // Flattened x, y pairs. SelectMany is deferred, so the pairs are produced from the
            // converted array each time the sequence is enumerated.
            line.ScreenPoints = converted.SelectMany(dp => new double[] { dp.X, dp.Y });

            info.SubsampledDataLock.ExitReadLock();
            dataSeries.DataLock.ExitReadLock();
            }
            catch
            {
                // Releases both locks before the exception propagates, in reverse order of taking
                // them.
                info.SubsampledDataLock.ExitReadLock();
                dataSeries.DataLock.ExitReadLock();
                throw;
            }
        }

        private IEnumerable<IDataPoint> GetArbitraryLinePoints(ISubsampledDataInfo dataInfo)
        {
            // Yields every raw point lazily in storage order, without range checks or clipping.
            int dataCount = dataInfo.Data.Count;
            int i = 0;
            while (i < dataCount)
            {
                yield return dataInfo.GetDataPointAtIndex(i);
                i++;
            }
        }

        private IEnumerable<IDataPoint> GetMonotonicLinePoints(
            ISubsampledDataInfo dataInfo,
            LinesAndAxesInfo linesAndAxes)
        {
            // Needs increasing X. Finds the index window covering the visible X range widened by
            // the reserve, plus one point beyond each edge, and clips it; returns null when the
            // data lies wholly outside.
            LineMode lineMode = linesAndAxes.Line.LineMode;
            int fullDataCount = dataInfo.Data.Count;

            // The reserve is in pixels and becomes value units per axis: 6.5 px at 0.5 per pixel
            // widens each side by 3.25.
            double reserve = GetReserve(linesAndAxes);
            double verticalReserve = reserve * linesAndAxes.XAxisPixelValue;
            double horizontalReserve = reserve * linesAndAxes.YAxisPixelValue;
            var xAxisRange = new Range<double>(
                linesAndAxes.XAxisDisplayedRange.Min - verticalReserve,
                linesAndAxes.XAxisDisplayedRange.Max + verticalReserve);
            var yAxisRange = new Range<double>(
                linesAndAxes.YAxisDisplayedRange.Min - horizontalReserve,
                linesAndAxes.YAxisDisplayedRange.Max + horizontalReserve);
            var ranges = new Tuple<Range<double>, Range<double>>(xAxisRange, yAxisRange);

            double firstDataXValue = dataInfo.GetXAtIndex(0);
            double lastDataXValue = dataInfo.GetXAtIndex(fullDataCount - 1);
            // No overlap between the widened range and the data's X span.
            if ((xAxisRange.Min > lastDataXValue) || (xAxisRange.Max < firstDataXValue))
            {
                return null;
            }

            // Find the position of the first and last points (including
            // partial points):
            double firstIndex = (xAxisRange.Min - firstDataXValue) / dataInfo.Step;
            // First guess assumes even spacing: index = (x − first X) / Step, truncated and
            // clamped into the data.
            int firstIntIndex = firstIndex > 0 ? (int)firstIndex : 0;
            if (firstIntIndex >= dataInfo.Data.Count)
            {
                firstIntIndex = dataInfo.Data.Count - 1;
            }
            // Same guess for the end, clamped to the last index.
            double lastIndex = (xAxisRange.Max - firstDataXValue) / dataInfo.Step;
            int lastIntIndex = lastIndex < (fullDataCount - 1) ?
                (int)lastIndex :
                (fullDataCount - 1);
            if (lastIntIndex < 0)
            {
                lastIntIndex = 0;
            }

            // Correct first index because data from 0.0 to 0.1 from the previous subsample might be displayed partialy.
            while ((dataInfo.GetXAtIndex(firstIntIndex) < xAxisRange.Min) && (firstIntIndex < fullDataCount - 1))
            {
                firstIntIndex++;
            }

            // After moving forward to the first point inside, step back while points are still
            // inside, ending one point before the range or at 0. X 0,1,2,… with Step 1 and range
            // 2.5..5.5: guess 2, forward to 3, back to 2.
            while ((dataInfo.GetXAtIndex(firstIntIndex) >= xAxisRange.Min) && (firstIntIndex > 0))
            {
                firstIntIndex--;
            }
            if (firstIntIndex < 0)
            {
                firstIntIndex = 0;
            }

            // Correct last index because data from 0.9 to 1.0 from the previous subsample might be displayed partialy.
            while ((dataInfo.GetXAtIndex(lastIntIndex) > xAxisRange.Max) && (lastIntIndex > 0))
            {
                lastIntIndex--;
            }

            // find last valid data point index
            while ((dataInfo.GetXAtIndex(lastIntIndex) <= xAxisRange.Max) &&
                (lastIntIndex < fullDataCount - 1))
            {
                lastIntIndex++;
            }
            if (lastIntIndex >= fullDataCount)
            {
                lastIntIndex = fullDataCount - 1;
            }

            var dataPoints = GetDataRange(dataInfo, firstIntIndex, lastIntIndex);
            // Segments are clipped to the widened rectangle.
            var restrictedPoints = RestrictCoordinates(dataPoints, ranges);

            if (lineMode == LineMode.Points)
            {
                // Points mode also drops points whose Y lies outside the widened Y range.
                restrictedPoints = restrictedPoints.Where(p => yAxisRange.Contains(p.Y));
            }

            return restrictedPoints;
        }

        private static IEnumerable<IDataPoint> GetFixedSampleRateLinePoints(
            ISubsampledDataInfo dataInfo,
            LinesAndAxesInfo linesAndAxes)
        {
            // For evenly sampled data: finds the index span of the visible range and how many
            // samples fall on one pixel, then either builds min/max buckets or takes raw points,
            // clipped to the widened rectangle.
            var info = linesAndAxes.Line.SeriesInfo;

            var dataPoints = dataInfo.Data;
            var fullDataCount = dataPoints.Count;

            double reserve = GetReserve(linesAndAxes);
            double verticalReserve = reserve * linesAndAxes.XAxisPixelValue;
            var xAxisRange = new Range<double>(
                linesAndAxes.XAxisDisplayedRange.Min - verticalReserve,
                linesAndAxes.XAxisDisplayedRange.Max + verticalReserve);
            double horizontalReserve = reserve * linesAndAxes.YAxisPixelValue;
            var yAxisRange = new Range<double>(
                linesAndAxes.YAxisDisplayedRange.Min - horizontalReserve,
                linesAndAxes.YAxisDisplayedRange.Max + horizontalReserve);
            var ranges = new Tuple<Range<double>, Range<double>>(xAxisRange, yAxisRange);

            double firstDataXValue = dataInfo.GetXAtIndex(0);
            double lastDataXValue = dataInfo.GetXAtIndex(fullDataCount - 1);

            // No overlap between the widened range and the data's X span.
            if ((xAxisRange.Min > lastDataXValue) || (xAxisRange.Max < firstDataXValue))
            {
                return null;
            }

            // The overlap runs from the widened range start to the last data X or the range end,
            // whichever is smaller; overlap is its width in pixels.
            var overlap1 = xAxisRange.Min;
            var overlap2 = lastDataXValue < xAxisRange.Max ? lastDataXValue : xAxisRange.Max;
            var overlap = (overlap2 - overlap1) / linesAndAxes.XAxisPixelValue;

            // Find the position of the first and last points (including partial points).
            double firstIndex = (xAxisRange.Min - firstDataXValue) / dataInfo.Step;
            // Fractional indices of both ends, assuming index = (x − first X) / Step.
            double lastIndex = (overlap2 - firstDataXValue) / dataInfo.Step;

            // indexDelta is samples per pixel: indices 100..500 over 100 px give 4.
            double indexDelta = (lastIndex - firstIndex) / overlap;

            // NaN arises from 0/0, such as a zero-width overlap with equal indices; nothing is
            // drawn then.
            if(double.IsNaN(indexDelta))
            {
                return null;
            }

            // Ensure that the first and last indexes are not less than 0.
            if (firstIndex < 0) firstIndex = 0;
            if (lastIndex < 0) lastIndex = 0;

            // Correct the first index values because data from the previous, less dense, subsamples
            // could bring NaN points into the view.
            int i = (int)Math.Floor(firstIndex - 1.5 * indexDelta);
            // Index of the last sample.
            int deckCount = dataPoints.Count - 1;
            // Starts 1.5 buckets before the first visible index; a start past the last sample
            // leaves nothing to draw.
            if (i > deckCount)
            {
                return null;
            }
            // Walks back over NaN Y values, since y == y is false only for NaN, so the line starts
            // at a real value.
            while (i > 0)
            {
                double yValue = dataInfo.GetYAtIndex(i);
                if (yValue == yValue)
                {
                    break;
                }
                i--;
            }
            // Ensure that i is aligned to indexDelta and starting with 0.
            i = (int)Math.Floor(firstIndex - Math.Ceiling((firstIndex - i) / indexDelta) * indexDelta);

            // The start is realigned to a whole number of buckets before firstIndex: firstIndex
            // 100 and indexDelta 4 give 94 first, then 100 − ceil(6 / 4)·4 = 92. Negative results
            // are clamped to 0.
            if (i < 0)
            {
                i = 0;
            }

            // Correct the last index values because data from the previous, less dense, subsamples
            // could bring NaN points into the view.
            int lastPos = (int)Math.Ceiling(lastIndex + 1.5 * indexDelta);
            // The end is found the same way: 1.5 buckets past lastIndex, forward over NaN values,
            // then aligned. lastIndex 200 gives 206 and then 200 + ceil(6 / 4)·4 = 208, capped at
            // the last sample.
            while (lastPos < deckCount)
            {
                double yValue = dataInfo.GetYAtIndex(lastPos);
                if (yValue == yValue)
                {
                    break;
                }
                lastPos++;
            }
            lastPos = (int)Math.Ceiling(lastIndex + Math.Ceiling((lastPos - lastIndex) / indexDelta) * indexDelta);
            if (lastPos > deckCount) lastPos = deckCount;

            // Number of samples from i to lastPos inclusive.
            int q = lastPos - i + 1;
            var minMax = info.MinMaxY;
            int subsampledDataPointIndex; // Not used
            IDataInfo subsampledDataInfo; // not used
            // The subsampler gets the bucket width, the start index, the count and the fractional
            // offset of firstIndex past i; minMax is passed by reference.
            IList dataPointsList = Subsampling.Subsample(
                indexDelta,
                dataInfo,
                i,
                q,
                firstIndex - i,
                ref minMax,
                out double indexStep,
                out subsampledDataPointIndex,
                out subsampledDataInfo,
                false);

            // Min/max points are used when the subsampler returned buckets and either a bucket
            // spans more than one sample (indexDelta above 1.000001) or the chosen level is
            // already a subsample.
            if (dataPointsList != null && dataPointsList.Count > 0 &&
                (indexDelta > 1.000001 || info.SubsampleLibrary.First() != dataInfo))
            {
                var subsample = dataPointsList.Cast<MinMaxDataPoint>();
                var subsampledDataPoints = GetSubsampledPoints(subsample);
                return RestrictCoordinates(subsampledDataPoints, ranges); //subsample it
            }

            // Otherwise raw points from i to lastPos, with invalid ones dropped, are clipped.
            if (q <= dataPoints.Count)
            {
                return RestrictCoordinates(GetDataRange(dataInfo, i, lastPos).Where(p => p.IsValid), ranges);
            }

            // When the count exceeds the data, every valid point of the level is returned without
            // clipping.
            return dataPoints.Cast<object>().Select(p => (IDataPoint)dataInfo.GetDataPoint(p)).Where(d => d.IsValid);
        }

        private static IEnumerable<IDataPoint> GetSubsampledPoints(IEnumerable<MinMaxDataPoint> subsampledMinMaxDisplayData)
        {
            // Turns min/max buckets into a polyline. Per bucket, at one X, it emits the first
            // value (or first good value), the minimum, the maximum and the last value (or last
            // good value), skipping any value equal to the one just emitted. Y 5, min 2, max 9
            // gives (x,5), (x,2), (x,9), (x,5).
            double previousY;
            // When no point has a Y that is not NaN, nothing is emitted. The
            // first good value seeds previousY, so the first emitted point is compared against a
            // real value.
            if (!subsampledMinMaxDisplayData.Any(p => !double.IsNaN(p.Y)))
            {
                yield break;
            }
            // The input is enumerated up to three times (Any, First and the loop), so it has to
            // yield the same items each time.
            var firstGoodPoint = subsampledMinMaxDisplayData.First(p => !double.IsNaN(p.Y));
            if (firstGoodPoint.MissingDataInfo != null && firstGoodPoint.MissingDataInfo.IsLeadingDataMissing)
            {
                previousY = firstGoodPoint.MissingDataInfo.FirstGoodValue;
            }
            else
            {
                previousY = firstGoodPoint.MinY;
            }

            foreach (var point in subsampledMinMaxDisplayData)
            {
                // Invalid buckets are skipped.
                if (!point.IsValid)
                {
                    continue;
                }

                double x = point.X;
                double y = point.Y;
                double minValue = point.MinY;
                double maxValue = point.MaxY;
                // A bucket starting after missing data begins at its first good value instead of
                // Y.
                if (point.MissingDataInfo != null && point.MissingDataInfo.IsFirstGoodValueValid)
                {
                    double firstGoodValue = point.MissingDataInfo.FirstGoodValue;
                    yield return new DataPoint(x, firstGoodValue);
                    previousY = firstGoodValue;
                }
                else
                {
                    yield return new DataPoint(x, y);
                    previousY = y;
                }

                // The vertical stroke down to the minimum and up to the maximum, each emitted only
                // if it differs from the last value.
                if (minValue != previousY)
                {
                    yield return new DataPoint(x, minValue);
                    previousY = minValue;
                }

                if (maxValue != previousY)
                {
                    yield return new DataPoint(x, maxValue);
                    previousY = maxValue;
                }

                // The bucket ends at Y, or at the last good value when the bucket carries one.
                if (point.MissingDataInfo == null || !point.MissingDataInfo.IsLastGoodValueValid)
                {
                    if (y != previousY)
                    {
                        yield return new DataPoint(x, y);
                        previousY = y;
                    }
                }
                else
                {
                    y = point.MissingDataInfo.LastGoodValue;
                    if (y != previousY)
                    {
                        yield return new DataPoint(x, y);
                        previousY = y;
                    }
                }
            }
        }

        private static IEnumerable<IDataPoint> RestrictCoordinates(IEnumerable<IDataPoint> dataPoints, Tuple<Range<double>, Range<double>> ranges)
        {
            // Clips a polyline with ascending X to the rectangle formed by the X range (Item1) and
            // Y range (Item2). Visible points pass, segments crossing edges add crossing points,
            // invisible points at or right of the left edge are clamped onto the rectangle, and
            // enumeration stops at the first invisible point past the right edge without a
            // crossing.
            IDataPoint previousPoint = null;
            bool previousPointVisible = false;

            foreach (var point in dataPoints)
            {
                bool pointVisible = ranges.Item1.Contains(point.X) && ranges.Item2.Contains(point.Y);
                // Fast path for the first point and for segments between two visible points.
                if (pointVisible && previousPointVisible || previousPoint == null)
                {
                    if (pointVisible)
                    {
                        yield return point;
                    }
                    else if (point.X >= ranges.Item1.Min)
                    {
                        // An invisible point at or right of the left edge is clamped onto the
                        // rectangle; points left of it produce nothing.
                        yield return new DataPoint(ranges.Item1.Cap(point.X), ranges.Item2.Cap(point.Y));
                    }

                    previousPoint = point;
                    previousPointVisible = pointVisible;
                    continue;
                }

                // Room for up to four edge crossings plus the end point.
                IList<IDataPoint> intersections = new List<IDataPoint>(3);
                var xAxisLine = new Range<double>(previousPoint.X, point.X);
                var yAxisLine = new Range<double>(previousPoint.Y, point.Y);

                // bottom crossing:
                if (yAxisLine.Contains(ranges.Item2.Min))
                {
                    // X where the segment meets the lower Y edge, kept only when it lies inside
                    // the X range.
                    var intermediate = (ranges.Item2.Min - previousPoint.Y) * (point.X - previousPoint.X) / (point.Y - previousPoint.Y);
                    double x = previousPoint.X + intermediate;
                    if (ranges.Item1.Contains(x))
                    {
                        intersections.Add(new DataPoint(x, ranges.Item2.Min));
                    }
                }

                // top crossing:
                if (yAxisLine.Contains(ranges.Item2.Max))
                {
                    // Prev (0,0), point (10,20) and a top edge of 10 give x = 0 + (10 − 0)·10 / 20
                    // = 5, so (5,10) is added.
                    var intermediate = (ranges.Item2.Max - previousPoint.Y) * (point.X - previousPoint.X) / (point.Y - previousPoint.Y);
                    double x = previousPoint.X + intermediate;
                    if (ranges.Item1.Contains(x))
                    {
                        intersections.Add(new DataPoint(x, ranges.Item2.Max));
                    }
                }

                // left crossing:
                if (xAxisLine.Contains(ranges.Item1.Min))
                {
                    // Y where the segment meets the left edge, kept only when it lies inside the Y
                    // range.
                    var intermediate = (ranges.Item1.Min - previousPoint.X) * (point.Y - previousPoint.Y) / (point.X - previousPoint.X);
                    double y = previousPoint.Y + intermediate;
                    if (ranges.Item2.Contains(y))
                    {
                        intersections.Add(new DataPoint(ranges.Item1.Min, y));
                    }
                }

                // right crossing:
                if (xAxisLine.Contains(ranges.Item1.Max))
                {
                    // Same for the right edge.
                    var intermediate = (ranges.Item1.Max - previousPoint.X) * (point.Y - previousPoint.Y) / (point.X - previousPoint.X);
                    double y = previousPoint.Y + intermediate;
                    if (ranges.Item2.Contains(y))
                    {
                        intersections.Add(new DataPoint(ranges.Item1.Max, y));
                    }
                }

                if (intersections.Any())
                {
                    if (pointVisible)
                    {
                        intersections.Add(point);
                    }

                    // Crossings are ordered along the segment's Y direction and then stably by X,
                    // so points with equal X keep their Y order.
                    var orderedPoints = point.Y > previousPoint.Y ? intersections.OrderBy(p => p.Y) : point.Y < previousPoint.Y ? intersections.OrderBy(p => -p.Y) : intersections;
                    foreach (var p in orderedPoints.OrderBy(p => p.X))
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
                        // With ascending X, the first invisible point past the right edge without
                        // a crossing ends the clip.
                        if (point.X > ranges.Item1.Max)
                        {
                            break;
                        }
                        else if (point.X >= ranges.Item1.Min)
                        {
                            // Invisible points between the edges are clamped onto the rectangle.
                            yield return new DataPoint(ranges.Item1.Cap(point.X), ranges.Item2.Cap(point.Y));
                        }
                    }
                }

                previousPoint = point;
                previousPointVisible = pointVisible;
            }
        }

        private static double GetReserve(LinesAndAxesInfo linesAndAxes)
        {
            var line = linesAndAxes.Line;

            // Margin in pixels so shapes just outside the view still draw. Points: the radius,
            // times 1.5 for the active series. Lines: 1.75 times the thickness, plus half the
            // extra selected thickness for the active series. Thickness 2, selected 4 and active
            // give 3.5 + 1.
            var reserve = line.LineMode == LineMode.Points
                              ? line.PointRadius
                              * (line.SeriesInfo == linesAndAxes.ActiveDataSeriesInfo ? 1.5 : 1.0)
                              : 1.75 * line.LineThickness
                              + (line.SeriesInfo == linesAndAxes.ActiveDataSeriesInfo
                                   ? 0.5 * (line.SelectedLineThickness - line.LineThickness) : 0.0);
            // A fixed 2 px is added, so the example above gives 6.5.
            reserve += 2.0;
            return reserve;
        }

        private static IEnumerable<IDataPoint> GetDataRange(ISubsampledDataInfo dataInfo, int firstIndex, int lastIndex)
        {
            // Lazily yields the points from firstIndex to lastIndex inclusive.
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                yield return dataInfo.GetDataPointAtIndex(i);
            }

        }

        private void OnLineLayerRendered(object sender, EventArgs e)
        {
            // After the line layer renders, the grid renders and the busy indicator is cleared.
            gridLayer.Render();
            ClearBusyFlag();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The pixel mapping depends on the size, so every resize redraws the lines.
            this.UpdateLines();
        }

        #endregion //Event Handling
        #region Utility

        private void Graph_Drop(object sender, DragEventArgs e)
        {
        }

        private Range<double> SelectedRangeToPixels(Range<double> selection)
        {
            // Empty selections stay empty.
            if (selection.IsEmpty)
            {
                return selection;
            }

            // Without an active X axis there is no mapping, so the result is empty.
            if (this.ActiveAxisX == null)
            {
                return Range<double>.Empty;
            }

            Point p1 = this.ActiveAxisX.ValueToPhysicalPoint(selection.Min);
            Point p2 = this.ActiveAxisX.ValueToPhysicalPoint(selection.Max);

            // The right edge gets +1 so the last pixel column is included: values at pixels 40 and
            // 80 give 40..81.
            return new Range<double>(p1.X, p2.X + 1);
        }

        private Range<double> SelectedRangePixelsToValue(Range<double> selectedPixels)
        {
            // Empty pixel ranges stay empty; non-empty ones need an active X axis.
            if (selectedPixels.IsEmpty)
            {
                return selectedPixels;
            }

            double position1 = this.ActiveAxisX.PhysicalPointToValue(new Point(selectedPixels.Min, 0));
            // Removes the +1 added by SelectedRangeToPixels: 40..81 maps back to the values at 40
            // and 80.
            double position2 = this.ActiveAxisX.PhysicalPointToValue(new Point(selectedPixels.Max - 1, 0));

            return new Range<double>(position1, position2);
        }

        private void SetBusyFlagWithDelay()
        {
            // Restarts the delay from zero.
            this.busyDelayTimer.Stop();
            this.busyDelayTimer.Start();
        }

        private void ClearBusyFlag()
        {
            // A pending delay is cancelled so the indicator does not appear after the render
            // finished.
            this.busyDelayTimer.Stop();
            // The flag is cleared through the dispatcher at Input priority.
            this.Dispatcher.BeginInvoke(new Action(this.ClearBusyFlagCore), DispatcherPriority.Input);
        }

        private void ClearBusyFlagCore()
        {
            this.IsBusy = false;
        }

        private void OnBusyDelayTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread once a redraw has taken 800 ms without a render.
            this.busyDelayTimer.Stop();

            if (this.IsVisible)
            {
                // Only posts the flag change, at DataBind priority, and only while the control is
                // visible.
                this.Dispatcher.BeginInvoke(new Action(this.ShowBusyFlagCore), DispatcherPriority.DataBind);
            }
        }

        private void ShowBusyFlagCore()
        {
            // Visibility is checked again because it may have changed before this runs.
            if (this.IsVisible)
            {
                this.IsBusy = true;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On every visibility change inside a Chart, the chart's PART_BottomAxis becomes the
            // active X axis.
            var parent = this.FindVisualParent<Chart>();
            if (parent != null)
            {               
                ActiveAxisX = (Axis)parent.Template.FindName("PART_BottomAxis", parent);

                // The axis is added to the list if missing; unlike AddAxis this does not hook its
                // range or IsActive events.
                if (!axes.Contains(ActiveAxisX))
                {
                    axes.Add(ActiveAxisX);
                }
            }

            // A hidden or re-shown graph drops any pending busy indicator.
            this.busyDelayTimer.Stop();
        }

        #endregion //Utility

        #region RubberBandZooming

        internal void StartRubberBandZoom(Point startPosition, ZoomOrientation zoomOrientation)
        {
            // Cancels any gesture in progress and creates a zoom adorner with no extra cursors;
            // ExtendRubberbandZoom attaches it later.
            this.CancelRubberbandZoom();

            //Attach only at the end of zoom, otherwise the appearance of the adorner may disturb mouse capture behavior.
            this.rubberBandAdorner = new RubberBandAdorner(
                this,
                startPosition,
                zoomOrientation,
                this.DefaultCursor,
                null,
                null,
                false);
        }

        internal void StartRubberBandSelect(Point startPosition, ZoomOrientation zoomOrientation)
        {
            // Same as a zoom start but for range selection, with a horizontal resize cursor and
            // the default cursor passed to the adorner.
            this.CancelRubberbandZoom();

            //Attach only at the end of zoom, otherwise the appearance of the adorner may disturb mouse capture behavior.
            this.rubberBandAdorner = new RubberBandAdorner(
                this,
                startPosition,
                zoomOrientation,
                this.DefaultCursor,
                Cursors.SizeWE,
                this.DefaultCursor,
                false);
        }

        internal void ExtendRubberbandZoom(Point position, Point startPosition)
        {
            // Ignored when no gesture was started.
            if (this.rubberBandAdorner == null)
            {
                return;
            }

            //On first move, attach an adorner:
            if (!this.rubberBandLayer.ContainsAdorner<RubberBandAdorner>(this))
            {
                // The adorner is attached on the first move that exceeds the hover size along an
                // allowed direction: horizontal distance unless vertical-only, vertical distance
                // unless horizontal-only.
                if (((this.rubberBandAdorner.Orientation != ZoomOrientation.Vertical)
                        && (Math.Abs(position.X - startPosition.X) > SystemParameters.MouseHoverWidth))
                    || ((this.rubberBandAdorner.Orientation != ZoomOrientation.Horizontal)
                        && (Math.Abs(position.Y - startPosition.Y) > SystemParameters.MouseHoverHeight)))
                {
                    this.rubberBandLayer.Add(this.rubberBandAdorner);
                }
            }

            // Updates the band for every move, attached or not.
            this.rubberBandAdorner.Animate(position, startPosition);
        }

        internal void FinishRubberbandZoom(Point position, Point startPosition, ZoomOrientation zoomOrientation)
        {
            if (this.rubberBandAdorner == null)
            {
                return;
            }

            // Does nothing when the adorner was never attached; rubberBandAdorner then stays set
            // until the next start or cancel.
            if (!this.rubberBandLayer.ContainsAdorner<RubberBandAdorner>(this))
            {
                return;
            }

            this.rubberBandAdorner.FinishAnimation();
            this.rubberBandLayer.Remove(this.rubberBandAdorner);
            this.rubberBandAdorner = null;
        }

        internal void CancelRubberbandZoom()
        {
            if (this.rubberBandAdorner == null)
            {
                return;
            }

            // Stops the animation and detaches the adorner, then forgets it.
            this.rubberBandAdorner.FinishAnimation();
            this.rubberBandLayer.Remove(this.rubberBandAdorner);
            this.rubberBandAdorner = null;
        }

        internal void ClearAutoScaleY()
        {
            // Clears auto-scaling on every series; null entries and missing series are skipped.
            DataSeriesInfos?.ForEach(c => c?.DataSeries?.ClearAutoScale());
        }


        /// <summary>
        /// Zooms based on the rubberband zoom.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="zoomStartPosition"></param>
        /// <param name="zoomOrientation"></param>
        /// <returns>Null if not zooming, ZoomDirection if zooming</returns>
        internal ZoomDirection? RubberbandZoom(Point position, Point zoomStartPosition, ZoomOrientation zoomOrientation)
        {
            // Drag extent in pixels along each axis.
            double width = Math.Abs(position.X - zoomStartPosition.X);
            double height = Math.Abs(position.Y - zoomStartPosition.Y);

            double fullWidth = this.ActualWidth - 1;
            double fullHeight = this.ActualHeight - 1;
            // Zoom factors are full size over drag size: ActualWidth 401 gives 400, and a 100 px
            // drag gives a factor of 4.
            double horizontalZoomValue = fullWidth / width;
            double verticalZoomValue = fullHeight / height;
            double x = Math.Min(position.X, zoomStartPosition.X);
            double y = Math.Min(position.Y, zoomStartPosition.Y);
            // The centre c = x·f / (f − 1) is the point that stays fixed when scaling by f sends
            // the band's left or top edge x to 0: x 60 and f 4 give 80, and 80 + (60 − 80)·4 = 0,
            // while the right edge 160 goes to 400.
            double normalizedWidthValue = x * (1 + 1 / (horizontalZoomValue - 1));
            double normalizedHeightValue = y * (1 + 1 / (verticalZoomValue - 1));
            var normalizedPosition = new Point(normalizedWidthValue, normalizedHeightValue);
            ZoomDirection? direction = null;

            switch (zoomOrientation)
            {
                case ZoomOrientation.Horizontal:
                    // Horizontal: dragging right beyond the minimum drag distance zooms in;
                    // dragging left needs three times that distance and zooms out.
                    if (width > SystemParameters.MinimumHorizontalDragDistance)
                    {
                        if (position.X > zoomStartPosition.X)
                        {
                            //Is zooming in
                            ActiveAxisX.Zoom(horizontalZoomValue, normalizedPosition);
                            direction = ZoomDirection.ZoomIn;

                        }
                        else if (width > SystemParameters.MinimumHorizontalDragDistance * 3) //require more rubberband
                        {
                            //Is zooming out by simulating zoom out by the smallest amount possible (1).
                            ActiveAxisX.Zoom(double.Epsilon, 0, false);
                            direction = ZoomDirection.ZoomOut;
                        }
                    }

                    break;
                case ZoomOrientation.Vertical:
                    // Vertical: dragging up beyond the minimum distance zooms in, dragging down
                    // zooms out.
                    if (height > SystemParameters.MinimumVerticalDragDistance)
                    {
                        if (position.Y < zoomStartPosition.Y)
                        {
                            //Is zooming in
                            ActiveAxisY.Zoom(verticalZoomValue, normalizedPosition);
                            direction = ZoomDirection.ZoomIn;
                        }
                        else
                        {
                            //Is zooming out:
                            ActiveAxisY.Zoom(double.Epsilon, zoomStartPosition);
                            direction = ZoomDirection.ZoomOut;
                        }
                    }

                    break;
                default:
                    // Both axes: zooming in needs a rightward drag with enough vertical movement;
                    // any other drag past either threshold zooms out.
                    if ((width > SystemParameters.MinimumHorizontalDragDistance)
                        || (height > SystemParameters.MinimumVerticalDragDistance))
                    {
                        if ((position.X > zoomStartPosition.X)
                                && (height > SystemParameters.MinimumVerticalDragDistance))
                        {
                            //Is zooming in
                            ActiveAxisX.Zoom(horizontalZoomValue, normalizedPosition);
                            ActiveAxisY.Zoom(verticalZoomValue, normalizedPosition);
                            direction = ZoomDirection.ZoomIn;

                        }
                        else
                        {
                            //Is zooming out:
                            ActiveAxisX.Zoom(double.Epsilon, zoomStartPosition);

                            bool isSuccessful = false;
                            // If the Y axis's DataContext is a series collection whose first
                            // series has a set DisplayedRangeY, that range is copied to every
                            // series instead of zooming Y out.
                            if (ActiveAxisY.DataContext is DataSeriesCollection data)
                            {
                                if (data.Count > 0)
                                {
                                    if (data[0].DisplayedRangeY != default(Range<double>))
                                    {
                                        isSuccessful = true;
                                        foreach (IDataSeries series in data)
                                        {
                                            series.DisplayedRangeY = data[0].DisplayedRangeY;
                                        }
                                    }
                                }
                            }

                            // Without such a collection the Y axis zooms out like the X axis.
                            if (!isSuccessful)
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

        #region Range selection
        
        internal bool NearSelectionBorder(Point mousePos, out double borderValue)
        {
            // An empty selection has no border: NaN and false.
            if (this.SelectedRange.IsEmpty)
            {
                borderValue = double.NaN;
                return false;
            }

            double positionValue = this.ActiveAxisX.PhysicalPointToValue(mousePos);
            double centerValue = this.SelectedRange.Center;
            // Only the border on the mouse's side of the centre is tested: selection 10..30 and a
            // mouse value of 12 test 10.
            if (positionValue < centerValue)
            {
                if (NearValue(mousePos.X, SelectedRange.Min))
                {
                    borderValue = SelectedRange.Min;
                    return true;
                }
            }
            else if (NearValue(mousePos.X, SelectedRange.Max))
            {
                borderValue = SelectedRange.Max;
                return true;
            }

            borderValue = double.NaN;
            return false;
        }

        #endregion //Range selection
        
        #region Cursor

        //Cursor
        internal bool NearCursor(Point physicalPosition)
        {
            // Hit test within MouseHoverWidth pixels either side of the cursor line.
            var delta = SystemParameters.MouseHoverWidth;
            double tempPositionHorizontal = physicalPosition.X;
            return tempPositionHorizontal >= CursorLocalPosition - delta && tempPositionHorizontal <= CursorLocalPosition + delta;
        }

        //Threshold

        internal bool NearVerticalThresholdLine(Point physicalPosition, ThresholdLine verticalThresholdLine)
        {
            double delta = SystemParameters.MouseHoverWidth;
            double tempPositionHorizontal = physicalPosition.X;
            // Same tolerance around the threshold's pixel position on the active X axis; needs the
            // grid layer's axis info.
            AxisInfo axisInfo = this.GetAxisInfo(this.ActiveAxisX);
            double verticalLinePosition = axisInfo.ValueToLocalPosition(verticalThresholdLine.Value);
            return tempPositionHorizontal >= verticalLinePosition - delta && tempPositionHorizontal <= verticalLinePosition + delta;
        }

        #endregion //Cursor
        #region General

        private bool NearValue(double physicalPositionX, double value)
        {
            // False without an active X axis.
            if (this.ActiveAxisX == null)
            {
                return false;
            }

            double position = this.ActiveAxisX.ValueToPhysicalPoint(value).X;
            double delta = SystemParameters.MouseHoverWidth;
            return physicalPositionX >= position - delta && physicalPositionX <= position + delta;
        }

        internal ScrollDirection? NeededScrollDirection()
        {
            // Missing or locked X axes never scroll.
            if (this.ActiveAxisX == null || this.ActiveAxisX.Locked)
            {
                return null;
            }
            // Past the last pixel column with data beyond the displayed maximum: scroll right.
            // Right is checked before left.
            if (CursorLocalPosition > this.ActualWidth - 1)
            {
                if (this.ActiveAxisX.DisplayedRange.Max < this.ActiveAxisX.AbsoluteRange.Max)
                {
                    return ScrollDirection.Right;
                }
            }
            // Before pixel 0 with data before the displayed minimum: scroll left.
            if (CursorLocalPosition < 0)
            {
                if (this.ActiveAxisX.DisplayedRange.Min > this.ActiveAxisX.AbsoluteRange.Min)
                {
                    return ScrollDirection.Left;
                }
            }
            return null;
        }

        #endregion

        #region Legend

        private void SetLegendPosition(CornerAlignment alignment, Thickness margin)
        {
            // Nothing to do before the template provides the legend.
            if (this.legend == null)
            {
                return;
            }

            // Canvas gives Top precedence over Bottom and Left over Right, so the unused side is
            // set to NaN; otherwise a bottom or right alignment would be overridden by a stale Top
            // or Left.
            if (alignment == CornerAlignment.TopLeft || alignment == CornerAlignment.TopRight)
            {
                this.legend.SetValue(Canvas.TopProperty, margin.Top);
                this.legend.SetValue(Canvas.BottomProperty, double.NaN);
            }
            else
            {
                this.legend.SetValue(Canvas.BottomProperty, margin.Bottom);
                this.legend.SetValue(Canvas.TopProperty, double.NaN);
            }

            if (alignment == CornerAlignment.TopLeft || alignment == CornerAlignment.BottomLeft)
            {
                this.legend.SetValue(Canvas.LeftProperty, margin.Left);
                this.legend.SetValue(Canvas.RightProperty, double.NaN);
            }
            else
            {
                this.legend.SetValue(Canvas.RightProperty, margin.Right);
                this.legend.SetValue(Canvas.LeftProperty, double.NaN);
            }
        }
        private bool IsEmpty(Thickness size)
        {
            // True only when all four sides are zero.
            return size.Bottom == 0 && size.Top == 0 && size.Left == 0 && size.Right == 0;
        }
        #endregion
        #endregion //Methods

        #region Destructors
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // We expect that most grahps will be bound to their collection in a deck, which is bound to a collection in a chart,
            // and the chart goes away at about the same time the graph is unloaded.
            // The exception are graphs which are displayed in tooltips, and they are reused.
            if (!(this.DataContext is IEnumerable))
            {
                // Disposal is posted, so it runs after the unload event has finished.
                this.Dispatcher.BeginInvoke(new Action(this.Dispose));
            }
        }

        public void Dispose()
        {
            // All cleanup happens in Dispose(bool).
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // Detaches the timer and events, disposes the line layer, removes the axes no series
            // references, clears the active axes and disposes the IsActive notifiers.
            if (disposing)
            {
                busyDelayTimer.Stop();
                busyDelayTimer.Elapsed -= OnBusyDelayTimerElapsed;
                busyDelayTimer.Dispose();

                this.Unloaded -= OnUnloaded;
                this.SizeChanged -= OnSizeChanged;
                this.IsVisibleChanged -= OnIsVisibleChanged;

                // Per-item CollectionChanged handlers are removed from a copy of the collection.
                if (this.DataSeriesInfos != null)
                {
                    this.DataSeriesInfos.CollectionChanged -= this.OnDataSeriesInfosCollectionChanged;

                    foreach (DataSeriesInfo dataSeriesInfo in this.DataSeriesInfos.ToArray())
                    {
                        dataSeriesInfo.CollectionChanged -= this.OnDataSeriesInfoCollectionChanged;
                    }
                }

                // Clearing the active series drops the reference held by the dependency property.
                this.ActiveDataSeriesInfo = null;

                if (this.lineLayer != null)
                {
                    this.lineLayer.Dispose();
                    this.lineLayer = null;
                }

                // Axes still listed by a series stay in the list; the active-axis fields are
                // cleared either way.
                this.RemoveAxes(this.Axes);
                activeAxisX = null;
                activeAxisY = null;

                foreach (var notifier in axisIsActiveNotifiers.ToArray())
                {
                    notifier.PropertyValueChanged -= OnAxisIsActiveChanged;
                    notifier.Dispose();
                }
                axisIsActiveNotifiers.Clear();
            }

            // Set whether or not disposing is true; the posted cursor conversions check it and do
            // nothing afterwards.
            isDisposed = true;
        }
        #endregion

        #region Static Constructor

        static Graph()
        {
            // Each cursor is created once from a resource stream embedded in this assembly and
            // shared by all Graph instances.
            defaultCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("Melmevo.Charts.Resources.Cursors.CursorDefault.cur"));
            grabCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("Melmevo.Charts.Resources.Cursors.CursorGrab.cur"));
            zoomInCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("Melmevo.Charts.Resources.Cursors.CursorZoomIn.cur"));
            zoomOutCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("Melmevo.Charts.Resources.Cursors.CursorZoomOut.cur"));
            dragCursorCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("Melmevo.Charts.Resources.Cursors.CursorDragNormal.cur"));
        }
        #endregion
    }
}
