/*
 * Clears the map's drawn items, and turns incoming GNSS records into real-time map points for the
 * main vehicle and, in online mode, for other vehicles placed by offsets from it. Track reads the
 * position and heading channels and passes them to TrackMainVehicle. It then works out the other
 * vehicles' positions and queues all points for one record as a single batch. TrackMainVehicle
 * throttles output against an adaptive period that follows the parent window's time lag, rejects
 * heading spikes, smooths yaw rate, and measures the distance from the current and predicted
 * positions to the nearest outline segment. Per-track state is kept in dictionaries keyed by track
 * id, so values carry from one call to the next, and ResetMapRefreshDelay puts the period back to
 * its starting value.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.Core.Files;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Geometry = Melmevo.Maths.Geometry;
using Point = Melmevo.Maths.Point;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class MapAreaViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Does a partial clear. It keeps polylines the cursor cannot select, marker lines for
        /// gates still in settings, and reference geodetics of loaded outline files. Everything
        /// else is dropped and a map refresh is requested.
        /// </summary>
        internal void Restart()
        {
            // Each removal runs the search again instead of enumerating the list, so the list is
            // never changed during enumeration. The loop ends when Find returns null.
            var polyline = mapPolyLines.Find(c => !c.CantBeSelectedByCursor);
            while (polyline != null)
            {
                mapPolyLines.Remove(polyline);
                polyline = mapPolyLines.Find(c => !c.CantBeSelectedByCursor);
            }
            
            // Marker lines whose Tag matches a gate key in the current settings are kept. Untagged
            // lines and lines for gates no longer present are removed. Without gate settings,
            // every marker line goes.
            if (parent.MySetting != null &&  parent.MySetting.Gates != null)
            {
                var markerLine = markerLines.Find(c => c.Tag == null || !parent.MySetting.Gates.Any(d => d.Key == (string)c.Tag));
                while (markerLine != null)
                {
                    markerLines.Remove(markerLine);
                    markerLine = markerLines.Find(c => c.Tag == null || !parent.MySetting.Gates.Any(d => d.Key == (string)c.Tag));
                }
            }
            else
            {
                markerLines.Clear();
            }
            mapPolyLineRegions.Clear();
            mapPolygons.Clear();
            if (!HasOutlineFiles)
            {
                referenceGeodetics.Clear();
            }
            else
            {
                // When no entry lacks an outline file, FirstOrDefault yields the default pair,
                // whose null Key ends the loop. Entries are removed one at a time so the
                // dictionary is not modified while being enumerated.
                var removeKey = referenceGeodetics.FirstOrDefault(c => !outlineFiles.Any(d => d.Id == c.Key)).Key;
                while (removeKey != null)
                {
                    referenceGeodetics.Remove(removeKey);
                    removeKey = referenceGeodetics.FirstOrDefault(c => !outlineFiles.Any(d => d.Id == c.Key)).Key;
                }
                NewCursorLocations = new List<DrawingBoardPoint>();
            }
            SelectedMapPoint = null;
            // The refresh runs only if the command has been assigned.
            if (RefreshMapCommand != null)
            {
                RefreshMapCommand.Execute(null);
            }
        }

        internal void RightMouseDownOnMainWindowMain(MouseEventArgs args, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap, bool mouseOnGraphContextMenu, bool mouseOnMapContextMenu)
        {
            
        }

        internal void LeftMouseDownOnMainWindowMain(MouseEventArgs args, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap)
        {
            // A click on the map records the time in UTC and leaves any map tooltip in place. A
            // click anywhere else clears the tooltip.
            if (mouseOnMap)
            {
                userClickedTime= DateTime.UtcNow;
                return;
            }
            ClearMapToolTipCommand?.Execute(null);
        }

        /// <summary>
        /// Puts the adaptive tracking period back to its 0.05 s floor and forgets when it was last
        /// changed. TrackMainVehicle can then adjust it on the next eligible sample instead of
        /// waiting out its 5 s hold-off.
        /// </summary>
        internal void ResetMapRefreshDelay()
        {
            trackTimePeriodInSeconds = 0.05;
            trackTimePeriodsModifiedAt.Clear();
        }

        #region track

        /// <summary>
        /// track the latest record of session
        /// </summary>
        /// <param name="currentRecord"></param>
        /// <param name="currentSession"></param>
        /// <param name="Lograte"></param>
        /// <param name="utcTime"></param>
        internal bool Track(GNSSGroupChannelsRecord currentRecord, PluginLevelSessionInfo currentSession, double Lograte, double utcTimeWithoutDay, double currentSpeedInKmh,
            out double distanceToNearestLine, out bool inRightOfNearestLine, out double predictiveDistanceToNearestLine, out bool predictedInRightOfNearestLine)
        {
            // Outputs start as NaN and false, so a false return gives callers no distance and no
            // side.
            distanceToNearestLine = double.NaN;
            predictiveDistanceToNearestLine = double.NaN;
            inRightOfNearestLine = false;
            predictedInRightOfNearestLine = false;

            if (currentSession?.Session == null)
            {
                return false;
            }

            bool doTracking = false;
            // Latitude and longitude are in minutes of arc, and tracking needs both to be present.
            // A missing height or heading falls back to 0.
            double? latitudeMinutes = currentRecord.GetChannelValue(VBoxChannel.Latitude, parent);
            double? longitudeMinutes = currentRecord.GetChannelValue(VBoxChannel.Longitude, parent);
            double? height = currentRecord.GetChannelValue(VBoxChannel.Height, parent);
            double bestheading = currentRecord.GetBestHeadingValue(currentSession.Session) ?? 0;
            double gpsheading = currentRecord.GetGpsHeading(parent) ?? 0;
            List<RealTimePoint> trackingPoints = new List<RealTimePoint>();

            if (latitudeMinutes != null && longitudeMinutes != null && currentSession != null)
            {
                // The speed passed on is read from parent.CurrentSpeed.
                var currentSpeed = parent.CurrentSpeed;
                doTracking = TrackMainVehicle(latitudeMinutes.Value, longitudeMinutes.Value, currentSpeed, height ?? 0, bestheading, gpsheading, currentSession, Lograte, utcTimeWithoutDay,
                    out distanceToNearestLine, out inRightOfNearestLine, out predictiveDistanceToNearestLine, out predictedInRightOfNearestLine, out var manipulatedLogRate, out var realtimePoint);

                // realtimePoint stays null when no map point was built, for example outside online
                // mode or with the map hidden, even if the record was tracked.
                if (realtimePoint != null)
                {
                    trackingPoints.Add(realtimePoint);
                }

                // Other vehicles are added only for records that passed the main vehicle's
                // throttle. They use the main track's manipulated log rate, so every point of one
                // record shares a rate.
                if (doTracking && parent.IsInOnlineMode)
                {
                    if (currentSession?.Session != null && currentSession.Session.OtherVehiclesAvailable != null && currentSession.Session.OtherVehiclesAvailable.Count > 0 &&
                        TargetsVisible)
                    {
                        foreach (var otherVehicle in currentSession.Session.OtherVehiclesAvailable)
                        {
                            var otherVehiclePosition = currentRecord.GetTargetVehiclePosition(currentSession.Session, otherVehicle);
                            // Offsets are added to minutes of arc, so only targets within 1 minute
                            // on both axes are kept.
                            if (Math.Abs(otherVehiclePosition.LateralOffset ?? 0) > 1 || Math.Abs(otherVehiclePosition.LongitudinalOffset ?? 0) > 1)
                            {
                                //Otherwise the other vehicle is at GPS zero position so we will ignore it
                                continue;
                            }

                            // Offsets are added to the main vehicle's minutes and best heading,
                            // with the sign flipped when this session is itself the target
                            // vehicle. For example, latitude 3000.000 with a lateral offset of
                            // 0.002 gives 3000.002, or 2999.998 for a target session.
                            var trackLatMins = latitudeMinutes.Value + otherVehiclePosition.LateralOffset.GetValueOrDefault() * (currentSession.Session.IsTargetVehicle ? -1 : 1);
                            var trackLngMins = longitudeMinutes.Value + otherVehiclePosition.LongitudinalOffset.GetValueOrDefault() * (currentSession.Session.IsTargetVehicle ? -1 : 1);
                            var trackHeading = bestheading + otherVehiclePosition.HeadingOffset.GetValueOrDefault() * (currentSession.Session.IsTargetVehicle ? -1 : 1);

                            TrackAdditionalVehicles(otherVehicle, trackLatMins, trackLngMins,
                                0d /* the session manager reads no height difference of a target */, height ?? 0, trackHeading, currentSession, manipulatedLogRate, utcTimeWithoutDay, out var trackingpoint);

                            if (trackingpoint != null)
                            {
                                trackingPoints.Add(trackingpoint);
                            }
                        }
                    }
                }
            }

            // Nothing is queued for throttled records. Otherwise the main vehicle's point, when
            // there is one, comes first in the batch.
            if (doTracking)
            {
                trackingQueue?.EnQueue(trackingPoints);
            }

            return doTracking;
        }

        /// <summary>
        /// Tracks the main vehicle.
        /// </summary>
        /// <param name="latitudeMinutes">The latitude minutes.</param>
        /// <param name="longitudeMinutes">The longitude minutes.</param>
        /// <param name="height">The height.</param>
        /// <param name="heading">The heading.</param>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        private bool TrackMainVehicle(double latitudeMinutes, double longitudeMinutes, double speedKmh, double height, double bestheading, double gpsheading,
            PluginLevelSessionInfo currentSession, double Lograte, double utcTimeWithoutDay,
            out double distanceToNearestLine, out bool inRightOfNearestLine, out double predictiveDistanceToNearestLine, out bool predictedInRightOfNearestLine,
            out double manipulatedLogRate, out RealTimePoint realtimePoint)
        {
            // Every per-track dictionary in this method is read and written under this key.
            const string trackId = "main";

            // These lookups give null or default values when the track has no entry yet, as on the
            // first call.
            previousTrackingLocations.TryGetValue(trackId, out var previousTrackingLocation);
            previousTrackingBestHeadings.TryGetValue(trackId, out var previousTrackingBestHeading);
            trackTimePeriodsModifiedAt.TryGetValue(trackId, out var previousTrackTimePeriodModifiedAt);
            var yawRateFilter = yawRateFilters.ContainsKey(trackId) ? yawRateFilters[trackId] : default;
            previousTimeAndHeading.TryGetValue(trackId, out var prevtimeandhead);

            manipulatedLogRate = 0;
            distanceToNearestLine = double.NaN;
            predictiveDistanceToNearestLine = double.NaN;
            inRightOfNearestLine = false;
            predictedInRightOfNearestLine = false;
            realtimePoint = null;

            // Minutes become radians by converting to degrees and dividing by 60. For example,
            // 3060 minutes is 51°, or about 0.890 rad.
            Geodetic newLocation = new Geodetic((latitudeMinutes * AngleConstants.DegreeToRadians) / 60.0,
                                                 (longitudeMinutes * AngleConstants.DegreeToRadians) / 60.0,
                                                 height);
            // The stored location is updated on every call, whether the sample is emitted or not.
            previousTrackingLocation = newLocation;
            previousTrackingLocations[trackId] = previousTrackingLocation;
            // Below the minimum speed, the last remembered heading is held instead of the GPS
            // heading. With no remembered heading, as on the first call, the GPS heading is used.
            var heading = (speedKmh >= SpeedConstants.MinimumSpeedKilometresPerHour || !prevtimeandhead.HasValue) ? gpsheading : prevtimeandhead.Value.Item2;

            bool doTracking = false;
            double? dt = null;
            // dt stays null on a track's first call. A lifted comparison with null is false, so
            // that call falls through to the seeding branch at the end.
            if (prevtimeandhead.HasValue)
            {
                dt = GetTimeDiff(utcTimeWithoutDay, prevtimeandhead.Value.Item1);
            }

            // The period adapts only on a real, non-simulated online connection older than 20 s,
            // and at most once every 5 s. A lag above 0.5 s adds 0.05 s, up to 1 s. A lag of 0 or
            // less removes 0.05 s, down to 0.05 s. Rounding to two places keeps float drift from
            // stepping past the limits: 0.95 plus 0.05 gives 1.00, and then it stops.
            if (parent.IsInOnlineMode && parent.ParentWindowViewModel != null)
            {
                if (SessionsMaster.Instance.GetOnlineConnectionSession(parent?.HostId) != null && !SessionsMaster.IsInSimulatedOnlineMode)
                {
                    if ((DateTime.UtcNow - SessionsMaster.Instance.GetOnlineConnectionSession(parent?.HostId).OnlineModeConnectionTime).TotalSeconds > 20) //banking on the connection to be dropped in more than 20s with back to online from offline again
                    {
                        if ((!previousTrackTimePeriodModifiedAt.HasValue || (DateTime.UtcNow - previousTrackTimePeriodModifiedAt.Value).TotalSeconds > 5))
                        {
                            if (parent.ParentWindowViewModel.TimeLag > 0.5)
                            {
                                if (Math.Round(trackTimePeriodInSeconds, 2) < 1)
                                {
                                    trackTimePeriodInSeconds += 0.05;
                                    previousTrackTimePeriodModifiedAt = DateTime.UtcNow;
                                }
                            }
                            else if (Math.Round(parent.ParentWindowViewModel.TimeLag, 2) <= 0)
                            {
                                if (Math.Round(trackTimePeriodInSeconds, 2) > 0.05)
                                {
                                    trackTimePeriodInSeconds -= 0.05;
                                    previousTrackTimePeriodModifiedAt = DateTime.UtcNow;
                                }
                            }
                            // This is written back even when the period did not move. In that case
                            // the old timestamp is stored again, so the 5 s hold-off restarts only
                            // after a real change.
                            trackTimePeriodsModifiedAt[trackId] = previousTrackTimePeriodModifiedAt;
                        }
                    }
                }
            }

            // A sample is emitted once the time since the last emitted sample reaches the period.
            // The stored time only moves on emission, so dt builds up over skipped records. For
            // example, 100 Hz data with a 0.05 s period emits about every fifth record.
            if (dt >= trackTimePeriodInSeconds)
            {
                doTracking = true;
                // The output rate is the period's rate capped by the log rate. A 0.05 s period
                // gives 20, capped to 10 for a 10 Hz log. A 0.15 s period gives 6.67, rounded to
                // 7.
                manipulatedLogRate = Math.Min(Math.Round(1 / trackTimePeriodInSeconds), Lograte);
                double? turn = null;

                // prevtimeandhead has a value here because dt is not null.
                double prevheading = prevtimeandhead.Value.Item2;
                double headingDiff = heading - prevheading;
                // Wraps the change into ±180°. Going from 350° to 10° gives -340, which wraps to
                // +20.
                if (headingDiff > 180)
                {
                    headingDiff = -360 + headingDiff;
                }
                else if (headingDiff < -180)
                {
                    headingDiff = 360 + headingDiff;
                }
                // Below 10 km/h, a jump of more than 90° within half a second is taken as a bad
                // heading. The previous heading is kept and the turn becomes zero.
                if(speedKmh < 10 && Math.Abs(headingDiff) > 90 && dt < 0.5)
                {
                    heading = prevheading;
                    headingDiff = 0;
                }
                if (pathFollow)
                {
                    //smoothed turn
                    double headingChange = headingDiff / dt.Value; ;

                    // The filter is built once per track. Its window in samples is the smoothing
                    // time times the output rate at that moment, with a minimum of 1: 0.5 s at 10
                    // Hz gives 5 samples. Later rate changes do not resize it here.
                    if (yawRateFilter == null)
                    {
                        int smoothOversamples = (int)(pathFollowSettings.SmoothOver * manipulatedLogRate);
                        if (smoothOversamples < 1)
                        {
                            smoothOversamples = 1;
                        }
                        // The first enabled option, checked in order moving average, smoothed
                        // moving average, then moving median, picks the filter type.
                        if (pathFollowSettings.MovingAverage)
                        {
                            yawRateFilter = new WindowsmoothFilter(smoothOversamples);
                        }
                        else if (pathFollowSettings.SmoothedMovingAverage)
                        {
                            yawRateFilter = new SmoothedMovingAverage(smoothOversamples);
                        }
                        else if (pathFollowSettings.MovingMedian)
                        {
                            yawRateFilter = new MovingMedian(smoothOversamples);
                        }
                        yawRateFilters[trackId] = yawRateFilter;
                    }
                    turn = yawRateFilter.GetNextValue(headingChange);
                }

                // Outlines are rebuilt only after a change has been flagged, and the flag is
                // cleared first. Each vehicle key maps to a CursorDimension built from its
                // numbered points, or to null when it has no points.
                if (trackingDimesnionChanged)
                {
                    trackingDimesnionChanged = false;
                    trackingDimensions.Clear();
                    var viewmodelDims = parent.CurrentOnlineVehicleDimension;
                    if (viewmodelDims != null)
                    {
                        foreach (var kvpair in viewmodelDims)
                        {
                            if (kvpair.Value.Item1 != null)
                            {
                                // Each point keeps its number as a text label, together with its X
                                // and Y as a WPF point.
                                var points = kvpair.Value.Item1.Select(c => (c.No.ToString(),new System.Windows.Point(c.X,c.Y))).ToList();
                                var brush = null as SolidColorBrush;

                                if(kvpair.Key == trackId)
                                {
                                    // Brushes are created on the UI dispatcher because a WPF brush
                                    // belongs to the thread that creates it. For the main track, a
                                    // test running in online mode takes the last session's fill
                                    // brush. Otherwise a colour in the dimension data makes a new
                                    // brush, and with no colour it falls back to the online
                                    // session's fill brush.
                                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                    {
                                        if (parent.ParentWindowViewModel?.IsRunningTestInOnlineMode ?? false)
                                        {
                                            brush = parent.SessionInfoList[parent.SessionInfoList.Count - 1]?.SessionData?.VehicleFillBrush;
                                        }
                                        brush = brush ?? (kvpair.Value.Item2 == null
                                            ? parent.CurrentOnlineSessionData?.VehicleFillBrush
                                            : new SolidColorBrush(kvpair.Value.Item2.Value));
                                    });
                                }
                                else if(SessionsMaster.Instance.GetOnlineConnectionSession(parent?.HostId)?.OtherVehiclePoints != null)
                                {
                                    if (SessionsMaster.Instance.GetOnlineConnectionSession(parent?.HostId).OtherVehiclePoints.ContainsKey(kvpair.Key))
                                    {
                                        var colour = SessionsMaster.Instance.GetOnlineConnectionSession(parent?.HostId).OtherVehiclePoints[kvpair.Key].Item2;

                                        if (colour != null)
                                        {
                                            Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                            {
                                                var colour = SessionsMaster.Instance.GetOnlineConnectionSession(parent?.HostId).OtherVehiclePoints[kvpair.Key];
                                                brush = new SolidColorBrush(colour.Item2.Value.ToMediaColour());
                                            });
                                        }
                                    }
                                }
                                    
                                trackingDimensions[kvpair.Key] = new Melmevo.WPF.Controls.CursorDimension(null, points, 90, brush, 1);
                            }
                            else
                            {
                                trackingDimensions[kvpair.Key] = null;
                            }
                        }
                    }
                }

                // Positions are compared in a local east/north plane around each outline file's
                // reference, going through EGM96 ECEF to NED. The squared minima run across all
                // files, but the line references reset for each file. So a side is recomputed only
                // when a file has a segment closer than every earlier one, and the final side
                // belongs to the overall nearest segment.
                if (outlineFiles != null && outlineFiles.Count > 0)
                {
                    double distanceSquaredToNearestLine = double.MaxValue;
                    Tuple<LocalTangentPlane, LocalTangentPlane> nearestLine = null;
                    double distanceSquaredToPredictiveNearestLine = double.MaxValue;
                    Tuple<LocalTangentPlane, LocalTangentPlane> predictiveNearestLine = null;
                    var ecef1 = newLocation.ToEcefEGM96();
                    for (int i = 0; i < outlineFiles.Count; i++)
                    {
                        nearestLine = null;
                        predictiveNearestLine = null;
                        var outlineFile = outlineFiles[i];
                        var ecef2 = outlineFile.Reference.ToEcefEGM96();
                        var reference = outlineFile.Reference;
                        var trackPos = ecef1.ToNed(ref reference, ref ecef2);
                        var currentTrackPos = new Point(trackPos.East, trackPos.North);
                        Point? predictPos = null;
                        if (pathFollow && turn != null)
                        {
                            // The prediction horizon is cut to whole samples: 1.25 s at 10 Hz
                            // gives 12 samples, which is 1.2 s ahead. The point is placed on a
                            // curve defined by speed, smoothed turn and heading.
                            int moveforward = (int)(pathFollowSettings.PredictAhead * manipulatedLogRate);
                            double speed = speedKmh;
                            double headingrad = heading;
                            double secondsAhead = moveforward / manipulatedLogRate;
                            var centrepoint = Geometry.GetCentrePointOfCurve(currentTrackPos, speed, turn.Value, headingrad, out var radius);
                            var predictedPos = Geometry.GetNextPointInCurve(currentTrackPos, centrepoint, radius, speed, turn.Value, headingrad, secondsAhead);
                            predictPos = predictedPos;
                        }
                        // A file needs at least two locations to form a segment, and each
                        // consecutive pair of locations is one segment.
                        if (outlineFile.Locations.Count > 1)
                        {
                            for (int j = 1; j < outlineFile.Locations.Count; j++)
                            {
                                var location = outlineFile.Locations[j].XYPoint;
                                var lastLocation = outlineFile.Locations[j - 1].XYPoint;
                                var dist = Geometry.GetDistanceSquareBetweenPointAndLineSegment(currentTrackPos, 
                                    new Point(lastLocation.Value.East, lastLocation.Value.North), new Point(location.Value.East, location.Value.North), false, out var npos);

                                // dist2 is compared only when a predicted point exists.
                                var dist2 = predictPos == null ? 0.0 : Geometry.GetDistanceSquareBetweenPointAndLineSegment(predictPos.Value,
                                     new Point(lastLocation.Value.East, lastLocation.Value.North), new Point(location.Value.East, location.Value.North), false, out var npos2);

                                if (dist < distanceSquaredToNearestLine)
                                {
                                    distanceSquaredToNearestLine = dist;
                                    nearestLine = new Tuple<LocalTangentPlane, LocalTangentPlane>(lastLocation.Value, location.Value);
                                }
                                if(predictPos != null)
                                {
                                    if (dist2< distanceSquaredToPredictiveNearestLine)
                                    {
                                        distanceSquaredToPredictiveNearestLine = dist2;
                                        predictiveNearestLine = new Tuple<LocalTangentPlane, LocalTangentPlane>(lastLocation.Value, location.Value);
                                    }
                                }
                            }
                        }
                        if(nearestLine != null)
                        {
                            // A GetSide result of 1 is taken as the right side of the segment, in
                            // the order its two ends are stored.
                            inRightOfNearestLine = Geometry.GetSide(new Point(nearestLine.Item1.East, nearestLine.Item1.North), new Point(nearestLine.Item2.East, nearestLine.Item2.North), currentTrackPos) == 1;
                        }
                        if (predictPos != null && predictiveNearestLine != null)
                        {
                            predictedInRightOfNearestLine = Geometry.GetSide(new Point(predictiveNearestLine.Item1.East, predictiveNearestLine.Item1.North),
                                new Point(predictiveNearestLine.Item2.East, predictiveNearestLine.Item2.North), predictPos.Value) == 1;
                        }
                        // This is set on each file pass, so the last assignment is the square root
                        // of the running minimum over all files.
                        if (pathFollow && turn != null)
                        {
                            predictiveDistanceToNearestLine = Math.Sqrt(distanceSquaredToPredictiveNearestLine);
                        }
                    }
                    // If no file had a segment, this is the square root of double.MaxValue, about
                    // 1.34e154, not NaN.
                    distanceToNearestLine = Math.Sqrt(distanceSquaredToNearestLine);
                }

                // The map point is built only in online mode, with the map visible and the parent
                // not reloading.
                if (parent.IsInOnlineMode && visible && !parent.IsReloadingLonely)
                {
                    double goodheading;
                    if (pathFollow)
                    {
                        goodheading = heading;
                    }
                    else
                    {
                        // Without path following, the best heading is used, held at its last value
                        // below the minimum speed. That value is remembered under the track id for
                        // the next call.
                        goodheading = (speedKmh >= SpeedConstants.MinimumSpeedKilometresPerHour || !previousTrackingBestHeading.HasValue) ? bestheading : previousTrackingBestHeading.Value;
                        previousTrackingBestHeading = goodheading;
                        previousTrackingBestHeadings[trackId] = previousTrackingBestHeading;
                    }


                    Guid? runId = null;
                    if (parent is MultipleRunsTestViewModel vm)
                    {
                        // When only test runs are shown during an online test, the point takes the
                        // id of the first unfinished run of the selected session. Each run
                        // therefore gets its own tracking id.
                        runId = vm.ShowOnlyTestRunsInMap && vm.TestInProgressInOnlineMode ? vm.SelectedGridSession.ResultItems.Find(c => !c.RunComplete)?.Id : null;
                    }

                    // Otherwise the session key is used, and the track id suffix is empty for the
                    // main track.
                    string trackingid = runId != null ? runId.Value.ToString() : currentSession.SessionKey + (trackId != "main" ? trackId : string.Empty);
                    
                    string name = trackId == "main" ? currentSession?.SessionTitle : trackId;
                    var logRateToSend = manipulatedLogRate;
                    var timeToSend = utcTimeWithoutDay;
                    var speedToSend = speedKmh;
                    var newLocationToSend = newLocation;
                    Melmevo.DataSource.AngleDegrees goodHeadingToSend = (Melmevo.DataSource.AngleDegrees)goodheading;
                    var colour = currentSession.Colour;
                    // The type is 2 for an online connection without a session, and 1 otherwise.
                    var type = currentSession.OnlineModeNoSession ? 2 : 1;
                    // Trail length in seconds. With prediction active it is the fixed last-seconds
                    // setting. It is 0 when only test runs are shown but no run is active.
                    // Otherwise it is the trailing-minutes setting times 60, so 5 minutes gives
                    // 300.
                    var smoothSeconds = pathFollow && turn != null && pathFollowSettings.ShowOnlyFixedLastSeconds ? pathFollowSettings.ShowLastSeconds : parent.ShowOnlyTestRunsInMap && runId == null ? 0.0 : Settings.UserLevelSettingsForAllPlugins.Settings.OnlineModeMapTrailingInMinutes * 60;
                    // Prediction length, turn, colour, line width and the arrow flag are sent only
                    // when a smoothed turn exists.
                    var predictLenght = pathFollow && turn != null ? pathFollowSettings.PredictAhead : (double?)null;
                    var predictTurn = pathFollow && turn != null ? turn.Value : (double?)null;
                    var pAhead = pathFollow && turn != null ? pathFollowSettings.PredictAheadColor : (System.Windows.Media.Color?)null;
                    var pWidth = pathFollow && turn != null ? pathFollowSettings.LineWidth : (int?)null;

                    // The vehicle outline is attached only while dimensions are toggled on.
                    realtimePoint = new RealTimePoint(
                        trackingid,
                        name,
                        logRateToSend,
                        timeToSend,
                        speedToSend,
                        newLocationToSend,
                        goodHeadingToSend,
                        colour,
                        type,
                        smoothSeconds,
                        predictLenght,
                        predictTurn,
                        pAhead, pWidth,
                        pathFollow && turn != null ? pathFollowSettings.ShowArrowOnPredictiveLine : false,
                        VehicleDimensionToggled ? trackingDimensions[trackId] : null);
                        

                    // The map is centred on the session after each emitted point.
                    ExecuteCentreOnSession();
                }

                //remember
                previousTimeAndHeading[trackId] = (utcTimeWithoutDay, heading);
            }
            else
            {
                // Seeds the baseline only when none exists. Later skipped samples leave it alone
                // so that dt keeps growing.
                if (!previousTimeAndHeading.ContainsKey(trackId) || previousTimeAndHeading[trackId] == null)
                {
                    previousTimeAndHeading[trackId] = (utcTimeWithoutDay, heading);
                }
            }

            return doTracking;
        }

        #endregion track
    }
}
