/*
 * Keeps vertical time-event marker lines on the chart's data series in step with the current
 * session's time events, and plays an audio file when a marker icon is clicked. GetTimeEventLine
 * turns an event's UTC time into an x position for whichever channel is on the x axis, optionally
 * measured from a region's start. AddTimeEventLine, RenameTimeEventLine and RemoveTimeEventLine
 * change single lines, and RefreshTimeEvents clears and rebuilds them all. Every add, remove or
 * label change on a series' VerticalThresholdLines is marshalled through the application
 * dispatcher with Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.Charts;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        private void AudioClicked(ThresholdLineIconClickedEventArgs args)
        {
            // The marker id is expected to hold a session key and a file path joined by three
            // underscores, and segs[1] is read without a length check. For example,
            // "S1___C:\a.wav" splits into "S1" and "C:\a.wav".
            var key = args.EventMarkerId;
            var segs = key.Split(new string[] { "___" }, StringSplitOptions.None);
            var psi = SessionInfos.Find(c => c.SessionKey == segs[0]);
            var file = segs[1];
            // An empty path part does nothing at all, with no message; only a non-empty path that
            // is missing on disk shows the warning below.
            if (!string.IsNullOrEmpty(file))
            {
                if (File.Exists(file))
                {
                    MediaPlayer player = new MediaPlayer();
                    player.Open(new Uri(file));
                    // NaturalDuration becomes known only once the media has opened, so dispatcher
                    // messages are pumped at Background priority until it does.
                    while (!player.NaturalDuration.HasTimeSpan) { CommandHelper.DoEvents(DispatcherPriority.Background); }
                    var time = player.NaturalDuration.TimeSpan;
                    // A second player does the actual playback on a worker task, waiting in the
                    // same way for its duration before Play.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        MediaPlayer player2 = new MediaPlayer();
                        player2.Open(new Uri(file));
                        while (!player2.NaturalDuration.HasTimeSpan) { CommandHelper.DoEvents(DispatcherPriority.Background); }
                        player2.Play();
                    });
                    // Blocks the calling thread for the clip's length; for a 2.5 second clip,
                    // TotalMilliseconds is 2500, so the sleep lasts 2500 ms.
                    System.Threading.Thread.Sleep((int)time.TotalMilliseconds);

                }
                else
                {
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        // The message is shown through the dispatcher so the dialog is raised on
                        // the UI thread.
                        MessageBoxHelper.ShowMessage(String.Format(Resources.AudioFileDoesntExists, file), Resources.Audio);
                    });
                }
            }
        }
        internal void AddTimeEventLine(TimeEvent tmEvt)
        {
            // Uses no region and the currently selected x-axis channel, so the position is
            // whole-session based.
            var ln = GetTimeEventLine(tmEvt);
            // Only the first series of the current session gets the line. A null line, from no
            // x-axis channel or no coordinate, or no matching series adds nothing.
            var ds = graphDataUsed?.Cast<GraphDataSeries>().FirstOrDefault(c => c.SessionName == parent.CurrentSession?.SessionKey);
            if (ln != null && ds != null)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    ds.VerticalThresholdLines.Add(ln);
                });
            }
        }
        internal void RenameTimeEventLine(TimeEvent tmEvt)
        {
            // Unlike adding, every current-session series that holds a line with the event's key
            // gets the new caption.
            graphDataUsed?.Cast<GraphDataSeries>()?.Where(c => c.SessionName == parent.CurrentSession?.SessionKey)?.ForEach(ds => 
            {
                var ln = ds.VerticalThresholdLines.FirstOrDefault(c => c.Key == tmEvt.Key);
                if (ln != null)
                {
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        ln.LabelText = tmEvt.Caption;
                    });
                }
            });            
        }
        internal void RemoveTimeEventLine(TimeEvent tmEvt)
        {
            // Materialised with ToList so the ForEach below runs over a fixed list of series.
            var grs = graphDataUsed?.Cast<GraphDataSeries>()?.Where(c => c.SessionName == parent.CurrentSession?.SessionKey)?.ToList();
            grs?.ForEach(ds => 
            {
                var ln = ds.VerticalThresholdLines.FirstOrDefault(c => c.Key == tmEvt.Key);
                if (ln == null)
                {
                    // Returning here skips only this series; the lambda goes on with the next one.
                    return ;
                }
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    ds.VerticalThresholdLines.Remove(ln);
                });
            });
        }

        private GraphThresholdLine GetTimeEventLine(TimeEvent tmEvt,Region region = null,AxisChannel xAxisChannel = null)
        {
            // Callers may pass the x-axis channel; otherwise the one marked SelectedForXAxis is
            // used, and with none no line can be placed.
            if (xAxisChannel == null)
            {
                xAxisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
            }
            if (xAxisChannel == null)
            {
                return null;
            }
            double? xCoordinate = null;
            if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time)
            {
                // On a Time axis the raw UTC time is the coordinate, even when a region is given.
                xCoordinate = tmEvt.UtcTime;
            }
            else if (xAxisChannel.Channel.ChannelName == "Elapsed time")
            {
                if (region != null)
                {
                    // Relative to the region start; an event at 125.0 in a region starting at
                    // 100.0 gives 25.0.
                    xCoordinate = tmEvt.UtcTime - region.StartUtcTime;
                }
                else
                {
                    // With no region, the Elapsed time channel is read from the record at the
                    // event's time; a missing record leaves the coordinate null.
                    var record = parent.GetRecordAt(new PositionChangedEventArgs(parent.CurrentSession.SessionKey, tmEvt.UtcTime,false,false), false,
                    VBoxChannel.None, new List<string> { "Elapsed time" });
                    if (record != null)
                    {
                        xCoordinate = record.GetChannelValue("Elapsed time");
                    }
                }

            }
            else if (xAxisChannel.Channel.ChannelName == nameof(Resources.Distance))
            {
                var record = parent.GetRecordAt(new PositionChangedEventArgs(parent.CurrentSession.SessionKey, tmEvt.UtcTime,false,false), false,
                    VBoxChannel.None, new List<string> { nameof(Resources.Distance) });
                if (record != null)
                {
                    var distance = record.GetChannelValue(nameof(Resources.Distance));

                    if (distance.HasValue && region != null)
                    {
                        // Measured from the region's start distance; a record distance of 1500
                        // with a region start of 1200 gives 300, in data units before the
                        // conversion below.
                        xCoordinate = distance - region.StartDistance;
                    }
                    else
                    {
                        xCoordinate = distance;
                    }
                    // When the record has no distance value, xCoordinate stays null and no line is
                    // made.
                    if (xCoordinate.HasValue)
                    {
                        // Converts from the data's distance unit into the unit the user has
                        // chosen, so the line matches the axis scale.
                        xCoordinate = CommonFunctions.Instance.ConvertToUserUnit(xCoordinate.Value, ParameterUnitType.DistancePerDataUnit);
                    }
                }
            }            
            else if (parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName,out var pluginChannelUnit))
            {
                var record = parent.GetRecordAt(new PositionChangedEventArgs(parent.CurrentSession.SessionKey, tmEvt.UtcTime,false,false), false,
                    VBoxChannel.None, new List<string> { xAxisChannel.Channel.ChannelName });
                if (record != null)
                {
                    var value = record.GetChannelValue(xAxisChannel.Channel.ChannelName, parent);

                    if (value.HasValue && region != null)
                    {
                        // For a region, the channel's value at the region's start time is read and
                        // subtracted, the same way distance is offset.
                        var record1 = parent.GetRecordAt(region.SessionName,region.StartUtcTime.Value,
                            VBoxChannel.None, null);
                        var value1 = record1.GetChannelValue(xAxisChannel.Channel.ChannelName, parent);
                        xCoordinate = value - value1;
                    }
                    else
                    {
                        xCoordinate = value;
                    }
                    if (xCoordinate.HasValue)
                    {
                        xCoordinate = CommonFunctions.Instance.ConvertToUserUnit(xCoordinate.Value, pluginChannelUnit);
                    }
                }
            }
            if (xCoordinate.HasValue)
            {
                // The line takes the event's key, so later rename, remove and refresh calls can
                // find it by key, and it carries the event's color and caption.
                return new GraphThresholdLine(tmEvt.Key, GraphThresholdLineType.TimeEvent, xCoordinate.Value, tmEvt.TimeEventColor, true, tmEvt.Caption);
            }
            return null;
        }

        internal void RefreshTimeEvents(GraphDataSeries dataseriesAdded = null)
        {
            // With a series passed in, only that series is cleared and refilled; otherwise every
            // series in use is.
            var grs = dataseriesAdded == null ? graphDataUsed?.ToList() : new List<Charts.IDataSeries> { dataseriesAdded };
            if (grs == null)
            {
                return;
            }
            foreach (var gr in grs)
            {
                // Lines are removed one at a time and the list is searched again after each
                // removal, until no TimeEvent line is left; other line types stay.
                var existingTimeEvent = gr.VerticalThresholdLines.Cast<GraphThresholdLine>().FirstOrDefault(c => c.LineType == GraphThresholdLineType.TimeEvent);
                while (existingTimeEvent != null)
                {
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        gr.VerticalThresholdLines.Remove(existingTimeEvent);
                    });
                    existingTimeEvent = gr.VerticalThresholdLines.Cast<GraphThresholdLine>().FirstOrDefault(c => c.LineType == GraphThresholdLineType.TimeEvent);
                }
            }
            var timeEvents = parent.CurrentSessionData?.TimeEvents;
            var xAxisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
            // With no time events or no x-axis channel, the series are left with their time-event
            // lines cleared and nothing is added back.
            if (timeEvents != null && xAxisChannel != null)
            {
                var newLines = new Dictionary<Charts.IDataSeries, List<GraphThresholdLine>>();

                // Events are walked from last to first, and new lines are collected in that order.
                for (int i = timeEvents.Count - 1;i >= 0; i--)
                {
                    var tmEvt = timeEvents[i];
                    var overlappedregions = new List<Region>();
                    if (WholeSessionMode)
                    {
                        // In whole-session mode a single null region stands for the whole session,
                        // so each event gets one line on the session's series.
                        overlappedregions.Add(null);
                    }
                    else 
                    { 
                        var psi = SessionInfos.Find(c => c.SessionKey == parent.CurrentSession?.SessionKey);
                        if(psi != null)
                        {
                            // Otherwise each region of the current session whose start and end
                            // both include the event time, boundaries counted, gets its own line.
                            // An event in no region gets none.
                            overlappedregions.AddRange(psi.Regions.Where(c => c.StartUtcTime <= tmEvt.UtcTime && c.EndUtcTime >= tmEvt.UtcTime));
                        }                        
                    }
                    foreach (var correspondingregion in overlappedregions)
                    {                        
                        Charts.IDataSeries correspondingDataseries = null;
                        if (correspondingregion == null)
                        {
                            correspondingDataseries = grs.Cast<GraphDataSeries>().FirstOrDefault(c => c.SessionName == parent.CurrentSession?.SessionKey);
                        }
                        else
                        {
                            // Region series are matched by both session key and RegionID, so each
                            // overlapping region's line lands on its own series.
                            correspondingDataseries = grs.Cast<GraphDataSeries>().FirstOrDefault(c => c.SessionName == parent.CurrentSession?.SessionKey && c.RegionID.Equals(correspondingregion.Id));
                        }
                        if (correspondingDataseries != null)
                        {
                            var ln = GetTimeEventLine(tmEvt, correspondingregion, xAxisChannel);
                            if (ln != null)
                            {
                                var modifiedln = correspondingDataseries.VerticalThresholdLines.FirstOrDefault(d => d.Key == ln.Key);
                                if (modifiedln != null)
                                {
                                    // A line with the same key already on the series is moved to
                                    // the new x value instead of being added twice.
                                    modifiedln.Value = ln.Value;
                                }
                                else
                                {
                                    List<GraphThresholdLine> lnsList;
                                    // New lines are grouped per series so that all additions
                                    // happen in one dispatcher call below.
                                    if (newLines.ContainsKey(correspondingDataseries))
                                    {
                                        lnsList = newLines[correspondingDataseries];
                                    }
                                    else
                                    {
                                        lnsList = new List<GraphThresholdLine>();
                                        newLines.Add(correspondingDataseries, lnsList);
                                    }
                                    lnsList.Add(ln);
                                }
                            }
                        }
                    }
                }
                if (newLines.Count > 0)
                {
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        foreach (var ln in newLines)
                        {
                            // AddRange adds each series' collected lines at once, inside the
                            // single Invoke.
                            ln.Key.VerticalThresholdLines.AddRange(ln.Value);
                        }
                    });
                }
            }
        }
    }
}
