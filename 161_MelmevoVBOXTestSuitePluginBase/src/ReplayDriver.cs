/*
 * Replays one recorded session against a clock: Play checks the request, builds
 * UTC-to-elapsed-time and UTC-to-distance lookups for the session, and starts a background loop
 * that moves a UTC playhead forward by one log period per tick. Each tick runs on the UI
 * dispatcher. It turns the playhead into a position for every session on the graph, according to
 * the selected x-axis, and raises PositionChangedByTimer. The worker thread then sleeps so that
 * playhead time keeps pace with stopwatch time, and gaps in the recording are skipped rather than
 * waited out. Stop and pause clear the shared drive flag, and a generation counter makes any older
 * loop exit once a newer one starts. AdjustPlayBackUtcTime and MoveToPosition move the playhead or
 * push positions without waiting for a tick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.Core.Win;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The state here is shared between the UI thread and one worker loop. The worker only touches
    /// playhead and position fields inside dispatcher callbacks, apart from the timing arithmetic
    /// after each tick.
    /// </summary>
    public class ReplayDriver
    {
        /// <summary>
        /// Supplies the log rate, the session list, the graph view model and the host window flag
        /// that Play and Stop toggle.
        /// </summary>
        PluginViewModelBase parent;

        /// <summary>
        /// Seconds between samples, rounded to 3 decimals from the log rate; a rate of 3 gives
        /// 0.333, so every tick advances the playhead by exactly this amount.
        /// </summary>
        double period;
        /// <summary>
        /// The UTC playhead. Ticks advance it, gap handling jumps it, AdjustPlayBackUtcTime moves
        /// it, and Stop without pause resets it to the session start.
        /// </summary>
        double utcTimeOfSessionPlayed;
        /// <summary>
        /// Key of the session being played; it is set to an empty string on a full stop, so
        /// comparisons against session keys then match nothing.
        /// </summary>
        string sessionPlayed;
        /// <summary>
        /// Read by the worker loop to find the end time; a full Stop sets it to null, which makes a
        /// still-running loop log and end.
        /// </summary>
        private SessionBase sessionSampleInfo;
        /// <summary>
        /// Last positions computed or pushed, exposed through CurrentPositions so late subscribers
        /// can read where playback is.
        /// </summary>
        private PositionsChangedEventArgs currentPositions;

        /// <summary>
        /// Volatile because the worker loop reads it on every pass while Stop and Play write it
        /// from other threads.
        /// </summary>
        private volatile bool drive;
        /// <summary>
        /// Each loop takes a new value on start; a loop whose value no longer matches exits, so a
        /// second Play never leaves two loops advancing the playhead.
        /// </summary>
        private int driveGeneration;
        /// <summary>
        /// Total seconds skipped over recording gaps since the last ResetPlayer, added to the clock
        /// so a jump does not turn into a long sleep.
        /// </summary>
        private double timeJumped;
        /// <summary>
        /// Playhead value at the moment the stopwatch was last restarted; the wall-clock position
        /// is this plus elapsed seconds plus timeJumped.
        /// </summary>
        private double startTime;
        /// <summary>
        /// Seconds the loop has fallen behind the clock. Later ticks that would sleep spend this
        /// debt first.
        /// </summary>
        private double timeToCatchup;
        
        /// <summary>
        /// Built per session with UTC keys in ascending order, and replaced as a whole rather than
        /// edited, so readers always see a complete table.
        /// </summary>
        private volatile Dictionary<double, double> elapsedTimeByUtcTime = new Dictionary<double, double>();
        private volatile Dictionary<double, double> distanceByUtcTime = new Dictionary<double, double>();
        /// <summary>
        /// Measures real time since the last ResetPlayer, independent of which thread runs the
        /// loop.
        /// </summary>
        private readonly Stopwatch watch = new Stopwatch();

        /// <summary>
        /// Raised on the dispatcher with the positions of all graphed sessions for the current
        /// playhead.
        /// </summary>
        public event EventHandler<PositionsChangedEventArgs> PositionChangedByTimer;
        public event EventHandler Stopped;
        public event EventHandler Paused;
        public event EventHandler Played;

        public ReplayDriver(PluginViewModelBase parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Playback can start only while no loop is driving; CanStop is the exact opposite.
        /// </summary>
        internal bool CanPlay()
        {
            return !drive;
        }

        private double GetNearestUtcTimeSyncingWithLograte(double time)
        {
            // Snaps a time up to the next sample on a grid anchored at the whole second. With
            // period 0.1 and time 12.34, the fraction 0.34 / 0.1 = 3.4 rounds up to 4, giving 12 +
            // 0.4 = 12.4.
            double numberToAddInGetingNearestTime = Math.Ceiling((time - Math.Floor(time)) / period);
            double utcTimeIfForwardlySync = Math.Floor(time) + (numberToAddInGetingNearestTime * period);
            return Math.Round(utcTimeIfForwardlySync, 3);
        }

        /// <summary>
        /// Starts replaying the session on a background task from the given UTC time, or from the start of the session
        /// </summary>
        public PlaybackRefusedReason Play(string sessionKey, double? utctime)
        {
            // The checks run in this order and the first one that fails decides the reason
            // returned; nothing is changed before all of them pass.
            if (parent?.ParentWindowViewModel == null)
            {
                LogPlaybackRefused(sessionKey, "the plugin is not attached to a host window");
                return PlaybackRefusedReason.NoHostWindow;
            }
            // A null or non-positive log rate would make the period infinite or negative.
            if (parent.LogRate == null || parent.LogRate <= 0)
            {
                LogPlaybackRefused(sessionKey, "the log rate is " + (parent.LogRate?.ToString() ?? "unknown"));
                return PlaybackRefusedReason.NoLogRate;
            }

            // The key is looked up in the plugin's own list; the session manager is asked
            // separately below whether it still holds the session.
            var selectedRecording = parent.SessionInfoList?.FirstOrDefault(c => c.SessionKey == sessionKey)?.Session;
            if (selectedRecording == null)
            {
                LogPlaybackRefused(sessionKey, "the plugin does not hold that session");
                return PlaybackRefusedReason.NoRecordingSelected;
            }

            // Without an end time the loop could never reach its stop condition.
            if(selectedRecording.EndTime == null)
            {
                LogPlaybackRefused(sessionKey, "the session has no end time to play up to");
                return PlaybackRefusedReason.NoDataToPlay;
            }

            //if the recording has been unloaded from the session master, Dont play it
            if(SessionsMaster.Instance.GetSession(parent.HostId, sessionKey) == null)
            {
                LogPlaybackRefused(sessionKey, "the session is no longer loaded");
                return PlaybackRefusedReason.RecordingNoLongerLoaded;
            }

            // sessionPlayed must be set before InitialiseMapAndGaugeRefreshTimePeriods, because
            // that method looks the session up by this key.
            parent.ParentWindowViewModel.IsRePlaying = true;
            sessionPlayed = sessionKey;

            InitialiseMapAndGaugeRefreshTimePeriods();
            // The period must be set before the start time is snapped, since the snapping divides
            // by it.
            period = Math.Round(1 / (double)parent.LogRate, 3);
            sessionSampleInfo = selectedRecording;
            // With no requested time, playback starts at the session start, or 0 if that is
            // unknown; a requested time is snapped onto the sample grid.
            utcTimeOfSessionPlayed = utctime == null ? ((double?)selectedRecording.StartTime ?? 0) : GetNearestUtcTimeSyncingWithLograte((double)utctime);

            // drive is set before the task starts, so the loop's while condition is true on its
            // first pass.
            drive = true;
            // The task is not awaited. Errors inside it are caught by ProcessDriver, which reports
            // them and stops playback.
            Task.Run(ProcessDriver);
            // Raised on the calling thread, not through the dispatcher, and possibly while the
            // first tick is already running.
            Played?.Invoke(this, null);
            return PlaybackRefusedReason.None;
        }

        private static void LogPlaybackRefused(string sessionKey, string reason)
        {
            // Refusals are only logged; the returned reason is the caller's signal.
            RLLogger.GetLogger()?.LogMessage($"Playback did not start for session '{sessionKey}' because {reason}.");
        }

        /// <summary>
        /// Re-anchors the clock to the current playhead, so the timing logic measures from now.
        /// Both the loop start and a user seek call it.
        /// </summary>
        private void ResetPlayer()
        {
            //start the timer
            if (watch.IsRunning)
            {
                // Restart zeroes the elapsed time; a running stopwatch would otherwise keep
                // counting from the earlier play.
                watch.Restart();
            }
            else
            {
                watch.Start();
            }
            //timeJumped and timeToCatchup both having some value implies that we were paused in the middle of a session that had a UTC gap. Resetting them means the next tick has to carry out the full jump. We need them reset equally
            timeJumped = 0;
            // Anchoring at the playhead means the first tick, one period ahead, sleeps about one
            // period.
            startTime = utcTimeOfSessionPlayed;
            timeToCatchup = 0;
        }

        /// <summary>
        /// Entry point of the background task. Any exception ends playback through Stop instead of
        /// being lost in the unobserved task.
        /// </summary>
        private void ProcessDriver()
        {
            try
            {
                // The loop returns normally when drive is cleared or a newer generation starts.
                RunReplayLoop();
            }
            catch (Exception ex)
            {
                // The error is reported before Stop, so the report does not depend on Stop's own
                // dispatcher calls succeeding.
                ReportReplayError(ex);
                Stop();
            }
        }

        private static void ReportReplayError(Exception ex)
        {
            // In test mode the exception goes to a test-supplied handler, when one is set, instead
            // of the log manager.
            if (PluginViewModelBase.IsInTestMode)
            {
                PluginViewModelBase.AsyncOperationExceptionHandlerInTestMode?.Invoke(ex);
            }
            else
            {
                VBOXTestSuiteLogManager.LogManager.LogException(ex, false, "The replay driver stopped because of an error.");
            }
        }

        private void RunReplayLoop()
        {
            // This loop's generation number; any later Play increments the counter and so retires
            // this loop.
            int generation = Interlocked.Increment(ref driveGeneration);
            ResetPlayer();
            // The loop ends when playback is stopped or paused, or when a newer loop has taken
            // over.
            while (drive && generation == Volatile.Read(ref driveGeneration))
            {
                // Invoke blocks until the UI thread has run the tick, so the playhead and
                // positions are never advanced concurrently with UI handlers.
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    // Checked again because a newer loop may have started while this call waited
                    // for the dispatcher.
                    if (generation != Volatile.Read(ref driveGeneration))
                        return;
                    // Rounding to 3 decimals keeps repeated additions of the period from drifting
                    // off the sample grid and off the lookup keys.
                    utcTimeOfSessionPlayed = Math.Round(utcTimeOfSessionPlayed + period, 3);

                    // With no subscribers the playhead still advances, but no positions are
                    // computed and gaps are not skipped.
                    if (PositionChangedByTimer != null)
                    {
                        //Progress the player ahead in time
                        currentPositions = GetAllPositionOnUtcTime(parent.GraphVM, utcTimeOfSessionPlayed);
                        //Raise positionchanged event for all the attached plugins/screens
                        PositionChangedByTimer(this, currentPositions);

                        // Gap skipping needs the in-memory session from the session manager; other
                        // session kinds play straight through gaps one period at a time.
                        SessionBase playedSession = SessionsMaster.Instance.GetSession(parent?.HostId, sessionPlayed);
                        if (playedSession is InMemorySessionBase sessionBase)
                        {
                            // If the playhead lands inside a gap in the recording, the session
                            // returns a time past it. For example, 100.1 inside a gap ending at
                            // 105.0 becomes 105.0, and timeJumped grows by 4.9.
                            double adjustedUtcTime = sessionBase.GetAdjustedUtcTimeIfUtcTimeFallsInGap(utcTimeOfSessionPlayed);
                            if (utcTimeOfSessionPlayed != adjustedUtcTime)
                            {
                                // Adding the jump to timeJumped moves the clock forward by the
                                // same amount, so the next sleep covers only one period, not the
                                // whole gap.
                                timeJumped += Math.Round(adjustedUtcTime - utcTimeOfSessionPlayed, 3);
                                utcTimeOfSessionPlayed = adjustedUtcTime;
                            }
                        }
                    }
                });
                // Stop may have been called from a subscriber during the tick; leaving here avoids
                // a final sleep.
                if (!drive || generation != Volatile.Read(ref driveGeneration))
                    break;

                // Copied to a local because a full Stop on the UI thread can set the field to null
                // between the check and the use.
                SessionBase session = sessionSampleInfo;
                if (session == null)
                {
                    RLLogger.GetLogger()?.LogMessage("Playback stopped because the session being played is no longer available.");
                    Stop();
                    return;
                }
                // Playback stops at the end time unless a video is attached and still playing, in
                // which case it keeps ticking past the end.
                if ((!parent.HasVideo || !parent.VideoVM.IsPlaying) &&
                     utcTimeOfSessionPlayed >= session.EndTime &&
                     CanStop())
                {
                    // Stop clears drive, so the while condition ends the loop after this pass
                    // finishes its timing step.
                    Stop();
                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        // Asks WPF to re-evaluate command CanExecute states, so play and stop
                        // buttons reflect the stopped state.
                        CommandManager.InvalidateRequerySuggested();
                    });
                }

                //This function runs in a separate thread. Thus, it is not aq; funciton to estimate time passed from start of player,
                //The Thread is discontinued or paused controlled by user and Start time is initiated again with each play.
                //To calculate seconds, you will have to use watch stop watch, which does not depent on thread resurrection.
                double elapsedTimeSinceLastStart = Math.Round(watch.ElapsedMilliseconds / 1000.0, 3);

                // Where the playhead should be by wall clock. For example, start 100.0, elapsed
                // 0.02 s and no jumps give 100.02.
                double clockTimeOfSessionPlayed = startTime + elapsedTimeSinceLastStart + timeJumped;
                // Positive means the playhead is ahead of the clock and the loop should wait.
                // Continuing the example, a playhead of 100.1 gives 0.08, a sleep of 80 ms.
                double timeDiffSinceLastTick = Math.Round(utcTimeOfSessionPlayed - clockTimeOfSessionPlayed, 3);

                // If session data being played has UTC gap for current time
                // And sleep time is already done for that
                // Then just get on with PositionChangedByTimer
                if (timeDiffSinceLastTick > 0)
                {
                    //If time diff is greater than time to catch up (if some time gaps are left to progress), add the time just to sync the timing
                    //And then start the timetocatchup with 0.
                    if (timeToCatchup > 0 && timeDiffSinceLastTick > timeToCatchup)
                    {
                        // Part of the wait goes against earlier lag. With a diff of 0.16 and a
                        // debt of 0.03, the sleep is 0.13 s and the debt is cleared.
                        timeDiffSinceLastTick -= timeToCatchup;
                        timeToCatchup = 0;
                    }
                    //If time diff is less than the time to catchup, just reduce the time to catchup and make timediff to 0
                    else if (timeToCatchup > 0 && timeDiffSinceLastTick <= timeToCatchup)
                    {
                        // A wait no larger than the debt is used up entirely. With a diff of 0.07
                        // and a debt of 0.1, the debt drops to 0.03 and there is no sleep.
                        timeToCatchup -= timeDiffSinceLastTick;
                        timeDiffSinceLastTick = 0;
                    }
                }
                //If some gap of time needs to be caught up
                else
                    timeToCatchup += Math.Abs(timeDiffSinceLastTick);

                // A behind-schedule tick never sleeps, so the next tick follows at once.
                if (timeDiffSinceLastTick > 0)
                    Thread.Sleep((int)(timeDiffSinceLastTick * 1000));
            }
        }

        /// <summary>
        /// Pushes externally computed positions without touching the playhead or the clock.
        /// firstPoint and syncBackToVideo are passed through to subscribers unchanged.
        /// </summary>
        internal void MoveToPosition(PositionsChangedEventArgs positions, bool raisePositionChanged, bool syncBackToVideo, bool firstPoint)
        {
            currentPositions = positions;

            if (raisePositionChanged)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    // A new args object is built so the caller's flags, not the ones stored in
                    // positions, reach subscribers.
                    PositionChangedByTimer?.Invoke(this, new PositionsChangedEventArgs(positions.Positions, syncBackToVideo, firstPoint));
                });
            }
        }

        /// <summary>
        /// Seeks the playhead, but only when sessionKey is the session being played; any other key
        /// only takes part in the video broadcast below.
        /// </summary>
        internal void AdjustPlayBackUtcTime(string sessionKey, double? utctime, bool VideoAdjustedByUser = false)
        {
            if (sessionPlayed == sessionKey)
            {
                if (utctime != null)
                {
                    // The value is taken as given, without snapping to the sample grid as Play
                    // does.
                    utcTimeOfSessionPlayed = (double)utctime;

                    // Re-anchors the clock at the new time; otherwise the next tick would compare
                    // against the old start and sleep or rush by the seek distance.
                    ResetPlayer();
                }
                // Refreshed even with a null time, so CurrentPositions matches the current axis
                // mapping.
                currentPositions = GetAllPositionOnUtcTime(parent.GraphVM, utcTimeOfSessionPlayed);

            }
            // A user seek in the video broadcasts that single session's time, with video sync-back
            // off, so the video is not told to seek again.
            if (VideoAdjustedByUser && utctime != null)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    PositionChangedByTimer?.Invoke(this, new PositionsChangedEventArgs(new List<PositionChangedEventArgs> { new PositionChangedEventArgs(sessionKey, (double)utctime, false, false) }, false, false));
                });
            }
        }

        internal bool CanStop()
        {
            return drive;
        }

        /// <summary>
        /// pause keeps the session and playhead so Play can resume; a full stop resets the playhead
        /// to the session start and forgets the session.
        /// </summary>
        internal void Stop(bool pause = false)
        {
            if (parent?.ParentWindowViewModel != null)
            {
                // Cleared before drive so the host stops treating the window as replaying even
                // while the last tick finishes.
                parent.ParentWindowViewModel.IsRePlaying = false;
            }
            // The worker loop notices this at its next check; Stop does not wait for the loop to
            // end.
            drive = false;
            if (pause)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    Paused?.Invoke(this, null);
                });
            }
            else
            {
                // The start time is looked up before sessionPlayed is cleared below, because the
                // lookup needs the key.
                SessionBase sessionBase = parent?.SessionInfoList?.FirstOrDefault(c => c.SessionKey == sessionPlayed)?.Session;
                utcTimeOfSessionPlayed = sessionBase == null || !sessionBase.StartTime.HasValue ? 0 : (double)sessionBase.StartTime.Value;
                // Clearing this makes a loop that is still running log and end at its next pass.
                sessionSampleInfo = null;
                sessionPlayed = string.Empty;
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    Stopped?.Invoke(this, null);
                });
            }
            //set current postions after playback is stopped or paused
            currentPositions = GetAllPositionOnUtcTime(parent?.GraphVM, utcTimeOfSessionPlayed);
            // Subscribers always get a final position update, for both pause and stop, after the
            // Paused or Stopped event.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                PositionChangedByTimer?.Invoke(this, currentPositions);
            });
        }

        internal bool IsPlaying => drive;
        internal string SessionPlayed => sessionPlayed;
        /// <summary>
        /// Set only by InitialiseMapAndGaugeRefreshTimePeriods when the played session is found;
        /// otherwise it keeps its last value.
        /// </summary>
        internal int HeavyMapRefreshTimePeriodInMs { get; private set; }
        internal PositionsChangedEventArgs CurrentPositions => currentPositions;

        /// <summary>
        /// Get elapsed time for current utc time. Handle the conditions if dictionary does not contain that utpartpoint.
        /// </summary>
        private double GetElapsedTimeForUtcTime(double utcTime)
        {
            // Copied to a local so a table swapped in by a new Play does not change halfway
            // through the lookup.
            var dictionary = elapsedTimeByUtcTime;
            if (dictionary.ContainsKey(utcTime))
                return dictionary[utcTime];

            double elapsedTime;
            // A default pair (0, 0) stands for "no point found". The neighbours are the first and
            // last matches in enumeration order, which are correct because the table was filled in
            // ascending UTC order.
            KeyValuePair<double, double> nextPoint = dictionary.FirstOrDefault(c => c.Key >= utcTime);
            KeyValuePair<double, double> previousPoint = dictionary.LastOrDefault(c => c.Key <= utcTime);

            // Before the first key, the first value is used; after the last key, the last value is
            // used. Nothing is extrapolated.
            if (previousPoint.Key == 0 && previousPoint.Value == 0 && (nextPoint.Key != 0 || nextPoint.Value != 0))
                elapsedTime = nextPoint.Value;
            else if (nextPoint.Key == 0 && nextPoint.Value == 0 && (previousPoint.Key != 0 || previousPoint.Value != 0))
                elapsedTime = previousPoint.Value;
            else
            {
                // Linear interpolation. Between 10.0 → 2.0 and 10.2 → 2.4, a UTC of 10.1 gives 2.0
                // + 0.4 × 0.1 / 0.2 = 2.2.
                double utcTimeDiff = nextPoint.Key - previousPoint.Key;
                // Equal keys only happen when both neighbours are the same entry, which also
                // guards the division.
                if (utcTimeDiff == 0)
                    elapsedTime = nextPoint.Value;
                else
                    elapsedTime = previousPoint.Value + (nextPoint.Value - previousPoint.Value) * (utcTime - previousPoint.Key) / utcTimeDiff;
            }
            return elapsedTime;
        }
        /// <summary>
        /// Get Distance Travelled for Utc time. Handle the conditions if dictionary does not contain that utpartpoint.
        /// </summary>
        private double GetDistanceTravelledForUtcTime(double utcTime)
        {
            // Same lookup as GetElapsedTimeForUtcTime, but on the distance table; when the table
            // is empty, both neighbours are default and the result is 0.
            var dictionary = distanceByUtcTime;
            if (dictionary.ContainsKey(utcTime))
                return dictionary[utcTime];

            double DistanceTravelled;
            KeyValuePair<double, double> nextPoint = dictionary.FirstOrDefault(c => c.Key >= utcTime);
            KeyValuePair<double, double> previousPoint = dictionary.LastOrDefault(c => c.Key <= utcTime);

            if (previousPoint.Key == 0 && previousPoint.Value == 0 && (nextPoint.Key != 0 || nextPoint.Value != 0))
                DistanceTravelled = nextPoint.Value;
            else if (nextPoint.Key == 0 && nextPoint.Value == 0 && (previousPoint.Key != 0 || previousPoint.Value != 0))
                DistanceTravelled = previousPoint.Value;
            else
            {
                double utcTimeDiff = nextPoint.Key - previousPoint.Key;
                if (utcTimeDiff == 0)
                    DistanceTravelled = nextPoint.Value;
                else
                    DistanceTravelled = previousPoint.Value + (nextPoint.Value - previousPoint.Value) * (utcTime - previousPoint.Key) / utcTimeDiff;
            }
            return DistanceTravelled;
        }

        /// <summary>
        /// Returns the channel value at a UTC time for one session. The channel table maps value to
        /// UTC, so this searches by the dictionary value and interpolates the key.
        /// </summary>
        private double GetLinearChannelValueForUtcTime(PluginViewModelBase plugin, string sessionKey, string channelKey, double utcTime)
        {
            double channelValue;
            var utcTimeByPluginDefinedLinearChannelValue = SessionsMaster.Instance.GetSession(plugin?.HostId ,sessionKey)?.UTCTimeByPluginDefinedLinearChannelValue;
            // A missing session or channel yields 0 and is not treated as an error.
            if (utcTimeByPluginDefinedLinearChannelValue == null || !utcTimeByPluginDefinedLinearChannelValue.TryGetValue(channelKey, out var dictionary))
                return 0;

            // Neighbours are found by UTC (the dictionary value), so the table must enumerate in
            // ascending UTC for these picks to bracket utcTime.
            KeyValuePair<double, TimeSeconds> nextPoint = dictionary.FirstOrDefault(c => c.Value >= utcTime);
            KeyValuePair<double, TimeSeconds> previousPoint = dictionary.LastOrDefault(c => c.Value <= utcTime);

            if (previousPoint.Key == 0 && previousPoint.Value == 0 && (nextPoint.Key != 0 || nextPoint.Value != 0))
                channelValue = nextPoint.Key;
            else if (nextPoint.Key == 0 && nextPoint.Value == 0 && (previousPoint.Key != 0 || previousPoint.Value != 0))
                channelValue = previousPoint.Key;
            else
            {
                // Between 5.0 at UTC 20.0 and 7.0 at UTC 21.0, a UTC of 20.5 gives 6.0.
                double utcTimeDiff = nextPoint.Value - previousPoint.Value;
                if (utcTimeDiff == 0)
                    channelValue = nextPoint.Key;
                else
                    channelValue = previousPoint.Key + (nextPoint.Key - previousPoint.Key) * (utcTime - previousPoint.Value) / utcTimeDiff;
            }
            return channelValue;
        }

        /// <summary>
        /// Maps the played session's UTC onto every graphed session through the x-axis quantity.
        /// The played session always gets utcTime itself; other sessions are included only when
        /// their own table brackets the value.
        /// </summary>
        private PositionsChangedEventArgs GetAllPositionOnUtcTime(GraphAreaViewModel graphvm, double utcTime)
        {
            // Returned empty when no branch adds anything, for example for an axis that is not a
            // plugin linear channel.
            var changedPositions = new List<PositionChangedEventArgs>();

            //if Session is null ro empty, nothing to do here
            if (graphvm?.SessionInfos == null)
                return new PositionsChangedEventArgs(changedPositions, false, false);

            //if the time is spatial, the session will have the same utc time along with the time elapsed from its start
            //because elapsed time may have decimals, it can be directly used. the gps sample will be replicated in that case
            //also because all the sessions are spatial, the distance travelled will be almost the same for all the sessions
            if (graphvm.selectedXAxis?.StandardChannel == VBoxChannel.Time)
            {
                // On a time axis every session is placed at the same UTC, with no interpolation.
                PositionsChangedEventArgs positions = new PositionsChangedEventArgs(
                                                    graphvm.SessionInfos
                                                           .Select(d => new PositionChangedEventArgs(d.SessionKey, utcTime, false, false))
                                                           .ToList(),
                                                    false, false);
                return positions;
            }
            else if (graphvm.selectedXAxis?.Name == "Elapsed time")
            {
                // The played session's elapsed time is found once and then looked up in each other
                // session's elapsed-time-to-UTC table.
                double elapSedTime = GetElapsedTimeForUtcTime(utcTime);
                foreach (var sessionInfo in graphvm.SessionInfos)
                {
                    // Interpolating would only reproduce utcTime, so it is added directly.
                    if (sessionInfo.SessionKey == sessionPlayed)
                    {
                        changedPositions.Add(new PositionChangedEventArgs(sessionPlayed, utcTime, false, false));
                        continue;
                    }

                    var dictionary = sessionInfo.Session?.UTCTimeByElapsedTime;

                    //elapsedTime might fall between time points so not giving exact results if breakpoint is pressed at that time if session is fg
                    if (dictionary != null)
                    {
                        // Neighbours are searched by elapsed time (the key), and UTC is the
                        // interpolated value.
                        KeyValuePair<TimeSeconds, TimeSeconds> nextPoint = dictionary.FirstOrDefault(c => c.Key >= elapSedTime);
                        KeyValuePair<TimeSeconds, TimeSeconds> previousPoint = dictionary.LastOrDefault(c => c.Key <= elapSedTime);
                        double utcTimeForElapsedTime = 0;
                        // Both neighbours must exist, so a session whose recording ends before or
                        // starts after this elapsed time is left out.
                        if (previousPoint.Key != 0 || previousPoint.Value != 0)
                        {
                            if (nextPoint.Key != 0 || nextPoint.Value != 0)
                            {
                                var utcTimeDiff = nextPoint.Key - previousPoint.Key;
                                if (utcTimeDiff == 0)
                                    utcTimeForElapsedTime = nextPoint.Value;
                                else
                                    utcTimeForElapsedTime = previousPoint.Value + (nextPoint.Value - previousPoint.Value) * (elapSedTime - previousPoint.Key) / utcTimeDiff;
                                // A zero UTC result is treated as "no position" and left out.
                                if (utcTimeForElapsedTime != 0)
                                    changedPositions.Add(new PositionChangedEventArgs(sessionInfo.SessionKey, utcTimeForElapsedTime, false, false));
                            }
                        }
                    }
                }
            }
            else if (graphvm.selectedXAxis?.Name == "Distance")
            {
                // Same mapping as the elapsed-time branch, using distance travelled as the shared
                // quantity.
                double distanceTravelled = GetDistanceTravelledForUtcTime(utcTime);
                foreach (var sessionInfo in graphvm.SessionInfos)
                {
                    if (sessionInfo.SessionKey == sessionPlayed)
                    {
                        changedPositions.Add(new PositionChangedEventArgs(sessionPlayed, utcTime, false, false));
                        continue;
                    }
                    var dictionary = sessionInfo.Session?.UTCTimeByDistance;

                    //distanceTravelled might fall between time points so not giving exact results if breakpoint is pressed at that time if session is fg
                    if (dictionary != null)
                    {
                        // Keys are distances, so a session is positioned where it had covered the
                        // same distance as the played session.
                        KeyValuePair<DistanceMetres, TimeSeconds> nextPoint = dictionary.FirstOrDefault(c => c.Key >= distanceTravelled);
                        KeyValuePair<DistanceMetres, TimeSeconds> previousPoint = dictionary.LastOrDefault(c => c.Key <= distanceTravelled);
                        double utcTimeForDistTravelled = 0;
                        if (previousPoint.Key != 0 || previousPoint.Value != 0)
                        {
                            if (nextPoint.Key != 0 || nextPoint.Value != 0)
                            {
                                var utcTimeDiff = nextPoint.Key - previousPoint.Key;
                                if (utcTimeDiff == 0)
                                    utcTimeForDistTravelled = nextPoint.Value;
                                else
                                    utcTimeForDistTravelled = previousPoint.Value + (nextPoint.Value - previousPoint.Value) * (distanceTravelled - previousPoint.Key) / utcTimeDiff;

                                if (utcTimeForDistTravelled != 0)
                                    changedPositions.Add(new PositionChangedEventArgs(sessionInfo.SessionKey, utcTimeForDistTravelled, false, false));
                            }
                        }
                    }
                }
            }
            else
            {
                // Axes that are neither time, elapsed time nor distance are handled only when the
                // parent knows them as plugin linear channels; other axes produce no positions.
                if (parent.IsPluginDefinedLinearChannel(graphvm.selectedXAxis?.Name, out var channelUnitType))
                {
                    // The played session's channel value at the playhead is the quantity matched
                    // in every other session.
                    double linearChannelValue = GetLinearChannelValueForUtcTime(graphvm.Parent, sessionPlayed, graphvm.selectedXAxis.Name, utcTime);
                    // If the played session has no table for this channel, the empty list is
                    // returned and no session is positioned, not even the played one.
                    var dictionary = SessionsMaster.Instance.GetSession(graphvm.Parent?.HostId, sessionPlayed)?.UTCTimeByPluginDefinedLinearChannelValue;

                    //utcTimeByPlugindefinedLinearChannelValue might fall between time points so not giving exact results if breakpoint is pressed at that time if session is fg
                    if (dictionary == null || !dictionary.TryGetValue(graphvm.selectedXAxis.Name, out var utcTimeByChannelValue))
                        return new PositionsChangedEventArgs(changedPositions, false, false);

                    foreach (string sessionKey in graphvm.SessionInfos.Select(c => c.SessionKey))
                    {
                        if (sessionKey == sessionPlayed) //if its the session being played, no need to calculate again just add the utc time that has been pressed
                        {
                            changedPositions.Add(new PositionChangedEventArgs(sessionPlayed, utcTime, false, false));
                        }
                        else
                        {
                            // Each other session is skipped when it lacks a table for this
                            // channel.
                            var otherDictionary = SessionsMaster.Instance.GetSession(graphvm.Parent?.HostId, sessionKey)?.UTCTimeByPluginDefinedLinearChannelValue;
                            if (otherDictionary == null || !otherDictionary.TryGetValue(graphvm.selectedXAxis.Name, out var otherUtcTimeByChannelValue))
                                continue;
                            // Searched by channel value (the key) this time, the reverse of
                            // GetLinearChannelValueForUtcTime, to get each session's UTC.
                            var nextPoint = otherUtcTimeByChannelValue.FirstOrDefault(c => c.Key >= linearChannelValue);
                            var previousPoint = otherUtcTimeByChannelValue.LastOrDefault(c => c.Key <= linearChannelValue);
                            double utcTimeForLinearChannel = 0;
                            // Value is cast to double for the comparison with zero; the check
                            // marks a missing neighbour as in the branches above.
                            if (previousPoint.Key != 0 || (double)previousPoint.Value != 0)
                            {
                                if (nextPoint.Key != 0 || (double)nextPoint.Value != 0)
                                {
                                    var utcTimeDiff = nextPoint.Key - previousPoint.Key;
                                    if (utcTimeDiff == 0)
                                        utcTimeForLinearChannel = nextPoint.Value;
                                    else
                                        utcTimeForLinearChannel = previousPoint.Value + (nextPoint.Value - previousPoint.Value) * (linearChannelValue - previousPoint.Key) / utcTimeDiff;

                                    // As in the other branches, a zero result leaves the session
                                    // out.
                                    if (utcTimeForLinearChannel != 0)
                                        changedPositions.Add(new PositionChangedEventArgs(sessionKey, utcTimeForLinearChannel, false, false));
                                }
                            }
                        }
                    }
                }
            }

            {
                return new PositionsChangedEventArgs(changedPositions, false, false);
            }
        }

        /// <summary>
        /// Builds the per-session lookup tables and picks the heavy map refresh period. Play calls
        /// it after sessionPlayed is set and before the loop starts.
        /// </summary>
        private void InitialiseMapAndGaugeRefreshTimePeriods()
        {
            // A session missing from the session manager leaves empty tables, so every
            // elapsed-time or distance lookup returns 0.
            var session = SessionsMaster.Instance.GetSession(parent?.HostId, sessionPlayed);

            //Initialize dictionaries for elapsed time and distance traveled at each utc time
            //dictionary is needed, because sometimes time travels fast in replay when session have large break in lograte.
            //In that case, moving slider has to move along with the travelling time according to distance or elapsed time.
            Dictionary<double, double> elapsedTimeByUtcTimeForSession = new ();
            // The new tables are filled in locals and then published with one reference assignment
            // each, so a lookup never sees a partly filled table.
            Dictionary<double, double> distanceByUtcTimeForSession = new ();
            if (session == null)
            {
                // The refresh period is left unchanged on this path.
                elapsedTimeByUtcTime = elapsedTimeByUtcTimeForSession;
                distanceByUtcTime = distanceByUtcTimeForSession;
                return;
            }

            // Inverts elapsed time → UTC into UTC → elapsed time in ascending UTC order. The
            // interpolation lookups depend on that order, and where two elapsed times share a UTC,
            // the first in that order wins.
            session.UTCTimeByElapsedTime.OrderBy(c => c.Value).ToList().ForEach((c) =>
            {
                if (!elapsedTimeByUtcTimeForSession.ContainsKey(c.Value))
                    elapsedTimeByUtcTimeForSession.Add(c.Value, c.Key);
            });
            // Same inversion and ordering for distance → UTC.
            session.UTCTimeByDistance.OrderBy(c => c.Value).ToList().ForEach((c) =>
            {
                if (!distanceByUtcTimeForSession.ContainsKey(c.Value))
                    distanceByUtcTimeForSession.Add(c.Value, c.Key);
            });

            elapsedTimeByUtcTime = elapsedTimeByUtcTimeForSession;
            distanceByUtcTime = distanceByUtcTimeForSession;

            // The refresh period scales with the number of GPS records in the session.
            int numGPSGroups = session.GetGPSGroupRecordCount();

            // Below the lower bound the period is fixed at 100 ms, above the upper bound at 1000
            // ms, and in between it is interpolated.
            if (numGPSGroups < 50000)
            {
                HeavyMapRefreshTimePeriodInMs = 100;
            }
            else if (numGPSGroups > 300000)
            {
                // The interpolation below also gives 1000 at exactly 300000, so the two ranges
                // meet without a step.
                HeavyMapRefreshTimePeriodInMs = 1000;
            }
            else
            {
                // just to make sure the mapping is correct, move the numbers
                HeavyMapRefreshTimePeriodInMs = (int)Math.Round(((numGPSGroups - 50000) * 1.0 / 250000) * (900) + 100);
            }
        }
    }
}
