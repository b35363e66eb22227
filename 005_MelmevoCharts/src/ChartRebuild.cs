/*
 * Keeps the chart's DataSeriesCollection in step with a bound data source, and keeps
 * DataSeriesGroups, which buckets series by GraphIndex, in step with that collection.
 * AcceptDataSource fills the collection from one of several source shapes, wrapping raw point data
 * in series marked Local. OnDataSourceCollectionChanged mirrors later source changes by position
 * and then calls CleanGraphIndex to close gaps in GraphIndex numbering and re-sort. Changes to
 * DataSeriesCollection reach OnDataSeriesCollectionChanged, which assigns default colors, updates
 * the groups, rebuilds the merged vertical threshold line list and queues an axis refresh on the
 * dispatcher. Each batch of collection edits sits between SuspendLineUpdates and
 * ResumeLineUpdates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.DataTypes.Win;
using Melmevo.WPF.Utilities;
using System.Xml.Serialization;
using Melmevo.Utilities;

namespace Melmevo.Charts
{
    public partial class Chart
    {
        /// <summary>
        /// Replaces all series with ones built from newDataSource. The type checks run in order and
        /// the first match wins. A null source or one matching no shape leaves the collection
        /// empty.
        /// </summary>
        private void AcceptDataSource(object newDataSource)
        {
            // Every edit below happens between this call and ResumeLineUpdates at the end, so the
            // series are added as one batch.
            SuspendLineUpdates();
            // dispose of locally created data series objects
            foreach (IDataSeries ds in DataSeriesCollection.Where(d => ((ChartData)d).Local))
            {
                // Only Local wrappers, which this class created, are disposed; series the caller
                // passed in as IDataSeries are left alone. The cast to ChartData assumes every
                // series in the collection is a ChartData.
                ds.Dispose();
            }

            // Clearing comes after the dispose loop because the Local wrappers can no longer be
            // reached once they are removed.
            DataSeriesCollection.Clear();

            if (newDataSource is IDataSeries)
            {
                // A single IDataSeries is added as is and is not marked Local.
                DataSeriesCollection.Add(newDataSource as IDataSeries);
            }
            else if (newDataSource is IEnumerable<IDataSeries>)
            {
                foreach (var series in newDataSource as IEnumerable<IDataSeries>)
                {
                    DataSeriesCollection.Add(series);
                }
            }
            else if (newDataSource is IEnumerable<IDataPoint>)
            {
                // The points are copied into a list of DataPoint. The "true" flag marks the wrapper
                // as Local, which makes it disposed on the next replace, remove or reset.
                DataSeriesCollection.Add(new DataSeries<DataPoint>((newDataSource as IEnumerable<IDataPoint>).Select(p => new DataPoint(p)).ToList(), true));
            }
            else if (newDataSource is IList<KeyValuePair<double, double>>)
            {
                // The list is handed to the DataSeries constructor directly, with no Select/ToList
                // step here, unlike the IDataPoint branch above.
                DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>(newDataSource as IList<KeyValuePair<double, double>>, true));
            }
            else if (newDataSource is IEnumerable<IEnumerable<IDataPoint>>)
            {
                // Each series is copied into a list of DataPoint.
                foreach (var series in newDataSource as IEnumerable<IEnumerable<IDataPoint>>)
                {
                    // Each inner sequence becomes its own Local series, in source order.
                    DataSeriesCollection.Add(new DataSeries<DataPoint>(series.Select(p => new DataPoint(p)).ToList(), true));
                }
            }
            else if (newDataSource is IEnumerable<IList<KeyValuePair<double, double>>>)
            {
                foreach (var series in newDataSource as IEnumerable<IList<KeyValuePair<double, double>>>)
                {
                    DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>(series, true));
                }
            }
            ResumeLineUpdates();
        }

        /// <summary>
        /// Renumbers GraphIndex values so the indices in use become 0, 1, 2… without gaps, then
        /// sorts the series and the groups by GraphIndex. Example: series at 0, 2 and 5 are traced
        /// as index 0 already matching, then 2 moved to 1, then 5 moved to 2, and the loop stops at
        /// 3. Series with UsedJustForlegend set do not count when the code looks for the next
        /// index. A datasource of any other type is ignored.
        /// </summary>
        internal static void CleanGraphIndex(object datasource, ObservableRangeCollection<DataSeriesCollection> dataSeriesGroups, bool adjustOriginalGrapgIndexToo = false)
        {
            if (datasource is ObservableRangeCollection<IDataSeries> ods && ods.Count > 0)
            {
                int gIndexToCheck = 0;
                // The loop goes on while any non-legend series still has an index at or above the
                // slot being filled.
                bool continueLoop = ods.Any(d => d.GraphIndex >= gIndexToCheck && !d.UsedJustForlegend);
                while (continueLoop)
                {
                    // The filtered set is never empty here because continueLoop has just checked
                    // it, so Min cannot throw.
                    int minIndex = ods.Where(d => d.GraphIndex >= gIndexToCheck && !d.UsedJustForlegend).Min(c => c.GraphIndex);
                    if (minIndex != gIndexToCheck)
                    {
                        // The lookup runs again after each move. A moved series no longer has
                        // minIndex, so the inner loop ends once every series at minIndex has been
                        // renumbered.
                        IDataSeries d = ods.FirstOrDefault(c => c.GraphIndex == minIndex);
                        while (d != null)
                        {
                            // diff is the distance moved, for example 5 − 2 = 3, and
                            // OriginalGraphIndex is shifted by it below.
                            int diff = d.GraphIndex - gIndexToCheck;
                            // Groups are renumbered before d itself. The lambda reads
                            // d.GraphIndex, which still holds the old index, so the inner loop
                            // moves every group at that index. Later series at the same old index
                            // find no group left.
                            if (d.GraphIndex != gIndexToCheck && dataSeriesGroups != null)
                            {
                                DataSeriesCollection dsc = dataSeriesGroups.FirstOrDefault(c => c.GraphIndex == d.GraphIndex);
                                while (dsc != null)
                                {
                                    dsc.GraphIndex = gIndexToCheck;
                                    dsc = dataSeriesGroups.FirstOrDefault(c => c.GraphIndex == d.GraphIndex);
                                }
                            }
                            d.GraphIndex = gIndexToCheck;
                            if (adjustOriginalGrapgIndexToo)
                            {
                                if (d.OriginalGraphIndex != null)
                                {
                                    // OriginalGraphIndex is shifted by the same amount, so 7
                                    // becomes 4 when diff is 3. A null value is left as null.
                                    d.OriginalGraphIndex -= diff;
                                }

                            }
                            d = ods.FirstOrDefault(c => c.GraphIndex == minIndex);
                        }
                    }
                    gIndexToCheck++;
                    continueLoop = ods.Any(d => d.GraphIndex >= gIndexToCheck && !d.UsedJustForlegend);
                }
            }

            // Sorts with an adjacent-swap bubble sort using Move. A swap happens only on strictly
            // greater indices, so series that share a GraphIndex keep their relative order. An
            // empty collection skips the loops.
            if (datasource is ObservableRangeCollection<IDataSeries> ords)
            {
                // After each outer pass the largest remaining index has settled at position i + 1,
                // so the inner pass shrinks by one each time.
                for (int i = ords.Count - 2; i >= 0; i--)
                {
                    for (int j = 0; j <= i; j++)
                    {
                        if (ords[j].GraphIndex > ords[j + 1].GraphIndex)
                        {
                            ords.Move(j, j + 1);
                        }
                    }
                }
                // The groups get the same stable sort, so their order follows GraphIndex.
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
        /// Mirrors changes of an observable data source into DataSeriesCollection by position. It
        /// assumes source position k matches series position k. Raw point collections are wrapped
        /// as Local series. Move actions are not handled. On Remove, OriginalGraphIndex values are
        /// also adjusted when indices are compacted.
        /// </summary>
        private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SuspendLineUpdates();
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Inserting new series at specified index
                int index = e.NewStartingIndex >= 0 ? e.NewStartingIndex : 0;
                // A NewStartingIndex of -1 (position unknown) was mapped to 0 above.
                if (sender is IEnumerable<IDataSeries>)
                {
                    foreach (IDataSeries series in e.NewItems)
                    {
                        // Inserts at the source position when it lies inside the current
                        // collection, and appends otherwise. For example, with 3 series and index
                        // 5, the new series is appended. index++ keeps several new items together
                        // and in order.
                        if (DataSeriesCollection.Any() && index < DataSeriesCollection.Count)
                        {
                            DataSeriesCollection.Insert(index++, series);
                        }
                        else
                        {
                            DataSeriesCollection.Add(series);
                        }
                    }
                }
                else if (sender is IEnumerable<IEnumerable<IDataPoint>>)
                {
                    // Same placement rule as above, with each point sequence copied into a new
                    // Local DataPoint series.
                    foreach (IEnumerable<IDataPoint> series in e.NewItems)
                    {
                        if (DataSeriesCollection.Any() && index < DataSeriesCollection.Count)
                        {
                            DataSeriesCollection.Insert(index++, new DataSeries<DataPoint>(series.Select(p => new DataPoint(p)).ToList(), true));
                        }
                        else
                        {
                            DataSeriesCollection.Add(new DataSeries<DataPoint>(series.Select(p => new DataPoint(p)).ToList(), true));
                        }
                    }
                }
                else if (sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                {
                    foreach (IList<KeyValuePair<double, double>> series in e.NewItems)
                    {
                        if (DataSeriesCollection.Any() && index < DataSeriesCollection.Count)
                        {
                            DataSeriesCollection.Insert(index++, new DataSeries<KeyValuePair<double, double>>(series, true));
                        }
                        else
                        {
                            DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>(series, true));
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Replace series in a collection.
                int index = e.NewStartingIndex >= 0 ? e.NewStartingIndex : 0;
                // The Local wrappers at the positions being overwritten are disposed first. The
                // range index to index + NewItems.Count − 1 must exist in DataSeriesCollection, or
                // the indexer throws.
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    IDataSeries localOldDs = DataSeriesCollection[index + i];
                    if (((ChartData)localOldDs).Local)
                    {
                        localOldDs.Dispose();
                    }
                }
                if (sender is IEnumerable<IDataSeries>)
                {
                    foreach (IDataSeries series in e.NewItems)
                    {
                        DataSeriesCollection[index++] = series;
                    }
                }
                else if (sender is IEnumerable<IEnumerable<IDataPoint>>)
                {
                    foreach (IEnumerable<IDataPoint> series in e.NewItems)
                    {
                        DataSeriesCollection[index++] = new DataSeries<DataPoint>(series.Select(p => new DataPoint(p)).ToList(), true);
                    }
                }
                else if (sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                {
                    foreach (IList<KeyValuePair<double, double>> series in e.NewItems)
                    {
                        DataSeriesCollection[index++] = new DataSeries<KeyValuePair<double, double>>(series, true);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removing series from the collection.
                if (sender is IEnumerable<IDataSeries> || sender is IEnumerable<IEnumerable<IDataPoint>> ||
                    sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                {
                    // An item that is an IDataSeries is removed by reference. For raw point items,
                    // the wrapper is found by position instead.
                    foreach (var dataSeries in e.OldItems)
                    {
                        // A series removed from the source is disposed only when it is Local.
                        if (dataSeries is IDataSeries)
                        {
                            DataSeriesCollection.Remove(dataSeries as IDataSeries);
                            if (((ChartData)dataSeries).Local)
                            {
                                ((IDataSeries)dataSeries).Dispose();
                            }
                        }
                        else
                        {
                            // OldStartingIndex is not advanced because each RemoveAt shifts the
                            // next wrapper down. Removing 2 items at 1 removes index 1 twice.
                            IDataSeries d = DataSeriesCollection[e.OldStartingIndex];
                            if (((ChartData)d).Local)
                            {
                                d.Dispose();
                            }
                            DataSeriesCollection.RemoveAt(e.OldStartingIndex);               
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset whole collection
                foreach (IDataSeries ds in DataSeriesCollection.Where(d => ((ChartData)d).Local))
                {
                    ds.Dispose();
                }
                DataSeriesCollection.Clear();

                // Rebuilds from the sender's current contents. Unlike AcceptDataSource, there are
                // no single-series IDataPoint or KeyValuePair list branches here.
                if (sender is IEnumerable<IDataSeries>)
                {
                    foreach (var series in sender as IEnumerable<IDataSeries>)
                    {
                        DataSeriesCollection.Add(series);
                    }
                }
                else if (sender is IEnumerable<IEnumerable<IDataPoint>>)
                {
                    foreach (var series in sender as IEnumerable<IEnumerable<IDataPoint>>)
                    {
                        DataSeriesCollection.Add(new DataSeries<DataPoint>(series.Select(p => new DataPoint(p)).ToList(), true));
                    }
                }
                else if (sender is IEnumerable<IList<KeyValuePair<double, double>>>)
                {
                    foreach (var series in sender as IEnumerable<IList<KeyValuePair<double, double>>>)
                    {
                        DataSeriesCollection.Add(new DataSeries<KeyValuePair<double, double>>(series, true));
                    }
                }
            }
            ResumeLineUpdates();
            // Runs after ResumeLineUpdates. Only Remove also shifts OriginalGraphIndex, because
            // removal is what opens gaps in the numbering.
            CleanGraphIndex(this.DataSeriesCollection, DataSeriesGroups, e.Action == NotifyCollectionChangedAction.Remove);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old series collection to the new one,
        /// so only the current collection drives the chart. Both values are cast to
        /// ObservableRangeCollection&lt;IDataSeries&gt;.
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
                ((ObservableRangeCollection<IDataSeries>)e.OldValue).CollectionChanged -= chart.OnDataSeriesCollectionChanged;
            }

            if (e.NewValue != null)
            {
                ((ObservableRangeCollection<IDataSeries>)e.NewValue).CollectionChanged += chart.OnDataSeriesCollectionChanged;
            }

            chart.RebuildVerticalThresholdLineList();

            // Input priority runs after queued Render and Loaded work, so the template's visual
            // children exist by the time axes are searched for.
            chart.Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        // Wire up the axes
                        chart.axes.Clear();
                        if (!chart.templateApplied)
                        {
                            chart.ApplyTemplate();
                        }
                        // Searches the whole visual subtree (depth int.MaxValue) and keeps only
                        // axes reporting IsValid.
                        chart.axes.AddRange(chart.FindVisualChildren<Axis>(int.MaxValue, false).Where(a => a.IsValid));
                    }), DispatcherPriority.Input);
        }

        /// <summary>
        /// ApplyTemplate and color assignment come before the groups are updated, so new series
        /// already have colors when they are grouped. Replace is handled as a removal followed by
        /// an addition.
        /// </summary>
        private void OnDataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplyTemplate();
            ApplyDataSeriesColors();

            SuspendLineUpdates();

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                AddDataSeries(e.NewItems.Cast<IDataSeries>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
                AddDataSeries(e.NewItems.Cast<IDataSeries>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                RemoveDataSeries(e.OldItems.Cast<IDataSeries>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset empties the groups and rebuilds them from the whole current collection.
                ClearDataSeries();
                AddDataSeries(DataSeriesCollection);
            }

            ResumeLineUpdates();
            RebuildVerticalThresholdLineList();

            // Saved view slots are set to null; the array keeps its length.
            if (ClearSavedViewsOnNewData)
            {
                for (int i = 0; i < this.SavedViews.Length; i++)
                {
                    SavedViews[i] = null;
                }
            }

            Dispatcher.BeginInvoke(
            (Action)(() =>
            {
                // Wire up the axes
                axes.Clear();
                if (!templateApplied)
                {
                    ApplyTemplate();
                }
                axes.AddRange(this.FindVisualChildren<Axis>(int.MaxValue, false).Where(a => a.IsValid));
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Merges every series' VerticalThresholdLines into the chart's own list, dropping
        /// duplicates. Handlers are removed before being added again, so repeated rebuilds do not
        /// stack subscriptions. WeakEventManager keeps the series' collections from holding the
        /// chart alive.
        /// </summary>
        private void RebuildVerticalThresholdLineList()
        {
            //Remove all event handler for existing lines
            foreach (var d in DataSeriesCollection.Select(ds => ds.VerticalThresholdLines).Where(tls => tls != null))
            {
                WeakEventManager<ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>
                     .RemoveHandler(d, "CollectionChanged", OnDataSeriesVerticalThresholdLinesCollectionChanged);
            }

            VerticalThresholdLines.Clear();

            // Process each line to determine where to plot the point
            var newThresholdLines = new List<ThresholdLine>();
            // A null VerticalThresholdLines is skipped, as in the loops above and below it.
            foreach (var line in DataSeriesCollection.Select(ds => ds.VerticalThresholdLines).Where(tls => tls != null).SelectMany(tls => tls))
            {
                // Filter out identical lines
                if (newThresholdLines.All(c => c.Key != line.Key || c.Value != line.Value))
                {
                    // A line is kept only if no earlier kept line has both the same Key and the
                    // same Value. Two series that each hold Key 10, Value 5 therefore yield one
                    // entry.
                    newThresholdLines.Add(line);
                }
            }


            VerticalThresholdLines.AddRange(newThresholdLines);

            //Add event handler for new list
            foreach (var d in DataSeriesCollection.Select(ds => ds.VerticalThresholdLines).Where(tls => tls != null))
            {
                WeakEventManager<ObservableRangeCollection<ThresholdLine>, NotifyCollectionChangedEventArgs>
                    .AddHandler(d, "CollectionChanged", OnDataSeriesVerticalThresholdLinesCollectionChanged);
            }
        }

        /// <summary>
        /// Any change to any series' threshold lines triggers a full rebuild, not an incremental
        /// update.
        /// </summary>
        private void OnDataSeriesVerticalThresholdLinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RebuildVerticalThresholdLineList();
        }

        /// <summary>
        /// Empties the groups and clears IsStacked, ready for AddDataSeries to rebuild them.
        /// </summary>
        private void ClearDataSeries()
        {
            DataSeriesGroups.Clear();
            IsStacked = false;
        }

        /// <summary>
        /// Buckets incoming series by GraphIndex in ascending order and adds each bucket to the
        /// group with that index, creating the group if needed. New groups are appended, not
        /// inserted in order. The group at index 0 is also kept as ZeroIndexSeriesCollection.
        /// </summary>
        private void AddDataSeries(IEnumerable<IDataSeries> seriesToAdd)
        {
            foreach (var group in seriesToAdd.GroupBy(s => s.GraphIndex).OrderBy(g => g.Key))
            {
                int groupIndex = group.First().GraphIndex;
                // The group is looked up by its GraphIndex property. When no group has that
                // index, a new group is created.
                var existingGroup = DataSeriesGroups.FirstOrDefault(g => g.GraphIndex == groupIndex);

                if (existingGroup == null)
                {
                    existingGroup = new DataSeriesCollection { GraphIndex = groupIndex, Parent = this };
                    DataSeriesGroups.Add(existingGroup);

                    if (groupIndex == 0)
                    {
                        ZeroIndexSeriesCollection = existingGroup;
                    }
                }

                existingGroup.AddRange(group);


                // IsStacked is recomputed over all groups after each bucket. Series at 0, 1 and 1
                // give two groups and IsStacked true.
                IsStacked = DataSeriesGroups.Any(d => d.Any(c => c.GraphIndex > 0));
            }
        }

        /// <summary>
        /// Removes the series from the group with their current GraphIndex and drops any group left
        /// empty. DataSeriesGroups must be non-empty when a bucket is checked, since Max throws on
        /// an empty sequence.
        /// </summary>
        private void RemoveDataSeries(IEnumerable<IDataSeries> seriesToRemove)
        {
            foreach (var group in seriesToRemove.GroupBy(s => s.GraphIndex).OrderBy(g => g.First().GraphIndex))
            {
                int indexToRemove = group.First().GraphIndex;
                if (indexToRemove <= DataSeriesGroups.Max(g => g.GraphIndex))
                {
                    var existingGroup = DataSeriesGroups.FirstOrDefault(g => g.GraphIndex == indexToRemove);
                    if (existingGroup != null)
                    {
                        foreach (var series in group)
                        {
                            existingGroup.Remove(series);
                        }
                        if (!existingGroup.Any())
                        {
                            DataSeriesGroups.Remove(existingGroup);
                        }

                    }
                    IsStacked = DataSeriesGroups.Any(d => d.Any(c => c.GraphIndex != 0));
                }
            }
        }

        /// <summary>
        /// Gives each Transparent series the palette color for its position, cycling through
        /// LineColors. The counter advances for every series, so colored ones keep their slot. With
        /// 3 colors and 5 transparent series the slots are 0, 1, 2, 0, 1. LineColors must not be
        /// empty.
        /// </summary>
        private void ApplyDataSeriesColors()
        {
            int i = 0;
            foreach (IDataSeries ds in DataSeriesCollection)
            {
                if (ds.Color == Colors.Transparent)
                {
                    ds.Color = LineColors.ElementAt(i);
                }
                i = (++i) % LineColors.Count();
            }
        }

        /// <summary>
        /// IsBusy is recomputed from all decks on every event, so it does not depend on the order
        /// events arrive in.
        /// </summary>
        private void OnDeckIsBusyChanged(object sender, EventArgs e)
        {
            IsBusy = Decks.Any(d => d.IsBusy);
        }

        /// <summary>
        /// Before load, it only sets dataUpdatedBeforeLoading and returns. After load, it calls
        /// UpdateRanges(true) on each deck's graph.
        /// </summary>
        private void ShowWholeRanges()
        {
            if (!IsLoaded)
            {
                dataUpdatedBeforeLoading = true;
                return;
            }
            foreach (Deck d in Decks)
            {
                d.Graph.UpdateRanges(true);
            }
        }

        /// <summary>
        /// Gets the displayed chart elements.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>Chart elements to display.</returns>
        public static ChartElements GetDisplayedElements(DependencyObject obj)
        {
            // The cast assumes the stored value is a ChartElements; obj need not be a Chart.
            return ((ChartElements)obj.GetValue(DisplayedElementsProperty));
        }

        /// <summary>
        /// Sets the displayed chart elements.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="value">The value.</param>
        public static void SetDisplayedElements(DependencyObject obj, ChartElements value)
        {
            obj.SetValue(DisplayedElementsProperty, value);
        }

        /// <summary>
        /// Gets or sets the mouse navigation mode.
        /// </summary>
        /// <value>The mouse navigation mode.</value>
        [Description("Mouse navigation mode")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public MouseNavigationMode MouseNavigationMode
        {
            // WPF bindings and styles set MouseNavigationModeProperty directly, bypassing this
            // setter, so logic placed here would not always run.
            get { return ((MouseNavigationMode)GetValue(MouseNavigationModeProperty)); }
            set { SetValue(MouseNavigationModeProperty, value); }
        }

        /// <summary>
        /// This getter and the setter below read and write the same property on any
        /// DependencyObject, not only a Chart.
        /// </summary>
        public static MouseNavigationMode GetMouseNavigationMode(DependencyObject obj)
        {
            return ((MouseNavigationMode)obj.GetValue(MouseNavigationModeProperty));
        }

        public static void SetMouseNavigationMode(DependencyObject obj, MouseNavigationMode value)
        {
            obj.SetValue(MouseNavigationModeProperty, value);
        }
    }
}
