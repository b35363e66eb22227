/*
 * Groups the data series that share one graph slot of a Chart and lets that group be dragged onto
 * another group. A drop inside the same chart moves every series of this graph into the target
 * graph, numbers their merge order after the target's, and closes the gap in graph indices. A drop
 * onto another chart is handled through the two charts' IChartVM view models instead.
 * RestoreOriginalIndexCommand reverses a merge by reopening slots and handing each series back to
 * its original index. Caption and HasMergedGraph are computed lazily and cached, and DragStarted
 * and RefreshHasMerged reset those caches.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using WF = System.Windows.Forms;

namespace Melmevo.Charts
{
    public class DataSeriesCollection : Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>, INotifyPropertyChanged, IDraggedData
    {
        #region Private Members
        private int graphIndex;

        private string caption;
        /// <summary>
        /// Mouse mode saved by DragStarted; it is non-null only between a drag start made with a
        /// Parent and the matching DragStopped.
        /// </summary>
        private MouseNavigationMode? previousMouseMode;

        /// <summary>
        /// Cached HasMergedGraph result; null means it has not been computed yet.
        /// </summary>
        private bool? originalIndexChanged;
        private bool ismouseover;

        internal Chart Parent { get; set; }

        Melmevo.Core.MelmevoCommand restoreOriginalIndexCommand;

        #endregion

        #region Properties
        public int GraphIndex
        {
            get { return graphIndex; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                graphIndex = value;
                OnPropertyChanged(new PropertyChangedEventArgs("GraphIndex"));
            }
        }

        #endregion
        #region IDraggedData Members

        /// <summary>
        /// Clears the cached caption so the next read rebuilds it, and turns off chart mouse
        /// navigation for the length of the drag.
        /// </summary>
        public void DragStarted()
        {
            caption = null;
            if (Parent != null)
            {
                previousMouseMode = Parent.MouseNavigationMode;
                Parent.MouseNavigationMode = MouseNavigationMode.None;

            }
        }

        internal bool IsMouseOver
        {
            get
            {
                return ismouseover;
            }
            set
            {
                // The group's hover state is pushed down to each member series.
                ismouseover = value;
                this.ForEach(c => c.IsMouseOver = value);
            }
        }

        public void DragStopped()
        {
            // previousMouseMode is set only when Parent was present, so Parent is used here
            // without a null check.
            if (previousMouseMode != null)
            {
                Parent.MouseNavigationMode = previousMouseMode.Value;
                previousMouseMode = null;
            }
        }

        /// <summary>
        /// Handles a drop of this group onto target; the cast requires target to be a
        /// DataSeriesCollection.
        /// </summary>
        public void DroppedOn(object target)
        {
            if (Parent != null)
            {
                var targetds = (DataSeriesCollection)target;
                if (targetds.Parent == Parent)
                {
                    // The next merge order comes after the target's highest, with unset orders
                    // counting as -1. Worked: target orders null and null give -1 + 1 = 0, so each
                    // target series is set to 0 and incoming series start at 1; target orders 0
                    // and 2 give 3.
                    int mergeOrder = targetds.Max(c => c.MergeOrder ?? -1);
                    mergeOrder++;
                    if (mergeOrder == 0)
                    {
                        foreach (var ds in targetds)
                        {
                            ds.MergeOrder = mergeOrder;
                        }
                        mergeOrder++;
                    }

                    // Snapshot of the incoming series, taken before the loop reassigns their
                    // GraphIndex; it later tells each moved series which others share its merge.
                    var others = Parent.DataSeriesCollection.Where(c => c.GraphIndex == GraphIndex && c.GraphIndex != targetds.GraphIndex).ToList();

                    // LINQ sorts once when enumeration starts, so merge orders assigned inside the
                    // loop don't reorder it; each incoming series takes the next order in turn.
                    foreach (var sr in Parent.DataSeriesCollection.OrderBy(c => c.MergeOrder ?? 0))
                    {
                        if (sr.GraphIndex == GraphIndex && sr.GraphIndex != targetds.GraphIndex)
                        {
                            sr.GraphIndex = targetds.GraphIndex;
                            sr.IsMergedWithOtherIndex = true;
                            sr.MergeOrder = mergeOrder;
                            if (targetds.Count > 0)
                            {
                                // The pre-merge Y range is saved only when none is stored yet, so
                                // merging an already merged series keeps its first range.
                                if (sr.DisplayedRangeYBeforeMerge == default(Range<double>))
                                {
                                    sr.DisplayedRangeYBeforeMerge = sr.DisplayedRangeY;
                                }
                                // Incoming series adopt the Y range of the target's first series.
                                sr.DisplayedRangeY = targetds[0].DisplayedRangeY;

                                foreach (var del in targetds)
                                {
                                    del.IsMergedWithOtherIndex = true;
                                    del.OnMergeOrderChanged();
                                }
                            }

                            // The collection passed to OnMergeOrderChanged holds the target series
                            // and the other incoming series, but not sr itself.
                            var dscol = new DataSeriesCollection();
                            dscol.AddRange(others.Where(c => c != sr));
                            dscol.AddRange(targetds);

                            sr.OnMergeOrderChanged(dscol);
                            mergeOrder++;
                        }
                        // Worked: dropping graph 1 onto graph 3 moves graph 1's series to 3, then
                        // every series above 1 drops by one, so the old graph 2 becomes 1 and the
                        // merged graph becomes 2.
                        if (GraphIndex != targetds.GraphIndex && sr.GraphIndex > GraphIndex)
                        {
                            sr.GraphIndex--;
                        }
                    }
                }
                else
                {
                    // For a drop onto another chart, the series, X axis and Y axis keys of each
                    // non-null member are collected for the view models.
                    var gil = new List<GraphInfo>();
                    for (int i = 0; i < this.Count; i++)
                    {
                        var ds = this[i];
                        if (ds == null)
                        {
                            continue;
                        }
                        gil.Add(new GraphInfo { DataSeriesKey = ds.SeriesKey, XAxisKey = ds.XAxisKey, YXisKey = ds.YAxisKey });
                    }

                    var success = false;
                    if (targetds.Parent.DataContext is IChartVM chartVM)
                    {
                        success = chartVM.GraphFromOtherChartDropped(gil, targetds.GraphIndex);
                    }

                    // This chart's view model is told the graphs left only when the target view
                    // model reports that it accepted them.
                    if (success)
                    {
                        if (Parent.DataContext is IChartVM thisChartVM)
                        {
                            thisChartVM.GraphFromThisGraphTakenOut(gil);
                        }
                    }

                }

                // Zoom is not kept across this change, and the chart then gets a fresh DataSource
                // copy built from the current series.
                Parent.PreserveZoomOnDataChange = false;
                RefreshMainGraph();
            }
        }

        public void RefreshMainGraph()
        {
            if (Parent != null)
            {
                Parent.DataSource = new Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>(Parent.DataSeriesCollection);
            }
        }

        public Melmevo.Core.MelmevoCommand RestoreOriginalIndexCommand
        {
            get
            {
                // The command is created on first access and reused after that.
                if (restoreOriginalIndexCommand == null)
                {
                    restoreOriginalIndexCommand = new Melmevo.Core.Win.MelmevoCommand(Untangle, CanUntangle);
                }
                return restoreOriginalIndexCommand;
            }
        }

        /// <summary>
        /// Reverses a merge. For each original graph index of the members other than this group's
        /// own index, it opens a slot by moving non-member series at or above that index up one,
        /// then restores the members and rebuilds DataSource ordered by GraphIndex. Worked after
        /// the drop above: members sit at 2 with originals 1 and 3; for index 1, the former graph 2
        /// (now at 1) moves to 2; for index 3, nothing sits at or above 3, which leaves 1 and 3
        /// free.
        /// </summary>
        private void Untangle(object parameter)
        {
            if (Parent != null)
            {
                foreach (var i in this.OrderBy(c =>
                {
                    return c.OriginalGraphIndex ?? c.GraphIndex;
                }).Select(d =>
                {
                    return d.OriginalGraphIndex ?? d.GraphIndex;
                }).Distinct().ToList())
                {
                    if (i != this.GraphIndex)
                    {
                        foreach (var sr in Parent.DataSeriesCollection)
                        {
                            if (!Contains(sr) && sr.GraphIndex >= i)
                            {
                                sr.GraphIndex++;
                            }
                        }
                    }
                }
                foreach (var sr in this)
                {
                    sr.RestoreOriginalIndex(this);
                    sr.ClearAutoScale();
                }
                Chart.CleanGraphIndex(Parent.DataSeriesCollection, Parent.DataSeriesGroups, false);
                Parent.DataSource = new Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>(Parent.DataSeriesCollection.OrderBy(c => c.GraphIndex).ToList());

            }
        }

        /// <summary>
        /// The command is always enabled.
        /// </summary>
        private bool CanUntangle(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Joins the members' YAxisName values in merge order, with unset orders counting as 0.
        /// Worked: names A and B give "A, B, ", and trimming the last two characters leaves "A, B".
        /// The result is cached until DragStarted clears it; an empty group returns null and is
        /// rebuilt on each read.
        /// </summary>
        public string Caption
        {
            get
            {
                if (string.IsNullOrEmpty(caption))
                {
                    foreach (var t in this.OrderBy(c => c.MergeOrder == null ? 0 : c.MergeOrder))
                    {
                        caption = caption + t.YAxisName + ", ";
                    }
                    if (!string.IsNullOrEmpty(caption))
                    {
                        caption = caption.Substring(0, caption.Length - 2);
                    }
                }
                return caption;
            }
        }

        /// <summary>
        /// True when the members come from more than one OriginalGraphIndex, with a null index
        /// forming its own group; the value is cached until RefreshHasMerged.
        /// </summary>
        public bool HasMergedGraph
        {
            get
            {
                if (originalIndexChanged == null)
                {
                    originalIndexChanged = this.GroupBy(c => c.OriginalGraphIndex).Count() > 1;
                }
                return originalIndexChanged.Value;

            }
        }

        /// <summary>
        /// Reads the cached value before clearing it, so a change from merged to unmerged can be
        /// detected; in that case every member is handed back to its original index.
        /// </summary>
        internal void RefreshHasMerged()
        {
            var prb = HasMergedGraph;
            originalIndexChanged = null;
            OnPropertyChanged(new PropertyChangedEventArgs("HasMergedGraph"));
            if (prb && !HasMergedGraph)
            {
                foreach (var t in this)
                {
                    t.RestoreOriginalIndex(this);
                }
            }
        }
        #endregion
    }
}
