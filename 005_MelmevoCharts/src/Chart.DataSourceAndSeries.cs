/*
 * Keeps the chart's internal series list in step with whatever object is bound as its data source,
 * and then sorts those series into groups by GraphIndex. A data source change replaces the series
 * list through AcceptDataSource, and later change events from an observable source are mirrored by
 * OnDataSourceCollectionChanged. Changes to the series collection are handled by
 * OnDataSeriesCollectionChanged, which colours the series, adds them to or removes them from
 * DataSeriesGroups and rebuilds the merged list of vertical threshold lines. CleanGraphIndex
 * closes gaps in the graph indices and sorts the collections by index. Each batch of work runs
 * between SuspendLineUpdates and ResumeLineUpdates.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;    
    using Melmevo.DataTypes;
    using Melmevo.DataTypes.Win;
    using Melmevo.WPF.Utilities;

    public partial class Chart : Control
    {
        #region DataSource
        /// <summary>
        /// Handles the OnDataSourcePropertyChanged event to the dependency property of the Chart class.
        /// Binds the supplied datasource to the control.
        /// <param name="dependencyObject">The dependency Object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        /// </summary>
        private static void OnDataSourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast gives null for any object that is not a Chart, and the callback then
            // does nothing.
            Chart chart = dependencyObject as Chart;
            if (chart == null)
            {
                return;
            }

            // Suspend Line Updates since we will need to re-draw the lines
            chart.SuspendLineUpdates();

            // Remove the event handler from observable collections
            if (e.OldValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= chart.OnDataSourceCollectionChanged;
            }

            // Subscribe for any new collection change events
            if (e.NewValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += chart.OnDataSourceCollectionChanged;
            }

            // We need to find out if we are loosing data series so that we can adjust the graph index (See below)
            bool removeIfNotFound = false;
            // This is true only when both the old and new values are series range collections and
            // the new one is shorter. For example, 3 old series and 2 new ones give true. A null
            // or different old value leaves it false.
            if (e.OldValue is Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries> && e.NewValue is Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>)
            {
                int oldCount = ((Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>)e.OldValue).Count;
                int newCount = ((Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>)e.NewValue).Count;

                removeIfNotFound = oldCount > newCount;
            }

            // Clean all previous graph index settings
            // (added 12 March 2018 because we lose our graph index settings in some cases when redrawing)
            CleanGraphIndex(e.NewValue, null, removeIfNotFound);

            // Accept any new data source and clear the old
            chart.AcceptDataSource(e.NewValue);

            // Move the viewspace to the whole range
            chart.ShowWholeRanges();

            // Redraw the line points
            chart.ResumeLineUpdates();
        }

        /// <summary>
        /// Accepts the data source
        /// </summary>
        /// <param name="newDataSource">The new data source.</param>
        private void AcceptDataSource(object newDataSource)
        {
            // Every series in DataSeriesCollection must be a ChartData, because the cast in the
            // filter below throws for any other type.
            this.SuspendLineUpdates();

            //get rid of local datasources
            foreach (var existingLocalSeries in DataSeriesCollection.Where(d => ((ChartData)d).Local))
            {
                existingLocalSeries.Dispose();
            }

            DataSeriesCollection.Clear();

            // A null or unrecognised source leaves the chart with no series. The point-list
            // branches copy the points into a list of DataPoint.
            if (newDataSource is IDataSeries)
            {
                DataSeriesCollection.Add(newDataSource as IDataSeries);
            }
            else if (newDataSource is IEnumerable<IDataSeries>)
            {
                foreach (IDataSeries dataSeries in (IEnumerable<IDataSeries>)newDataSource)
                {
                    DataSeriesCollection.Add(dataSeries);
                }
            }
            else if (newDataSource is IEnumerable<IDataPoint>)
            {
                // Each point is wrapped in a new DataPoint, and ToList materialises the sequence
                // once, so the series receives a finished list.
                this.DataSeriesCollection.Add(new DataSeries<DataPoint>(((IEnumerable<IDataPoint>)newDataSource).Select(p => new DataPoint(p)).ToList(), true));
            }
            else if (newDataSource is IList<KeyValuePair<double, double>>)
            {
                // A key/value list goes to the constructor with no conversion.
                this.DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>((IList<KeyValuePair<double, double>>)newDataSource, true));
            }
            else if (newDataSource is IEnumerable<IEnumerable<IDataPoint>>)
            {
                // Each inner point sequence becomes a separate series, in the order the outer
                // sequence yields them.
                foreach (IEnumerable<IDataPoint> dataSeries in (IEnumerable<IEnumerable<IDataPoint>>)newDataSource)
                {
                    this.DataSeriesCollection.Add(new DataSeries<DataPoint>(dataSeries.Select(p => new DataPoint(p)).ToList(), true));
                }
            }
            else if (newDataSource is IEnumerable<IList<KeyValuePair<double, double>>>)
            {
                foreach (IList<KeyValuePair<double, double>> dataSeries in (IEnumerable<IList<KeyValuePair<double, double>>>)newDataSource)
                {
                    this.DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>(dataSeries, true));
                }
            }

            this.ResumeLineUpdates();
        }

        /// <summary>
        /// Cleans the graph index to the lowest for datasources that functions like dictionaries.
        /// </summary>
        /// <param name="datasource">The datasource.</param>
        /// <param name="dataSeriesGroups"></param>
        /// <param name="adjustOriginalGrapgIndexToo"></param>
        /// <remarks>
        /// Having gaps in graph index settings causes them to be separated in the updated graph, which may not be wanted.
        /// </remarks>
        internal static void CleanGraphIndex(object datasource,
                                             Melmevo.DataTypes.Win.ObservableRangeCollection<DataSeriesCollection> dataSeriesGroups,
                                             bool adjustOriginalGrapgIndexToo = false)
        {
            // Any datasource that is not a series range collection, including null, skips both the
            // compaction and the sorting.
            var seriesCollection = datasource as Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>;
            if (seriesCollection != null && seriesCollection.Count > 0)
            {
                // The loop walks candidate indices upward and pulls the next higher index down to
                // fill each gap. For example, indices {0,2,2,5}: at 1 the minimum at or above is
                // 2, so both 2s become 1; at 2 the minimum is 5, which becomes 2; at 3 nothing
                // remains, giving {0,1,1,2}.
                int gIndexToCheck = 0;
                bool hasIndexMoreThan = seriesCollection.Any(d => d.GraphIndex >= gIndexToCheck && !d.UsedJustForlegend);
                while (hasIndexMoreThan)
                {
                    // Series used just for the legend are ignored when the minimum is searched, so
                    // they never decide which index is pulled down.
                    int minIndex = seriesCollection.Where(d => d.GraphIndex >= gIndexToCheck && !d.UsedJustForlegend).Min(d => d.GraphIndex);
                    if (minIndex != gIndexToCheck)
                    {
                        // This lookup has no legend filter, so a legend-only series that shares
                        // minIndex is moved along with the others.
                        IDataSeries itemToShift = seriesCollection.FirstOrDefault(c => c.GraphIndex == minIndex);
                        while (itemToShift != null)
                        {
                            // This is the distance the series moves, for example 5 to 2 gives 3.
                            // It is taken before GraphIndex is overwritten.
                            int indexToShift = itemToShift.GraphIndex - gIndexToCheck;
                            if (itemToShift.GraphIndex != gIndexToCheck && dataSeriesGroups != null)
                            {
                                // Groups are retargeted before the series, because the lookup
                                // matches on the series' current index. The loop repeats until no
                                // group carries the old index, so only the first series at each
                                // index finds groups to move.
                                DataSeriesCollection groupToShift = dataSeriesGroups.FirstOrDefault(c => c.GraphIndex == itemToShift.GraphIndex);
                                while (groupToShift != null)
                                {
                                    groupToShift.GraphIndex = gIndexToCheck;
                                    groupToShift = dataSeriesGroups.FirstOrDefault(c => c.GraphIndex == itemToShift.GraphIndex);
                                }
                            }
                            itemToShift.GraphIndex = gIndexToCheck;
                            if (adjustOriginalGrapgIndexToo && itemToShift.OriginalGraphIndex.HasValue)
                            {
                                // OriginalGraphIndex drops by the same distance, so with the
                                // example above an original index of 7 becomes 4.
                                itemToShift.OriginalGraphIndex -= indexToShift;
                            }

                            // Every series rewritten above no longer matches minIndex, so the loop
                            // ends once all series at that index have moved.
                            itemToShift = seriesCollection.FirstOrDefault(c => c.GraphIndex == minIndex);
                        }
                    }

                    gIndexToCheck++;
                    hasIndexMoreThan = seriesCollection.Any(d => d.GraphIndex >= gIndexToCheck && !d.UsedJustForlegend);
                }
            }

            if (seriesCollection != null)
            {
                // This is a bubble sort made of adjacent Move calls. Equal indices never swap, so
                // series that share an index keep their relative order. For example, [2,0,1]
                // becomes [0,2,1] and then [0,1,2].
                for (int i = seriesCollection.Count - 2; i >= 0; i--)
                {
                    for (int j = 0; j <= i; j++)
                    {
                        if (seriesCollection[j].GraphIndex > seriesCollection[j + 1].GraphIndex)
                        {
                            seriesCollection.Move(j, j + 1);
                        }
                    }
                }

                // The groups are sorted by the same rule, so their order matches the series order.
                if (dataSeriesGroups != null)
                {
                    for (int i = dataSeriesGroups.Count - 2; i >= 0; i--)
                    {
                        for (int j = 0; j <= i; j++)
                        {
                            if (dataSeriesGroups[j].GraphIndex > dataSeriesGroups[j + 1].GraphIndex)
                            {
                                dataSeriesGroups.Move(j, j + 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="E:CollectionChanged" /> event from the data source.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SuspendLineUpdates();

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A negative NewStartingIndex, which means the position is unknown, maps to 0,
                    // so those items go to the front.
                    var newDataStartIndex = e.NewStartingIndex >= 0 ? e.NewStartingIndex : 0;
                    if (sender is IEnumerable<IDataSeries>)
                    {
                        foreach (IDataSeries newDataSeries in e.NewItems)
                        {
                            // Items are inserted at consecutive positions starting at the source
                            // index. Once the index reaches the chart's count, they are appended
                            // instead. For example, 2 items at 1 into 3 series land at 1 and 2.
                            if (DataSeriesCollection.Any() && newDataStartIndex < DataSeriesCollection.Count)
                            {
                                DataSeriesCollection.Insert(newDataStartIndex++, newDataSeries);
                            }
                            else
                            {
                                DataSeriesCollection.Add(newDataSeries);
                            }
                        }
                    }
                    else if (sender is IEnumerable<IEnumerable<IDataPoint>>)
                    {
                        foreach (IEnumerable<IDataPoint> newDataSeries in e.NewItems)
                        {
                            if (DataSeriesCollection.Any() && newDataStartIndex < DataSeriesCollection.Count)
                            {
                                DataSeriesCollection.Insert(newDataStartIndex++, new DataSeries<DataPoint>(newDataSeries.Select(p => new DataPoint(p)).ToList(), true));
                            }
                            else
                            {
                                DataSeriesCollection.Add(new DataSeries<DataPoint>(newDataSeries.Select(p => new DataPoint(p)).ToList(), true));
                            }
                        }
                    }
                    else if (sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                    {
                        foreach (IList<KeyValuePair<double, double>> newDataSeries in e.NewItems)
                        {
                            if (DataSeriesCollection.Any() && newDataStartIndex < DataSeriesCollection.Count)
                            {
                                DataSeriesCollection.Insert(newDataStartIndex++, new DataSeries<KeyValuePair<double, double>>(newDataSeries, true));
                            }
                            else
                            {
                                DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>(newDataSeries, true));
                            }
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    // This assumes each chart position matches the same position in the source,
                    // because the old series are found by the source's starting index.
                    var replaceDataStartIndex = e.NewStartingIndex >= 0 ? e.NewStartingIndex : 0;
                    // as a convenience, dispose of 'local' datasources when about to replace them:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // Local series at the positions being replaced are disposed before they
                        // are overwritten below.
                        IDataSeries oldData = DataSeriesCollection[replaceDataStartIndex + i];
                        if (((ChartData)oldData).Local)
                        {
                            oldData.Dispose();
                        }
                    }
         
                    if (sender is IEnumerable<IDataSeries>)
                    {
                        foreach (IDataSeries newDataSeries in e.NewItems)
                        {
                            DataSeriesCollection[replaceDataStartIndex++] = newDataSeries;
                        }
                    }
                    else if (sender is IEnumerable<IEnumerable<IDataPoint>>)
                    {
                        foreach (IEnumerable<IDataPoint> newDataSeries in e.NewItems)
                        {
                            DataSeriesCollection[replaceDataStartIndex++] = new DataSeries<DataPoint>(newDataSeries.Select(p => new DataPoint(p)).ToList(), true);
                        }
                    }
                    else if (sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                    {
                        foreach (IList<KeyValuePair<double, double>> newDataSeries in e.NewItems)
                        {
                            DataSeriesCollection[replaceDataStartIndex++] = new DataSeries<KeyValuePair<double, double>>(newDataSeries, true);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Only the three collection shapes listed here are handled, so removals from
                    // any other sender type leave the chart unchanged.
                    if (sender is IEnumerable<IDataSeries> || sender is IEnumerable<IEnumerable<IDataPoint>> || sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                    {
                        foreach (var o in e.OldItems)
                        {
                            // Series objects are removed by reference and disposed only when
                            // they are Local.
                            if (o is IDataSeries)
                            {
                                this.DataSeriesCollection.Remove((IDataSeries)o);
                                if (((ChartData)o).Local)
                                {
                                    ((IDataSeries)o).Dispose();
                                }
                            }
                            else
                            {
                                // Point lists have no matching series object, so the series is
                                // found by position. Every removed item uses the same index, so
                                // removing 2 items at 3 removes the series at 3 and then the one
                                // that moved down into 3.
                                IDataSeries deletedData = DataSeriesCollection[e.OldStartingIndex];
                                if (((ChartData)deletedData).Local)
                                {
                                    deletedData.Dispose();
                                }
                                DataSeriesCollection.RemoveAt(e.OldStartingIndex);                                    
                            }
                        }
                    }

                    break;
                // A reset rebuilds the chart from the sender's current contents, choosing the
                // conversion by the sender's type as AcceptDataSource does.
                case NotifyCollectionChangedAction.Reset:
                    //get rid of local datasources
                    foreach (IDataSeries dataseries in DataSeriesCollection.Where(d => ((ChartData)d).Local))
                    {
                        dataseries.Dispose();
                    }
                    this.DataSeriesCollection.Clear();
                    if (sender is IEnumerable<IDataSeries>)
                    {
                        foreach (IDataSeries newDataSeries in (IEnumerable<IDataSeries>)sender)
                        {
                            this.DataSeriesCollection.Add(newDataSeries);
                        }
                    }
                    else if (sender is IEnumerable<IEnumerable<IDataPoint>>)
                    {
                        foreach (IEnumerable<IDataPoint> newDataSeries in (IEnumerable<IEnumerable<IDataPoint>>)sender)
                        {
                            this.DataSeriesCollection.Add(new DataSeries<DataPoint>(newDataSeries.Select(p => new DataPoint(p)).ToList(), true));
                        }
                    }
                    else if (sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                    {
                        foreach (IList<KeyValuePair<double, double>> newDataSeries in (IEnumerable<IList<KeyValuePair<double, double>>>)sender)
                        {
                            this.DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>(newDataSeries, true));
                        }
                    }

                    break;
            }

            this.ResumeLineUpdates();

            // The cleanup runs on the chart's own series with its groups, so the group indices
            // follow the series. OriginalGraphIndex is adjusted only for removals.
            CleanGraphIndex(this.DataSeriesCollection, this.DataSeriesGroups, e.Action == NotifyCollectionChangedAction.Remove);
        }
        #endregion

        #region DataSeries
        /// <summary>
        /// Subscribes to change events on the series collection when the series property changes.
        /// It also rebuilds the threshold lines and queues a refresh of the axis list. Any non-null
        /// value must be a series range collection, because the direct cast throws otherwise.
        /// </summary>
        private static void OnDataSeriesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = dependencyObject as Chart;
            if (chart == null)
            {
                return;
            }

            if (e.OldValue != null)
            {
                ((Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>)e.OldValue).CollectionChanged -= chart.OnDataSeriesCollectionChanged;
            }

            if (e.NewValue != null)
            {
                ((Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>)e.NewValue).CollectionChanged += chart.OnDataSeriesCollectionChanged;
            }

            // The threshold list is rebuilt right away for the new series, before the queued axis
            // refresh runs.
            chart.RebuildVerticalThresholdLineList();

            // The axis refresh is queued at Input priority, so it runs after this callback
            // returns. The template is applied first so that the Axis children can be found. Only
            // axes whose IsValid is true are kept.
            chart.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(
                () =>
                {
                    chart.axes.Clear();

                    if (!chart.templateApplied)
                    {
                        chart.ApplyTemplate();
                    }

                    chart.axes.AddRange(chart.FindVisualChildren<Axis>().Where(a => a.IsValid));

                }));
        }

        private void OnDataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Colours are given out before grouping, so series enter their groups already
            // coloured.
            this.ApplyTemplate();
            this.ApplyDataSeriesColors();

            this.SuspendLineUpdates();

            // There is no case for Move, so reordering the collection leaves the groups untouched.
            // It still triggers colouring, the threshold rebuild and the axis refresh below.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.AddDataSeries(e.NewItems.Cast<IDataSeries>());
                    break;

                case NotifyCollectionChangedAction.Replace:
                    this.RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
                    this.AddDataSeries(e.NewItems.Cast<IDataSeries>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    this.RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
                    break;

                case NotifyCollectionChangedAction.Reset:
                    this.ClearDataSeries();
                    // A reset clears every group and IsStacked, and then regroups the whole
                    // current collection.
                    this.AddDataSeries(DataSeriesCollection);
                    break;
            }

            this.ResumeLineUpdates();
            this.RebuildVerticalThresholdLineList();

            // When enabled, every saved view slot is set to null and the array keeps its length.
            if (this.ClearSavedViewsOnNewData)
            {
                for (var i = 0; i < this.SavedViews.Length; i++)
                {
                    this.SavedViews[i] = null;
                }
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(
                () =>
                {
                    this.axes.Clear();

                    if (!this.templateApplied)
                    {
                        this.ApplyTemplate();
                    }

                    this.axes.AddRange(this.FindVisualChildren<Axis>().Where(a => a.IsValid));
                }));
        }

        /// <summary>
        /// Builds the union of every series' vertical threshold lines without duplicates. Handlers
        /// are removed before the rebuild and added back after it, so each list is subscribed once.
        /// The weak event manager holds the handler weakly, so the lists do not keep the chart
        /// alive.
        /// </summary>
        private void RebuildVerticalThresholdLineList()
        {
            foreach (
                var tls in
                    DataSeriesCollection.Select(ds => ds.VerticalThresholdLines).Where(tls => tls != null))
            {
                WeakEventManager<Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>.RemoveHandler(tls, "CollectionChanged", OnDataSeriesVerticalThresholdLinesCollectionChanged);
            }

            VerticalThresholdLines.Clear();

            var newTLs = new System.Collections.Generic.List<ThresholdLine>();
            foreach (var newTL in DataSeriesCollection.SelectMany(ds => ds.VerticalThresholdLines ?? Enumerable.Empty<ThresholdLine>()))
            {
                // A line is skipped when one with the same Key and Value has already been taken.
                // The first such line in series order is kept.
                if (newTLs.All(c => c.Key != newTL.Key || c.Value != newTL.Value))
                {
                    newTLs.Add(newTL);
                }
            }

            VerticalThresholdLines.AddRange(newTLs);

            foreach (
                var tls in
                    DataSeriesCollection.Select(ds => ds.VerticalThresholdLines).Where(tls => tls != null))
            {
                WeakEventManager<Melmevo.DataTypes.Win.ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>.AddHandler(tls, "CollectionChanged", OnDataSeriesVerticalThresholdLinesCollectionChanged);
            }
        }

        private void OnDataSeriesVerticalThresholdLinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any change to any series' threshold list rebuilds the whole merged list.
            RebuildVerticalThresholdLineList();
        }

        private void ClearDataSeries()
        {
            DataSeriesGroups.Clear();
            IsStacked = false;
        }

        private void AddDataSeries(IEnumerable<IDataSeries> seriesToAdd)
        {
            // Series are grouped by GraphIndex and handled in ascending order. For example,
            // indices 0,1,1 give a group for 0 and a group for 1, and each is created if it is
            // missing.
            var fullGroups = seriesToAdd.GroupBy(s => s.GraphIndex).OrderBy(g => g.Key);
            foreach (var group in fullGroups)
            {
                var currentIndex = group.First().GraphIndex;
                // The group is looked up by its GraphIndex, so gaps or ordering in
                // DataSeriesGroups do not place series in the wrong group. CleanGraphIndex
                // compacts and sorts the indices.
                var seriesCollection = DataSeriesGroups.FirstOrDefault(g => g.GraphIndex == currentIndex);
                if (seriesCollection == null)
                {
                    seriesCollection = new DataSeriesCollection();
                    seriesCollection.GraphIndex = currentIndex;
                    seriesCollection.Parent = this;
                    DataSeriesGroups.Add(seriesCollection);
                    // A newly created group with index 0 is also exposed as
                    // ZeroIndexSeriesCollection.
                    if (currentIndex == 0)
                    {
                        ZeroIndexSeriesCollection = seriesCollection;
                    }
                }

                seriesCollection.AddRange(group);

                // This is recalculated after each group is added, and the final value counts any
                // series with an index above 0.
                IsStacked = DataSeriesGroups.Any(d => d.Any(c => c.GraphIndex > 0));
            }
        }

        private void RemoveDataSeries(IEnumerable<IDataSeries> seriesToRemove)
        {
            // Removed series are grouped by index and each group is taken out of the group that
            // has the same GraphIndex.
            var fullRemoveGroups = seriesToRemove.GroupBy(s => s.GraphIndex).OrderBy(g => g.First().GraphIndex);

            foreach (var removeGroup in fullRemoveGroups)
            {
                var currentIndex = removeGroup.First().GraphIndex;
                // Max throws on an empty sequence, so DataSeriesGroups must hold at least one
                // group when this runs. Indices above the highest existing group are skipped.
                if (currentIndex <= DataSeriesGroups.Max(g => g.GraphIndex))
                {
                    var seriesCollection =
                        DataSeriesGroups.FirstOrDefault(g => g.GraphIndex == currentIndex);

                    if (seriesCollection != null)
                    {
                        foreach (var seriesToRemoveFromChart in removeGroup)
                        {
                            seriesCollection.Remove(seriesToRemoveFromChart);
                        }

                        // A group emptied by the removal is dropped from DataSeriesGroups.
                        if (!seriesCollection.Any())
                        {
                            DataSeriesGroups.Remove(seriesCollection);
                        }
                    }

                    // Here any nonzero index counts, so a negative index also sets IsStacked.
                    IsStacked = DataSeriesGroups.Any(d => d.Any(c => c.GraphIndex != 0));
                }
            }
        }

        /// <summary>
        /// Gives a palette colour to each series whose colour is still Transparent, choosing it by
        /// the series' position in the collection.
        /// </summary>
        private void ApplyDataSeriesColors()
        {
            int i = 0;
            foreach (var dataSeries in this.DataSeriesCollection)
            {
                if (dataSeries.Color == Colors.Transparent)
                {
                    dataSeries.Color = this.LineColors.ElementAt(i);
                }

                // The counter advances for every series, coloured or not, so the series at
                // position i gets LineColors[i mod count]. For example, 5 series and 3 colours use
                // 0,1,2,0,1. An empty LineColors makes the modulo divide by zero.
                i = (i + 1) % this.LineColors.Count();
            }
        }
        #endregion
    }
}
