using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.DataTypes;

namespace Melmevo.Charts
{
    /// <summary>
    /// One series as a graph draws it: the series, the X and Y axes it is drawn against, the X and
    /// Y extent of its data and a pyramid of subsampled levels (level 0 is the data itself), kept
    /// up to date as points are appended. Changes of the series are passed on with this info as
    /// sender.
    /// </summary>
    public class DataSeriesInfo : INotifyPropertyChanged, INotifyCollectionChanged, IDisposable
    {
        private const string MergedCaptionSeparator = ", ";

        private readonly List<ISubsampledDataInfo> subsampleLibrary = new List<ISubsampledDataInfo>();

        public DataSeriesInfo(IDataSeries dataSeries, Axis[] axes, Range<double> previousXAxisRange, double movingWindowSize)
        {
            DataSeries = dataSeries;
            Axes = axes;
            PreviousXAxisRange = previousXAxisRange;
            MovingWindowSize = movingWindowSize;
            Resubsample();
            dataSeries.PropertyChanged += OnDataSeriesPropertyChanged;
            dataSeries.CollectionChanged += OnDataSeriesCollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IDataSeries DataSeries { get; }

        /// <summary>The X and Y axes the series is drawn against.</summary>
        public Axis[] Axes { get; }

        /// <summary>The X axis range when the series was added.</summary>
        public Range<double> PreviousXAxisRange { get; }

        public double MovingWindowSize { get; }

        public Range<double> MinMaxX { get; private set; }

        public Range<double> MinMaxY { get; private set; }

        /// <summary>The series' own step, else the step found in its data.</summary>
        public double Step => DataSeries.Step ?? (subsampleLibrary.Count > 0 ? subsampleLibrary[0].Step : 0.0);

        public bool IsEmpty => DataSeries.Data == null || DataSeries.Data.Count == 0;

        /// <summary>The series comes with its own Y range, so its Y axis does not follow the data.</summary>
        public bool HasCustomYAxisRangeSet => !DataSeries.DefaultRangeY.IsEmpty;

        public Color Color => DataSeries.Color;

        public LineMode LineMode => DataSeries.LineMode;

        public double PointRadius => DataSeries.PointRadius;

        public bool MinMaxVisibleWhenActive => DataSeries.MinMaxVisibleWhenActive;

        /// <summary>Guards <see cref="SubsampleLibrary"/> while it is rebuilt.</summary>
        public ReaderWriterLockSlim SubsampledDataLock { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>The levels from the data itself (first) to the coarsest (last).</summary>
        internal IList<ISubsampledDataInfo> SubsampleLibrary => subsampleLibrary;

        private Axis XAxis => Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Horizontal);

        private Axis YAxis => Axes.FirstOrDefault(a => a != null && a.Orientation == Orientation.Vertical);

        /// <summary>Gives the axes the names of the series' axes.</summary>
        public void RefreshAxes()
        {
            if (XAxis != null && DataSeries.XAxisName != null)
            {
                XAxis.AxisName = DataSeries.XAxisName;
            }

            if (YAxis != null && DataSeries.YAxisName != null && !CaptionParts(YAxis.AxisName).Contains(DataSeries.YAxisName))
            {
                YAxis.AxisName = DataSeries.YAxisName;
            }
        }

        /// <summary>
        /// A Y axis shared with other series shows all their Y names: this series' name is added
        /// to the caption when it is not there yet.
        /// </summary>
        public void MergeYAxisCaptionIfRequired()
        {
            Axis yAxis = YAxis;
            if (yAxis == null || string.IsNullOrEmpty(DataSeries.YAxisName))
            {
                return;
            }

            List<string> parts = CaptionParts(yAxis.AxisName);
            if (!parts.Contains(DataSeries.YAxisName))
            {
                parts.Add(DataSeries.YAxisName);
                yAxis.AxisName = string.Join(MergedCaptionSeparator, parts);
            }
        }

        /// <summary>Takes the Y name of a removed series out of this series' Y axis caption.</summary>
        public void DataSeriesRemoved(IDataSeries removedDataSeries)
        {
            Axis yAxis = YAxis;
            if (yAxis == null || removedDataSeries == null || removedDataSeries.YAxisName == DataSeries.YAxisName)
            {
                return;
            }

            List<string> parts = CaptionParts(yAxis.AxisName);
            if (parts.Remove(removedDataSeries.YAxisName))
            {
                yAxis.AxisName = string.Join(MergedCaptionSeparator, parts);
            }
        }

        public void Dispose()
        {
            DataSeries.PropertyChanged -= OnDataSeriesPropertyChanged;
            DataSeries.CollectionChanged -= OnDataSeriesCollectionChanged;
        }

        private static List<string> CaptionParts(string caption)
        {
            return string.IsNullOrEmpty(caption)
                ? new List<string>()
                : caption.Split(new[] { MergedCaptionSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private IDataInfo CreateDataInfo(IList data)
        {
            return DataSeries.DataType == typeof(KeyValuePair<double, double>)
                ? new DataInfoKeyValuePair(DataSeries, data)
                : DataInfoFactory.Create(DataSeries, data);
        }

        /// <summary>Builds the levels again from all the data.</summary>
        private void Resubsample()
        {
            SubsampledDataLock.EnterWriteLock();
            try
            {
                IList data = DataSeries.Data ?? new List<IDataPoint>();
                Subsampling.SubsampleMultilevelAllData(subsampleLibrary, CreateDataInfo(data), out Range<double> minMaxY);
                MinMaxY = minMaxY;
                MinMaxX = data.Count == 0 ? Range<double>.Empty : Subsampling.GetMinMaxX(DataSeries);
            }
            finally
            {
                SubsampledDataLock.ExitWriteLock();
            }
        }

        /// <summary>Appended points only extend the levels; any other change rebuilds them.</summary>
        private void OnDataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && subsampleLibrary.Count > 0)
            {
                SubsampledDataLock.EnterWriteLock();
                try
                {
                    Subsampling.SubsampleMultilevelNewDataOnly(subsampleLibrary, CreateDataInfo(DataSeries.Data), CreateDataInfo(e.NewItems), subsampleLibrary[0], out Range<double> minMaxY);
                    MinMaxY = minMaxY;
                    MinMaxX = Subsampling.GetMinMaxX(DataSeries);
                }
                finally
                {
                    SubsampledDataLock.ExitWriteLock();
                }
            }
            else
            {
                Resubsample();
            }

            CollectionChanged?.Invoke(this, e);
        }

        private void OnDataSeriesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDataSeries.Data))
            {
                Resubsample();
            }

            PropertyChanged?.Invoke(this, e);
        }
    }
}
