using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;

namespace Melmevo.Charts
{
    /// <summary>
    /// A DataSeries represents all the data for a single line/channel on a chart.
    /// </summary>
    public class DataSeries<T> : ChartData, IDataSeries, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Identifies the X and Y axes of a chart.
        /// </summary>
        private int graphIndex = -1;

        /// <summary>
        /// If it has a value, it stores OriginalIndex for reverting
        /// </summary>
        private int? originalGraphIndex;

        /// <summary>
        /// The data quality for this DataSeries.
        /// </summary>
        private DataQuality dataQuality;

        /// <summary>
        /// The mode of the X (bottom) axis.
        /// </summary>
        private AxisMode xAxisMode = AxisMode.Time;

        /// <summary>
        /// The mode of the Y (left/right) axes.
        /// </summary>
        private AxisMode yAxisMode;

        /// <summary>
        /// The label format of the X (bottom) axis.
        /// </summary>
        private string xAxisLabelFormat = "g";

        /// <summary>
        /// The label format of the Y (left/right) axes.
        /// </summary>
        private string yAxisLabelFormat = "g";

        /// <summary>
        /// The label mode of the X (bottom) axis.
        /// </summary>
        private LabelMode xAxisLabelMode;

        /// <summary>
        /// The label mode of the Y (left/right) axes.
        /// </summary>
        private LabelMode yAxisLabelMode;

        /// <summary>
        /// The graph index of the Y axis
        /// </summary>
        private int yAxisGraphIndex;

        /// <summary>
        /// Determines whether or not the Y axis associated with this series is displayed. 
        /// </summary>
        private bool isYAxisDisplayed = true;

        /// <summary>
        /// Determines whether or not the Y axis associated with this series should be displayed in the series color.
        /// </summary>
        private bool isYAxisUsingSeriesColor;

        /// <summary>
        /// The Y axis when being docked.
        /// </summary>
        private Dock yAxisDock;

        /// <summary>
        /// Determines if the Y axis label should be mirrored so that
        /// it can be viewed properly when the chart is rotated.
        /// </summary>
        private bool mirroredYAxis;

        /// <summary>
        /// If this series does not show up in the legend.
        /// </summary>
        private bool isHiddenFromLegend;

        /// <summary>
        /// Determines whether the colour of this series can be changed from the legend.
        /// </summary>
        private bool canChangeColourInLegend;

        /// <summary>
        /// If its a merged axis, store the colour before merging for reversion
        /// </summary>
        private Color? originalColourBeforeMerging;

        /// <summary>
        /// Displays the Min and Max markers when this item is active.
        /// </summary>
        private bool minMaxVisibleWhenActive;

        /// <summary>
        /// While true, originalColourBeforeMerging holds the colour to restore when the merge is
        /// undone.
        /// </summary>
        private bool isMergedWithOtherIndex;

        /// <summary>
        /// The color of the series.
        /// </summary>
        private Color color = Colors.Transparent;

        /// <summary>
        /// True when Color was set while a pre-merge colour snapshot was held.
        /// SetColorIfNotGivenCustomColor then leaves the visible colour alone.
        /// </summary>
        private bool customColorGivenForTheSeries = false;

        /// <summary>
        /// The radius of the marker points.
        /// </summary>
        private double pointRadius = 0.5;

        /// <summary>
        /// A collection of vertical/horizontal threshold lines.
        /// </summary>
        private readonly Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine> thresholdLines = new Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine>();
        private readonly Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine> verticalThresholdLines = new Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine>();

        /// <summary>
        /// A lock used to avoid the data being accessed whilst being modified.
        /// </summary>
        private readonly ReaderWriterLockSlim dataLock = new ReaderWriterLockSlim();

        /// <summary>
        /// The Range of the X axis that is currently being displayed.
        /// </summary>
        private Range<double> displayedRangeX;

        /// <summary>
        /// The Range of the Y axis that is currently being displayed.
        /// </summary>
        private Range<double> displayedRangeY;
        /// <summary>
        /// Y range saved for the merge, put back by RestoreOriginalIndex unless the merge order is
        /// 0.
        /// </summary>
        private Range<double> displayedRangeYBeforeMerge;

        /// <summary>
        /// The Range of the X axis that is currently being displayed.
        /// </summary>
        private Range<double> actualDisplayedRangeX;

        /// <summary>
        /// The Range of the Y axis that is currently being displayed.
        /// </summary>
        private Range<double> actualDisplayedRangeY;

        private Range<double> defaultRangeY;

        /// <summary>
        /// The Increment for each step of data.
        /// </summary>
        private double? step;

        /// <summary>
        /// The data points of the series.
        /// </summary>
        private IList<T> dataPoints;
        private readonly List<T> dataPointList;
        private readonly Melmevo.DataTypes.Win.ObservableRangeCollection<T> dataPointObservableCollection;

        /// <summary>
        /// The list of data used by the graph.
        /// </summary>
        public IList Data
        {
            // The stored list must implement the non-generic IList for this cast to succeed.
            get => (IList)dataPoints;
            set
            {
                // The value must be an IList<T>, or this throws InvalidCastException. The typed
                // references and the collection-changed subscription made in the constructor are
                // not updated here.
                dataPoints = (IList<T>)value;

                PropertyChanged.Raise(this, "Data");
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Func<object, double> getX;
        private readonly Func<object, double> getY;
        private readonly Func<object, IDataPoint> getDataPoint;
        private readonly Func<int, double> getXAtIndex;
        private readonly Func<int, double> getYAtIndex;
        private readonly Func<int, IDataPoint> getDataPointAtIndex;


        /// <summary>
        /// A lock used to avoid the data being accessed whilst being modified.
        /// </summary>
        public ReaderWriterLockSlim DataLock => dataLock;
        public virtual int? LegendSortOrder { get => legendSortOrder; set => legendSortOrder = value; }

        /// <summary>
        /// The name of the series.
        /// </summary>
        public string SeriesName
        {
            get => seriesName;
            set
            {
                seriesName = value;

                PropertyChanged.Raise(this, "SeriesName");
            }
        }
        /// <summary>
        /// The key of the series.
        /// </summary>
        public string SeriesKey
        {
            get => seriesKey;
            set
            {
                seriesKey = value;

                PropertyChanged.Raise(this, "SeriesKey");
            }
        }

        public bool UsedJustForlegend { get; set; }
        /// <summary>
        /// The legend text.the text shown in legend when series name is hidden from legend
        /// </summary>
        public string LegendText
        {
            get => legendText;
            set
            {
                legendText = value;

                PropertyChanged.Raise(this, "LegendText");
            }
        }

        private string seriesName;
        private string seriesKey;
        private string legendText;

        /// <summary>
        /// Determines how the line is drawn to each data point.
        /// </summary>
        private LineMode lineMode;

        /// <summary>
        /// The name of the X axis.
        /// </summary>
        private string xAxisName;

        /// <summary>
        /// The name of the Y axis.
        /// </summary>
        private string yAxisName;

        /// <summary>
        /// Determines how the line is drawn to each data point.
        /// </summary>
        public LineMode LineMode
        {
            get => lineMode;
            set
            {
                lineMode = value;

                PropertyChanged.Raise(this, "LineMode");
            }
        }

        /// <summary>
        /// The name of the X axis.
        /// </summary>
        public string XAxisName
        {
            get => xAxisName;
            set
            {
                xAxisName = value;

                PropertyChanged.Raise(this, "XAxisName");
            }
        }

        /// <summary>
        /// The name of the Y axis.
        /// </summary>
        public string YAxisName
        {
            get => yAxisName;
            set
            {
                yAxisName = value;

                PropertyChanged.Raise(this, "YAxisName");
            }
        }

        /// <summary>
        /// The Lookup key for X axis.
        /// </summary>
        private string xAxisKey;
        public string XAxisKey
        {
            get => xAxisKey;
            set
            {
                xAxisKey = value;

                PropertyChanged.Raise(this, "XAxisKey");
            }
        }

        /// <summary>
        /// The Lookup key for Y axis.
        /// </summary>
        private string yAxisKey;
        public string YAxisKey
        {
            get => yAxisKey;
            set
            {
                yAxisKey = value;

                PropertyChanged.Raise(this, "YAxisKey");
            }
        }

        /// <summary>
        /// The mode of the X (bottom) axis.
        /// </summary>
        public AxisMode XAxisMode
        {
            get => xAxisMode;
            set
            {
                xAxisMode = value;

                PropertyChanged.Raise(this, "XAxisMode");

                // Choosing Time mode overwrites any label format set earlier with "W". Set a
                // custom format after the mode to keep it. The field's initial Time value bypasses
                // this setter, so the default format stays "g".
                if (value == AxisMode.Time) { XAxisLabelFormat = "W"; }
            }
        }

        /// <summary>
        /// The mode of the Y (left/right) axes.
        /// </summary>
        public AxisMode YAxisMode
        {
            get => yAxisMode;
            set
            {
                yAxisMode = value;

                PropertyChanged.Raise(this, "YAxisMode");

                // Same rule as XAxisMode: Time mode replaces the current Y label format with "W".
                if (value == AxisMode.Time) { YAxisLabelFormat = "W"; }
            }
        }

        /// <summary>
        /// The label format of the X (bottom) axis.
        /// </summary>
        public string XAxisLabelFormat
        {
            get => xAxisLabelFormat;
            set
            {
                xAxisLabelFormat = value;

                PropertyChanged.Raise(this, "XAxisLabelFormat");
            }
        }

        /// <summary>
        /// The label format of the Y (left/right) axes.
        /// </summary>
        public string YAxisLabelFormat
        {
            get => yAxisLabelFormat;
            set
            {
                yAxisLabelFormat = value;

                PropertyChanged.Raise(this, "YAxisLabelFormat");
            }
        }

        /// <summary>
        /// The label mode of the X (bottom) axis.
        /// </summary>
        public LabelMode XAxisLabelMode
        {
            get => xAxisLabelMode;
            set
            {
                xAxisLabelMode = value;

                PropertyChanged.Raise(this, "XAxisLabelMode");
            }
        }

        /// <summary>
        /// The label mode of the Y (left/right) axes.
        /// </summary>
        public LabelMode YAxisLabelMode
        {
            get => yAxisLabelMode;
            set
            {
                yAxisLabelMode = value;

                PropertyChanged.Raise(this, "YAxisLabelMode");
            }
        }

        /// <summary>
        /// The graph index of the Y axis
        /// </summary>
        public int YAxisGraphIndex
        {
            get => yAxisGraphIndex;
            set
            {
                yAxisGraphIndex = value;

                PropertyChanged.Raise(this, "YAxisGraphIndex");
            }
        }

        /// <summary>
        /// Determines whether or not this series should have its Y axis displayed separately.
        /// </summary>
        private bool separateYAxis;
        public bool SeparateYAxis
        {
            get => separateYAxis;
            set
            {
                separateYAxis = value;

                PropertyChanged.Raise(this, "SeparateYAxis");
            }
        }

        /// <summary>
        /// Determines whether or not this series should have its Y axis displayed in this series color.
        /// </summary>
        public bool IsYAxisUsingSeriesColor
        {
            get => isYAxisUsingSeriesColor;
            set
            {
                isYAxisUsingSeriesColor = value;

                PropertyChanged.Raise(this, "IsYAxisUsingSeriesColor");
            }
        }

        /// <summary>
        /// Determines whether or not the Y axis associated with this series is displayed. 
        /// </summary>
        public bool IsYAxisVisible
        {
            get => isYAxisDisplayed;
            set
            {
                isYAxisDisplayed = value;

                PropertyChanged.Raise(this, "IsYAxisVisible");
            }
        }

        /// <summary>
        /// The Y axis when being docked.
        /// </summary>
        public Dock YAxisDock
        {
            get => yAxisDock;
            set
            {
                yAxisDock = value;

                PropertyChanged.Raise(this, "YAxisDock");
            }
        }

        /// <summary>
        /// Determines if the Y axis label should be mirrored so that
        /// it can be viewed properly when the chart is rotated.
        /// </summary>
        public bool MirroredYAxis
        {
            get => mirroredYAxis;
            set
            {
                mirroredYAxis = value;

                PropertyChanged.Raise(this, "MirroredYAxis");
            }
        }

        /// <summary>
        /// If this series does not show up in the legend.
        /// </summary>
        public bool IsHiddenFromLegend
        {
            get => isHiddenFromLegend;
            set
            {
                isHiddenFromLegend = value;

                PropertyChanged.Raise(this, "IsHiddenFromLegend");
            }
        }

        /// <summary>
        /// The color of the series.
        /// </summary>
        public Color Color
        {
            get => color;
            set
            {
                color = value;

                PropertyChanged.Raise(this, "Color");

                // A colour set while a pre-merge colour is held counts as a custom colour for the
                // merged state. A colour set with no snapshot clears the flag, so only colours
                // chosen during a merge are protected from SetColorIfNotGivenCustomColor.
                customColorGivenForTheSeries = originalColourBeforeMerging != null;
                OnColorChanged();
            }
        }

        /// <summary>
        /// Determines whether the colour of this series can be changed from the legend.
        /// </summary>
        public bool CanChangeColourInLegend
        {
            get => canChangeColourInLegend;
            set
            {
                canChangeColourInLegend = value;

                PropertyChanged.Raise(this, "CanChangeColourInLegend");
            }
        }

        /// <summary>
        /// The radius of the marker points.
        /// </summary>
        public double PointRadius
        {
            get => pointRadius;
            set
            {
                pointRadius = value;

                PropertyChanged.Raise(this, "PointRadius");
            }
        }

        /// <summary>
        /// Displays the Min and Max markers when this item is active.
        /// </summary>
        public bool MinMaxVisibleWhenActive
        {
            get => minMaxVisibleWhenActive;
            set
            {
                minMaxVisibleWhenActive = value;

                PropertyChanged.Raise(this, "MinMaxVisibleWhenActive");
            }
        }

        /// <summary>
        /// A collection of vertical/horizontal threshold lines.
        /// </summary>
        public Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine> ThresholdLines => thresholdLines;
        public Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine> VerticalThresholdLines => verticalThresholdLines;

        /// <summary>
        /// The Range of the X axis that is currently being displayed.
        /// </summary>
        public Range<double> DisplayedRangeX
        {
            get => displayedRangeX;
            set
            {
                displayedRangeX = value;

                PropertyChanged.Raise(this, "DisplayedRangeX");
            }
        }

        /// <summary>
        /// The Range of the Y axis that is currently being displayed.
        /// </summary>
        public Range<double> DisplayedRangeY
        {
            get => displayedRangeY;
            set
            {
                displayedRangeY = value;

                PropertyChanged.Raise(this, "DisplayedRangeY");
            }
        }
        public Range<double> DefaultRangeY
        {
            get => defaultRangeY;
            set
            {
                defaultRangeY = value;

                PropertyChanged.Raise(this, "DefaultRangeY");
            }
        }
        public Range<double> DisplayedRangeYBeforeMerge
        {
            get => displayedRangeYBeforeMerge;
            set
            {
                displayedRangeYBeforeMerge = value;

                PropertyChanged.Raise(this, "DisplayedRangeYBeforeMerge");
            }
        }

        /// <summary>
        /// The Range of the X axis that is currently being displayed.
        /// </summary>
        public Range<double> ActualDisplayedRangeX
        {
            get => actualDisplayedRangeX;
            set
            {
                actualDisplayedRangeX = value;

                PropertyChanged.Raise(this, "ActualDisplayedRangeX");
            }
        }

        /// <summary>
        /// The Range of the Y axis that is currently being displayed.
        /// </summary>
        public Range<double> ActualDisplayedRangeY
        {
            get => actualDisplayedRangeY;
            set
            {
                actualDisplayedRangeY = value;

                PropertyChanged.Raise(this, "ActualDisplayedRangeY");
            }
        }

        /// <summary>
        /// The data quality for this DataSeries.
        /// </summary>
        public DataQuality DataQuality
        {
            get => dataQuality;
            set
            {
                dataQuality = value;

                PropertyChanged.Raise(this, "DataQuality");
            }
        }

        /// <summary>
        /// Identifies the X and Y axes of a chart.
        /// </summary>
        public int GraphIndex
        {
            get => graphIndex;
            set
            {
                // An unchanged value raises no event and does not call OnGraphIndexChanged.
                if (graphIndex != value)
                {
                    graphIndex = value;

                    // Captures the first index ever assigned, which is the first change away from
                    // -1. Later changes leave it alone, so RestoreOriginalIndex can return here.
                    // Assigning -1 first is a no-op and captures nothing.
                    if (!originalGraphIndex.HasValue) { originalGraphIndex = graphIndex; }

                    PropertyChanged.Raise(this, "GraphIndex");

                    OnGraphIndexChanged();
                }
            }
        }

        //Index where it stored the value
        public int? OriginalGraphIndex
        {
            get => originalGraphIndex;
            set => originalGraphIndex = value;
        }
        /// <summary>
        /// False until an index has been captured. After that, true whenever the series has been
        /// moved off its first index.
        /// </summary>
        public bool OriginalIndexChanged
        {
            get
            {
                if (OriginalGraphIndex.HasValue)
                {
                    return OriginalGraphIndex.Value != GraphIndex;
                }
                return false;
            }
        }

        /// <summary>
        /// The Increment for each step of data.
        /// </summary>
        public double? Step
        {
            get => step;
            set
            {
                step = value;

                PropertyChanged.Raise(this, "Step");
            }
        }

        /// <summary>
        /// Gets the Type of the data point
        /// </summary>
        public Type DataType => typeof(T);

        /// <summary>
        /// These delegates hide whether T is a KeyValuePair or an IDataPoint, so callers can read X
        /// and Y without knowing T.
        /// </summary>
        public Func<object, double> GetX => getX;
        public Func<object, double> GetY => getY;
        public Func<object, IDataPoint> GetDataPoint => getDataPoint;
        public Func<int, double> GetXAtIndex => getXAtIndex;
        public Func<int, double> GetYAtIndex => getYAtIndex;
        public Func<int, IDataPoint> GetDataPointAtIndex => getDataPointAtIndex;
        private int? legendSortOrder;
        private int? mergeOrder;
        public int? MergeOrder
        {
            get => mergeOrder;
            set
            {
                // Raises no PropertyChanged. Callers use OnMergeOrderChanged to propagate a
                // change.
                if (mergeOrder != value)
                {
                    mergeOrder = value;
                }
            }
        }
        public bool IsMergedWithOtherIndex
        {
            get => isMergedWithOtherIndex;
            set
            {
                if (isMergedWithOtherIndex != value)
                {
                    isMergedWithOtherIndex = value;
                    // The colour is snapshotted only on a false-to-true change. Setting false does
                    // not clear the snapshot; RestoreOriginalIndex does that itself.
                    if (isMergedWithOtherIndex)
                    {
                        originalColourBeforeMerging = color;
                    }
                }
            }
        }
        public bool CustomColorGivenForTheSeries => customColorGivenForTheSeries;

        private bool sharp = false;
        public bool Sharp
        {
            get => sharp;
            set { sharp = value; }
        }

        private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Instantiates a data series with no data points
        /// </summary>
        private DataSeries()
        {
            // Accessors are chosen once per T. KeyValuePair<double, double> uses Key as X and
            // Value as Y. Any other T must implement IDataPoint, or the casts throw
            // InvalidCastException when an accessor is called.
            if (typeof(T) == typeof(KeyValuePair<double, double>))
            {
                getX = obj => ((KeyValuePair<double, double>)obj).Key;
                getY = obj => ((KeyValuePair<double, double>)obj).Value;
                getDataPoint = obj => new DataPoint(((KeyValuePair<double, double>)obj));
                // The index accessors read the dataPoints field at call time, so they follow a
                // list swapped in through Data. This branch also needs the list to implement the
                // non-generic IList.
                getXAtIndex = i => ((KeyValuePair<double, double>)((IList)dataPoints)[i]).Key;
                getYAtIndex = i => ((KeyValuePair<double, double>)((IList)dataPoints)[i]).Value;
                getDataPointAtIndex = i => new DataPoint(((KeyValuePair<double, double>)((IList)dataPoints)[i]));
            }
            else
            {
                getX = obj => ((IDataPoint)obj).X;
                getY = obj => ((IDataPoint)obj).Y;
                getDataPoint = obj => (IDataPoint)obj;
                getXAtIndex = i => ((IDataPoint)dataPoints[i]).X;
                getYAtIndex = i => ((IDataPoint)dataPoints[i]).Y;
                getDataPointAtIndex = i => (IDataPoint)dataPoints[i];
            }
        }

        /// <summary>
        /// Initialises a new instance of the DataSeries class with the given data points.
        /// </summary>
        /// <param name="data">The data points.</param>
        public DataSeries(IList<T> data)
            : this()
        {
            dataPoints = data;
            // At most one of these is non-null. Each stays fixed for the life of the series and
            // decides how the thread-safe add methods append and notify.
            dataPointList = data as List<T>;
            dataPointObservableCollection = data as Melmevo.DataTypes.Win.ObservableRangeCollection<T>;

            // Forwards the list's own change events as this series' CollectionChanged. Dispose
            // removes the handler from whatever list Data holds at that time.
            if (data is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged += OnDataCollectionChanged;
            }
        }

        /// <summary>
        /// Initialises a new instance of the DataSeries class with the given data points.
        /// </summary>
        /// <param name="data">The data points.</param>
        internal DataSeries(IList<T> data, bool local)
            : this(data)
        {
            Local = local;
        }

        public bool IsMouseOver { get; set; }

        protected virtual void OnGraphIndexChanged()
        {

        }

        public virtual void OnMergeOrderChanged(DataSeriesCollection mergedCollection)
        {

        }

        protected virtual void OnColorChanged()
        {

        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            if (beginInvoke)
            {
                PropertyChanged?.BeginInvoke(this, new PropertyChangedEventArgs(propertyName), null, null);
            }
            else
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// While merged, the given colour replaces the snapshot that RestoreOriginalIndex will put
        /// back. The visible colour changes only if no custom colour was set during the merge. It
        /// writes the field directly, so the custom-colour flag keeps its value. When not merged,
        /// it goes through the Color setter, which clears that flag.
        /// </summary>
        public void SetColorIfNotGivenCustomColor(Color color)
        {
            if (originalColourBeforeMerging != null)
            {
                originalColourBeforeMerging = color;
                if (!customColorGivenForTheSeries)
                {
                    this.color = color;
                    PropertyChanged.Raise(this, "Color");
                }
            }
            else
            {
                Color = color;
            }
        }

        /// <summary>
        /// Adds a range of new data to the end of the existing data and raises a notification that the
        /// data has been added along with the start index at which the new data was added.
        /// </summary>
        /// <param name="newData">The data to add.</param>
        public void AddDataRangeThreadSafe(IEnumerable<T> newData)
        {
            // A series without a list ignores new data silently and does not take the lock.
            if (dataPoints == null)
                return;

            DataLock.EnterWriteLock();
            try
            {

            // An ObservableRangeCollection raises its own Add event, which reaches listeners
            // through the forwarded subscription. A List raises nothing, so the event is raised by
            // hand in the branches below.
            if (dataPointObservableCollection != null)
            {
                dataPointObservableCollection.AddRange(newData);
            }
            else if (dataPointList != null)
            {
                var added = newData.ToList();
                dataPointList.AddRange(added);

                // Listeners are called while the write lock is still held. With
                // ReaderWriterLockSlim's default no-recursion policy, a handler on this thread
                // that enters DataLock throws LockRecursionException.
                OnDataCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
            }
            else if (dataPoints != null)
            {
                var added = newData.ToList();
                foreach (var d in added)
                {
                    dataPoints.Add(d);
                }

                OnDataCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
            }

            }
            finally
            {
                DataLock.ExitWriteLock();
            }
        }

        
        /// <summary>
        /// Series with a LegendSortOrder sort before series without one, and lower orders come
        /// first. On a tie, or when both orders are null, MergeOrder decides, but only if both
        /// series have one. Examples: 2 vs 5 gives -1; 3 vs null gives -1; null vs null with merge
        /// orders 1 and 0 gives 1. A series of a different T compares as 0.
        /// </summary>
        public int CompareLegendOrder(IDataSeries Other)
        {
            if (Other is DataSeries<T> series)
            {
                if ((LegendSortOrder == null && series.LegendSortOrder == null) ||
                    (LegendSortOrder != null && series.LegendSortOrder != null && LegendSortOrder.Value == series.LegendSortOrder.Value))
                {
                    if (MergeOrder != null && Other.MergeOrder != null)
                    {
                        return MergeOrder.Value.CompareTo(Other.MergeOrder.Value);
                    }
                    return 0;
                }
                else if (LegendSortOrder != null &&  series.LegendSortOrder == null)
                {
                    return -1;
                }
                else if (LegendSortOrder == null && series.LegendSortOrder != null)
                {
                    return 1;
                }
                else if (LegendSortOrder != null && series.LegendSortOrder != null)
                {
                    return LegendSortOrder.Value.CompareTo(series.LegendSortOrder.Value);
                }
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Adds a new data point to the series.
        /// </summary>
        /// <param name="dataPoint">The new data point to be added.</param>
        public void AddDataThreadSafe(T dataPoint)
        {
            if (dataPoints == null)
                return;

            DataLock.EnterWriteLock();
            try
            {

            dataPoints.Add(dataPoint);

            // An ObservableRangeCollection notifies through the forwarded subscription. Every
            // other list gets a single-item Add event raised here.
            if (dataPointObservableCollection == null)
            {
                OnDataCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] { dataPoint }));
            }

            }
            finally
            {
                DataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the Min and Max Y values from the data in the currently displayed X range.
        /// </summary>
        /// <returns>The Range of Y values.</returns>
        public Range<double> GetMinMaxYInCurrentXZoomLevel()
        {
            // Bounds are inclusive, and DataLock is not taken here. Items must implement
            // IDataPoint, so a KeyValuePair series throws InvalidCastException. Example: points
            // (1,5), (2,-1), (3,4) with X range 1..2 give Y range -1..5.
            var xFilteredDataPoints = Data.Cast<IDataPoint>().Where(c => c.X >= ActualDisplayedRangeX.Min && c.X <= ActualDisplayedRangeX.Max).ToList();

            if (xFilteredDataPoints.Count > 0)
            {
                var minY = xFilteredDataPoints.Min(c => c.Y);
                var maxY = xFilteredDataPoints.Max(c => c.Y);

                return new Range<double>(minY, maxY);
            }

            // No point in range, or no data, returns the default range rather than throwing from
            // Min and Max on an empty list.
            return default(Range<double>);
        }
        public Range<double> GetMinMaxY()
        {
            // Same as above but over all points, with no X filter. An empty series returns the
            // default range.
            var xFilteredDataPoints = Data.Cast<IDataPoint>().ToList();

            if (xFilteredDataPoints.Count > 0)
            {
                var minY = xFilteredDataPoints.Min(c => c.Y);
                var maxY = xFilteredDataPoints.Max(c => c.Y);

                return new Range<double>(minY, maxY);
            }

            return default(Range<double>);
        }

        /// <summary>
        /// Sets AutoScale Y to specified values.
        /// </summary>
        public void SetAutoScaleY(Range<double> range)
        {
            DisplayedRangeY = range;
        }

        /// <summary>
        /// Clears any previous user defined scaling.
        /// </summary>
        public void ClearAutoScale()
        {
            // The default range marks that there is no user scaling.
            DisplayedRangeY = default(Range<double>);
        }
        /// <summary>
        /// Undoes a merge. The colour snapshot is cleared before Color is assigned, so the setter
        /// records the restored colour as not custom. If the order were swapped, the restored
        /// colour would be marked custom.
        /// </summary>
        public void RestoreOriginalIndex(DataSeriesCollection collection)
        {
            if (OriginalIndexChanged)
            {
                // Goes through the setter, so listeners and OnGraphIndexChanged see the move back.
                // The captured original index is kept.
                GraphIndex = OriginalGraphIndex.Value;
            }
            if (IsMergedWithOtherIndex && originalColourBeforeMerging != null)
            {
                var color = originalColourBeforeMerging.Value;
                originalColourBeforeMerging = null;
                Color = color;
            }

            IsMergedWithOtherIndex = false;
            // This is a lifted nullable comparison, so a null merge order also passes the test.
            // Only a series with merge order 0 keeps its current Y range; every other series gets
            // the range saved before the merge.
            if (mergeOrder != 0)
            {
                DisplayedRangeY = displayedRangeYBeforeMerge;
            }
            
            // Writes the field, not the property, so no DisplayedRangeYBeforeMerge change is
            // raised when the saved range is dropped.
            displayedRangeYBeforeMerge = default(Range<double>);
            MergeOrder = null;
            // MergeOrder raises nothing itself, so derived types learn of the reset only through
            // this call, made after the state is cleared.
            OnMergeOrderChanged(collection);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method if need to dispose anything
        /// </summary>
        /// <param name="disposing">It should be true if we are disposing DataSeriesCollection manually</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only unsubscribes from the list. A call with disposing false does nothing.
            if (disposing)
            {
                if (dataPoints is INotifyCollectionChanged observable)
                {
                    observable.CollectionChanged -= OnDataCollectionChanged;
                }
            }
        }
    }
}
