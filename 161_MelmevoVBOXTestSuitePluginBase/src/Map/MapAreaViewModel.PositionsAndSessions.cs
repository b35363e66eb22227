/*
 * Tracks live vehicle positions, places map cursors at chart positions, and interpolates positions
 * between recorded samples. It also reacts to session selection, load and removal, draws ADAS
 * targets, sign posts and lanes as outline files, and collects the reference geodetic of every
 * drawable item. Per-vehicle tracking state is held in previousTrackingLocations and
 * previousTrackingBestHeadings. That state, along with yawRateFilters and previousTimeAndHeading,
 * is cleared whenever a session is initiated, loaded or removed, so stale headings and locations
 * never carry over. adasInformationDrawnForSessions ensures ADAS outlines are added once per
 * session key until that session is removed. In SetPositionsAt the centre-on-session choice is
 * made before the cursor list is rebuilt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class MapAreaViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Private methods

        /// <summary>
        /// Builds a real-time marker for one tracked vehicle (key "main" or an additional one) from
        /// a fix in minutes of arc; realtimePoint stays null unless the map is online, visible and
        /// not reloading, but the location is recorded either way.
        /// </summary>
        private void TrackAdditionalVehicles(string key, double latitudeMinutes, double longitudeMinutes, double speedKmh, double height, double bestheading, PluginLevelSessionInfo currentSession, double manipulatedLogRate, double utcTimeWithoutDay, out RealTimePoint realtimePoint)
        {
            // A key seen for the first time yields null here, so no jump rejection or held heading
            // applies to its first fix.
            Geodetic? prev = previousTrackingLocations.ContainsKey(key) ? previousTrackingLocations[key] : null;
            double? prevBearing = previousTrackingBestHeadings.ContainsKey(key) ? previousTrackingBestHeadings[key] : null;

            realtimePoint = null;
            // Minutes are divided by 60 to get degrees, then converted to radians; for example
            // 3000 minutes becomes 50 degrees before conversion.
            Geodetic zeroSpeedPreferablePoint = new Geodetic(latitudeMinutes * DataSource.AngleConstants.DegreeToRadians / 60.0, longitudeMinutes * DataSource.AngleConstants.DegreeToRadians / 60.0, height);
            // When the vehicle is below the minimum speed and the new fix lies more than 1000 from
            // the previous one in the local tangent plane, the previous location is kept;
            // otherwise the new fix is used.
            Geodetic tempGeo = (speedKmh < SpeedConstants.MinimumSpeedKilometresPerHour) && prev.HasValue && prev.Value.ToNed(ref zeroSpeedPreferablePoint).Distance2DFrom(new LocalTangentPlane(0, 0, 0)) > 1000 ? prev.Value : zeroSpeedPreferablePoint;
            // Stored even when nothing is drawn, so the next call compares against the latest
            // accepted location.
            previousTrackingLocations[key] = tempGeo;
            if (parent.IsInOnlineMode && Visible && !parent.IsReloadingLonely)
            {
                // Below the minimum speed the last heading is kept, and on the first call
                // bestheading is used, so prevBearing always has a value before prevBearing.Value
                // is read below.
                prevBearing = (speedKmh >= SpeedConstants.MinimumSpeedKilometresPerHour) || prevBearing == null ? bestheading : prevBearing.Value;
                previousTrackingBestHeadings[key] = prevBearing;
                Guid? associatedTestRunId = null;
                // In a multiple-runs test the marker is keyed to the first incomplete test run,
                // unless all runs are shown while a test is in progress online; a null result
                // falls back to the session key.
                if (parent is MultipleRunsTest.MultipleRunsTestViewModel mRTModel)
                {
                    // Single Run -> show all testruns(including incomplete ones) at the time of a test
                    // Multiple Runs -> show only the completed test runs - Because if it is online mode, we need to show all completed test runs + the ongoing test run
                    associatedTestRunId = !mRTModel.ShowOnlyTestRunsInMap && mRTModel.TestInProgressInOnlineMode ? null : mRTModel.SelectedGridSession.ResultItems.Find(c => !c.RunComplete)?.Id;

                }

                // The point id is the run id or session key followed by the vehicle key, with
                // "main" adding nothing; for example session "S1" and key "veh2" give "S1veh2".
                // Dimensions are passed only when toggled on and known for this key.
                realtimePoint = new RealTimePoint(string.Concat((associatedTestRunId != null ? associatedTestRunId.Value.ToString() : currentSession.SessionKey), key == "main" ? string.Empty : key), key, manipulatedLogRate, utcTimeWithoutDay, speedKmh, tempGeo, prevBearing.Value, currentSession.Colour, 1, initialHeadingMarkerLength: (currentSession.OnlineModeNoSession ? 2 : 1), dimensions: (VehicleDimensionToggled && trackingDimensions.ContainsKey(key) ? trackingDimensions[key] : null));
                ExecuteCentreOnSession();
            }
        }
        /// <summary>
        /// Calculate the difference between two UTC Time, times will be estimated with a day if the number change midnight
        /// This won't return the exact number of seconds, it will ignore some decimals
        /// </summary>
        /// <param name="utcTime1"></param>
        /// <param name="utcTime2"></param>
        /// <returns></returns>
        private double GetTimeDiff(double utcTime1, double utcTime2)
        {
            // Inputs are seconds of day; a difference below -100 is treated as a midnight rollover
            // and one day (86400 s) is added to utcTime1.
            double diff = utcTime1 - utcTime2;
            // Example: utcTime1 = 10 and utcTime2 = 86390 give -86380, which becomes 86410 - 86390
            // = 20. Differences between -100 and 0 are returned negative as they are.
            if (diff < -100)
            {
                diff = (utcTime1 + 24 * 60 * 60) - utcTime2;
            }
            return diff;
        }

        /// <summary>
        /// This method sets the position of the colour legend and cursors for the specified distance
        /// </summary>
        /// <param name="args"></param>
        internal void SetPositionsAt(PositionsChangedEventArgs args)
        {
            // While hidden, the latest arguments are kept in positionSetWhenInvisible and nothing
            // is centred or drawn.
            if (!Visible)
            {
                positionSetWhenInvisible = args;
                return;
            }
            // During replay with centring on, updates closer together than
            // HeavyMapRefreshTimePeriodInMs are dropped; skipped calls leave the timestamp
            // unchanged, so with a 200 ms period the first call 200 ms after the last draw goes
            // through.
            if (parent.Replaying && CentreOnVehicle)
            {
                DateTime curTime = DateTime.UtcNow;
                if ((curTime - lastDrawnDateTimeWhileRePlaying).TotalMilliseconds < parent.TheReplayDriver.HeavyMapRefreshTimePeriodInMs)
                {
                    return;
                }
                lastDrawnDateTimeWhileRePlaying = curTime;
            }
            // Centring runs first so CentreOnSession is settled before the new cursor locations
            // are published.
            HandleCentreOnVehicle(args);
            NewCursorLocations = GetNewCursorLocations(args);
        }

        /// <summary>
        /// Chooses which session the map centres on from the sessions that reported a position; a
        /// null argument leaves the current choice untouched.
        /// </summary>
        private void HandleCentreOnVehicle(PositionsChangedEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            // If the flag is set then try to set the selected session. This is done since changing the Java Script was altered slightly, the map now occurs before the charts get drawn. This means that the active session is not known until the position has been set.
            if (centreOnVehicle)
            {
                // A single position is used even if it lies at the plot's minimum or maximum time.
                if (args.Positions.Count == 1)
                {
                    // If there is only one session then don't worry, click it!
                    CentreOnSession = args.Positions[0].SessionName;
                    return;
                }
                if (args.Positions.Count > 1)
                {
                    // Look for any costic points off either side of the plots and discard those
                    List<PositionChangedEventArgs> valuesInRange = args.Positions.Where(c => !c.IsMinTime && !c.IsMaxTime).ToList();
                    // Among in-range positions, the active session wins when it is present;
                    // otherwise the first in-range one is used.
                    if (valuesInRange.Count > 0)
                    {
                        PluginLevelSessionInfo activeSession = Sessions.FirstOrDefault(c => c.IsActive);
                        // If no session is active, the first in-range session is used instead.
                        if (activeSession != null && valuesInRange.Any(c => c.SessionName == activeSession.SessionKey))
                        {
                            // The DataRate of the active session is highest, so we can centre to it.                            
                            CentreOnSession = activeSession.SessionKey;
                        }
                        else
                        {
                            // Default to setting to the first session that is is returning a position changed event however
                            CentreOnSession = valuesInRange[0].SessionName;
                        }
                        return;
                    }
                    else
                    {
                        // Every position was at a plot edge, so the choice falls back to
                        // SetCentreOnSession.
                        SetCentreOnSession();
                        return;
                    }
                }
                else
                {
                    // Reached when Positions is empty.
                    SetCentreOnSession();
                    return;
                }
            }
            else
            {
                // With centring disabled the target is cleared so the map no longer follows a
                // session.
                CentreOnSession = null;
            }
        }

        /// <summary>
        /// Produces one cursor per reported session, plus a comparison cursor when an XY comparison
        /// file exists for that session; a null argument yields an empty list.
        /// </summary>
        private List<DrawingBoardPoint> GetNewCursorLocations(PositionsChangedEventArgs args)
        {
            List<DrawingBoardPoint> newCursorLocations = new();
            if (args == null)
            {
                return newCursorLocations;
            }
            foreach (PositionChangedEventArgs args1 in args.Positions)
            {
                // The session's reference datum anchors the cursor's local-plane point; without it
                // no session cursor is added.
                SessionsMaster.Instance.GetSession(parent?.HostId, args1.SessionName).GetPositionReference(out _, out Geodetic? refLatLongSession);
                SessionBase session = SessionsMaster.Instance.GetSession(parent?.HostId, args1.SessionName);
                double previousTimeStamp = args1.Time;
                // The exact higher and lower end times let the session return a position between
                // stored samples.
                Position? pos = session.GetPositionAt(previousTimeStamp, args1.ExactHigherEndTime, args1.ExactLowerEndTime);
                // A missing XY point or reference skips only the session cursor; the comparison
                // cursor below is still attempted.
                if (pos != null && pos.Value.XYPoint != null && refLatLongSession != null)
                {
                    newCursorLocations.Add(new DrawingBoardPoint(args1.SessionName, pos.Value.XYPoint.Value, refLatLongSession.Value, null, 0, false, pos.Value.LatLong, null, null, headingInDegree: pos.Value.Heading) { OccuredAt = new InterpolatableTime { Time = args1.Time, ExactHigherEndTime = args1.ExactHigherEndTime, ExactLowerEndTime = args1.ExactLowerEndTime } });
                }
                // Comparison files are found by the id "XYCompare_" plus the session name, and
                // only those with UTC times are used.
                string compareTag = "XYCompare_" + args1.SessionName;
                OutlineFile? compareFile = outlineFiles.FirstOrDefault(o => o.Id == compareTag && o.UtcTimes != null);
                if (compareFile != null)
                {
                    XYComparisonSettings? xySettings = GetXYComparisonSettings(args1.SessionName);
                    // The lag comes from the file at this time, else from the comparison settings,
                    // else 0; for example time 12.0 with a 0.5 s lag looks up the comparison
                    // position at 12.5.
                    double lag = compareFile.GetLagSecondsAt(args1.Time) ?? ((xySettings == null) ? 0 : xySettings.TimeLagSeconds);
                    LatLongAndXY? posAtCompare = compareFile.GetPositionAt((args1.Time + lag));
                    if (posAtCompare != null)
                    {
                        if (posAtCompare.Value.XYPoint != null)
                        {
                            if (posAtCompare.Value.LatLong != null)
                            {
                                // Freezing the brush makes it immutable, so WPF can share it
                                // across threads and skip change tracking.
                                SolidColorBrush compareBrush = new SolidColorBrush(CompareReferenceColour);
                                if (compareBrush.CanFreeze)
                                {
                                    compareBrush.Freeze();
                                }
                                // OccuredAt keeps the unshifted session time so this cursor lines
                                // up with the session cursor it is compared against.
                                newCursorLocations.Add(new DrawingBoardPoint(compareFile.Id, posAtCompare.Value.XYPoint.Value, compareFile.Reference, compareBrush, 0, false, posAtCompare.Value.LatLong.Value) { OccuredAt = new InterpolatableTime { Time = args1.Time, ExactHigherEndTime = args1.ExactHigherEndTime, ExactLowerEndTime = args1.ExactLowerEndTime } });
                            }
                        }
                    }
                }
            }
            return newCursorLocations;
        }

        /// <summary>
        /// Returns the XY Point after interpolating the positions at the specified Geodetic Point
        /// </summary>
        /// <param name="positions">Positions collection which are to be interpolated </param>
        /// <param name="lowEndTime"> Low Value time</param>
        /// <param name="highEndTime"> High Value time</param>
        /// <param name="interpolateAt">Time at which the positions are to be interpolated</param>
        /// <param name="interPolatedLatLong">Lat Long corresponding to the XYPoint</param>
        /// <param name="heading">Heading corresponding to the XYPoint</param>
        /// <returns></returns>
        private LocalTangentPlane? InterPolateLocation(Dictionary<TimeSeconds, Position> positions, TimeSeconds lowEndTime, TimeSeconds highEndTime, TimeSeconds interpolateAt, out Geodetic? interPolatedLatLong, out double? heading)
        {
            // A zero or negative span means both ends are the same sample, so that sample is
            // returned directly when present.
            double interPolate = (double)highEndTime - (double)lowEndTime;
            interPolatedLatLong = null;
            if (interPolate <= 0 && positions.TryGetValue(lowEndTime, out Position positionLowEndValue))
            {
                heading = positionLowEndValue.Heading;
                interPolatedLatLong = positionLowEndValue.LatLong;
                return positionLowEndValue.XYPoint;
            }

            // MinValue or MaxValue ends mark a time outside the recorded range, so no position is
            // produced.
            if ((double)lowEndTime == double.MinValue || (double)highEndTime == double.MaxValue)
            {
                heading = null;
                return null;
            }

            // When the low end is not a key, the last key in enumeration order at or below it is
            // used; the cast to nullable makes "none found" come back as null rather than a
            // default TimeSeconds.
            if (!positions.TryGetValue(lowEndTime, out positionLowEndValue))
            {
                TimeSeconds? previousTime = positions.Keys.Cast<TimeSeconds?>().LastOrDefault(c => (double?)c <= (double)lowEndTime);
                if (previousTime.HasValue)
                {
                    lowEndTime = previousTime.Value;
                    positions.TryGetValue(lowEndTime, out positionLowEndValue);
                }
                else
                {
                    heading = null;
                    return null;
                }
            }

            if (!positions.TryGetValue(highEndTime, out Position positionHighEndValue))
            {
                // Likewise the high end becomes the first key at or above it; without one there is
                // nothing to interpolate towards.
                TimeSeconds? nextTime = positions.Keys.Cast<TimeSeconds?>().FirstOrDefault(c => (double?)c >= (double)highEndTime);
                if (nextTime.HasValue)
                {
                    highEndTime = nextTime.Value;
                    positions.TryGetValue(highEndTime, out positionHighEndValue);
                }
                else
                {
                    heading = null;
                    return null;
                }
            }

            // Fraction of the way from low to high; for example low 10, high 12 and interpolateAt
            // 10.5 give 0.25.
            double frac = ((double)interpolateAt - (double)lowEndTime) / ((double)highEndTime - (double)lowEndTime);

            LocalTangentPlane? pos1 = positionLowEndValue.XYPoint;
            LocalTangentPlane? pos2 = positionHighEndValue.XYPoint;

            Geodetic? latLong1 = positionLowEndValue.LatLong;
            Geodetic? latLong2 = positionHighEndValue.LatLong;

            double? heading1 = positionLowEndValue.Heading;
            double? heading2 = positionHighEndValue.Heading;


            // North, East and Down are each interpolated linearly; Down is passed through as the
            // third plane coordinate.
            double interpolatedNorth = pos1.Value.North + (pos2.Value.North - pos1.Value.North) * frac;
            double interpolatedEast = pos1.Value.East + (pos2.Value.East - pos1.Value.East) * frac;
            double interpolatedHeight = pos1.Value.Down + (pos2.Value.Down - pos1.Value.Down) * frac;

            if (latLong1.HasValue && latLong2.HasValue)
            {
                // Latitude, longitude and altitude are interpolated only when both samples have
                // them; otherwise the out value stays null.
                interPolatedLatLong = new Geodetic(latLong1.Value.Latitude + (latLong2.Value.Latitude - latLong1.Value.Latitude) * frac, latLong1.Value.Longitude + (latLong2.Value.Longitude - latLong1.Value.Longitude) * frac, latLong1.Value.Altitude + (latLong2.Value.Altitude - latLong1.Value.Altitude) * frac);
            }
            if (heading1 != null && heading2 != null)
            {

                // Headings of 360 or more are reduced into the 0 to 360 range before blending.
                while (heading1.Value >= 360)
                {
                    heading1 -= 360;
                }

                while (heading2.Value >= 360)
                {
                    heading2 -= 360;
                }

                // Linear blend of the two headings; for example 90 and 100 at fraction 0.25 give
                // 92.5.
                double diff2 = (heading2.Value - heading1.Value) * frac;
                double interpolated = heading1.Value + (diff2);
                while (interpolated >= 360)
                {
                    interpolated -= 360;
                }

                heading = interpolated;
            }
            else
            {
                heading = null;
            }
            return new LocalTangentPlane(interpolatedNorth, interpolatedEast, interpolatedHeight);
        }

        /// <summary>
        /// Occurs when a selection has been made in the session information control.
        /// </summary>
        /// <param name="regionSelection"></param>
        /// <param name="sessionInfo"></param>
        internal void SessionSelectionChanged(RegionSelectedEventArgs regionSelection, PluginLevelSessionInfo? sessionInfo)
        {
            // A region selection takes precedence over a session selection; when both are null
            // nothing happens.
            if (regionSelection != null)
            {
                // A known region only toggles its selected flag and refreshes; an unknown region
                // key triggers a full redraw.
                DrawingBoardPolylineRegion? region = MapPolyLineRegions.Find((c) => (c.RegionId) == (regionSelection.RegionKey));
                if (region != null)
                {
                    region.IsSelected = regionSelection.Selected;
                    RefreshMapCommand?.Execute(null);
                }
                else
                {
                    DrawAsync(false);
                }
            }
            else if (sessionInfo != null)
            {
                // The session's track is found by matching its description to the session key and
                // is hidden when the session is deselected.
                DrawingBoardPolyline? polyLine = MapPolyLines?.Find(c => c.Description == sessionInfo.SessionKey);
                if (polyLine != null)
                {
                    polyLine.Hidden = !sessionInfo.IsSelected;
                    RefreshMapCommand?.Execute(null);
                }
            }
        }

        /// <summary>
        /// Clears all per-vehicle filters and tracking history so a new session starts without
        /// readings from the previous one, and marks the tracking dimensions for refresh.
        /// </summary>
        internal void SessionInitiated(SessionBase session)
        {
            yawRateFilters.Clear();
            previousTimeAndHeading.Clear();
            previousTrackingLocations.Clear();
            previousTrackingBestHeadings.Clear();
            trackingDimesnionChanged = true;
            DrawADASInformations(session);
        }

        private void DrawADASInformations(SessionBase session)
        {
            // Draws ADAS data only for VBB sessions that have it, and only once per session key;
            // the key is removed again when the session is removed, allowing a reload to draw it
            // anew.
            if (session is VbbSession vbbSession && vbbSession.ADASInformations != null && !adasInformationDrawnForSessions.Contains(vbbSession.SessionKey))
            {
                adasInformationDrawnForSessions.Add(vbbSession.SessionKey);

                //Draw Static tragets
                int index = 1;
                if (vbbSession.ADASInformations.StaticTargets != null)
                {
                    foreach ((double, LocalTangentPlane) item in vbbSession.ADASInformations.StaticTargets)
                    {
                        // Each outline gets a fresh GUID id, so repeated drawing never reuses an
                        // id; static targets are labelled st1, st2 and so on.
                        Guid gId = Guid.NewGuid();
                        string gFile = gId.ToString();
                        OutlineFile outlineFile = new OutlineFile(gFile, $"st{index}", new List<LatLongAndXY> { new LatLongAndXY(null, item.Item2, item.Item1) }, vbbSession.ADASInformations.Reference, System.Windows.Media.Colors.Black, true, false, true, true, item.Item1, session.SessionKey);
                        AddOutlineFile(outlineFile, false);
                        index++;
                    }
                }

                //Draw Sign Posts
                index = 1;
                if (vbbSession.ADASInformations.SignPosts != null)
                {
                    foreach (LocalTangentPlane item in vbbSession.ADASInformations.SignPosts)
                    {
                        Guid gId = Guid.NewGuid();
                        string gFile = gId.ToString();
                        // Sign posts are labelled 1, 2 and so on, with the counter restarted from
                        // 1 for this group.
                        OutlineFile outlineFile = new OutlineFile(gFile, (index).ToString(), new List<LatLongAndXY> { new LatLongAndXY(null, item, null) }, vbbSession.ADASInformations.Reference, System.Windows.Media.Colors.Black, true, false, true, true, null, session.SessionKey);
                        AddOutlineFile(outlineFile, false);
                        index++;
                    }
                }

                //Draw Lanes
                if (vbbSession.ADASInformations.Lanes != null)
                {
                    foreach (LaneDefinition item in vbbSession.ADASInformations.Lanes)
                    {
                        Guid gId = Guid.NewGuid();
                        string gFile = gId.ToString();
                        // Each lane becomes one outline built from all of its points, labelled
                        // with the lane description and anchored at the lane's own reference.
                        OutlineFile outlineFile = new OutlineFile(gFile, item.Description, (item.Data.Select(pt => new LatLongAndXY(null, (LocalTangentPlane)pt))).ToList(), (Geodetic)item.Reference, System.Windows.Media.Colors.Black, true, false, true, false, null, session.SessionKey);
                        AddOutlineFile(outlineFile, false);
                    }

                }
            }
        }

        /// <summary>
        /// Resets tracking state, notifies the bindings that depend on Sessions and
        /// VehicleDimensions, and redraws; on removal it also drops the selected point, outlines
        /// and ADAS markers belonging to the removed keys.
        /// </summary>
        internal void SessionLoadedOrRemoved(bool loaded, bool rescanning, bool redrawMap, List<string>? sessionKeysLoadedOrRemoved)
        {
            trackingDimesnionChanged = true;
            vehicleDimensions = null;
            yawRateFilters.Clear();
            previousTimeAndHeading.Clear();
            previousTrackingLocations.Clear();
            previousTrackingBestHeadings.Clear();
            PropertyChanged.Raise(this, "Sessions");
            PropertyChanged.Raise(this, "VehicleDimensions");
            // gateAdjustment is true when a map point is selected and a rescan does not request a
            // redraw; DrawAsync then receives false.
            bool gateAdjustment = false;
            if (SelectedMapPoint != null && (rescanning && !redrawMap))
            {
                gateAdjustment = true;
            }

            // After a load that needs re-smoothing, the flags are reset and the last initiated
            // session's position cache is cleared, and gateAdjustment is forced back to false.
            if (loaded && parent.SmoothingInformation.Any(c => c.RequireReDraw))
            {
                parent.SmoothingInformation.ForEach(c => c.RequireReDraw = false);
                SessionsMaster.Instance.GetSession(parent?.HostId, parent.LastInitiatedSessionKey).ClearPositionsCache();
                gateAdjustment = false;
            }

            ExecuteCentreOnSession();
            if (!loaded)
            {
                // A selected point whose session is no longer loaded is deselected.
                if (SelectedMapPoint != null && !Sessions.Any(c => c.SessionKey == SelectedMapPoint.Description))
                {
                    SelectedMapPoint = null;
                }
                if (sessionKeysLoadedOrRemoved != null)
                {

                    // The outline list is queried again after each removal, because
                    // RemoveOutlineFile changes outlineFiles and it cannot be enumerated while it
                    // is being modified.
                    OutlineFile? outlineFile = outlineFiles.FirstOrDefault(c => sessionKeysLoadedOrRemoved.Contains(c.SessionKey));
                    while (outlineFile != null)
                    {
                        RemoveOutlineFile(outlineFile);
                        outlineFile = outlineFiles.FirstOrDefault(c => sessionKeysLoadedOrRemoved.Contains(c.SessionKey));
                    }

                    // Forgetting these keys lets DrawADASInformations draw their ADAS data again
                    // if the sessions are reloaded.
                    sessionKeysLoadedOrRemoved.ForEach(sessionKey =>
                    {
                        if (adasInformationDrawnForSessions.Contains(sessionKey))
                        {
                            adasInformationDrawnForSessions.Remove(sessionKey);
                        }
                    });
                }
            }
            DrawAsync(!gateAdjustment);
        }

        /// <summary>
        /// Gate changes redraw the map by calling DrawAsync with false.
        /// </summary>
        internal void GatesChanged()
        {
            DrawAsync(false);
        }

        /// <summary>
        /// Maps each drawable item to its reference geodetic, in order: selected sessions with a
        /// datum, then stored references for master sessions not in the local set, then every
        /// outline file that has locations.
        /// </summary>
        private Dictionary<string, Geodetic> GetAjustedReferenceGeodetics()
        {
            bool lockAcquired = false;
            if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
            {
                // While an online session is loading, this waits up to 5000 ms for the sample
                // collection lock; on timeout it continues without the lock, and the finally block
                // exits only a lock that was actually taken.
                lockAcquired = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
            }

            try
            {
                List<string> masterSessionKeys = new(SessionsMaster.Instance.GetSessions(parent?.HostId).Select(c => c.SessionKey));
                Dictionary<string, Geodetic> newReferenceGeodetics = new();
                if (sessions != null)
                {
                    //Selected Sessions
                    foreach (string key in sessions.Keys.ToList())
                    {
                        if (sessions.ContainsKey(key) && sessions[key].IsSelected)
                        {
                            sessions[key].Session.GetPositionReference(out _, out Geodetic? refDatum);
                            if (refDatum != null)
                            {
                                newReferenceGeodetics.Add(key, refDatum.Value);
                            }
                        }
                    }
                }
                //KML based files
                foreach (var item in referenceGeodetics?.ToList() ?? Enumerable.Empty<KeyValuePair<string, Geodetic>>())
                {
                    // Entries already filled from selected sessions keep the session's own datum.
                    if (!newReferenceGeodetics.ContainsKey(item.Key))
                    {
                        // Stored references are kept only for keys absent from the local sessions
                        // but still known to the sessions master.
                        if (sessions?.ContainsKey(item.Key) != true && masterSessionKeys.Contains(item.Key))
                        {
                            //Dont ignore master session
                            newReferenceGeodetics.Add(item.Key, item.Value);
                        }
                    }
                }

                foreach (OutlineFile outlineFile in outlineFiles)
                {
                    // Outline files with no locations contribute no reference.
                    if (outlineFile.Locations.Count > 0)
                    {
                        masterSessionKeys.Add(outlineFile.Id);
                        newReferenceGeodetics.Add(outlineFile.Id, outlineFile.Reference);
                    }
                }
                return newReferenceGeodetics;
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets if this model is active which is the selected tab. This allows optomization to stop drawing in tabs when they are inactive
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                // Setting the same value again does nothing and raises no notification.
                if (isActive != value)
                {
                    isActive = value;

                    // Drawing deferred while the tab was inactive runs when it becomes active
                    // again.
                    if (isActive && drawPending)
                    {
                        DrawAsync(false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether region drawing is suppressed.
        /// </summary>
        public bool NoRegionDrawing { get => noRegionDrawing; set { if (noRegionDrawing != value) { noRegionDrawing = value; PropertyChanged.Raise(this, "NoRegionDrawing"); } } }
        #endregion
    }
}
