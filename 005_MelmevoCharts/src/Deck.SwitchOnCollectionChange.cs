using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel.Design;
using System.Collections.ObjectModel;
using Melmevo.DataTypes.Win;
using System.Collections.Specialized;
using Melmevo.WPF.Utilities;
using System.Windows.Interactivity;
using System.Threading.Tasks;
using System.Windows.Threading;
using Melmevo.DataTypes;

namespace Melmevo.Charts
{
    /// <summary>
    /// Deck
    /// </summary>
    [TemplatePart(Name = "PART_Graph", Type = typeof(Graph))]
    [TemplatePart(Name = "PART_LeftAxisPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_LeftAxis", Type = typeof(Axis))]
    [TemplatePart(Name = "PART_RightAxisPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_RightAxis", Type = typeof(Axis))]
    [TemplatePart(Name = "PART_SeparatorLine", Type = typeof(Line))]
    public class Deck : Control
    {
        #region Fields
        /// <summary>
        /// Null until OnApplyTemplate has run.
        /// </summary>
        private Graph graph;

        private Axis leftAxis;
        private Axis rightAxis;

        /// <summary>
        /// Holds series that arrive before DataSeriesInfos exists. OnApplyTemplate adds them and
        /// clears this field.
        /// </summary>
        private IEnumerable<IDataSeries> seriesToAddOnApplyTemplate;

        /// <summary>
        /// Series handed to AddDataSeries whose infos have not been inserted yet. RemoveDataSeries
        /// takes series out, so their infos are dropped when they arrive.
        /// </summary>
        private readonly HashSet<IDataSeries> pendingSeries = new();

        /// <summary>
        /// Minor grid lines use alpha 40 and major ones alpha 64 over the system dark colours, so
        /// major lines draw more strongly than minor ones.
        /// </summary>
        private static readonly Pen defaultMinorGridPen = new(new SolidColorBrush(Color.FromArgb(40, SystemColors.ControlDarkColor.R, SystemColors.ControlDarkColor.G, SystemColors.ControlDarkColor.B)), 1.0);
        private static readonly Pen defaultMajorGridPen = new(new SolidColorBrush(Color.FromArgb(64, SystemColors.ControlDarkDarkColor.R, SystemColors.ControlDarkDarkColor.G, SystemColors.ControlDarkDarkColor.B)), 1.0);
        #endregion

        #region Dependency properties
        /// <summary>
        /// Identifies the <see cref="GraphIndex"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GraphIndexProperty = DependencyProperty.Register("GraphIndex", typeof(int), typeof(Deck), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Identifies the <see cref="IsStacked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsStackedProperty = DependencyProperty.Register("IsStacked", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="DataSeriesCollection"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataSeriesCollectionProperty = DependencyProperty.Register("DataSeriesCollection", typeof(ObservableRangeCollection<IDataSeries>), typeof(Deck), new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.None, OnDataSeriesPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="DataSeriesInfos"/> dependency property.
        /// </summary>
        public static readonly DependencyPropertyKey DataSeriesInfosPropertyKey = DependencyProperty.RegisterReadOnly(
          "DataSeriesInfos", typeof(ObservableRangeCollection<DataSeriesInfo>),
          typeof(Deck),
          new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Public identifier for binding and reading. Setting the value requires
        /// DataSeriesInfosPropertyKey.
        /// </summary>
        public static readonly DependencyProperty DataSeriesInfosProperty = DataSeriesInfosPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="ActiveDataSeriesInfo"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register("ActiveDataSeriesInfo", typeof(DataSeriesInfo), typeof(Deck), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="MinMaxPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinMaxPenProperty = DependencyProperty.Register("MinMaxPen", typeof(Pen), typeof(Deck), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="MinLinePointDistance"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinLinePointDistanceProperty = DependencyProperty.Register("MinLinePointDistance", typeof(double), typeof(Deck), new FrameworkPropertyMetadata(6.0));

        /// <summary>
        /// Identifies the <see cref="CursorLocalPosition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CursorLocalPositionProperty = DependencyProperty.Register("CursorLocalPosition", typeof(double), typeof(Deck), new FrameworkPropertyMetadata(double.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="CursorValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CursorValueProperty = DependencyProperty.Register("CursorValue", typeof(double), typeof(Deck), new FrameworkPropertyMetadata(double.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="CursorWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CursorWidthProperty = DependencyProperty.Register("CursorWidth", typeof(double), typeof(Deck), new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// Identifies the <see cref="IsCursorVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCursorVisibleProperty = DependencyProperty.Register("IsCursorVisible", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsVerticalGridVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVerticalGridVisibleProperty = DependencyProperty.Register("IsVerticalGridVisible", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="MinorVerticalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinorVerticalGridPenProperty = DependencyProperty.Register("MinorVerticalGridPen", typeof(Pen), typeof(Deck), new FrameworkPropertyMetadata(defaultMinorGridPen));

        /// <summary>
        /// Identifies the <see cref="MajorVerticalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MajorVerticalGridPenProperty = DependencyProperty.Register("MajorVerticalGridPen", typeof(Pen), typeof(Deck), new FrameworkPropertyMetadata(defaultMajorGridPen));

        /// <summary>
        /// Identifies the <see cref="IsHorizontalGridVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalGridVisibleProperty = DependencyProperty.Register("IsHorizontalGridVisible", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="MinorHorizontalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinorHorizontalGridPenProperty = DependencyProperty.Register("MinorHorizontalGridPen", typeof(Pen), typeof(Deck), new FrameworkPropertyMetadata(defaultMinorGridPen));

        /// <summary>
        /// Identifies the <see cref="MajorHorizontalGridPen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MajorHorizontalGridPenProperty = DependencyProperty.Register("MajorHorizontalGridPen", typeof(Pen), typeof(Deck), new FrameworkPropertyMetadata(defaultMajorGridPen));

        /// <summary>
        /// Identifies the <see cref="Regions"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RegionsProperty = DependencyProperty.Register("Regions", typeof(ObservableRangeCollection<Region>), typeof(Deck), new FrameworkPropertyMetadata(new ObservableRangeCollection<Region>()));

        /// <summary>
        /// AddDataSeries reads the window size from the enclosing Chart, not from this property.
        /// </summary>
        public static readonly DependencyProperty MovingWindowSizeProperty = DependencyProperty.Register("MovingWindowSize", typeof(double), typeof(Deck), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="ThresholdLinesPropertyKey"/> dependency property.
        /// </summary>
        public static readonly DependencyPropertyKey ThresholdLinesPropertyKey = DependencyProperty.RegisterReadOnly("ThresholdLines", typeof(BindingList<ThresholdLine>), typeof(Deck), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ThresholdLinesProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThresholdLinesProperty = ThresholdLinesPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="VerticalThresholdLines"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalThresholdLinesProperty = DependencyProperty.Register("VerticalThresholdLines", typeof(BindingList<ThresholdLine>), typeof(Deck), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="IsBusy"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsBusyAnimationEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBusyAnimationEnabledProperty = DependencyProperty.Register("IsBusyAnimationEnabled", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsLegendVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register("IsLegendVisible", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsLegendMovable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLegendMovableProperty = DependencyProperty.Register("IsLegendMovable", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="LegendAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LegendAlignmentProperty = DependencyProperty.Register("LegendAlignment", typeof(CornerAlignment), typeof(Deck), new FrameworkPropertyMetadata(CornerAlignment.TopRight));

        /// <summary>
        /// Identifies the <see cref="LegendMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LegendMarginProperty = DependencyProperty.Register("LegendMargin", typeof(Thickness), typeof(Deck), new FrameworkPropertyMetadata(new Thickness(8)));

        /// <summary>
        /// Identifies the <see cref="LegendCapacity"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LegendCapacityProperty = DependencyProperty.Register("LegendCapacity", typeof(int), typeof(Deck), new FrameworkPropertyMetadata(8));

        /// <summary>
        /// Identifies the <see cref="IsDraggableAlways"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggableAlwaysProperty = DependencyProperty.Register("IsDraggableAlways", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsDraggableWhenStacked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggableWhenStackedProperty = DependencyProperty.Register("IsDraggableWhenStacked", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsSelectionAllowed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectionAllowedProperty = DependencyProperty.Register("IsSelectionAllowed", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="SelectedRange"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedRangeProperty = DependencyProperty.Register("SelectedRange", typeof(Range<double>), typeof(Deck), new FrameworkPropertyMetadata(Range<double>.Empty));

        /// <summary>
        /// Identifies the <see cref="SelectedRangePixels"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedRangePixelsProperty = DependencyProperty.Register("SelectedRangePixels", typeof(Range<double>), typeof(Deck), new FrameworkPropertyMetadata(Range<double>.Empty));
        
        /// <summary>
        /// Identifies the <see cref="PreserveZoomOnDataChange"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PreserveZoomOnDataChangeProperty = DependencyProperty.Register("PreserveZoomOnDataChange", typeof(bool), typeof(Deck), new FrameworkPropertyMetadata(false));

        static Deck()
        {
            // Makes the theme style keyed by Deck supply the template that holds the PART_
            // elements looked up in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Deck), new FrameworkPropertyMetadata(typeof(Deck)));
            // Freezing makes the shared default pens immutable and usable from any thread. Every
            // Deck that does not set its own grid pens draws with these same two instances.
            defaultMinorGridPen.Freeze();
            defaultMajorGridPen.Freeze();
        }
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="Deck"/> class.
        /// </summary>
        public Deck()
        {
            // OnUnloaded unsubscribes itself only when it releases the series; otherwise it runs
            // on every unload.
            Unloaded += OnUnloaded;
            // Each instance gets its own list, set through the key because the property is
            // read-only. A list given as metadata default would be shared by every Deck.
            SetValue(ThresholdLinesPropertyKey, new BindingList<ThresholdLine>());
            // Each instance gets its own regions collection as well.
            SetCurrentValue(RegionsProperty, new ObservableRangeCollection<Region>());
        }

        /// <summary>
        /// Graph index.  The main graph is 0, the graph directly above it is 1, etc.
        /// </summary>
        [Description("Graph index.  The main graph is 0, the graph directly above it is 1, etc.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int GraphIndex
        {
            get { return (int)GetValue(GraphIndexProperty); }
            set { SetValue(GraphIndexProperty, value); }
        }

        /// <summary>
        /// Says whether Graph is stacked or not
        /// </summary>
        [Description("Says whether Graph is stacked or not")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsStacked
        {
            get { return (bool)GetValue(IsStackedProperty); }
            set { SetValue(IsStackedProperty, value); }
        }

        /// <summary>
        /// Collection of DataSeries to be displayed in the Graph
        /// </summary>
        [Description("Collection of DataSeries to be displayed in the Graph")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<IDataSeries> DataSeriesCollection
        {
            get { return (ObservableRangeCollection<IDataSeries>)GetValue(DataSeriesCollectionProperty); }
            set { SetValue(DataSeriesCollectionProperty, value); }
        }

        private static void OnDataSeriesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is not Deck d)
            {
                return;
            }

            // Forces the template so graph and DataSeriesInfos exist before series are added. If
            // they still do not, AddDataSeries queues the series instead.
            d.ApplyTemplate();

            // Add/Remove Data Series references in the Graph.
            if (e.OldValue != null)
            {
                ObservableRangeCollection<IDataSeries> oldDataSeries = (ObservableRangeCollection<IDataSeries>)e.OldValue;
                // Unsubscribing before removal stops edits to the old collection from reaching
                // this Deck.
                oldDataSeries.CollectionChanged -= d.OnDataSeriesCollectionChanged;
                d.RemoveDataSeries(oldDataSeries);
            }

            if (e.NewValue != null)
            {
                // Subscribe to the collection changed event to add data series to the graph when they are
                // added to the collection.
                ObservableRangeCollection<IDataSeries> newDataSeries = (ObservableRangeCollection<IDataSeries>)e.NewValue;
                // Subscribing before the initial load means items added to the collection from
                // here on arrive through CollectionChanged.
                newDataSeries.CollectionChanged += d.OnDataSeriesCollectionChanged;

                // Initial load of items in the collection
                d.AddDataSeries(newDataSeries);

                // Merge Y axis captions if required
                if (newDataSeries is DataSeriesCollection collection)
                {
                    // Caption merging is refreshed only once all initial series have been handed
                    // to the graph.
                    collection.RefreshHasMerged();
                }
            }

            // Rebuilt whenever the collection is replaced, so threshold lines follow the new
            // series.
            d.RebuildThresholdLineList();
        }

        /// <summary>
        /// Event handler for any PropertyChanged events raised by the DataSeries.
        /// </summary>
        private void DataSeries_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to "Data" refresh axes and merged captions; all other property names
            // are ignored.
            if (e.PropertyName == "Data")
            {
                // Empty infos are skipped. The ToList copy is what ForEach runs over.
                graph?.DataSeriesInfos?
                      .Where(d => !d.IsEmpty)?
                      .ToList()
                      .ForEach(c => {
                          c.RefreshAxes();
                          c.MergeYAxisCaptionIfRequired();
                      });
            }
        }

        /// <summary>
        /// Event handler for the DataSeriesCollection collection changed event.  Makes sure that the GraphsList
        /// of the graphs are properly updated when they are added to the DataSeriesCollection.
        /// </summary>
        private void OnDataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Makes sure the template parts and DataSeriesInfos exist before the collection change
            // is applied. It does nothing if the template is already applied.
            ApplyTemplate();

            // Add/Remove Data Series references in the Graph.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddDataSeries(e.NewItems.Cast<IDataSeries>());
                    break;
                // Replace is handled as a removal of the old items followed by an addition of the
                // new ones. Move is not handled, so the order of the infos stays as it was.
                case NotifyCollectionChangedAction.Replace:
                    RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
                    AddDataSeries(e.NewItems.Cast<IDataSeries>());
                    break;
                // Merge state and the main graph are refreshed only for removals, and only when
                // the bound collection is a DataSeriesCollection.
                case NotifyCollectionChangedAction.Remove:
                    RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
                    (DataSeriesCollection as DataSeriesCollection)?.RefreshHasMerged();
                    (DataSeriesCollection as DataSeriesCollection)?.RefreshMainGraph();
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The ToArray copy is needed because RemoveDataSeries removes entries from
                    // DataSeriesInfos while this Select would still be enumerating it, which would
                    // throw InvalidOperationException. A Reset carries no OldItems, so the series
                    // shown on the graph are taken as the ones to remove, and the whole current
                    // collection is then added again.
                    RemoveDataSeries(DataSeriesInfos.Select(s => s.DataSeries).ToArray());
                    AddDataSeries(DataSeriesCollection);
                    break;
            }

            RebuildThresholdLineList();
        }

        /// <summary>
        /// Rebuilds the ThresholdLine list.
        /// </summary>
        private void RebuildThresholdLineList()
        {
            if (DataSeriesCollection == null)
            {
                ThresholdLines.Clear();
                return;
            }
            // This query is lazy. Both loops below evaluate it again against the current
            // DataSeriesCollection, so handlers are removed from and added to the same set of
            // lists.
            var thresholdLineCollections = DataSeriesCollection.Select(ds => ds.ThresholdLines).Where(tls => tls != null);
            foreach (var tls in thresholdLineCollections)
            {
                // Removing before adding leaves exactly one handler on each list, however many
                // rebuilds happen. Weak events keep the series' threshold lists from holding this
                // Deck alive.
                WeakEventManager<ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>.RemoveHandler(tls, nameof(tls.CollectionChanged), OnDataSeriesThresholdLinesCollectionChanged);
            }
            // The flattened list is rebuilt from scratch on every change. Each Add raises its own
            // ListChanged on the BindingList.
            ThresholdLines.Clear();
            foreach (var tl in thresholdLineCollections.SelectMany(tls => tls))
            {
                ThresholdLines.Add(tl);
            }
            foreach (var tls in thresholdLineCollections)
            {
                WeakEventManager<ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>.AddHandler(tls, nameof(tls.CollectionChanged), OnDataSeriesThresholdLinesCollectionChanged);
            }
        }

        private void OnDataSeriesThresholdLinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any change in any series' threshold lines rebuilds the whole flattened list.
            RebuildThresholdLineList();
        }

        /// <summary>
        /// List of displayed data series
        /// </summary>
        [Description("List of displayed data series")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesInfo> DataSeriesInfos
        {
            get { return (ObservableRangeCollection<DataSeriesInfo>)GetValue(DataSeriesInfosProperty); }
            protected set { SetValue(DataSeriesInfosPropertyKey, value); }
        }

        /// <summary>
        /// Active data series
        /// </summary>
        [Description("Active data series")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get { return (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty); }
            set { SetValue(ActiveDataSeriesInfoProperty, value); }
        }

        /// <summary>
        /// MinMaxPen
        /// </summary>
        [Description("MinMaxPen")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinMaxPen
        {
            get { return (Pen)GetValue(MinMaxPenProperty); }
            set { SetValue(MinMaxPenProperty, value); }
        }

        /// <summary>
        /// Minimum X axis distance between data points which is required to draw individual data
        /// points on a line.  If the distance is shorter, just the line will be drawn.
        /// </summary>
        [Description("Minimum X axis distance between data points which is required to draw individual data points on a line.  If the distance is shorter, just the line will be drawn.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinLinePointDistance
        {
            get { return (double)GetValue(MinLinePointDistanceProperty); }
            set { SetValue(MinLinePointDistanceProperty, value); }
        }

        /// <summary>
        /// Local cursor position in pixels
        /// </summary>
        [Description("Local cursor position in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorLocalPosition
        {
            get { return (double)GetValue(CursorLocalPositionProperty); }
            set { SetValue(CursorLocalPositionProperty, value); }
        }

        /// <summary>
        /// Value at which the cursor is positioned
        /// </summary>
        [Description("Value at which the cursor is positioned")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorValue
        {
            get { return (double)GetValue(CursorValueProperty); }
            set { SetValue(CursorValueProperty, value); }
        }

        /// <summary>
        /// The width in pixels of the cursor line
        /// </summary>
        [Description("The width in pixels of the cursor line")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double CursorWidth
        {
            get { return (double)GetValue(CursorWidthProperty); }
            set { SetValue(CursorWidthProperty, value); }
        }
        /// <summary>
        /// True to display the cursor
        /// </summary>
        [Description("True to display the cursor")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsCursorVisible
        {
            get { return (bool)GetValue(IsCursorVisibleProperty); }
            set { SetValue(IsCursorVisibleProperty, value); }
        }

        /// <summary>
        /// True if vertical grid lines (for X axis) should be drawn
        /// </summary>
        [Description("True if vertical grid lines (for X axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVerticalGridVisible
        {
            get { return (bool)GetValue(IsVerticalGridVisibleProperty); }
            set { SetValue(IsVerticalGridVisibleProperty, value); }
        }

        /// <summary>
        /// The pen of minor vertical grid lines (for X axis)
        /// </summary>
        [Description("The pen of minor vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorVerticalGridPen
        {
            get { return (Pen)GetValue(MinorVerticalGridPenProperty); }
            set { SetValue(MinorVerticalGridPenProperty, value); }
        }

        /// <summary>
        /// The pen of major vertical grid lines (for X axis)
        /// </summary>
        [Description("The pen of major vertical grid lines (for X axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorVerticalGridPen
        {
            get { return (Pen)GetValue(MajorVerticalGridPenProperty); }
            set { SetValue(MajorVerticalGridPenProperty, value); }
        }

        /// <summary>
        /// True if horizontal grid lines (for Y axis) should be drawn
        /// </summary>
        [Description("True if horizontal grid lines (for Y axis) should be drawn")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsHorizontalGridVisible
        {
            get { return (bool)GetValue(IsHorizontalGridVisibleProperty); }
            set { SetValue(IsHorizontalGridVisibleProperty, value); }
        }

        /// <summary>
        /// The pen of minor horizontal grid lines (for Y axis)
        /// </summary>
        [Description("The pen of minor horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MinorHorizontalGridPen
        {
            get { return (Pen)GetValue(MinorHorizontalGridPenProperty); }
            set { SetValue(MinorHorizontalGridPenProperty, value); }
        }

        /// <summary>
        /// The pen of major horizontal grid lines (for Y axis)
        /// </summary>
        [Description("The pen of major horizontal grid lines (for Y axis)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen MajorHorizontalGridPen
        {
            get { return (Pen)GetValue(MajorHorizontalGridPenProperty); }
            set { SetValue(MajorHorizontalGridPenProperty, value); }
        }

        /// <summary>
        /// List of region definitions to be displayed as colored regions on the Graphs's background.  The regions may overlap.
        /// </summary>
        [Description("List of region definitions to be displayed as colored regions on the Graphs's background.  The regions may overlap.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<Region> Regions
        {
            get { return (ObservableRangeCollection<Region>)GetValue(RegionsProperty); }
            set { SetValue(RegionsProperty, value); }
        }

        /// <summary>
        /// Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).  Setting the value of 0.0 disables the moving window.  Default value: 0.0
        /// </summary>
        [Description("Value width of the X axis moving window anchored to the end of the axis (the range will be moved when new data arrives).  Setting the value of 0.0 disables the moving window.  Default value: 0.0")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MovingWindowSize
        {
            get { return (double)GetValue(MovingWindowSizeProperty); }
            set { SetValue(MovingWindowSizeProperty, value); }
        }

        /// <summary>
        /// List of definitions of horizontal threshold lines
        /// </summary>
        [Description("List of definitions of horizontal threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> ThresholdLines
        {
            get { return (BindingList<ThresholdLine>)GetValue(ThresholdLinesProperty); }
            set { SetValue(ThresholdLinesPropertyKey, value); }
        }

        /// <summary>
        /// List of definitions of vertical threshold lines
        /// </summary>
        [Description("List of definitions of vertical threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> VerticalThresholdLines
        {
            get { return (BindingList<ThresholdLine>)GetValue(VerticalThresholdLinesProperty); }
            set { SetValue(VerticalThresholdLinesProperty, value); }
        }

        /// <summary>
        /// True if the graph is busy displaying the data and a 'wait' animation should be shown
        /// </summary>
        [Description("True if the graph is busy displaying the data and a 'wait' animation should be shown")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// True if 'wait' animation should be shown when the graph is busy displaying data
        /// </summary>
        [Description("True if 'wait' animation should be shown when the graph is busy displaying data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsBusyAnimationEnabled
        {
            get { return (bool)GetValue(IsBusyAnimationEnabledProperty); }
            set { SetValue(IsBusyAnimationEnabledProperty, value); }
        }

        /// <summary>
        /// True to display the Legend, false to hide it.
        /// </summary>
        [Description("True to display the Legend, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLegendVisible
        {
            get { return (bool)GetValue(IsLegendVisibleProperty); }
            set { SetValue(IsLegendVisibleProperty, value); }
        }

        /// <summary>
        /// True if the legend can be repositioned by the user using a mouse, false if it
        /// should be static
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

        /// <summary>
        /// The default legend alignment (the user will be able to move the legend freely)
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

        /// <summary>
        /// Default Legend margin (distance from graph borders)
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

        /// <summary>
        /// Maximum number of displayed Legend items which will not cause the vertical scrollbar to be
        /// shown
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

        /// <summary>
        /// True to display the DraggableImage, false to hide it.
        /// </summary>
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableAlways
        {
            get { return (bool)GetValue(IsDraggableAlwaysProperty); }
            set { SetValue(IsDraggableAlwaysProperty, value); }
        }

        /// <summary>
        /// True to display the DraggableImage, false to hide it.
        /// </summary>
        [Description("True to display the DraggableImage, false to hide it.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsDraggableWhenStacked
        {
            get { return (bool)GetValue(IsDraggableWhenStackedProperty); }
            set { SetValue(IsDraggableWhenStackedProperty, value); }
        }

        /// <summary>
        /// True to allow range selection.  The default value is true.
        /// </summary>
        [Description("True to allow range selection.  The default value is true.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsSelectionAllowed
        {
            get { return (bool)GetValue(IsSelectionAllowedProperty); }
            set { SetValue(IsSelectionAllowedProperty, value); }
        }

        /// <summary>
        /// Selected range of values
        /// </summary>
        [Description("Selected range of values")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRange
        {
            get { return (Range<double>)GetValue(SelectedRangeProperty); }
            set { SetValue(SelectedRangeProperty, value); }
        }

        /// <summary>
        /// Selected range in pixels
        /// </summary>
        [Description("Selected range in pixels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Range<double> SelectedRangePixels
        {
            get { return (Range<double>)GetValue(SelectedRangePixelsProperty); }
            set { SetValue(SelectedRangePixelsProperty, value); }
        }

        /// <summary>
        /// True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data
        /// </summary>
        [Description("True to preserve zoom level when data series is added or removed, false to reset the zoom to show whole data")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool PreserveZoomOnDataChange
        {
            get { return (bool)GetValue(PreserveZoomOnDataChangeProperty); }
            set { SetValue(PreserveZoomOnDataChangeProperty, value); }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Graph
        /// </summary>
        public Graph Graph => graph;

        #endregion

        #region Methods

        /// <summary>
        /// Get/Apply template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template part of another type makes these casts throw InvalidCastException. A
            // missing part leaves the field null.
            graph = (Graph)Template.FindName("PART_Graph", this);
            leftAxis = (Axis)Template.FindName("PART_LeftAxis", this);
            rightAxis = (Axis)Template.FindName("PART_RightAxis", this);

            // Find the X axis of the chart (will be used if no other axis is assigned to this graph)
            Axis defaultXAxis = this.FindVisualParent<Chart>(int.MaxValue).FindVisualChildren<Axis>(int.MaxValue, false).First(a => a.Dock == Dock.Bottom);

            // Make sure the DataSeriesInfos list is available before we start adding stuff to it
            if (graph.DataSeriesInfos == null)
            {
                // Applying the graph's template is what creates its DataSeriesInfos collection.
                graph.ApplyTemplate();
            }
            // The Deck shares the graph's collection instance, so inserts made here are what the
            // graph displays.
            DataSeriesInfos = graph.DataSeriesInfos;
            // defaultXAxis comes from the first bottom-docked Axis in the enclosing Chart. First
            // throws when the Deck is not inside such a Chart. Existing axis assignments are kept
            // and only empty ones are filled.
            if (graph.ActiveAxisX == null)
            {
                graph.ActiveAxisX = defaultXAxis;
            }
            if (graph.ActiveAxisY == null)
            {
                graph.ActiveAxisY = leftAxis;
            }

            // Now add the queued series to the graph
            if (seriesToAddOnApplyTemplate != null)
            {
                // DataSeriesInfos is set by now, so this call adds the series instead of queueing
                // them again.
                AddDataSeries(seriesToAddOnApplyTemplate);
                seriesToAddOnApplyTemplate = null;
            }
        }

        /// <summary>
        /// Adds a sequence of Data Series to the Graph.
        /// </summary>
        /// <param name="seriesToAdd"></param>
        public void AddDataSeries(IEnumerable<IDataSeries> seriesToAdd)
        {
            // The sequence is copied with ToArray so later changes to the caller's collection do
            // not alter what gets added.
            if (DataSeriesInfos == null)
            {
                // We can't add the series yet because the deck hasn't been loaded yet.
                // Queue the series to be added when when OnApplyTemplate is called.
                seriesToAddOnApplyTemplate = seriesToAdd.ToArray();
                return;
            }

            // React to data changes of the added series
            seriesToAdd.ToList().ForEach(c => c.PropertyChanged += DataSeries_PropertyChanged);
            pendingSeries.UnionWith(seriesToAdd);

            // Suspend updates while adding the series, so that we don't attempt to reposition/redraw the legend and various axes unnecessarily
            graph.SuspendLineUpdates();

            // seriesToAdd is enumerated several times in this method, so a lazy sequence such as
            // Cast over NewItems is evaluated again each time.
            var seriesDefinitions = new List<Tuple<IDataSeries, Axis, Axis>>(seriesToAdd.Count());
            foreach (IDataSeries series in seriesToAdd)
            {
                // Every series in the batch is bound to the graph's currently active axes,
                // captured here so the background task never touches Axis objects.
                Axis activeXAxis = graph.ActiveAxisX;
                Axis activeYAxis = graph.ActiveAxisY;

                // If the series wants to use the color to set the color for the Y axis captions,
                // make it so (Speed/Heart rate series)
                if (series.IsYAxisUsingSeriesColor)
                {
                    // The brush is frozen so the same instance can be assigned to both axis
                    // properties. When several series in one batch set IsYAxisUsingSeriesColor,
                    // the last one decides the Y axis colour.
                    var seriesBrush = new SolidColorBrush(series.Color);
                    seriesBrush.Freeze();

                    activeYAxis.TickBrush = seriesBrush;
                    activeYAxis.LabelForeground = seriesBrush;
                }

                seriesDefinitions.Add(new Tuple<IDataSeries, Axis, Axis>(series, activeXAxis, activeYAxis));
            }

            // Get AxisX, we will use the same for all series in the group
            var xr = graph.ActiveAxisX.ActualRange;
            // The moving window size is taken from the enclosing Chart, not from this Deck's
            // MovingWindowSize property.
            var mvsize = this.FindVisualParent<Chart>(int.MaxValue).MovingWindowSize;

            // DataSeriesInfo construction runs on a thread-pool thread. The axes, the X range and
            // the window size are all read on the UI thread beforehand, so the task only uses
            // values already captured.
            Task.Factory.StartNew(() =>
            {
                List<DataSeriesInfo> newDataSeriesInfos = new List<DataSeriesInfo>(seriesDefinitions.Count());

                // A series without MergeOrder sorts as 0. OrderBy is stable, so series with equal
                // keys keep their order within the batch.
                foreach (var seriesDef in seriesDefinitions.OrderBy(c=>c.Item1.MergeOrder.HasValue ? c.Item1.MergeOrder.Value : 0))
                {
                    // The axis array is always ordered X first, then Y.
                    newDataSeriesInfos.Add(new DataSeriesInfo(seriesDef.Item1, new Axis[] { seriesDef.Item2, seriesDef.Item3 }, xr, mvsize));
                }

                // The list is changed only back on the dispatcher thread, because DataSeriesInfos
                // is the graph's collection and its change notifications reach UI bindings.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Series removed while their infos were being built are dropped here.
                    foreach (var info in newDataSeriesInfos.ToArray())
                    {
                        if (!pendingSeries.Remove(info.DataSeries))
                        {
                            newDataSeriesInfos.Remove(info);
                            info.Dispose();
                        }
                    }

                    // If first series added update DataSeriesInfos.
                    // Direct add won't be animated
                    if (DataSeriesInfos is not null)
                    {
                        // When the list is empty the batch goes in with one AddRange, in
                        // MergeOrder order rather than legend order. Only later batches are placed
                        // by CompareLegendOrder.
                        if (DataSeriesInfos.Count == 0)
                        {
                            DataSeriesInfos.AddRange(newDataSeriesInfos);
                        }
                        else
                        {
                            // Insert the new series in order
                            foreach (var series in newDataSeriesInfos)
                            {
                                // Linear scan for the first existing entry the new series does not
                                // sort after by CompareLegendOrder. New series go before existing
                                // equals. For example, with existing legend orders 1 and 3 and a
                                // new series of order 2, the compare is positive against 1 and not
                                // positive against 3, so it is inserted at index 1. Each insert
                                // scans the whole list, so the cost grows with existing count
                                // times batch size.
                                int newItemInsertIndex = 0;
                                while (newItemInsertIndex < DataSeriesInfos.Count && series.DataSeries.CompareLegendOrder(DataSeriesInfos[newItemInsertIndex].DataSeries) > 0)
                                {
                                    newItemInsertIndex++;
                                }
                                DataSeriesInfos.Insert(newItemInsertIndex, series);
                            }
                        }
                    }

                    // Resuming is queued at Background priority, after this insertion callback.
                    // This pairs the SuspendLineUpdates made before the task started, so line
                    // updates stay suspended until every new info is in the list and
                    // higher-priority layout and render work has run.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            graph.ResumeLineUpdates(false);
                        }), DispatcherPriority.Background);

                }), DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Removes a sequence of Data Series from the Graph.
        /// </summary>
        /// <param name="seriesToRemove"></param>
        public void RemoveDataSeries(IEnumerable<IDataSeries> seriesToRemove)
        {
            // Stop reacting to events from DataSeries which are being removed
            seriesToRemove.ToList().ForEach(c => c.PropertyChanged -= DataSeries_PropertyChanged);
            pendingSeries.ExceptWith(seriesToRemove);

            // We are removing this Series from the Graph.
            graph.SuspendLineUpdates();

            // Keep references to removed series infos to update the merge groups of the remaining series
            var removedSeriesInfos = new List<DataSeriesInfo>();

            // Remove any DataSeriesInfos associated with this DataSeries
            foreach (DataSeriesInfo seriesInfo in DataSeriesInfos.Where(d => seriesToRemove.Contains(d.DataSeries)).ToArray())
            {
                // Remove the series
                removedSeriesInfos.Add(seriesInfo);
                // The info is removed from the list before it is disposed, so bindings let go of
                // it before its resources are released.
                DataSeriesInfos.Remove(seriesInfo);
                seriesInfo.Dispose();
            }

            // Make sure we only alter Merge information for the rest of the series if it is required,
            // to prevent unnecessary recalculations
            for (int i = 0; i < DataSeriesInfos.Count; ++i)
            {
                // DataSeriesRemoved runs on every remaining info, once for each removed series
                // whose YAxisKey no remaining series shares. Removing one of two series with the
                // same key leaves the merge groups untouched.
                DataSeriesInfo dataSeriesInfo = DataSeriesInfos[i];

                // Only focus on series which were in the same merge group as the removed ones
                foreach (var removedSeriesInfo in removedSeriesInfos)
                {
                    // If removed series was the last series with given YAxisKey, remove the series from merge group
                    if (!DataSeriesInfos.Any(c => c.DataSeries != removedSeriesInfo.DataSeries && c.DataSeries.YAxisKey == removedSeriesInfo.DataSeries.YAxisKey))
                    {
                        dataSeriesInfo.DataSeriesRemoved(removedSeriesInfo.DataSeries);
                    }
                }

            }

            // Unlike AddDataSeries, updates resume synchronously here, because removal is done
            // entirely on the calling thread.
            graph.ResumeLineUpdates(false);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Event handler for the Unloaded event.  This is where we remove the references to the DataSeries,
        /// so that the memory used for the DataSeries is released.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Notify the graph that we're unloading the Deck.  The Graph will use this information to decide
            // if it needs to recreate the DataSeriesInfos when a new Deck is loaded due to the user switching tabs.
            if (graph != null)
            {
                // This flag is true only while this handler runs. The finally block clears it even
                // if releasing the series throws.
                graph.DeckUnloading = true;
            }

            try
            {
                // If our parents are tabs, then we don't know that we're closing the parent tab, only that we're
                // leaving the current one.  In this case, leave the data intact (it shouldn't take that much memory
                // and the user may stay on the tab for a while leaving memory allocated unnecessarily).  However, if our
                // parent doesn't contain tabs, then we know that we're closing the form, so we remove the DataSeries
                // references.
                if (!(DataContext is System.Collections.IEnumerable))
                {
                    // Remove all DataSeries and DataSeriesInfos collections, to allow GC to release memory.
                    DataSeriesInfos?.ToArray().ToList().ForEach(d => DataSeriesInfos.Remove(d));
                    // Clearing the reference detaches this Deck from the graph's collection. Later
                    // AddDataSeries calls are then queued until OnApplyTemplate assigns it again.
                    DataSeriesInfos = null;
                    // The handler stays attached in the tab case, so every later unload is handled
                    // again.
                    Unloaded -= OnUnloaded;
                }
            }
            finally
            {
                if (graph != null)
                {
                    // Always reset, so the graph does not treat later operations as part of an
                    // unload.
                    graph.DeckUnloading = false;
                }
            }
        }

        #endregion
    }
}
