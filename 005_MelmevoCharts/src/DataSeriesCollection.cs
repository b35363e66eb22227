/*
 * Represents one graph slot of a Chart as an observable collection of the IDataSeries drawn there,
 * and lets that slot be dragged onto another. A drop within the same chart merges this slot's
 * series into the target slot and renumbers the rest. A drop onto a different chart is offered to
 * the target chart's IChartVM and, if accepted, reported to this chart's IChartVM; either way the
 * chart's DataSource is then replaced. Untangle, exposed through RestoreOriginalIndexCommand,
 * undoes merges, while Caption and HasMergedGraph cache their values in fields that DragStarted
 * and RefreshHasMerged reset.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Melmevo.Core;
    using Melmevo.DataTypes.Win;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using Melmevo.Utilities;

    public class DataSeriesCollection : ObservableRangeCollection<IDataSeries>, INotifyPropertyChanged, IDraggedData
    {
        private int graphIndex = 0;
        private string caption;

        /// <summary>
        /// Holds the chart's navigation mode during a drag; it is set only when Parent exists and
        /// is cleared by DragStopped.
        /// </summary>
        private MouseNavigationMode? previousMouseMode;

        /// <summary>
        /// Null until HasMergedGraph first computes it.
        /// </summary>
        private bool? originalIndexChanged;
        
        private bool ismouseover;

        private MelmevoCommand restoreOriginalIndexCommand;

        internal Chart Parent { get; set; }

        public int GraphIndex
        {
            get
            {
                return this.graphIndex;
            }

            // Notifies on each assignment, without comparing against the old value.
            set
            {
                this.graphIndex = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("GraphIndex"));
            }
        }

        /// <summary>
        /// Resetting caption makes Caption rebuild from the current members on its next read, and
        /// mouse navigation is switched off while the drag is in progress.
        /// </summary>
        public void DragStarted()
        {
            caption = null;
            if (Parent != null)
            {
                this.previousMouseMode = this.Parent.MouseNavigationMode;
                this.Parent.MouseNavigationMode = MouseNavigationMode.None;
            }
        }

        internal bool IsMouseOver
        {
            get
            {
                return this.ismouseover;
            }
            set
            {
                // Setting the group's hover state sets the same state on each member series.
                this.ismouseover = value;
                this.ForEach(c => c.IsMouseOver = value);
            }
        }

        public void DragStopped()
        {
            // Restores the saved mode once; a second call does nothing because the field is then
            // null.
            if (this.previousMouseMode != null)
            {
                this.Parent.MouseNavigationMode = (MouseNavigationMode)this.previousMouseMode;
                this.previousMouseMode = null;
            }
        }

        /// <summary>
        /// target is cast to DataSeriesCollection, so a drop on any other object type throws
        /// InvalidCastException.
        /// </summary>
        public void DroppedOn(object target)
        {
            if (this.Parent != null)
            {
                var targetds = (DataSeriesCollection)target;
                if (targetds.Parent == this.Parent)
                {
                    // Unset merge orders count as -1, so a target with no orders yields 0; each
                    // target series is then given 0 and moved series are numbered from 1. A target
                    // whose highest order is 4 gives moved series 5, 6 and so on.
                    var maxMergeOrder = targetds.Max(c => c.MergeOrder ?? -1);
                    maxMergeOrder++;
                    if (maxMergeOrder == 0)
                    {
                        foreach (var ds in targetds)
                        {
                            ds.MergeOrder = maxMergeOrder;
                        }
                        maxMergeOrder++;
                    }
                    // Captured before the loop changes GraphIndex, because afterwards these series
                    // no longer match this.GraphIndex.
                    var sourceds = Parent.DataSeriesCollection.Where(c => c.GraphIndex == this.GraphIndex && c.GraphIndex != targetds.GraphIndex).ToList();
                    // Series are visited in merge order, with unset orders as 0; the sort is taken
                    // once at the start, so orders set inside the loop don't affect it.
                    foreach (var sourceData in Parent.DataSeriesCollection.OrderBy(c => c.MergeOrder ?? 0))
                    {
                        // Only series of this graph are moved; dropping a graph on itself matches
                        // none of them.
                        if (sourceData.GraphIndex == this.GraphIndex && sourceData.GraphIndex != targetds.GraphIndex)
                        {
                            sourceData.GraphIndex = targetds.GraphIndex;
                            sourceData.IsMergedWithOtherIndex = true;
                            sourceData.MergeOrder = maxMergeOrder;
                            if (targetds.Count != 0)
                            {
                                // A default Range<double> marks a range that has not been saved
                                // yet, so the first pre-merge range survives repeated merges.
                                if (sourceData.DisplayedRangeYBeforeMerge == default(Melmevo.DataTypes.Range<double>))
                                {
                                    sourceData.DisplayedRangeYBeforeMerge = sourceData.DisplayedRangeY;
                                }
                                // The target's first series sets the Y range each moved series
                                // displays; the target series are then flagged as merged and
                                // notified with null.
                                sourceData.DisplayedRangeY = targetds[0].DisplayedRangeY;
                                foreach (var item in targetds)
                                {
                                     item.IsMergedWithOtherIndex = true;
                                     item.OnMergeOrderChanged(null);
                                }
                            }
                            // Each moved series is told about its merge partners: the other moved
                            // series and every target series.
                            var dataSeriesCollection = new DataSeriesCollection();
                            dataSeriesCollection.AddRange(sourceds.Where(c=> !(c == sourceData)));
                            dataSeriesCollection.AddRange(targetds);
                            sourceData.OnMergeOrderChanged(dataSeriesCollection);
                            maxMergeOrder++;
                        }
                        // Closes the gap left by the removed graph: every graph after the source
                        // moves down by one index. A graph dropped on itself leaves no gap.
                        if (this.GraphIndex != targetds.GraphIndex && sourceData.GraphIndex > this.GraphIndex)
                        {
                            sourceData.GraphIndex--;
                        }
                    }

                }
                else
                {
                    // Keys of every non-null member, passed to both view models.
                    List<GraphInfo> ginfo = new List<GraphInfo>();
                    for (int i = 0; i < this.Count; i++)
                    {
                        if (this[i] != null)
                        {
                            ginfo.Add(new GraphInfo() { DataSeriesKey = this[i].SeriesKey, XAxisKey = this[i].XAxisKey, YXisKey = this[i].YAxisKey });
                        }
                    }
                    var droped = false;
                    // Without an IChartVM on the target chart, nothing is moved and this chart's
                    // view model is not told.
                    var taregetvm = targetds.Parent.DataContext as IChartVM;
                    if (taregetvm != null)
                    {
                        droped = taregetvm.GraphFromOtherChartDropped(ginfo, targetds.GraphIndex);
                    }

                    if (droped)
                    {
                        var vm = Parent.DataContext as IChartVM;
                        if (vm != null)
                        {
                            vm.GraphFromThisGraphTakenOut(ginfo);
                        }

                    }
                }
                // Avoids ranges being retained when there is a change in the graphs
                this.Parent.PreserveZoomOnDataChange = false;
                this.RefreshMainGraph();
            }
        }

        public void RefreshMainGraph()
        {
            if (Parent != null)
            {
                // Replaces DataSource with a new collection holding the current series, rather
                // than changing the existing one.
                this.Parent.DataSource = new ObservableRangeCollection<IDataSeries>(this.Parent.DataSeriesCollection);
            }
        }

        public MelmevoCommand RestoreOriginalIndexCommand
        {
            get
            {
                // Built lazily on first read and kept for later reads.
                if (this.restoreOriginalIndexCommand == null)
                {
                   this.restoreOriginalIndexCommand = new Melmevo.Core.Win.MelmevoCommand(this.Untangle, this.CanUntangle);
                }

                return this.restoreOriginalIndexCommand;
            }
        }

        /// <summary>
        /// Undoes merges for this group. Example: with graphs 0 to 3, dropping graph 3 on graph 1
        /// leaves its series at 1 and renumbers nothing. Untangling graph 1 then skips original 1
        /// because it is this group's own index, and finds nothing at or above 3 to shift, so index
        /// 3 is free again.
        /// </summary>
        private void Untangle(object parameter)
        {
            if (Parent != null)
            {
                
                // Distinct original indices of the members in ascending order, using the current
                // index for series that have no original one.
                var groupUsed = this.OrderBy(c => c.OriginalGraphIndex ?? c.GraphIndex).Select(d => d.OriginalGraphIndex ?? d.GraphIndex).Distinct().ToList();
                foreach (var item in groupUsed)
                {
                    if (item != this.GraphIndex)
                    {
                        foreach (var dataseries in Parent.DataSeriesCollection)
                        {
                            // Members are skipped because they are about to be reassigned from
                            // their original indices.
                            if (!(this.Contains(dataseries)))
                            {
                                if (dataseries.GraphIndex >= item)
                                {
                                    dataseries.GraphIndex++;
                                }
                            }
                        }
                    }
                }
                
                foreach (var dataseries in this)
                {
                   // Each member goes through RestoreOriginalIndex with this group, and its auto
                   // scaling is cleared.
                   dataseries.RestoreOriginalIndex(this);
                   dataseries.ClearAutoScale();
                }
                // CleanGraphIndex runs over all series and groups before DataSource is rebuilt
                // ordered by GraphIndex.
                Chart.CleanGraphIndex(this.Parent.DataSeriesCollection, this.Parent.DataSeriesGroups, false);
                this.Parent.DataSource = new ObservableRangeCollection<IDataSeries>(this.Parent.DataSeriesCollection.OrderBy(c=>c.GraphIndex).ToList());
            }
        }

        /// <summary>
        /// Untangling is never disabled.
        /// </summary>
        private bool CanUntangle(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Builds a comma-separated list of the members' YAxisName values, ordered by merge order
        /// with unset as 0, and trims the trailing ", ". The text is cached until DragStarted
        /// resets it; an empty group leaves it null, so it is rebuilt on each read.
        /// </summary>
        public string Caption
        {
            get
            {
                if (string.IsNullOrEmpty(this.caption))
                {
                    foreach (var dataSeries in (from c in this orderby c.MergeOrder ?? 0 select c))
                    {
                        this.caption = this.caption + dataSeries.YAxisName + ", ";
                    }

                    if (!string.IsNullOrEmpty(this.caption))
                    {
                        this.caption = this.caption.Substring(0, this.caption.Length - 2);
                    }
                }
                return this.caption;
            }
        }

        public bool HasMergedGraph
        {
            get
            {
                if (this.originalIndexChanged == null)
                {
                    // Merged means the members span more than one OriginalGraphIndex value; series
                    // with a null original index count as one group between them.
                    this.originalIndexChanged = this.GroupBy(c => c.OriginalGraphIndex).Count() > 1;
                }

                return this.originalIndexChanged.Value;
            }
        }

        /// <summary>
        /// Compares the old cached value with a freshly computed one after raising the change; when
        /// the group stops being merged, each member is given back its original index.
        /// </summary>
        internal void RefreshHasMerged()
        {
            var orignalHasMerged = this.HasMergedGraph;
            this.originalIndexChanged = null;
            this.OnPropertyChanged(new PropertyChangedEventArgs("HasMergedGraph"));
            if (orignalHasMerged && !this.HasMergedGraph)
            {
                foreach (var ds in this)
                {
                    ds.RestoreOriginalIndex(this);
                }
            }
        }
    }
}
