/*
 * Cuts the selected sessions at marker positions and exposes the graph's cursor, auto-scale and
 * cut commands. Each cut handler asks the user to confirm through ValidateCut. It then turns the
 * marker or cursor position on the chosen X axis into a time within each selected session, builds
 * one MarkedRegion per session, clears the markers and passes the list to parent.CutSessionsMain.
 * The Timer axis uses marker values as session times directly. Elapsed time, Distance and
 * plugin-defined linear axes convert each value to UTC time through per-session lookups first. The
 * Can* predicates enable the cut commands only in whole-session mode, with sessions loaded, no
 * online test running and one of those axis kinds selected.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        #region Private methods

        // Handles the Cut command
        private void OnCut(object parameter)
        {
            // The confirmation dialog comes before any work. If the user answers No, no region is
            // built, the markers stay in place and no cut is sent.
            if (ValidateCut())
            {
                // Collects at most one region per selected session per branch. The whole list goes
                // to the parent in a single call at the end.
                List<MarkedRegion> markedRegionsFinal = new List<MarkedRegion>();
                // The X-axis channel is the first available channel flagged SelectedForXAxis. If
                // the list is null or nothing is flagged, no branch below runs and an empty list
                // is still passed on.
                AxisChannel axisChannelXAxis = ChannelsAvailableList?.FirstOrDefault(c => c.SelectedForXAxis);
                // On the Timer axis the marker values are already session times, so they are
                // compared directly with StartTime and EndTime. This branch runs only in
                // whole-session mode.
                if (axisChannelXAxis != null && axisChannelXAxis.Channel.StandardChannel == VBoxChannel.Timer && this.WholeSessionMode)
                {
                    foreach (var si in parent.SessionInfos.Values)
                    {
                        if (si.IsSelected)
                        {
                            SessionBase session = si.Session;
                            double? selectedMarkLowerBound = null;
                            double? selectedMarkUpperBound = null;

                            bool lockTaken = false;
                            // The sample lock is attempted only while the parent is online and
                            // still loading a session, because session bounds may be changing
                            // then.
                            if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                            {
                                // TryEnter waits at most 5000 ms. If the lock is not acquired,
                                // lockTaken stays false, the bounds are read without it, and the
                                // finally block skips Monitor.Exit.
                                lockTaken = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                            }

                            try
                            {
                                // Check if cut range within bounds of session
                                TimeSeconds? start = session.StartTime;
                                TimeSeconds? end = session.EndTime;

                                // The two markers can be placed in either order, so Min and Max
                                // give the span's lower and upper ends.
                                double lowerMarker = Math.Min(markerCursorValue1.Value, markerCursorValue2.Value);
                                double upperMarker = Math.Max(markerCursorValue1.Value, markerCursorValue2.Value);

                                // Check if lower bound of cut range is within valid range
                                if (lowerMarker <= end)
                                {
                                    // A lower marker that is not past the session end is kept, or
                                    // raised to the session start if it falls before it. For
                                    // example, with markers 5 and 20 and a session from 10 to 30,
                                    // the lower bound becomes 10.
                                    if (lowerMarker >= start)
                                    {
                                        selectedMarkLowerBound = lowerMarker;
                                    }
                                    else
                                    {
                                        selectedMarkLowerBound = start;
                                    }
                                }

                                // Check if upper bound of cut range is within valid range
                                if (upperMarker >= start)
                                {
                                    // An upper marker that is not before the session start is
                                    // kept, or lowered to the session end if it lies past it. In
                                    // the same example, 20 is kept, which gives the region 10 to
                                    // 20. For a session from 25 to 40, 20 is below the start, so
                                    // the upper bound stays null.
                                    if (upperMarker <= end)
                                    {
                                        selectedMarkUpperBound = upperMarker;
                                    }
                                    else
                                    {
                                        selectedMarkUpperBound = end;
                                    }
                                }
                            }
                            finally
                            {
                                // The lock is released only if it was acquired, so Exit is never
                                // called on a monitor this thread does not own.
                                if (lockTaken)
                                {
                                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                                }
                            }

                            // Create a the cut region
                            if (selectedMarkLowerBound != null && selectedMarkUpperBound != null)
                            {
                                // A region is added only when both bounds were set, meaning the
                                // marker span overlaps the session. If StartTime or EndTime is
                                // null, the lifted comparisons are false and the bounds stay null.
                                // Min and Max keep the bounds ordered.
                                markedRegionsFinal.Add(new MarkedRegion(session.SessionKey, Math.Min(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value), Math.Max(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value)));
                            }
                        }
                    }
                }
                // This is a separate if, not an else, so the Elapsed time, Distance and linear
                // chain below is tested even after the Timer branch has run.
                if (axisChannelXAxis != null && axisChannelXAxis.Channel.ChannelName == "Elapsed time")
                {
                    // Outside whole-session mode, this axis contributes no regions.
                    if (this.WholeSessionMode)
                    {
                        // Go through each session 
                        foreach (var si in parent.SessionInfos.Values)
                        {
                            if(si.IsSelected)
                            {
                                var s = si.Session;
                                // The session's UTCTimeByElapsedTime lookup is used to turn
                                // elapsed-time marker values into UTC times that can be compared
                                // with the session bounds.
                                var elapsedTimeToUTCdict = s.UTCTimeByElapsedTime;
                                bool IsPopupTimeMatchWithSessionStart = false, IsPopupTimeMatchWithSessionEnd = false;
                                bool IsPopupTimeMatchWithSessionStart1 = false, IsPopupTimeMatchWithSessionEnd1 = false;
                                // When the lookup is empty, both converted times become 0 instead
                                // of calling the converter. The start and end match flags are not
                                // used in this branch, unlike the Distance and linear branches.
                                var pTime = elapsedTimeToUTCdict.Count == 0 ? 0 : GetUtcTimeFromElapsedTime(elapsedTimeToUTCdict, Math.Min(markerCursorValue1.Value, markerCursorValue2.Value), out IsPopupTimeMatchWithSessionStart, out IsPopupTimeMatchWithSessionEnd);
                                var pTime1 = elapsedTimeToUTCdict.Count == 0 ? 0 : GetUtcTimeFromElapsedTime(elapsedTimeToUTCdict, Math.Max(markerCursorValue1.Value, markerCursorValue2.Value), out IsPopupTimeMatchWithSessionStart1, out IsPopupTimeMatchWithSessionEnd1);

                                SessionBase session = s;
                                double? selectedMarkLowerBound = null;
                                double? selectedMarkUpperBound = null;

                                TimeSeconds? start = session.StartTime;
                                TimeSeconds? end = session.EndTime;

                                // The UTC times are clamped to the session bounds with the same
                                // rules as the Timer branch: lower to start, upper to end.
                                if (pTime <= end)
                                {
                                    if (pTime >= start)
                                    {
                                        selectedMarkLowerBound = pTime;
                                    }
                                    else
                                    {
                                        selectedMarkLowerBound = start;
                                    }
                                }

                                if (pTime1 >= start)
                                {
                                    if (pTime1 <= end)
                                    {
                                        selectedMarkUpperBound = pTime1;
                                    }
                                    else
                                    {
                                        selectedMarkUpperBound = end;
                                    }
                                }

                                // Create a the cut region
                                if (selectedMarkLowerBound != null && selectedMarkUpperBound != null)
                                {
                                    // Adds the clamped UTC span for this session, ordered with Min
                                    // and Max.
                                    markedRegionsFinal.Add(new MarkedRegion(session.SessionKey, Math.Min(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value), Math.Max(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value)));
                                }
                            }
                        }
                    }
                }
                else if (axisChannelXAxis != null && axisChannelXAxis.Channel.ChannelName == "Distance")
                {
                    var movedCursorArgs = new List<PositionChangedEventArgs>();
                    if (this.WholeSessionMode)
                    {
                            // Go through each session 
                            foreach (var si in parent.SessionInfos.Values)
                            {
                                if(si.IsSelected)
                                {
                                    var s = si.Session;
                                    var UTCtoDistance = s.UTCTimeByDistance;
                                    bool IsPopupTimeMatchWithSessionStart = false, IsPopupTimeMatchWithSessionEnd = false;
                                    bool IsPopupTimeMatchWithSessionStart1 = false, IsPopupTimeMatchWithSessionEnd1 = false;
                                    // Each marker is converted on its own, without first sorting
                                    // the two values. Their order is fixed only when the region is
                                    // built.
                                    var pTime = GetUTCTimeFromDistance(UTCtoDistance, markerCursorValue1.Value, out IsPopupTimeMatchWithSessionStart, out IsPopupTimeMatchWithSessionEnd);
                                    var pTime1 = GetUTCTimeFromDistance(UTCtoDistance, markerCursorValue2.Value, out IsPopupTimeMatchWithSessionStart1, out IsPopupTimeMatchWithSessionEnd1);

                                    SessionBase session = s;
                                    double? selectedMarkLowerBound = null;
                                    double? selectedMarkUpperBound = null;

                                    TimeSeconds? start = session.StartTime;
                                    TimeSeconds? end = session.EndTime;

                                    // If the converter flags the first time as matching the
                                    // session start or end, the lower bound stays null. That
                                    // session then gets no region at all.
                                    if (!IsPopupTimeMatchWithSessionStart && !IsPopupTimeMatchWithSessionEnd)
                                    {
                                        if (pTime <= end)
                                        {
                                            if (pTime >= start)
                                            {
                                                selectedMarkLowerBound = pTime;
                                            }
                                            else
                                            {
                                                selectedMarkLowerBound = start;
                                            }
                                        }
                                    }
                                    // The same rule applies to the second marker. A flagged match
                                    // leaves the upper bound null and skips the session.
                                    if (!IsPopupTimeMatchWithSessionStart1 && !IsPopupTimeMatchWithSessionEnd1)
                                    {
                                        if (pTime1 >= start)
                                        {
                                            if (pTime1 <= end)
                                            {
                                                selectedMarkUpperBound = pTime1;
                                            }
                                            else
                                            {
                                                selectedMarkUpperBound = end;
                                            }
                                        }
                                    }
                                    // Create a the cut region
                                    if (selectedMarkLowerBound != null && selectedMarkUpperBound != null)
                                    {
                                        // The region is added only if neither converted time was
                                        // flagged and both overlap the session. Min and Max order
                                        // the two bounds.
                                        markedRegionsFinal.Add(new MarkedRegion(session.SessionKey, Math.Min(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value), Math.Max(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value)));
                                    }
                                }
                            }
                    }
                }
                else if (axisChannelXAxis != null && parent.IsPluginDefinedLinearChannel(axisChannelXAxis.Channel.ChannelName, out ParameterUnitType linearUnitType))
                {
                    var movedCursorArgs = new List<PositionChangedEventArgs>();
                    if (this.WholeSessionMode)
                    {
                        // Go through each session 
                        foreach (var si in parent.SessionInfos.Values)
                        {
                            if(si.IsSelected)
                            {
                                bool IsNearSessionStart = false, IsNearSessionEnd = false;
                                bool IsNearSessionStart1 = false, IsNearSessionEnd1 = false;
                                // The marker values are converted to UTC times using the session,
                                // the channel name and the unit reported by
                                // IsPluginDefinedLinearChannel.
                                var t = GetUtcTimeFromLinearChannelValue(si.Session, axisChannelXAxis.Channel.ChannelName, markerCursorValue1.Value, linearUnitType, out IsNearSessionStart, out IsNearSessionEnd);
                                var t1 = GetUtcTimeFromLinearChannelValue(si.Session, axisChannelXAxis.Channel.ChannelName, markerCursorValue2.Value, linearUnitType, out IsNearSessionStart1, out IsNearSessionEnd1);

                                SessionBase session = si.Session;
                                double? selectedMarkLowerBound = null;
                                double? selectedMarkUpperBound = null;

                                TimeSeconds? start = session.StartTime;
                                TimeSeconds? end = session.EndTime;

                                // If the first value is flagged as near the session start or end,
                                // it gives no lower bound, so this session is not cut.
                                if (!IsNearSessionStart && !IsNearSessionEnd)
                                {
                                    if (t <= end)
                                    {
                                        if (t >= start)
                                        {
                                            selectedMarkLowerBound = t;
                                        }
                                        else
                                        {
                                            selectedMarkLowerBound = start;
                                        }
                                    }
                                }
                                // The same near-start and near-end check applies to the second
                                // value and blocks the upper bound.
                                if (!IsNearSessionStart1 && !IsNearSessionEnd1)
                                {
                                    if (t1 >= start)
                                    {
                                        if (t1 <= end)
                                        {
                                            selectedMarkUpperBound = t1;
                                        }
                                        else
                                        {
                                            selectedMarkUpperBound = end;
                                        }
                                    }
                                }
                                // Create a the cut region
                                if (selectedMarkLowerBound != null && selectedMarkUpperBound != null)
                                {
                                    // Both bounds must survive the checks. Min and Max order them
                                    // whichever marker was larger.
                                    markedRegionsFinal.Add(new MarkedRegion(session.SessionKey, Math.Min(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value), Math.Max(selectedMarkLowerBound.Value, selectedMarkUpperBound.Value)));
                                }
                            }
                        }
                    }
                }

                // The markers are cleared before the cut is sent, even when markedRegionsFinal is
                // empty.
                ClearMarkers();
                // The parent performs the actual cut for every region collected above.
                parent.CutSessionsMain(markedRegionsFinal);
            }
        }

        /// <summary>
        /// Enabled only in whole-session mode, with at least one session, both markers placed and
        /// no test running in online mode.
        /// </summary>
        private bool CanCut(object parameter)
        {
            if (WholeSessionMode == true && this.SessionInfos != null && this.SessionInfos.Count != 0 && markerCursorValue1 != null && markerCursorValue2 != null && !parent.ParentWindowViewModel.IsRunningTestInOnlineMode)
            {
                // Accepts the same four axis kinds that OnCut handles: Timer, Distance, Elapsed
                // time, or a channel the parent reports as a plugin-defined linear channel. Any
                // other axis disables the command.
                return (selectedXAxis?.StandardChannel == VBoxChannel.Timer || selectedXAxis?.Name == "Distance" || selectedXAxis?.Name == "Elapsed time" || parent.IsPluginDefinedLinearChannel(selectedXAxis?.Name, out var unit));
            }
            return false;
        }

        #endregion

        #region Commands

        // Handles the CursorStartDrag command
        public MelmevoCommand CursorStartDragCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                return cursorStartDragCommand ?? (cursorStartDragCommand = new Melmevo.Core.Win.MelmevoCommand(OnCursorStartDrag, CanCursorStartDrag));
            }
        }

        private bool CanCursorStartDrag(object parameter)
        {
            return true;
        }

        private void OnCursorStartDrag(object parameter)
        {
            // Marks that a cursor drag is in progress. The flag is cleared again by
            // OnCursorFinishDrag.
            cursorDragging = true;
        }

        // Handles the AutoScaleYAxis command
        public MelmevoCommand AutoScaleYAxisCommand
        {
            get
            {
                return autoScaleYAxisCommand ?? (autoScaleYAxisCommand = new Melmevo.Core.Win.MelmevoCommand(OnAutoScaleYAxis, CanAutoScaleYAxis));
            }
        }

        private bool CanAutoScaleYAxis(object parameter)
        {
            return true;
        }

        private void OnAutoScaleYAxis(object parameter)
        {
            // Stops when there is no graph data or the first series has no data points. The first
            // element is cast to GraphDataSeries, which throws if it is another type.
            if (this.graphData == null || this.graphData.Count == 0 || ((GraphDataSeries)this.graphData[0]).EmptyDataPoints)
            {
                return;
            }

            // Reads the GraphData property and stops if it returns null.
            var info = this.GraphData;
            if (info == null)
            {
                return;
            }

            // Each distinct GraphIndex is auto-scaled once. For example, series with indexes 0, 0
            // and 1 execute the command twice, with 0 and then 1.
            info
                .Select(c => c.GraphIndex)
                .Distinct()
                .ForEach(index =>
                {
                    // AutoScaleCommand is assigned from outside and may be unset, in which case
                    // nothing is executed.
                    this.AutoScaleCommand?.Execute(index);
                });
        }

        /// <summary>
        /// Set from outside. PropertyChanged is raised only when a different command reference is
        /// assigned.
        /// </summary>
        public MelmevoCommand AutoScaleCommand
        {
            get
            {
                return this.autoScaleCommand;
            }

            set
            {
                if (this.autoScaleCommand != value)
                {
                    this.autoScaleCommand = value;
                    this.PropertyChanged.Raise(this, nameof(this.AutoScaleCommand));
                }
            }
        }

        /// <summary>
        /// Assigned from outside. A change notification is raised only when the reference actually
        /// changes.
        /// </summary>
        public MelmevoCommand ApplyYAxisDefaultRangeCommand
        {
            get
            {
                return this.applyYAxisDefaultRangeCommand;
            }

            set
            {
                if (this.applyYAxisDefaultRangeCommand != value)
                {
                    this.applyYAxisDefaultRangeCommand = value;
                    this.PropertyChanged.Raise(this, nameof(this.ApplyYAxisDefaultRangeCommand));
                }
            }
        }

        /// <summary>
        /// Works like the other externally assigned commands: it stores the value and notifies only
        /// on an actual change.
        /// </summary>
        public MelmevoCommand EscapeMouseCaptureCommand
        {
            get
            {
                return this.escapeMouseCaptureCommand;
            }

            set
            {
                if (this.escapeMouseCaptureCommand != value)
                {
                    this.escapeMouseCaptureCommand = value;
                    this.PropertyChanged.Raise(this, nameof(this.EscapeMouseCaptureCommand));
                }
            }
        }

        // Handles the CursorFinishDrag command
        public MelmevoCommand CursorFinishDragCommand
        {
            get
            {
                // Lazily created on first access, like the other handler-backed commands.
                return cursorFinishDragCommand ?? (cursorFinishDragCommand = new Melmevo.Core.Win.MelmevoCommand(OnCursorFinishDrag, CanCursorFinishDrag));
            }
        }

        private bool CanCursorFinishDrag(object parameter)
        {
            return true;
        }

        private void OnCursorFinishDrag(object parameter)
        {
            // The dragging flag is cleared first, before the pending message is sent.
            cursorDragging = false;
            // Waits 100 ms on the thread pool, then switches to the application dispatcher with
            // Invoke, so the message is sent on the UI thread.
            Task.Run(async () =>
            {
                await Task.Delay(100);
                Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {

                    // The message held in lastMessageWhileDragging, if any, is sent once through
                    // the weak-reference messenger and then cleared, so it is not sent again.
                    if (lastMessageWhileDragging != null)
                    {
                        WeakReferenceMessenger.Default.Send(lastMessageWhileDragging);
                        lastMessageWhileDragging = null;
                    }
                });
            });
        }

        // Cut Before command
        public MelmevoCommand CutBeforeCommand
        {
            get
            {
                // Lazily created on first access and reused afterwards.
                return cutBeforeComamnd ?? (cutBeforeComamnd = new Melmevo.Core.Win.MelmevoCommand(OnCutBefore, CanCutBefore));
            }
        }

        private bool CanCutBefore(object parameter)
        {
            // Same conditions as CanCut, except that no markers are required. Cut Before uses the
            // single CursorValue instead.
            if (WholeSessionMode == true && this.SessionInfos != null && this.SessionInfos.Count != 0 && !parent.ParentWindowViewModel.IsRunningTestInOnlineMode)
            {
                return (selectedXAxis?.StandardChannel == VBoxChannel.Timer || selectedXAxis?.Name == "Distance" || selectedXAxis?.Name == "Elapsed time" || parent.IsPluginDefinedLinearChannel(selectedXAxis?.Name, out var unit));
            }
            return false;
        }

        // Handles the Cut Before command
        private void OnCutBefore(object parameter)
        {
            // Nothing happens unless the user confirms the cut.
            if (ValidateCut())
            {
                List<MarkedRegion> markedRegionsFinal = new List<MarkedRegion>();
                AxisChannel axisChannelXAxis = ChannelsAvailableList?.FirstOrDefault(c => c.SelectedForXAxis);
                // Unlike OnCut, this Timer branch does not check WholeSessionMode. CanCutBefore
                // already requires it for the command to be enabled.
                if (axisChannelXAxis != null && axisChannelXAxis.Channel.StandardChannel == VBoxChannel.Timer)
                {
                    foreach (var si in parent.SessionInfos.Values)
                    {
                        if (si.IsSelected)
                        {
                            // Only a positive cursor value is used on the Timer axis.
                            if (this.CursorValue > 0)
                            {
                                // StartTime and EndTime must have values here, because .Value
                                // throws InvalidOperationException on a null.
                                TimeSeconds start = si.Session.StartTime.Value;
                                // The cursor must lie strictly inside the session. For example,
                                // with a session from 100 to 200, a cursor at 150 gives a region
                                // ending at 150, while a cursor at 100 or 250 adds nothing.
                                if (this.CursorValue > start)
                                {
                                    if (this.CursorValue < si.Session.EndTime.Value)
                                    {
                                        var pTime = this.CursorValue;
                                        // The region has a null lower bound and the cursor time as
                                        // its upper bound. Max(start, pTime) equals pTime here,
                                        // because pTime is already greater than start.
                                        markedRegionsFinal.Add(new MarkedRegion(si.SessionKey, null, Math.Max(start, pTime)));
                                    }
                                }
                            }
                        }
                    }
                }
                // This is again a separate if, so the Elapsed time, Distance and linear chain is
                // checked independently of the Timer branch.
                if (axisChannelXAxis != null && axisChannelXAxis.Channel.ChannelName == "Elapsed time")
                {
                    if (this.WholeSessionMode)
                    {
                        foreach (var si in parent.SessionInfos.Values)
                        {
                            if(si.IsSelected)
                            {
                                var s = si.Session;
                                var elapsedTimeToUTCdict = s.UTCTimeByElapsedTime;
                                TimeSeconds start = s.StartTime.Value;
                                // The elapsed-time converter is called directly, with no check for
                                // an empty lookup as OnCut has.
                                var pTime = GetUtcTimeFromElapsedTime(elapsedTimeToUTCdict, CursorValue, out bool IsPopupTimeMatchWithSessionStart, out bool IsPopupTimeMatchWithSessionEnd);
                                // The converted time is used only if it is not flagged as matching
                                // the session start or end and lies strictly after the start.
                                if (!IsPopupTimeMatchWithSessionStart && !IsPopupTimeMatchWithSessionEnd && pTime > start)
                                {
                                    if (pTime < s.EndTime.Value)
                                    {
                                        // Adds a region from an open lower bound up to the
                                        // converted UTC time, but only when that time is also
                                        // before the session end.
                                        markedRegionsFinal.Add(new MarkedRegion(s.SessionKey, null, pTime));
                                    }
                                }
                            }
                            
                        }
                    }
                }
                else if (axisChannelXAxis != null && axisChannelXAxis.Channel.ChannelName == "Distance")
                {
                    List<PositionChangedEventArgs> movedCursorArgs = new List<PositionChangedEventArgs>();
                    if (this.WholeSessionMode)
                    {
                        foreach (var si in parent.SessionInfos.Values)
                        {
                            if(si.IsSelected)
                            {
                                var s = si.Session;
                                var distanceToUTCdict = s.UTCTimeByDistance;
                                TimeSeconds start = s.StartTime.Value;
                                // The cursor distance is converted to UTC time through the
                                // session's UTCTimeByDistance lookup.
                                var pTime = GetUTCTimeFromDistance(distanceToUTCdict, CursorValue, out bool IsPopupTimeMatchWithSessionStart, out bool IsPopupTimeMatchWithSessionEnd);
                                if (!IsPopupTimeMatchWithSessionStart && !IsPopupTimeMatchWithSessionEnd && pTime > start)
                                {
                                    if (pTime < s.EndTime.Value)
                                    {
                                        // As with elapsed time, the region ends at the converted
                                        // time and has a null lower bound.
                                        markedRegionsFinal.Add(new MarkedRegion(s.SessionKey, null, pTime));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (axisChannelXAxis != null && parent.IsPluginDefinedLinearChannel(axisChannelXAxis.Channel.ChannelName, out ParameterUnitType linearUnitType))
                {
                    List<PositionChangedEventArgs> movedCursorArgs = new List<PositionChangedEventArgs>();
                    if (this.WholeSessionMode)
                    {
                        foreach (var si in parent.SessionInfos.Values)
                        {
                            if(si.IsSelected)
                            {
                                TimeSeconds start = si.Session.StartTime.Value;
                                // The cursor value is converted with the unit reported when the
                                // axis was recognised as a plugin-defined linear channel.
                                var pTime = GetUtcTimeFromLinearChannelValue(si.Session, axisChannelXAxis.Channel.ChannelName, CursorValue, linearUnitType, out bool IsPopupTimeMatchWithSessionStart, out bool IsPopupTimeMatchWithSessionEnd);
                                if (!IsPopupTimeMatchWithSessionStart && !IsPopupTimeMatchWithSessionEnd && pTime > start)
                                {
                                    if (pTime < si.Session.EndTime.Value)
                                    {
                                        // A region is added only for a converted time that is
                                        // unflagged and lies strictly inside the session.
                                        markedRegionsFinal.Add(new MarkedRegion(si.SessionKey, null, pTime));
                                    }
                                }
                            }
                        }
                    }
                }

                // The markers are cleared whether or not any region was collected.
                ClearMarkers();
                // Send the updated marked regions to the Session for cutting.
                parent.CutSessionsMain(markedRegionsFinal);
            }
        }

        // Cut After command
        public MelmevoCommand CutAfterCommand
        {
            get
            {
                return cutAfterComamnd ?? (cutAfterComamnd = new Melmevo.Core.Win.MelmevoCommand(OnCutAfter, CanCutAfter));
            }
        }

        private bool CanCutAfter(object parameter)
        {
            // Uses the same enabling rules as CanCutBefore: whole-session mode, sessions present,
            // no online test, and a supported X axis.
            if (WholeSessionMode == true && this.SessionInfos != null && this.SessionInfos.Count != 0 && !parent.ParentWindowViewModel.IsRunningTestInOnlineMode)
            {
                return (selectedXAxis?.StandardChannel == VBoxChannel.Timer || selectedXAxis?.Name == "Distance" || selectedXAxis?.Name == "Elapsed time" || parent.IsPluginDefinedLinearChannel(selectedXAxis?.Name, out var unit));
            }
            return false;
        }

        // Asks the user to confirm the cut
        private bool ValidateCut()
        {
            // Shows a Yes/No question with No as the default. The owner window comes through
            // null-conditional access, so a missing parent or window still shows the dialog.
            if (MessageBoxHelper.ShowMessage(parent?.ParentWindowViewModel?.MainWindow, Resources.CutWarning, Resources.Cut, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                return true;
            }
            // Any answer other than Yes, including closing the dialog, cancels the cut.
            return false;
        }


        #endregion
    }
}
