/*
 * Describes the contract for one plotted data series: its raw points, how X and Y values are read
 * from them, and its axis, legend, colour, range and merge settings. Because it extends
 * INotifyCollectionChanged and INotifyPropertyChanged, consumers can react both to changes in the
 * point collection and to changes in these settings. It is also IDisposable, so an implementer can
 * hold resources that its owner must release.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.Charts
{
    public interface IDataSeries : INotifyCollectionChanged, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The points are an untyped IList, so numeric values are read through the GetX, GetY and
        /// GetDataPoint delegates rather than by casting items directly.
        /// </summary>
        IList Data { get; }

        /// <summary>
        /// The lock is exposed next to Data so that code on different threads can coordinate reads
        /// and writes of the same list through one shared lock.
        /// </summary>
        ReaderWriterLockSlim DataLock { get; }

        string SeriesKey { get; set; }

        string SeriesName { get; set; }

        bool IsMouseOver { get; set; }

        bool UsedJustForlegend { get; set; }

        string LegendText { get; set; }

        bool Sharp { get; set; }

        LineMode LineMode { get; set; }

        DataQuality DataQuality { get; set; }

        int GraphIndex { get; set; }

        /// <summary>
        /// Nullable, so a series can report that no original index has been recorded, separately
        /// from its current GraphIndex.
        /// </summary>
        int? OriginalGraphIndex { get; set; }

        bool OriginalIndexChanged { get; }

        double? Step { get; set; }

        string XAxisName { get; set; }

        string XAxisKey { get; set; }

        string YAxisName { get; set; }

        string YAxisKey { get; set; }

        AxisMode XAxisMode { get; set; }

        AxisMode YAxisMode { get; set; }

        string XAxisLabelFormat { get; set; }

        string YAxisLabelFormat { get; set; }

        LabelMode XAxisLabelMode { get; set; }

        LabelMode YAxisLabelMode { get; set; }

        int YAxisGraphIndex { get; set; }

        bool SeparateYAxis { get; set; }

        bool IsYAxisUsingSeriesColor { get; set; }

        bool IsYAxisVisible { get; set; }

        Dock YAxisDock { get; set; }

        bool MirroredYAxis { get; set; }

        bool IsHiddenFromLegend { get; set; }

        int? MergeOrder { get; set; }

        bool IsMergedWithOtherIndex { get; set; }

        Color Color { get; set; }

        bool CanChangeColourInLegend { get; set; }

        double PointRadius { get; set; }

        bool MinMaxVisibleWhenActive { get; set; }

        Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine> ThresholdLines { get; }

        Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine> VerticalThresholdLines { get; }

        Melmevo.DataTypes.Range<double> DisplayedRangeX { get; set; }

        Melmevo.DataTypes.Range<double> DisplayedRangeY { get; set; }

        Melmevo.DataTypes.Range<double> DefaultRangeY { get; set; }

        Melmevo.DataTypes.Range<double> DisplayedRangeYBeforeMerge { get; set; }

        Melmevo.DataTypes.Range<double> ActualDisplayedRangeX { get; set; }

        Melmevo.DataTypes.Range<double> ActualDisplayedRangeY { get; set; }

        Type DataType { get; }

        bool CustomColorGivenForTheSeries { get; }

        /// <summary>
        /// Each delegate takes one item object from Data and returns its X value as a double.
        /// </summary>
        Func<object, double> GetX { get; }

        Func<object, double> GetY { get; }

        Func<object, IDataPoint> GetDataPoint { get; }

        /// <summary>
        /// These variants take an integer index instead of an item object.
        /// </summary>
        Func<int, double> GetXAtIndex { get; }

        Func<int, double> GetYAtIndex { get; }

        Func<int, IDataPoint> GetDataPointAtIndex { get; }

        void RestoreOriginalIndex(DataSeriesCollection collection);

        void OnMergeOrderChanged(DataSeriesCollection mergedCollection);

        int CompareLegendOrder(IDataSeries other);

        void SetAutoScaleY(Melmevo.DataTypes.Range<double> range);

        Melmevo.DataTypes.Range<double> GetMinMaxYInCurrentXZoomLevel();

        Melmevo.DataTypes.Range<double> GetMinMaxY();

        void ClearAutoScale();
    }
}
