/*
 * Hosts one plot of a chart: a WPF control whose template supplies a Graph and axes, and which
 * mirrors a bound collection of data series into the Graph's collection of per-series infos.
 * Changes to the bound collection, arriving either as a new collection instance or as
 * CollectionChanged events, are routed into AddDataSeries and RemoveDataSeries. AddDataSeries
 * builds the infos on a worker task and inserts them back on the dispatcher in legend order, using
 * the pendingSeries set so that a removal made while infos are still being built wins. Threshold
 * lines of all series are flattened into one list and rebuilt whenever any source list changes.
 * Unloading without an enumerable DataContext empties the shared info collection and detaches this
 * control from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Melmevo.DataTypes;
using Melmevo.WPF.Utilities;
using Geometry = System.Windows.Media.Geometry;
using Line = System.Windows.Shapes.Line;
using Melmevo.Core.Win;

namespace Melmevo.Charts
{
    using Melmevo.DataTypes.Win;

    /// <summary>
    /// OnApplyTemplate looks up only PART_Graph, PART_LeftAxis and PART_RightAxis by name; the
    /// remaining declared parts are listed for template authors and are not read in this class.
    /// </summary>
    [TemplatePart(Name = "PART_Graph", Type = typeof(Graph))]
    [TemplatePart(Name = "PART_LeftAxisPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_LeftAxis", Type = typeof(Axis))]
    [TemplatePart(Name = "PART_RightAxisPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_RightAxis", Type = typeof(Axis))]
    [TemplatePart(Name = "PART_SeparatorLine", Type = typeof(Line))]
    public class Deck : Control
    {
        #region Private members

        /// <summary>
        /// Set in OnApplyTemplate and null before that; the add, remove and refresh paths all call
        /// into it, so they rely on the template having been applied first.
        /// </summary>
        private Graph graph;
        private Axis leftAxis;
        private Axis rightAxis;
        /// <summary>
        /// Snapshot of series handed to AddDataSeries before the template exists; OnApplyTemplate
        /// adds them and clears this field. A second call made before the template is applied
        /// replaces the stored array instead of extending it.
        /// </summary>
        private IEnumerable<IDataSeries> seriesToAddOnApplyTemplate;
        // Series whose infos are still being built; RemoveDataSeries takes series out, so their
        // infos are dropped when they arrive.
        private readonly HashSet<IDataSeries> pendingSeries = new HashSet<IDataSeries>();

        /// <summary>
        /// Alpha 40 of 255 (about 16% opaque) over the system dark colour for minor grid lines; the
        /// major pen below uses alpha 64 of 255 (25%). Both are frozen in the static constructor
        /// because one instance is shared as the metadata default by every Deck.
        /// </summary>
        private static readonly Pen defaultMinorGridPen = new Pen(new SolidColorBrush(Color.FromArgb(40, SystemColors.ControlDarkColor.R, SystemColors.ControlDarkColor.G, SystemColors.ControlDarkColor.B)), 1.0);
        private static readonly Pen defaultMajorGridPen = new Pen(new SolidColorBrush(Color.FromArgb(64, SystemColors.ControlDarkDarkColor.R, SystemColors.ControlDarkDarkColor.G, SystemColors.ControlDarkDarkColor.B)), 1.0);

        #endregion

        #region Public properties

        public static readonly DependencyProperty GraphIndexProperty =
            DependencyProperty.Register(nameof(GraphIndex), typeof(int), typeof(Deck), new FrameworkPropertyMetadata(0));
        [Description("Graph index.  The main graph is 0, the graph directly above it is 1, etc.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int GraphIndex
        {
            get => (int)GetValue(GraphIndexProperty);
            set => SetValue(GraphIndexProperty, value);
        }

        public static readonly DependencyProperty IsStackedProperty =
            DependencyProperty.Register(nameof(IsStacked), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));
        [Description("Says whether Graph is stacked or not")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsStacked
        {
            get => (bool)GetValue(IsStackedProperty);
            set => SetValue(IsStackedProperty, value);
        }

        /// <summary>
        /// The callback fires only when a different collection instance is assigned; changes inside
        /// the collection reach this control through the CollectionChanged subscription made in
        /// that callback.
        /// </summary>
        public static readonly DependencyProperty DataSeriesCollectionProperty =
            DependencyProperty.Register(nameof(DataSeriesCollection), typeof(ObservableRangeCollection<IDataSeries>),
                typeof(Deck), new FrameworkPropertyMetadata(null, OnDataSeriesPropertyChanged));
        [Description("Collection of DataSeries to be displayed in the Graph")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<IDataSeries> DataSeriesCollection
        {
            get => (ObservableRangeCollection<IDataSeries>)GetValue(DataSeriesCollectionProperty);
            set => SetValue(DataSeriesCollectionProperty, value);
        }

        /// <summary>
        /// Moves the whole Deck from the old collection to the new one. It first unsubscribes from
        /// the old collection so that its later edits no longer reach this control. It then removes
        /// the old collection's infos, subscribes to the new collection, loads it, and finally
        /// rebuilds the threshold lines from the new contents.
        /// </summary>
        private static void OnDataSeriesPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is Deck deck))
                return;

            // Forces the template to be applied so that graph and DataSeriesInfos exist before
            // RemoveDataSeries, which dereferences both without null checks.
            deck.ApplyTemplate();

            if (e.OldValue != null)
            {
                ObservableRangeCollection<IDataSeries> oldDataSeriesCollection = (ObservableRangeCollection<IDataSeries>)e.OldValue;
                oldDataSeriesCollection.CollectionChanged -= deck.OnDataSeriesCollectionChanged;
                // The old collection is passed whole, so every series it still contains loses its
                // info, its PropertyChanged subscription and any pending entry.
                deck.RemoveDataSeries(oldDataSeriesCollection);
            }

            if (e.NewValue != null)
            {
                ObservableRangeCollection<IDataSeries> newDataSeriesCollection = (ObservableRangeCollection<IDataSeries>)e.NewValue;
                newDataSeriesCollection.CollectionChanged += deck.OnDataSeriesCollectionChanged;
                // If DataSeriesInfos is still null at this point (for example after an unload has
                // cleared it), the series are only queued until the next OnApplyTemplate.
                deck.AddDataSeries(newDataSeriesCollection);

                // Only the DataSeriesCollection subtype can recompute its merged state; a plain
                // ObservableRangeCollection is loaded without this step.
                if (newDataSeriesCollection is DataSeriesCollection dataSeriesCollection)
                    dataSeriesCollection.RefreshHasMerged();
            }

            // Runs after both branches, so assigning null leaves ThresholdLines empty.
            deck.RebuildThresholdLineList();
        }
        

        /// <summary>
        /// Subscribed per series in AddDataSeries and removed in RemoveDataSeries. A Data change on
        /// any one series refreshes the axes and merged Y captions of every non-empty info in the
        /// graph, not only the sender's info.
        /// </summary>
        private void DataSeries_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDataSeries.Data))
            {
	            // Both null-conditionals cover the case before the template is applied and the
	            // case after an unload, when nothing is refreshed.
	            IEnumerable<DataSeriesInfo> dataSeriesInfos = graph?.DataSeriesInfos?.Where(d => !d.IsEmpty);
	            // ToList takes a snapshot, so the refresh calls cannot break the enumeration if
	            // they change the underlying collection.
	            dataSeriesInfos?.ToList().ForEach(c =>
	            {
		            c.RefreshAxes();
		            c.MergeYAxisCaptionIfRequired();
	            });
            }
        }

        /// <summary>
        /// Maps each collection edit onto AddDataSeries and RemoveDataSeries. Move actions fall
        /// through every branch, so a reorder changes nothing except the threshold line rebuild at
        /// the end.
        /// </summary>
        private void OnDataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ApplyTemplate does nothing when the template is already applied; otherwise it
            // creates graph and DataSeriesInfos before the branches use them.
            ApplyTemplate();
            if (e.Action == NotifyCollectionChangedAction.Add)
                AddDataSeries(e.NewItems.Cast<IDataSeries>());
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // A replacement is treated as a removal followed by an addition. The new series'
                // info is built asynchronously, so for a short time neither the old info nor the
                // new one is displayed.
                RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
                AddDataSeries(e.NewItems.Cast<IDataSeries>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // After a removal, the merged state and the main graph of the remaining series
                // must be recomputed. Only a DataSeriesCollection can recompute them.
                RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
                (DataSeriesCollection as DataSeriesCollection)?.RefreshHasMerged();
                (DataSeriesCollection as DataSeriesCollection)?.RefreshMainGraph();
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The snapshot covers only infos that have already been inserted. ToArray is
                // required because RemoveDataSeries removes items from DataSeriesInfos, which a
                // lazy Select would still be enumerating.
                RemoveDataSeries(DataSeriesInfos.Select(s => s.DataSeries).ToArray());
                // Re-adds everything the collection holds after the reset. When the collection is
                // empty, nothing is added.
                AddDataSeries(DataSeriesCollection);
            }

            // Every kind of edit, including Move, ends with a full threshold rebuild, because
            // added or removed series bring or take away their own threshold lists.
            RebuildThresholdLineList();
        }

        /// <summary>
        /// Flattens the ThresholdLines lists of all series into this control's single
        /// ThresholdLines list and keeps watching those lists. The order of steps matters: handlers
        /// are removed before they are re-added, so the rebuild never leaves a source list with two
        /// subscriptions.
        /// </summary>
        private void RebuildThresholdLineList()
        {
            // A null collection is treated as empty, and series whose ThresholdLines is null are
            // skipped. Lists of series removed from the collection since the last rebuild are not
            // visited here.
            foreach (ObservableRangeCollection<ThresholdLine> tls in (DataSeriesCollection ?? Enumerable.Empty<IDataSeries>()).Select(ds => ds.ThresholdLines).Where(tls => tls != null))
            {
                WeakEventManager<ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>.RemoveHandler(tls, nameof(tls.CollectionChanged), OnDataSeriesThresholdLinesCollectionChanged);
            }

            // The list is rebuilt from scratch instead of diffed, so each source change produces a
            // Clear followed by one Add per line.
            ThresholdLines.Clear();

            // Lines keep collection order and then list order. For example, series A with lines a1
            // and a2 followed by series B with line b1 gives a1, a2, b1.
            foreach (ThresholdLine tl in (DataSeriesCollection ?? Enumerable.Empty<IDataSeries>()).Select(ds => ds.ThresholdLines).Where(tls => tls != null).SelectMany(tls => tls))
            {
                ThresholdLines.Add(tl);
            }

            // Uses WeakEventManager, which holds this Deck only weakly, so the source lists do not
            // keep an unloaded Deck alive through this subscription.
            foreach (ObservableRangeCollection<ThresholdLine> tls in (DataSeriesCollection ?? Enumerable.Empty<IDataSeries>()).Select(ds => ds.ThresholdLines).Where(tls => tls != null))
            {
                WeakEventManager<ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>.AddHandler(tls, nameof(tls.CollectionChanged), OnDataSeriesThresholdLinesCollectionChanged);
            }
        }

        /// <summary>
        /// Any change in any series' threshold list triggers a full rebuild of the combined list.
        /// </summary>
        private void OnDataSeriesThresholdLinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RebuildThresholdLineList();
        }


        /// <summary>
        /// Holds the same collection instance as graph.DataSeriesInfos, assigned in OnApplyTemplate
        /// and set to null in OnUnloaded. Null here means "not attached", and AddDataSeries queues
        /// its input while it is null.
        /// </summary>
        public static readonly DependencyPropertyKey DataSeriesInfosPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(DataSeriesInfos), typeof(ObservableRangeCollection<DataSeriesInfo>),
                typeof(Deck), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DataSeriesInfosProperty =
            DataSeriesInfosPropertyKey.DependencyProperty;
        [Description("List of displayed data series")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesInfo> DataSeriesInfos
        {
            get => (ObservableRangeCollection<DataSeriesInfo>)GetValue(DataSeriesInfosProperty);
            protected set => SetValue(DataSeriesInfosPropertyKey, value);
        }

        public static readonly DependencyProperty ActiveDataSeriesInfoProperty =
            DependencyProperty.Register(nameof(ActiveDataSeriesInfo), typeof(DataSeriesInfo), typeof(Deck),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        [Description("Active data series")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get => (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty);
            set => SetValue(ActiveDataSeriesInfoProperty, value);
        }

        public static readonly DependencyProperty MinMaxPenProperty =
            DependencyProperty.Register(nameof(MinMaxPen), typeof(Pen), typeof(Deck), new FrameworkPropertyMetadata(null));
        [Description("MinMaxPen")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            get => (Pen)GetValue(MinMaxPenProperty);
            set => SetValue(MinMaxPenProperty, value);
        }

        /// <summary>
        /// Default of 6.0; it is only stored here and is not read elsewhere in this class.
        /// </summary>
        public static readonly DependencyProperty MinLinePointDistanceProperty =
            DependencyProperty.Register(nameof(MinLinePointDistance),
                typeof(double), typeof(Deck), new FrameworkPropertyMetadata(6.0));
        [Description("Minimum X axis distance between data points which is required to draw individual data points on a line.  If the distance is shorter, just the line will be drawn.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinLinePointDistance
        {
            get => (double)GetValue(MinLinePointDistanceProperty);
            set => SetValue(MinLinePointDistanceProperty, value);
        }

        /// <summary>
        /// Both cursor properties default to double.MinValue and bind two-way by default, so a
        /// binding writes changes back to its source without an explicit Mode.
        /// </summary>
        public static readonly DependencyProperty CursorLocalPositionProperty =
            DependencyProperty.Register(nameof(CursorLocalPosition), typeof(double),
                typeof(Deck), new FrameworkPropertyMetadata(double.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        [Description("Local cursor position in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorLocalPosition
        {
            get => (double)GetValue(CursorLocalPositionProperty);
            set => SetValue(CursorLocalPositionProperty, value);
        }

        public static readonly DependencyProperty CursorValueProperty =
            DependencyProperty.Register(nameof(CursorValue), typeof(double),
                typeof(Deck), new FrameworkPropertyMetadata(double.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        [Description("Value at which the cursor is positioned")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorValue
        {
            get => (double)GetValue(CursorValueProperty);
            set => SetValue(CursorValueProperty, value);
        }

        public static readonly DependencyProperty CursorWidthProperty =
            DependencyProperty.Register(nameof(CursorWidth),
                typeof(double), typeof(Deck), new FrameworkPropertyMetadata(1.0));
        [Description("The width in pixels of the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorWidth
        {
            get => (double)GetValue(CursorWidthProperty);
            set => SetValue(CursorWidthProperty, value);
        }

        public static readonly DependencyProperty IsCursorVisibleProperty =
            DependencyProperty.Register(nameof(IsCursorVisible), typeof(bool),
                typeof(Deck), new FrameworkPropertyMetadata(true));
        [Description("True to display the cursor")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsCursorVisible
        {
            get => (bool)GetValue(IsCursorVisibleProperty);
            set => SetValue(IsCursorVisibleProperty, value);
        }

        public static readonly DependencyProperty IsVerticalGridVisibleProperty =
            DependencyProperty.Register(nameof(IsVerticalGridVisible), typeof(bool),
                typeof(Deck), new FrameworkPropertyMetadata(true));
        [Description("True if vertical grid lines (for X axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVerticalGridVisible
        {
            get => (bool)GetValue(IsVerticalGridVisibleProperty);
            set => SetValue(IsVerticalGridVisibleProperty, value);
        }
        
        /// <summary>
        /// The grid pen defaults point at the frozen static pens, so every Deck shares the same
        /// immutable instances until a pen is set.
        /// </summary>
        public static readonly DependencyProperty MinorVerticalGridPenProperty =
            DependencyProperty.Register(nameof(MinorVerticalGridPen), typeof(Pen),
                typeof(Deck), new FrameworkPropertyMetadata(defaultMinorGridPen));
        [Description("The pen of minor vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorVerticalGridPen
        {
            get => (Pen)GetValue(MinorVerticalGridPenProperty);
            set => SetValue(MinorVerticalGridPenProperty, value);
        }

        public static readonly DependencyProperty MajorVerticalGridPenProperty =
            DependencyProperty.Register(nameof(MajorVerticalGridPen), typeof(Pen),
                typeof(Deck), new FrameworkPropertyMetadata(defaultMajorGridPen));
        [Description("The pen of major vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorVerticalGridPen
        {
            get => (Pen)GetValue(MajorVerticalGridPenProperty);
            set => SetValue(MajorVerticalGridPenProperty, value);
        }

        public static readonly DependencyProperty IsHorizontalGridVisibleProperty =
            DependencyProperty.Register(nameof(IsHorizontalGridVisible), typeof(bool),
                typeof(Deck), new FrameworkPropertyMetadata(true));
        [Description("True if horizontal grid lines (for Y axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsHorizontalGridVisible
        {
            get => (bool)GetValue(IsHorizontalGridVisibleProperty);
            set => SetValue(IsHorizontalGridVisibleProperty, value);
        }
        
        public static readonly DependencyProperty MinorHorizontalGridPenProperty =
            DependencyProperty.Register(nameof(MinorHorizontalGridPen), typeof(Pen),
                typeof(Deck), new FrameworkPropertyMetadata(defaultMinorGridPen));
        [Description("The pen of minor horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorHorizontalGridPen
        {
            get => (Pen)GetValue(MinorHorizontalGridPenProperty);
            set => SetValue(MinorHorizontalGridPenProperty, value);
        }
        
        public static readonly DependencyProperty MajorHorizontalGridPenProperty =
            DependencyProperty.Register(nameof(MajorHorizontalGridPen), typeof(Pen),
                typeof(Deck), new FrameworkPropertyMetadata(defaultMajorGridPen));
        [Description("The pen of major horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorHorizontalGridPen
        {
            get => (Pen)GetValue(MajorHorizontalGridPenProperty);
            set => SetValue(MajorHorizontalGridPenProperty, value);
        }

        /// <summary>
        /// The metadata default is one shared collection instance, so each Deck sets its own
        /// collection in the constructor.
        /// </summary>
        public static readonly DependencyProperty RegionsProperty =
            DependencyProperty.Register(nameof(Regions), typeof(ObservableRangeCollection<Region>),
                typeof(Deck), new FrameworkPropertyMetadata(new ObservableRangeCollection<Region>()));
        /// <summary>
        /// The metadata default is replaced per instance in the constructor with SetCurrentValue,
        /// so a style setter or binding can still supply the value.
        /// </summary>
        [Description("List of region definitions to be displayed as colored regions on the Graphs's background.  The regions may overlap.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<Region> Regions
        {
            get => (ObservableRangeCollection<Region>)GetValue(RegionsProperty);
            set => SetValue(RegionsProperty, value);
        }

        /// <summary>
        /// Dependency property for <see cref="MovingWindowSize"/>
        /// </summary>
        public static readonly DependencyProperty MovingWindowSizeProperty =
            DependencyProperty.Register(nameof(MovingWindowSize),
                typeof(double), typeof(Deck), new FrameworkPropertyMetadata(0.0));
        [Description("Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).  Setting the value of 0.0 disables the moving window.  Default value: 0.0")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MovingWindowSize
        {
            get => (double)GetValue(MovingWindowSizeProperty);
            set => SetValue(MovingWindowSizeProperty, value);
        }

        /// <summary>
        /// Read-only to outside callers; the constructor assigns an empty BindingList, and
        /// RebuildThresholdLineList edits that list in place instead of replacing it.
        /// </summary>
        public static readonly DependencyPropertyKey ThresholdLinesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ThresholdLines), typeof(BindingList<ThresholdLine>), typeof(Deck), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ThresholdLinesProperty = ThresholdLinesPropertyKey.DependencyProperty;
        [Description("List of definitions of horizontal threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> ThresholdLines
        {
            get => (BindingList<ThresholdLine>)GetValue(ThresholdLinesProperty);
            set => SetValue(ThresholdLinesPropertyKey, value);
        }

        /// <summary>
        /// Unlike ThresholdLines, this list is writable, defaults to null and is never filled from
        /// the data series by this class.
        /// </summary>
        public static readonly DependencyProperty VerticalThresholdLinesProperty =
            DependencyProperty.Register(nameof(VerticalThresholdLines), typeof(BindingList<ThresholdLine>), typeof(Deck), new FrameworkPropertyMetadata(null));
        [Description("List of definitions of vertical threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> VerticalThresholdLines
        {
            get => (BindingList<ThresholdLine>)GetValue(VerticalThresholdLinesProperty);
            set => SetValue(VerticalThresholdLinesProperty, value);
        }
        
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));
        [Description("True if the graph is busy displaying the data and a 'wait' animation should be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public static readonly DependencyProperty IsBusyAnimationEnabledProperty =
            DependencyProperty.Register(nameof(IsBusyAnimationEnabled), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));
        [Description("True if 'wait' animation should be shown when the graph is busy displaying data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusyAnimationEnabled
        {
            get => (bool)GetValue(IsBusyAnimationEnabledProperty);
            set => SetValue(IsBusyAnimationEnabledProperty, value);
        }

        public static readonly DependencyProperty IsLegendVisibleProperty =
            DependencyProperty.Register(nameof(IsLegendVisible), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));
        [Description("True to display the Legend, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendVisible
        {
            get => (bool)GetValue(IsLegendVisibleProperty);
            set => SetValue(IsLegendVisibleProperty, value);
        }

        public static readonly DependencyProperty IsLegendMovableProperty =
            DependencyProperty.Register(nameof(IsLegendMovable), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));
        [Description("True if the legend can be repositioned by the user using a mouse, false if it should be static")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendMovable
        {
            get => (bool)GetValue(IsLegendMovableProperty);
            set => SetValue(IsLegendMovableProperty, value);
        }

        public static readonly DependencyProperty LegendAlignmentProperty =
            DependencyProperty.Register(nameof(LegendAlignment), typeof(CornerAlignment), typeof(Deck), new FrameworkPropertyMetadata(CornerAlignment.TopRight));
        [Description("The default legend alignment (the user will be able to move the legend freely)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CornerAlignment LegendAlignment
        {
            get => (CornerAlignment)GetValue(LegendAlignmentProperty);
            set => SetValue(LegendAlignmentProperty, value);
        }

        public static readonly DependencyProperty LegendMarginProperty =
            DependencyProperty.Register(nameof(LegendMargin), typeof(Thickness), typeof(Deck), new FrameworkPropertyMetadata(new Thickness(8.0)));
        [Description("Default Legend margin (distance from graph borders)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness LegendMargin
        {
            get => (Thickness)GetValue(LegendMarginProperty);
            set => SetValue(LegendMarginProperty, value);
        }

        /// <summary>
        /// Default of 8, like the uniform 8.0 legend margin above; neither value is read in this
        /// class.
        /// </summary>
        public static readonly DependencyProperty LegendCapacityProperty =
            DependencyProperty.Register(nameof(LegendCapacity), typeof(int), typeof(Deck), new FrameworkPropertyMetadata(8));
        [Description("Maximum number of displayed Legend items which will not cause the vertical scrollbar to be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int LegendCapacity
        {
            get => (int)GetValue(LegendCapacityProperty);
            set => SetValue(LegendCapacityProperty, value);
        }

        public static readonly DependencyProperty IsDraggableAlwaysProperty =
            DependencyProperty.Register(nameof(IsDraggableAlways), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableAlways
        {
            get => (bool)GetValue(IsDraggableAlwaysProperty);
            set => SetValue(IsDraggableAlwaysProperty, value);
        }

        public static readonly DependencyProperty IsDraggableWhenStackedProperty =
            DependencyProperty.Register(nameof(IsDraggableWhenStacked), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableWhenStacked
        {
            get => (bool)GetValue(IsDraggableWhenStackedProperty);
            set => SetValue(IsDraggableWhenStackedProperty, value);
        }
        
        public static readonly DependencyProperty IsSelectionAllowedProperty =
            DependencyProperty.Register(nameof(IsSelectionAllowed), typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));
        [Description("True to allow range selection.  The default value is true.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsSelectionAllowed {
            get => (bool)GetValue(IsSelectionAllowedProperty);
            set => SetValue(IsSelectionAllowedProperty, value);
        }

        public static readonly DependencyProperty SelectedRangeProperty =
            DependencyProperty.Register(nameof(SelectedRange), typeof(Range<double>), 
                typeof(Deck), new FrameworkPropertyMetadata(Range<double>.Empty));
        [Description("Selected range of values")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRange {
            get => (Range<double>)GetValue(SelectedRangeProperty);
            set => SetValue(SelectedRangeProperty, value);
        }


        public static readonly DependencyProperty SelectedRangePixelsProperty =
            DependencyProperty.Register(nameof(SelectedRangePixels), typeof(Range<double>), 
                typeof(Deck), new FrameworkPropertyMetadata(Range<double>.Empty));
        [Description("Selected range in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRangePixels
        {
            get => (Range<double>)GetValue(SelectedRangePixelsProperty);
            set => SetValue(SelectedRangePixelsProperty, value);
        }

        public static readonly DependencyProperty PreserveZoomOnDataChangeProperty =
            DependencyProperty.Register(nameof(PreserveZoomOnDataChange), typeof(bool), 
                typeof(Deck), new FrameworkPropertyMetadata(false));
        [Description("True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PreserveZoomOnDataChange
        {
            get => (bool)GetValue(PreserveZoomOnDataChangeProperty);
            set => SetValue(PreserveZoomOnDataChangeProperty, value);
        }
        
        /// <summary>
        /// Null until OnApplyTemplate has run.
        /// </summary>
        public Graph Graph => graph;

        #endregion

        #region Lifetime

        /// <summary>
        /// Maps the default style key to Deck, so the control's template comes from the style keyed
        /// by its own type.
        /// </summary>
        static Deck()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Deck),
                new FrameworkPropertyMetadata(typeof(Deck)));
            // Freezing makes the shared pens immutable, and a frozen Freezable can be used from
            // any thread.
            defaultMinorGridPen.Freeze();
            defaultMajorGridPen.Freeze();
        }

        public Deck()
        {
            Unloaded += OnUnloaded;
            // The read-only key is required to set a value on a read-only property.
            SetValue(ThresholdLinesPropertyKey, new BindingList<ThresholdLine>());
            // Each instance gets its own regions collection instead of the single instance held by
            // the metadata default.
            SetCurrentValue(RegionsProperty, new ObservableRangeCollection<Region>());
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Resolves the template parts and attaches this Deck to the Graph's info collection. It
        /// then assigns default axes and flushes series that were queued before the template
        /// existed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            graph = (Graph)Template.FindName("PART_Graph", this);
            leftAxis = (Axis)Template.FindName("PART_LeftAxis", this);
            rightAxis = (Axis)Template.FindName("PART_RightAxis", this);

            // Searches the enclosing Chart for the first descendant Axis docked at the bottom.
            // First throws if none is found, so a Deck used outside such a Chart fails here.
            Axis bottomAxis = this.FindVisualParent<Chart>(int.MaxValue).FindVisualChildren<Axis>(int.MaxValue, false).First(a => a.Dock == Dock.Bottom);

            // The Graph creates its info collection in its own template step; applying it here
            // guarantees a non-null collection before it is shared.
            if (graph.DataSeriesInfos == null)
                graph.ApplyTemplate();

            // Shares the instance rather than copying it, so inserts and removes made through
            // DataSeriesInfos are the Graph's own collection changes.
            DataSeriesInfos = graph.DataSeriesInfos;

            // Axes are only assigned when unset, so axes already chosen on the Graph survive a
            // template re-application.
            if (graph.ActiveAxisX == null)
                graph.ActiveAxisX = bottomAxis;
            if (graph.ActiveAxisY == null)
                graph.ActiveAxisY = leftAxis;

            // Clearing the field after the call keeps a later template application from adding the
            // same series twice.
            if (seriesToAddOnApplyTemplate != null)
            {
                AddDataSeries(seriesToAddOnApplyTemplate);
                seriesToAddOnApplyTemplate = null;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds series in two phases. Phase one runs on the calling UI thread: it subscribes to the
        /// series, marks them pending, suspends line updates and reads the axis state. Phase two
        /// builds the infos on a worker task, then inserts them at Background priority and
        /// schedules ResumeLineUpdates at the same priority. Line updates therefore stay suspended
        /// until that later dispatcher item runs.
        /// </summary>
        public void AddDataSeries(IEnumerable<IDataSeries> seriesToAdd)
        {
            // In the early return nothing is subscribed, marked pending or suspended;
            // OnApplyTemplate repeats the whole call later.
            if (DataSeriesInfos == null)
            {
                // ToArray snapshots the input, so later edits to a live collection do not change
                // what is queued.
                seriesToAddOnApplyTemplate = seriesToAdd.ToArray();
                return;
            }

            seriesToAdd.ToList().ForEach(c =>
                c.PropertyChanged += DataSeries_PropertyChanged);
            // The set marks series whose info has not been inserted yet. Adding a series that is
            // already pending leaves one entry: if two overlapping calls add series S, the first
            // batch to arrive removes S and inserts its info, and the second batch then finds S
            // missing and disposes its duplicate.
            pendingSeries.UnionWith(seriesToAdd);

            // Suspend all DataSeriesInfo line generation updates.
            graph.SuspendLineUpdates();

            // Create all required DataSeriesInfos before performing slow calculations
            List<Tuple<IDataSeries, Axis, Axis>> seriesDefinitions = new List<Tuple<IDataSeries, Axis, Axis>>(seriesToAdd.Count());
            // Axes are read from the Graph on the UI thread, so every series in this batch binds
            // to the axes active at call time, even if they change before the worker finishes.
            foreach (IDataSeries dataSeries in seriesToAdd)
            {
                Axis xAxis = graph.ActiveAxisX;
                Axis yAxis = graph.ActiveAxisY;

                // The series colour becomes the Y axis tick and label brush. When several series
                // in one batch ask for this, the last one wins because they share the same active
                // Y axis. Freezing lets the brush be shared safely after creation.
                if (dataSeries.IsYAxisUsingSeriesColor)
                {
                    SolidColorBrush brush = new SolidColorBrush(dataSeries.Color);
                    brush.Freeze();

                    yAxis.TickBrush = brush;
                    yAxis.LabelForeground = brush;
                }

                seriesDefinitions.Add(new Tuple<IDataSeries, Axis, Axis>(dataSeries, xAxis, yAxis));
            }

            // Save Active X Axis current ActualRange setting so that it is shared across all series
            Range<double> xRange = graph.ActiveAxisX.ActualRange;
            // Reads the enclosing Chart's MovingWindowSize, not this Deck's property of the same
            // name. Like the X range above, it is captured on the UI thread before the worker
            // starts.
            double mvsize = this.FindVisualParent<Chart>(int.MaxValue).MovingWindowSize;


            // Runs on a thread-pool thread, so only the values captured above are used, and every
            // change to the shared collections is sent back through the Dispatcher.
            Task.Factory.StartNew(() =>
            {
                // Sort so that the new data series are merged to IteratedDataSeries in the right order (so that they can be merged correctly)
                // Create composite data containing normal and iterated data
                List<DataSeriesInfo> newDataSeriesInfos = new List<DataSeriesInfo>(seriesDefinitions.Count);
                // Null MergeOrder counts as 0. OrderBy is stable, so ties keep input order: orders
                // null, 2 and 0 for series A, B and C give A, C, B.
                foreach (Tuple<IDataSeries, Axis, Axis> seriesDefinition in seriesDefinitions.OrderBy(c => c.Item1.MergeOrder ?? 0))
                {
                    // Each info receives its X and Y axes in that order, plus the shared X range
                    // and window size.
                    newDataSeriesInfos.Add(new DataSeriesInfo(seriesDefinition.Item1, new[] { seriesDefinition.Item2, seriesDefinition.Item3 }, xRange, mvsize));
                }
                
                // The insertion runs on the UI thread at Background priority, after pending
                // higher-priority work such as layout and input.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Series removed while their infos were being built are dropped here.
                    foreach (DataSeriesInfo info in newDataSeriesInfos.ToArray())
                    {
                        // Remove returns false when RemoveDataSeries has taken the series out of
                        // the set in the meantime. That info is then dropped and disposed, so a
                        // series removed during construction never appears.
                        if (!pendingSeries.Remove(info.DataSeries))
                        {
                            newDataSeriesInfos.Remove(info);
                            info.Dispose();
                        }
                    }

                    // Read once: if an unload has set the property to null meanwhile, the built
                    // infos are not inserted anywhere.
                    ObservableRangeCollection<DataSeriesInfo> dataSeriesInfosCollection = DataSeriesInfos;
                    if (dataSeriesInfosCollection != null)
                    {
                        // An empty target gets all infos in one AddRange, keeping MergeOrder
                        // order. Later batches are inserted one by one by legend order.
                        if (dataSeriesInfosCollection.Count == 0)
                        {
                            // Quick append
                            dataSeriesInfosCollection.AddRange(newDataSeriesInfos);
                        }
                        else
                        {
                            // Do a compare loop to insert
                            foreach (DataSeriesInfo newDataSeriesInfo in newDataSeriesInfos)
                            {
                                int i = 0;
                                // Linear scan for the first existing item the new one does not
                                // sort after. For example, with existing A and C where B compares
                                // after A and before C, i stops at 1 and B lands between them.
                                // Equal items are inserted before the existing one.
                                while ((i < dataSeriesInfosCollection.Count) && (newDataSeriesInfo.DataSeries.CompareLegendOrder(dataSeriesInfosCollection[i].DataSeries) > 0))
                                    i++;
                                dataSeriesInfosCollection.Insert(i, newDataSeriesInfo);
                            }
                        }
                    }

                    // Resume DataSeriesInfo line generation updates.  This will trigger creating Cartesian lines for all dataSeries.
                    Dispatcher.BeginInvoke(new Action(() =>
                        graph.ResumeLineUpdates(false)),
                        DispatcherPriority.Background);
                }),
                    DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Synchronous counterpart of AddDataSeries, requiring graph and DataSeriesInfos to be
        /// non-null. It unsubscribes, cancels pending infos, disposes the removed infos and updates
        /// merge state, all between a paired suspend and resume of line updates.
        /// </summary>
        public void RemoveDataSeries(IEnumerable<IDataSeries> seriesToRemove)
        {
            // ToList materialises the input once; seriesToRemove may be a lazy Cast over event
            // items and is enumerated again by Contains below.
            seriesToRemove.ToList().ForEach(c =>
                c.PropertyChanged -= DataSeries_PropertyChanged);
            // Taking series out of the pending set makes AddDataSeries drop their infos when a
            // batch still being built arrives.
            pendingSeries.ExceptWith(seriesToRemove);

            // Suspend all DataSeriesInfo line generation updates.
            graph.SuspendLineUpdates();

            List<DataSeriesInfo> removedSeriesInfos = new List<DataSeriesInfo>();
            // ToArray is needed because the loop body removes items from the collection being
            // filtered.
            foreach (DataSeriesInfo removedSeriesInfo in DataSeriesInfos.Where(d => seriesToRemove.Contains(d.DataSeries)).ToArray())
            {
                removedSeriesInfos.Add(removedSeriesInfo);
                DataSeriesInfos.Remove(removedSeriesInfo);
                removedSeriesInfo.Dispose();
            }

            // Runs only over the remaining infos, so with nothing left the merge update is
            // skipped.
            for (int i = 0; i < DataSeriesInfos.Count; i++)
            {
                DataSeriesInfo dsi = DataSeriesInfos[i];

                foreach (DataSeriesInfo removedSeriesInfo in removedSeriesInfos)
                {
                    // The test runs after removal, so it asks whether any remaining series still
                    // uses the removed series' Y axis key. For example, removing a K1 series while
                    // another K1 series remains skips the call; removing the last K1 series calls
                    // DataSeriesRemoved on every remaining info.
                    if (!DataSeriesInfos.Any(c => (c.DataSeries != removedSeriesInfo.DataSeries) && (c.DataSeries.YAxisKey == removedSeriesInfo.DataSeries.YAxisKey)))
                    {
                        // There are no other data series with the same Y axis as the removed series,
                        // so, we need to remove merged caption.
                        dsi.DataSeriesRemoved(removedSeriesInfo.DataSeries);
                    }
                }
            }

            // Resume DataSeriesInfo line generation updates.  This will trigger creating Cartesian lines for all dataSeries.
            graph.ResumeLineUpdates(false);
        }

        #endregion

        #region Private/Protected methods

        /// <summary>
        /// Keeps the infos when DataContext is enumerable. Otherwise it empties the shared info
        /// collection, detaches from it and stops handling Unloaded, so the cleanup runs at most
        /// once per instance.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The flag is raised only for the duration of this handler and is lowered in the
            // finally block, even if the cleanup throws.
            if (graph != null)
                graph.DeckUnloading = true;

            /* Mode = Singleton -> continues to use the same binding (no new DataContext instance created) when the Chart's DataSeries are set in a Style
               the added DataSeries would be detached from dataContext.DataSeries and the new series would be reused when the Deck is reloaded.  
               Additionall, this leads to a memory leak:
                (GC Root Cause Analysis) Memory leak: SafetyControl -> WithStyle Window instance -> DataSeriesCollection extension's  -> Singleton
            
            On the other hand, Mode=OneWay each time a new DataContext is created and it may be good to detach added DataSeriesCollection when unloaded.             
               
             */
            try
            {
                if (!(DataContext is IEnumerable))
                {
                    // Remove attached Data Series on Deck Unload when DataSeriesCollection attached is NOT ObservableCollection
                    if (DataSeriesInfos != null)
                    {
                        // Removing the items one at a time through the shared instance empties the
                        // Graph's own collection, with one notification per info.
                        foreach (DataSeriesInfo dsi in DataSeriesInfos.ToArray())
                            DataSeriesInfos.Remove(dsi);
                        // From here on AddDataSeries queues its input and any pending asynchronous
                        // insert is skipped, until OnApplyTemplate attaches the collection again.
                        DataSeriesInfos = null;
                    }

                    // After unsubscribing, a later unload does nothing, even if the control is
                    // loaded again.
                    Unloaded -= OnUnloaded;
                }
            }
            finally
            {
                if (graph != null)
                    graph.DeckUnloading = false;
            }
        }
        #endregion
    }
}
