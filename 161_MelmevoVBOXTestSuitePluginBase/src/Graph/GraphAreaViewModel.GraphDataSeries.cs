/*
 * Defines a chart data series that carries session, region and axis metadata, plus a small
 * serializable holder for a list of axis channels. Colour edits go through a command built on
 * first use. It opens a colour dialog, broadcasts the old and new colour over
 * WeakReferenceMessenger, then updates the base colour. When the merge order changes, the series
 * pushes its merge order and default Y range onto its Y axis. It then rescales the brake trigger
 * series in the same graph index so that a height of 1 spans the other series' Y range, keeping
 * the unscaled points so later calls rescale from them or restore them. Helper methods compute the
 * maximum, average and trapezoidal area over an optional X window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.DataTypes;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
// the standard channel index of the brake trigger is the data source's VBoxChannel
using StandardChannelIndex = Melmevo.DataSource.VBoxChannel;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
    }

    public partial class GraphDataSeries : DataSeries<GraphDataPoint>, IComparable<GraphDataSeries>
    {
        private MelmevoCommand changeColourCommand;
        /// <summary>
        /// Unscaled copy of a brake trigger series' points, taken the first time
        /// MagnifyTriggerChannels rescales it and cleared when the points are restored; while it is
        /// null, Data is unscaled. Another series instance in the same graph index can set it,
        /// since that method writes to whichever series is the trigger.
        /// </summary>
        private IList originalDataPoints;

        /// <summary>
        /// Both orders use -1 to mean unset; LegendSortOrder combines them.
        /// </summary>
        public int RegionOrder { get; set; } = -1;
        public int SessionOrder { get; set; } = -1;

        public GraphDataSeries(Guid chartId, IList<GraphDataPoint> data) : base(data)
        {
            ChartId = chartId;
        }

        public Guid ChartId { get; private set; }



        public bool EmptyDataPoints { get; set; }

        public bool Linear { get; set; }

        public string SessionName { get; set; }

        public Guid RegionID { get; set; }

        public string RegionCategory { get; set; }

        public AxisChannel XAxis { get; set; }
        public AxisChannel YAxis { get; set; }

        public bool YAxisSmoothed { get; set; }

        public bool IsAdditionalDataseriesForTestRegion { get; set; }

        public RegionAggregate? AggregateMode { get; set; }


        public Brush GraphColour
        {
            get	{
    
                // A new brush is built from the base colour on every read, so a change shows only
                // after a GraphColour property change is raised.
                return new SolidColorBrush(base.Color);
                }
        }


        /// <summary>
        /// Gets or sets the command which will be called to change the graph colour.
        /// </summary>
        public MelmevoCommand ChangeColourCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (this.changeColourCommand == null)
                {
                    this.changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(ChangeColour, CanChangeColour);
                }

                return this.changeColourCommand;
            }
        }

        /// <summary>
        /// Determines whether this instance [can change colour] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can change colour] the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanChangeColour(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Changes the colour.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ChangeColour(object parameter)
        {
            // The WPF colour is copied channel by channel into a WinForms colour so the dialog
            // opens on the current colour.
            System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog { Color = System.Drawing.Color.FromArgb(base.Color.A, base.Color.R, base.Color.G, base.Color.B) };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Color newColor = Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);

                // The message is sent before base.Color is assigned, so its event args carry the
                // previous colour alongside the new one.
                WeakReferenceMessenger.Default.Send(new GraphDataSeriesColourChangedByHostApplicationMessage(ChartId, new ColourChangedEventArgs(base.Color, newColor, this.SeriesKey, this.YAxisKey)));

                base.Color = newColor;

                // GraphColour is computed from base.Color, so it needs an explicit notification to
                // refresh bindings.
                OnPropertyChanged(nameof(this.GraphColour), false);
            }
        }

        /// <summary>
        /// Disposes of managed resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Removes every messenger registration made with this instance as recipient, after
                // the base class has disposed.
                WeakReferenceMessenger.Default.UnregisterAll(this);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            GraphDataSeries other = obj as GraphDataSeries;
            if (other == null)
            {
                return false;
            }

            // Two series are equal when SeriesKey and YAxisKey match, whatever their data, colour
            // or other metadata.
            return this.SeriesKey == other.SeriesKey && this.YAxisKey == other.YAxisKey;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the two keys concatenated, so series that are equal under Equals always hash
            // alike.
            return (this.SeriesKey + this.YAxisKey).GetHashCode();
        }

        /// <summary>
        /// Method raised after the graph index changes.
        /// This method triggers the Order On Graph Index property change on the core library, allowing the ordering of the series in the collection.
        /// </summary>
        protected override void OnGraphIndexChanged()
        {
            base.OnGraphIndexChanged();

            if (this.YAxis != null)
            {
                // The axis records the latest graph index every time, but records its original
                // order only once, while that value is still null.
                this.YAxis.YAxisLastUsedOrder = this.GraphIndex;
                if (this.YAxis.YAxisOriginalOrder == null)
                {
                    this.YAxis.YAxisOriginalOrder = this.OriginalGraphIndex;
                }
            }
        }

        /// <summary>
        /// Called when [colour changed].
        /// </summary>
        protected override void OnColorChanged()
        {
            base.OnColorChanged();

            WeakReferenceMessenger.Default.Send<GraphDataSeriesColourChangedMessage>(new GraphDataSeriesColourChangedMessage(this));
        }

        /// <summary>
        /// Gets any storred unmagnified series.
        /// </summary>
        internal IList OriginalData
        {
            get
            {
                return originalDataPoints ?? this.Data;
            }
        }

        /// <summary>
        /// Method raised after the merge order changes.
        /// This method triggers the Order On Merge Order property change on the core library, allowing the ordering of the series in the collection.
        /// </summary>
        public override void OnMergeOrderChanged(DataSeriesCollection collection)
        {
            base.OnMergeOrderChanged(collection);

            if (this.YAxis != null)
            {
                this.YAxis.MergeOrder = this.MergeOrder;

                // A default range of 0 to 0 is taken as no preset range, so the axis autoscales;
                // any other range fixes the axis to it. CommitMinMax runs in both cases.
                if (this.DefaultRangeY.Max == 0 && this.DefaultRangeY.Min == 0)
                {
                    this.YAxis.AutoScale = true;
                    YAxis.CommitMinMax();

                }
                else
                {
                    this.YAxis.AutoScale = false;
                    this.YAxis.Min = this.DefaultRangeY.Min;
                    this.YAxis.Max = this.DefaultRangeY.Max;

                    YAxis.CommitMinMax();
                }

            }
            // Runs even when YAxis is null, so the trigger rescaling follows every merge order
            // change.
            this.MagnifyTriggerChannels(collection);
        }

        /// <summary>
        /// Rescales the brake trigger series in a graph's collection to cover the Y range of the
        /// other series, or restores its unscaled points. With no merge order, only this series is
        /// restored, and only if it is itself a brake trigger holding a saved copy. A null
        /// collection does nothing.
        /// </summary>
        internal void MagnifyTriggerChannels(DataSeriesCollection collectionOfDataseriesinSameGraphIndex)
        {
            if (collectionOfDataseriesinSameGraphIndex != null)
            {
                if (this.MergeOrder != null)
                {
                    // The trigger is this series when its own Y channel is the brake trigger,
                    // otherwise the first such series in the collection; with none, or with no
                    // points, nothing changes.
                    GraphDataSeries brakeTriggerChannelDataSeries = (this.YAxis?.Channel.StandardChannel == StandardChannelIndex.BrakeTrigger) ? this : (GraphDataSeries)collectionOfDataseriesinSameGraphIndex.FirstOrDefault(c => ((GraphDataSeries)c).YAxis.Channel.StandardChannel == StandardChannelIndex.BrakeTrigger);

                    if (brakeTriggerChannelDataSeries != null && brakeTriggerChannelDataSeries.Data.Count != 0)
                    {
                        const double trigHeight = 1;

                        // Series are excluded by channel key including group id, so anything
                        // sharing the trigger's channel is left out; this series is then added
                        // when it is not the trigger.
                        var allotherDataSeries = collectionOfDataseriesinSameGraphIndex.Cast<GraphDataSeries>().Where(c => c.YAxis.Channel.UniqueChannelKeyIncludingGroupId != brakeTriggerChannelDataSeries.YAxis.Channel.UniqueChannelKeyIncludingGroupId).ToList();
                        if (this.YAxis?.Channel.StandardChannel != StandardChannelIndex.BrakeTrigger)
                        {
                            allotherDataSeries.Add(this);
                        }

                        // The target span runs from the lowest displayed minimum to the highest
                        // displayed maximum across those series.
                        var desriredAxixRanges = allotherDataSeries.Select(c => c.DisplayedRangeY).ToList();
                        double desriredTopVal = 0;
                        double desriredBotVal = 0;

                        bool addOverhead = true;
                        if (allotherDataSeries.Count != 0)
                        {
                            desriredTopVal = desriredAxixRanges.Max(c => c.Max);
                            desriredBotVal = desriredAxixRanges.Min(c => c.Min);
                        }

                        // When the displayed ranges give 0 and 0, the raw Y values of the other
                        // series are used instead, without top headroom.
                        if (desriredTopVal == 0 && desriredBotVal == 0)
                        {
                            addOverhead = false;
                            var points = allotherDataSeries.SelectMany(d => d.Data.Cast<GraphDataPoint>()).ToList();
                            if (points.Count != 0)
                            {
                                desriredTopVal = points.Max(c => c.Y);
                                desriredBotVal = points.Min(c => c.Y);
                            }
                        }


                        if (desriredTopVal != 0 || desriredBotVal != 0)
                        {

                            const double topOverhead = 0.1;

                            double renderedHeight = desriredTopVal - desriredBotVal;
                            double triggerHeight = trigHeight;

                            //Keep a little more space so that the trigger line doesnt collide with the top volt axis
                            double renderHeightIncludingOverhead = (addOverhead ? (1 - topOverhead) : 1) * renderedHeight;
                            // Example: other series spanning -2 to 8 give renderedHeight 10. With
                            // headroom that becomes 0.9 × 10 = 9, so magnification is 9 and
                            // trigger values 0 and 1 map to -2 and 7; without headroom, 1 maps to
                            // 8.
                            double magnification = renderHeightIncludingOverhead / triggerHeight;

                            // The snapshot is taken once, so repeated calls scale from the
                            // original values rather than compounding the previous scaling.
                            if (brakeTriggerChannelDataSeries.originalDataPoints == null)
                            {
                                brakeTriggerChannelDataSeries.originalDataPoints = brakeTriggerChannelDataSeries.Data.Cast<GraphDataPoint>().ToList();
                            }


                            var rescaledSeries = brakeTriggerChannelDataSeries.originalDataPoints.Cast<GraphDataPoint>().Select(c => new GraphDataPoint(c.X, (desriredBotVal + ((c.Y - 0) * magnification)))).ToList();

                            // The contents are replaced in place, so the list object held as Data
                            // stays the same.
                            var dc = brakeTriggerChannelDataSeries.Data as List<GraphDataPoint>;
                            dc.Clear();
                            dc.AddRange(rescaledSeries);
                        }
                        else if (brakeTriggerChannelDataSeries.originalDataPoints != null) //the axis height is zero, restore the data points
                        {
                            var dc = brakeTriggerChannelDataSeries.Data as List<GraphDataPoint>;
                            var rescaledSeries = brakeTriggerChannelDataSeries.originalDataPoints.Cast<GraphDataPoint>().ToList();
                            dc.Clear();
                            dc.AddRange(rescaledSeries);
                            // Clearing the snapshot marks the series as unscaled again.
                            brakeTriggerChannelDataSeries.originalDataPoints = null;
                        }
                    }
                }
                else
                {
                    if ((this.YAxis?.Channel.StandardChannel == StandardChannelIndex.BrakeTrigger) && originalDataPoints != null)
                    {
                        var dc = this.Data as List<GraphDataPoint>;
                        var rescaledSeries = originalDataPoints.Cast<GraphDataPoint>().ToList();
                        dc.Clear();
                        dc.AddRange(rescaledSeries);
                        originalDataPoints = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the largest Y among points whose X lies within the inclusive bounds; a null
        /// bound leaves that side open. When no point qualifies, Max throws
        /// InvalidOperationException, which is caught so the result stays 0. For example, bounds 5
        /// to 6 over points at X 1 to 3 return 0.
        /// </summary>
        internal double MaxYValueInXRange(double? xmin, double? xmax)
        {
            double valToReturn = 0;
            try
            {
                if (xmin != null && xmax != null)
                {
                    valToReturn = this.Data.Cast<GraphDataPoint>().Where(c => c.X >= xmin.Value && c.X <= xmax.Value).Max(d => d.Y);
                }
                else if (xmin != null)
                {
                    valToReturn = this.Data.Cast<GraphDataPoint>().Where(c => c.X >= xmin.Value).Max(d => d.Y);
                }
                else if (xmax != null)
                {
                    valToReturn = this.Data.Cast<GraphDataPoint>().Where(c => c.X <= xmax.Value).Max(d => d.Y);
                }
                else
                {
                    valToReturn = this.Data.Cast<GraphDataPoint>().Max(d => d.Y);
                }
            }
            catch (InvalidOperationException)
            {
            }


            return valToReturn;
        }

        /// <summary>
        /// Averages Y over points within the inclusive X bounds, with null bounds left open, and
        /// returns 0 when none qualify; for example, Y values 2, 4 and 9 in range give 5.
        /// </summary>
        internal double GetAverage(double? xmin, double? xmax)
        {
            var pointsToAverage = this.Data.Cast<GraphDataPoint>().Where(c => ((xmin == null || c.X >= xmin.Value) && (xmax == null || c.X <= xmax.Value))).Select(d => d.Y).ToList();

            if (pointsToAverage.Count != 0)
            {
                return pointsToAverage.Average();
            }

            return 0;
        }

        public override int? LegendSortOrder
        {
            get
            {
                // Session order is weighted by 1000 and region order is added, so session 2 with
                // region 5 gives 2005. Region order counts only when session order is set;
                // otherwise the result is 0. The setter discards values.
                int order = 0;

                if (SessionOrder != -1)
                {
                    order = SessionOrder * 1000;

                    if (RegionOrder != -1)
                    {
                        order = order + RegionOrder;
                    }
                }

                return order;

            }
            set { }
        }

        /// <summary>
        /// Integrates Y over X. With xmin, it starts at the first point strictly beyond xmin and
        /// adds a rectangle of that point's height back to xmin; without it, it starts at the first
        /// point. It then adds trapezoids from each point to the next larger X until the current
        /// point passes xmax, or the last point's X when xmax is null. Example: points (0,0),
        /// (1,2), (2,2) with no bounds give 1 + 2 = 3.
        /// </summary>
        internal double GetAreaUnderCurve(double? xmin, double? xmax)
        {
            double total = 0;

            GraphDataPoint firstPoint;
            if (xmin != null)
            {
                firstPoint = this.Data.Cast<GraphDataPoint>().FirstOrDefault(c => c.X > xmin.Value); //get nearest point
                total += (firstPoint.X - xmin.Value) * firstPoint.Y;
            }
            else
            {
                firstPoint = (GraphDataPoint)this.Data[0];
            }


            double maxVal = xmax ?? ((GraphDataPoint)this.Data[this.Data.Count - 1]).X;
            while (firstPoint.X <= maxVal)
            {
                GraphDataPoint secondPoint = this.Data.Cast<GraphDataPoint>().FirstOrDefault(c => c.X > firstPoint.X); //get nearest point
                // FirstOrDefault yields the default point when nothing lies beyond the current X,
                // which ends the loop.
                if (secondPoint.Equals(default(GraphDataPoint)))
                {
                    break;
                }

                //trapezoidal rule (b+a)h/2
                total += (secondPoint.X - firstPoint.X) * (secondPoint.Y + firstPoint.Y) / 2;
                firstPoint = secondPoint;
            }


            return total;
        }

        /// <summary>
        /// Within the same session, the series whose SeriesKey equals its session name sorts first;
        /// any other pair compares as equal.
        /// </summary>
        public int CompareTo(GraphDataSeries other)
        {
            if (this.SessionName == this.SeriesKey && other.SessionName != other.SeriesKey && this.SessionName == other.SessionName) { return -1; }
            if (this.SessionName != this.SeriesKey && other.SessionName == other.SeriesKey && this.SessionName == other.SessionName) { return 1; }
            return 0;
        }
    }

    /// <summary>
    /// Serializable holder for a list of axis channels. Only the private field is a data member,
    /// and the list passed in is stored as the same reference, not copied.
    /// </summary>
    [DataContract]
    public class GraphPersistence
    {
        [DataMember]
        private List<AxisChannel> channels;

        public GraphPersistence(List<AxisChannel> channels)
        {
            this.channels = channels;
        }

        public List<AxisChannel> Channels { get => channels; }
    }
}
