/*
 * Gathers the data series of one graph area, clipped to the span between its two marker cursors,
 * into measurement series that a measure tool window can show, export or copy. Refresh rebuilds
 * the whole list on the application dispatcher. It groups plotted channels by session title and
 * series key, then adds elapsed time and distance to each group through its session or region.
 * GetPointsWithinMarker does the clipping and adds linearly interpolated points at the marker
 * edges. Refresh must run before RequestUpdateCursorToPosition, because that method acts on the
 * graph area kept by the last Refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.Win32;

using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Utilities;

using Properties = Melmevo.VBOXTestSuite.PluginBase.Properties;

using MelmevoCoreWin = Melmevo.Core.Win;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph.Measurement
{
    public class MeasureToolWindowViewModel : INotifyPropertyChanged, IMeasureToolWindowViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigned from outside this class; CanCopy stays false while it is null, so the copy
        /// command is disabled until something sets it.
        /// </summary>
        internal Action CopyContents;

        List<MeasurementSeries> seriesCollection;
        /// <summary>
        /// Set by Refresh and used by RequestUpdateCursorToPosition, which dereferences it without
        /// a null check.
        /// </summary>
        GraphAreaViewModel mostRecentlyRefreshedGraphAreaViewModel;

        MelmevoCommand exportToCsvCommand;
        MelmevoCommand copyCommand;

        MeasurementSeries selectedSeries;

        public MeasureToolWindowViewModel()
        {
            this.seriesCollection = new List<MeasurementSeries>();
        }

        internal void Refresh(GraphAreaViewModel gm)
        {
            this.mostRecentlyRefreshedGraphAreaViewModel = gm;
            // All rebuilding and the change notifications run inside the dispatcher Invoke, so the
            // collection swap and the bound properties are updated on the UI thread.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                // A new list replaces the old one instead of clearing it, so SeriesCollection
                // hands bindings a fresh reference once the change is raised below.
                this.seriesCollection = new List<MeasurementSeries>();
                if (!gm.EmptyGraph && (gm.GraphData != null))
                {
                    foreach (GraphDataSeries series in gm.GraphData)
                    {
                        // Elapsed time and distance are skipped here because the second loop adds
                        // them to every series from its session or region.
                        if (series.YAxis.Channel.ChannelName == "Elapsed time")
                        {
                            continue;
                        }
                        if (series.YAxis.Channel.ChannelName == "Distance")
                        {
                            continue;
                        }

                        if (series.EmptyDataPoints)
                        {
                            continue;
                        }

                        // Every series' SessionName must match a key in SessionInfos, because
                        // First throws when nothing matches.
                        string sessionTitle = gm.SessionInfos.First(c => c.SessionKey == series.SessionName).SessionTitle;

                        // Channels that share a session title and series key go into one
                        // MeasurementSeries, so two channels plotted for the same run become two
                        // rows of a single series.
                        MeasurementSeries mseries = this.seriesCollection.FirstOrDefault(c => c.SessionTitle == sessionTitle && c.SeriesKey == series.SeriesKey);
                        if (mseries == null)
                        {
                            mseries = new MeasurementSeries(sessionTitle, series.SeriesKey, series.SessionName, series.SeriesName, series.GraphColour, this);
                            this.seriesCollection.Add(mseries);
                        }

                        // If either marker is unset, y is null, GetPointsWithinMarker returns
                        // null, and the channel is still added with no points.
                        var y = (gm.MarkerCursorValue1.HasValue && gm.MarkerCursorValue2.HasValue) ? series.Data.Cast<GraphDataPoint>().ToList() : null;
                        // Edge interpolation is asked for only when the series has a nonzero
                        // DataQuality.
                        var p = GetPointsWithinMarker(y, gm, series.DataQuality != 0, out bool s, out bool sp);
                        mseries.Add(series.YAxis.Channel, p, s, sp);
                    }

                    // now handle time and distance
                    foreach (MeasurementSeries mseries in this.seriesCollection)
                    {
                        Region region = null;
                        // A series whose key equals its session key covers the whole session, so a
                        // region is built from the session title and key. Any other series key is
                        // matched against the string form of a region Id.
                        if (mseries.SeriesKey == mseries.SessionKey)
                        {
                            region = new Region(Guid.Empty, 0, new ResourceMapper(mseries.SessionTitle), null, null, null, null, System.Windows.Media.Colors.Transparent, false, null, mseries.SessionKey, gm.Parent, null);
                        }
                        else
                        {
                            PluginLevelSessionInfo psinfo = gm.SessionInfos.FirstOrDefault(c => c.SessionKey == mseries.SessionKey);
                            if (psinfo != null)
                            {
                                region = psinfo.Regions.FirstOrDefault(c => c.Id.ToString() == mseries.SeriesKey);
                            }
                        }

                        if (region != null)
                        {
                            // The time and distance channels come from ChannelsAvailableList, not
                            // from the plotted series, and are read through the region with edge
                            // interpolation always on.
                            var timeAxis = gm.ChannelsAvailableList.FirstOrDefault(c => c.Channel.ChannelName == "Elapsed time");
                            if (timeAxis != null)
                            {
                                var x = (gm.MarkerCursorValue1.HasValue && gm.MarkerCursorValue2.HasValue) ? gm.GetGraphPoints(region, timeAxis, null).ToList() : null;
                                var p = GetPointsWithinMarker(x, gm, true, out bool s, out bool sp);
                                mseries.Add(timeAxis.Channel, p, s, sp);
                            }

                            var distAxis = gm.ChannelsAvailableList.FirstOrDefault(c => c.Channel.ChannelName == "Distance");
                            if (distAxis != null)
                            {
                                var x = (gm.MarkerCursorValue1.HasValue && gm.MarkerCursorValue2.HasValue) ? gm.GetGraphPoints(region, distAxis, null).ToList() : null;
                                var p = GetPointsWithinMarker(x, gm, true, out bool s, out bool sp);
                                mseries.Add(distAxis.Channel, p, s, sp);
                            }
                        }
                    }
                }

                // The old selection is kept only if a series with the same key and session title
                // still exists. Otherwise the first series is chosen, or null when the list is
                // empty.
                MeasurementSeries newSelectedSeries = null;
                if (this.SelectedSeries != null)
                {
                    //Preserve selected series accordingly if still in list
                    newSelectedSeries = this.seriesCollection.FirstOrDefault(c => c.SeriesKey == this.SelectedSeries.SeriesKey && c.SessionTitle == this.SelectedSeries.SessionTitle);
                }
                if (newSelectedSeries == null && seriesCollection.Count > 0)
                {
                    newSelectedSeries = this.seriesCollection[0];
                }
                this.SelectedSeries = newSelectedSeries;
                // Title is raised as well because its text depends on how many series there are.
                this.PropertyChanged.Raise(this, nameof(this.SeriesCollection));
                this.PropertyChanged.Raise(this, nameof(this.Title));
            });
        }

        /// <summary>
        /// Keeps the points whose X lies in [From, To], inclusive, and can add one interpolated
        /// point at each edge. Start example: outside point (2,10), first inside point (4,20), From
        /// 3 gives fraction 0.5, so (3,15) is inserted first. End example: last inside point
        /// (6,30), first outside point (8,50), To 7 gives fraction (8-7)/2 = 0.5 and height
        /// 50-20*0.5 = 40, so (7,40) is appended.
        /// </summary>
        List<GraphDataPoint> GetPointsWithinMarker(List<GraphDataPoint> allpoints, GraphAreaViewModel gm, bool interpolateStartAndEndPoints, out bool startPointInterpolated, out bool endpointinterpolated)
        {
            startPointInterpolated = false;
            endpointinterpolated = false;

            if (allpoints == null)
            {
                return null;
            }

            // Bounds come from FromMarkerCoursorValue and ToMarkerCoursorValue, which this method
            // reads with .Value without checking them.
            var items = allpoints.Cast<GraphDataPoint>().Where(c => c.X >= gm.FromMarkerCoursorValue.Value && c.X <= gm.ToMarkerCoursorValue.Value).ToList();

            // Interpolation needs at least one point inside the range to serve as the near end of
            // each edge segment.
            if ((items != null && items.Count > 0) && interpolateStartAndEndPoints)
            {
                GraphDataPoint lastpoint_outsideregion = allpoints.LastOrDefault(c => c.X < gm.FromMarkerCoursorValue.Value);
                // LastOrDefault gives the default point when nothing lies before From, and then no
                // start point is added.
                if (!lastpoint_outsideregion.Equals(default(GraphDataPoint)))
                {
                    GraphDataPoint firstpoint_insideregion = items[0];
                    double area_width = firstpoint_insideregion.X - lastpoint_outsideregion.X;
                    // This guard prevents dividing by a zero or near-zero gap.
                    if (area_width > double.Epsilon)
                    {
                        // Rounding to 10 decimals lets floating noise count as exactly 0 or 1. A
                        // fraction of 1 means a real point already sits on the marker, so nothing
                        // is inserted.
                        double fraction = Math.Round((gm.FromMarkerCoursorValue.Value - lastpoint_outsideregion.X) / area_width, 10);
                        if (fraction != 0 && fraction != 1)
                        {
                            startPointInterpolated = true;

                            double height = lastpoint_outsideregion.Y + ((firstpoint_insideregion.Y - lastpoint_outsideregion.Y) * fraction);
                            items.Insert(0, new GraphDataPoint(gm.FromMarkerCoursorValue.Value, height));
                        }
                    }
                }


                // FirstOrDefault gives the default point when nothing lies past To, and then no
                // end point is added.
                GraphDataPoint firstpoint_outsideregion = allpoints.FirstOrDefault(c => c.X > gm.ToMarkerCoursorValue.Value);
                if (!firstpoint_outsideregion.Equals(default(GraphDataPoint)))
                {
                    double x = firstpoint_outsideregion.X;
                    GraphDataPoint lastpoint_insideregion = items[items.Count - 1];
                    double area_width = x - lastpoint_insideregion.X;
                    if (area_width > double.Epsilon)
                    {
                        // Here the fraction is measured back from the outside point, which is why
                        // the height below is subtracted from that point's Y.
                        double fraction = Math.Round((firstpoint_outsideregion.X - gm.ToMarkerCoursorValue.Value) / area_width, 10);
                        if (fraction != 0 && fraction != 1)
                        {
                            endpointinterpolated = true;

                            double height = firstpoint_outsideregion.Y - ((firstpoint_outsideregion.Y - lastpoint_insideregion.Y) * fraction);
                            items.Add(new GraphDataPoint(gm.ToMarkerCoursorValue.Value, height));
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Moves the cursor of the most recently refreshed graph area, then snaps it to that
        /// position.
        /// </summary>
        public void RequestUpdateCursorToPosition(double newPosition)
        {
            this.mostRecentlyRefreshedGraphAreaViewModel.CursorValue = newPosition;
            this.mostRecentlyRefreshedGraphAreaViewModel.SnapToCursor(true);
        }

        /// <summary>
        /// One series shows the plain measure title. Any other count, zero included, uses a
        /// formatted title with the count, and the sessions wording is used when any series covers
        /// a whole session.
        /// </summary>
        public string Title
        {
            get
            {
                if (this.seriesCollection.Count == 1)
                {
                    return Properties.Resources.Measure;
                }
                else
                {
                    if (this.seriesCollection.Any(c=>c.IsSesssionSeries))
                    {
                        return string.Format(Properties.Resources.MeasurementTitle_Sessions, this.seriesCollection.Count.ToString());
                    }
                    else
                    {
                        return string.Format(Properties.Resources.MeasurementTitle_Runs, this.seriesCollection.Count.ToString());
                    }
                }
            }
        }

        public MelmevoCommand ExportToCsvCommand
        {
            get
            {
                // Created on first access and reused after that, so CanExportToCsv is evaluated
                // against the current selection each time.
                this.exportToCsvCommand ??= new MelmevoCoreWin.MelmevoCommand(this.OnExportToCsv, this.CanExportToCsv);
                return this.exportToCsvCommand;
            }
        }

        private bool CanExportToCsv(object parameter)
        {
            return this.selectedSeries != null && this.selectedSeries.Items != null && this.selectedSeries.Items.Count != 0;
        }

        private void OnExportToCsv(object parameter)
        {
            SaveFileDialog dlg = new SaveFileDialog { Filter = "(*.csv)|*.csv" };
            // The file is written only when the user confirms the dialog.
            if (dlg.ShowDialog() == true)
            {
                // The header order must match the order of the row fields below: channel with
                // units, start, end, difference, maximum, minimum and average. Rows are joined
                // with CRLF and the file is saved as UTF-8.
                string contents = Properties.Resources.Channels 
                    + "," + Properties.Resources.ColumnMode_StartValue 
                    + "," + Properties.Resources.ColumnMode_EndValue 
                    + "," + Properties.Resources.Difference 
                    + "," + Properties.Resources.ColumnMode_Maximum 
                    + "," + Properties.Resources.ColumnMode_Minimum 
                    + "," + Properties.Resources.Avg;
                if (this.selectedSeries != null && this.selectedSeries.Items != null)
                {
                    foreach (IMeasurementItem item in this.selectedSeries.Items)
                    {
                        contents = contents + "\r\n" 
                            + item.ChannelNameWithUnits 
                            + "," + item.StartValue 
                            + "," + item.EndValue 
                            + "," + item.Difference 
                            + "," + item.Maximum 
                            + "," + item.Minimum 
                            + "," + item.Average;
                    }
                }
                File.WriteAllText(dlg.FileName, contents, Encoding.UTF8);
            }
        }

        public MelmevoCommand CopyCommand
        {
            get
            {
                this.copyCommand ??= new MelmevoCoreWin.MelmevoCommand(this.OnCopy, this.CanCopy);
                return this.copyCommand;
            }
        }

        private bool CanCopy(object parameter)
        {
            return this.selectedSeries != null && this.selectedSeries.Items != null && this.selectedSeries.Items.Count != 0 && this.CopyContents != null;
        }

        private void OnCopy(object parameter)
        {
            // CanCopy has already checked that CopyContents is not null before this runs.
            CopyContents.Invoke();
        }

        public List<MeasurementSeries> SeriesCollection
        {
            get { return this.seriesCollection; }
        }

        public MeasurementSeries SelectedSeries
        {
            get
            {
                return this.selectedSeries;
            }
            set
            {
                // Uses reference comparison, so the change event is raised only when a different
                // object is assigned.
                if (this.selectedSeries != value)
                {
                    this.selectedSeries = value;
                    this.PropertyChanged.Raise(this, nameof(this.SelectedSeries));
                }
            }
        }
    }
}
