/*
 * Builds and refreshes the map layers of the map area view model: one polyline per selected
 * session with optional per-point heat values, polylines for other vehicles, highlighted regions,
 * point and outline file markers, and gate lines. Draw does the slow data reads on the calling
 * thread and hands each new map object to the application dispatcher, so UI collections are only
 * changed on the UI thread. Draw runs one call at a time under mapDrawConcurrecyController and
 * ends by flipping Refresh. RefresHeatMapCondition recomputes heat values on existing polylines,
 * and the style handlers at the end update colours and styles and then call Draw again.
 */
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class MapAreaViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised through Melmevo.Utilities.Extensions.Raise for properties whose backing fields
        /// are set directly, such as hasSatelliteView and hasRoadView, and for ShowVertices and
        /// CursorShapes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Rebuilds HeatValues for every existing polyline, keyed by point time, by walking the
        /// session records and the polyline points side by side in time order. With HeatMapRadius 0
        /// nothing is recomputed, but the callback still runs.
        /// </summary>
        private void RefresHeatMapCondition(Action CallBackAfterFinish)
        {
            // A polyline whose Description matches no SessionKey of the host's sessions, such as
            // an outline or another vehicle's line, keeps its old heat values.
            if (this.HeatMapRadius != 0) {
                foreach (DrawingBoardPolyline pl in this.mapPolyLines) {
                    var session = SessionsMaster.Instance.GetSessions(parent?.HostId).FirstOrDefault(c => c.SessionKey == pl.Description);
                    if (session == null)
                        continue;
                    List<MelmevoChannel> lsc = new List<MelmevoChannel>() { this.currentHeatMapSettings.Channel.Channel };
                    // For acceleration and yaw channels the Speed channel is read too, so that
                    // samples taken while nearly stationary can be dropped.
                    bool eitherCorneringOrLatOrLongG = this.currentHeatMapSettings.Channel.Channel.StandardChannel2 == VBoxChannel2.YAccelImu
                                                       || this.currentHeatMapSettings.Channel.Channel.StandardChannel == VBoxChannel.LatAccelerationG
                                                       || this.currentHeatMapSettings.Channel.Channel.StandardChannel2 == VBoxChannel2.YawRateImu
                                                       || this.currentHeatMapSettings.Channel.Channel.StandardChannel2 == VBoxChannel2.ZAccelImu
                                                       || this.currentHeatMapSettings.Channel.Channel.StandardChannel == VBoxChannel.LatAccelerationG
                                                       || this.currentHeatMapSettings.Channel.Channel.Name == "Lateral acceleration"
                                                       || this.currentHeatMapSettings.Channel.Channel.Name == "Longitudinal acceleration";
                    if (eitherCorneringOrLatOrLongG)
                    {
                        lsc.Add(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
                    }

                    // The records are expected in ascending time, like the points, since each
                    // enumerator only moves forward.
                    IEnumerable<Melmevo.SessionManager.ChannelsRecord> records =  session.GetAllRecords(lsc);
                    Dictionary<double, double> heatedPoints = new Dictionary<double, double>();
                    IEnumerator<Melmevo.SessionManager.ChannelsRecord> recEnumerator = records.GetEnumerator();

                    // Each point first advances one record and then skips records earlier than the
                    // point, so two points never share a record. With records at 10, 11, 12 and
                    // points at 10.5 and 10.6, the first point passes 10 and takes 11, and the
                    // second takes 12. Once the records run out, the remaining points get no heat
                    // value.
                    foreach (DrawingBoardPolylinePoint pt in pl.Points) {
                        if (!recEnumerator.MoveNext())
                            break;
                        // Stops at the first record at or after the point's time, or when no
                        // records are left.
                        while (recEnumerator.Current.GetUtcTimeIncludingDay() < pt.OccuredAt.Time && recEnumerator.MoveNext()) { }
                        Melmevo.SessionManager.ChannelsRecord rec = recEnumerator.Current;
                        if (rec != null) {
                            if (eitherCorneringOrLatOrLongG) {
                                // A missing speed counts as 0, so those samples are skipped as
                                // well as any below 4 in the Speed channel's units.
                                if (rec.GetChannelValue(VBoxChannel.Speed).GetValueOrDefault() < 4d) {
                                    continue;
                                }
                            }
                            // A missing channel value is stored as NaN instead of leaving the
                            // point out.
                            var v = rec.GetChannelValue(this.currentHeatMapSettings.Channel.Channel, parent, true).GetValueOrDefault(double.NaN);
                            if (this.currentHeatMapSettings.Absolute) {
                                v = Math.Abs(v);
                            }
                            // Dictionary.Add throws if two points have the same time.
                            heatedPoints.Add(pt.OccuredAt.Time, v);
                        }
                    }
                    // Replaces the polyline's whole dictionary, so values from the previous
                    // channel do not remain.
                    pl.HeatValues = heatedPoints;
                }
            }
            // Runs whatever happened above, including when there are no polylines.
            CallBackAfterFinish?.Invoke();
        }
        /// <summary>
        /// Rebuilds region, marker and gate layers on every call and adds session polylines that do
        /// not exist yet. When asked, or when a line is incomplete or a session is not loaded, it
        /// first recomputes the reference geodetics and which map views are available. It waits for
        /// any Draw already running, and the finally block always releases the controller and
        /// clears Loading, even when an exception is thrown.
        /// </summary>
        private void Draw(bool RecreatePolyLines = false)
        {
            mapDrawConcurrecyController.Wait();
            try
            {
                // Regions are rebuilt from scratch on each pass, unlike session polylines, which
                // are only added when missing.
                mapPolyLineRegions.Clear();

                if (RecreatePolyLines || mapPolyLines.Any(c => c.InComplete) || sessions.Any(c => !c.Value.Session.IsLoaded))
                {
                    // With no geodetics, satellite and road views are switched off and remembered
                    // through the ...EnabledPreviously flags. When geodetics return, those views
                    // are switched back on.
                    referenceGeodetics = GetAjustedReferenceGeodetics();
                    if (satelliteViewEnabledPreviously && referenceGeodetics.Count > 0)
                    {
                        HasSatelliteView = true;
                    }
                    else if (HasSatelliteView && referenceGeodetics.Count == 0 && TrackingPoints == null)
                    {
                        satelliteViewEnabledPreviously = true;
                        // Sets the backing field and raises the events by hand instead of going
                        // through the HasSatelliteView setter.
                        hasSatelliteView = false;
                        Melmevo.Utilities.Extensions.Raise(PropertyChanged, this, nameof(HasSatelliteView), false);
                        Melmevo.Utilities.Extensions.Raise(PropertyChanged, this, nameof(SelectedShowMapCommand), false);
                    }
                    
                    if (roadViewEnabledPreviously && referenceGeodetics.Count > 0)
                    {
                        HasRoadView = true;
                    }
                    else if (HasRoadView && referenceGeodetics.Count == 0)
                    {
                        roadViewEnabledPreviously = true;
                        hasRoadView = false;
                        Melmevo.Utilities.Extensions.Raise(PropertyChanged, this, nameof(HasRoadView), false);
                    }

                    // The XY comparison settings are updated on the UI thread, and nothing is done
                    // if the parent has been destroyed in the meantime.
                    Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        if (parent != null && parent.Destroyed) return;
                        XYComparisonSettings xysettings = MySetting.XYComparisonSettings;
                        if (xysettings != null)
                        {
                            //if visible then it means that plotting is first option and RawPath is second option
                            //if not visible then its vice versa
                            if (xysettings.SelectedMapViewTabIndex == 0)
                            {
                                // The stored indices are 1-based positions in the geodetics key
                                // order. Keys [A, RawGPSPath, GPSPath] give RawGPSPathIndex 2 and
                                // PlottingPathIndex 3, and a missing key only hides its path.
                                int rawGPSIndex = referenceGeodetics.Keys.ToList().FindIndex(c => c == "RawGPSPath");
                                int GPSIndex = referenceGeodetics.Keys.ToList().FindIndex(c => c == "GPSPath");
                                if (rawGPSIndex > -1) {
                                    xysettings.IsRawPathVisible = true;
                                    xysettings.RawGPSPathIndex = rawGPSIndex + 1;
                                }
                                else
                                   xysettings.IsRawPathVisible = false;

                                if(GPSIndex > -1)
                                {
                                    xysettings.IsPlottingPathVisible = true;
                                    xysettings.PlottingPathIndex = GPSIndex + 1;
                                }
                                else
                                    xysettings.IsPlottingPathVisible = false;
                            } else
                            {
                                // For any other tab, the visibility flags follow the same keys as
                                // above, while the two stored indices are taken from the opposite
                                // keys.
                                int rawGPSIndex = referenceGeodetics.Keys.ToList().FindIndex(c => c == "GPSPath");
                                int GPSIndex = referenceGeodetics.Keys.ToList().FindIndex(c => c == "RawGPSPath");
                                if(rawGPSIndex > -1)
                                {
                                    xysettings.IsPlottingPathVisible = true;
                                    xysettings.RawGPSPathIndex = rawGPSIndex + 1;
                                }
                                else
                                    xysettings.IsPlottingPathVisible = false;

                                if(GPSIndex > -1)
                                {
                                    xysettings.IsRawPathVisible = true;
                                    xysettings.PlottingPathIndex = GPSIndex + 1;
                                }
                                else
                                    xysettings.IsRawPathVisible = false;
                            }
                        }
                    });
                }

                if (sessions != null)
                {
                    // Loops over a copy of the keys, and each session is looked up again in
                    // SessionsMaster by name.
                    foreach (string sessionName in this.sessions.Keys.ToList())
                    {
                        var session = SessionsMaster.Instance.GetSession(parent?.HostId,sessionName);
                        // TryEnterReadLock(0) does not wait. A session whose close lock cannot be
                        // taken right away is skipped on this pass, and the finally block releases
                        // the lock only when it was taken. The continue statements below still
                        // pass through it.
                        if (session != null && this.sessions[sessionName].IsSelected && session.SessionCloseLock.TryEnterReadLock(0)) {
                            try {
                                // In a multiple-runs test the parent can limit drawing to the
                                // session selected in the grid, and every other session is
                                // skipped.
                                if (parent is MultipleRunsTestViewModel)
                                {
                                    if (((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory
                                        || ((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSession)
                                    {
                                        if (sessionName != ((MultipleRunsTestViewModel)parent).SelectedGridSession?.SessionKey)
                                            continue;
                                    }
                                }
                                // Sessions without reference geodetics get no path, but their
                                // regions are still considered below.
                                if (this.referenceGeodetics.ContainsKey(sessionName)) {
                                    Dictionary<double, double> heatedPoints = new Dictionary<double, double>();

                                    //drawing the map path
                                    if (!mapPolyLines.Any(c => (c.Description == sessionName || c.Description.StartsWith(sessionName + "-")))) {
                                        //do an expensive GetPositions() out of the UI thread
                                        var positions = session.GetPositions(out var OtherVehPositions);
                                        // Heat values here come from the same time-ordered walk as
                                        // RefresHeatMapCondition, without the speed filter. The
                                        // enumerator stays null unless the heat map is on with a
                                        // nonzero radius, and then heatedPoints stays empty.
                                        List<DrawingBoardPolylinePoint> dpts = new List<DrawingBoardPolylinePoint>(positions.Count);
                                        var otherdptsList = new Dictionary<string, List<DrawingBoardPolylinePoint>>();
                                        IEnumerator<Melmevo.SessionManager.ChannelsRecord> recEnumerator = null;
                                        if (HeatMapToggled && HeatMapRadius != 0d)
                                        {
                                            recEnumerator = session.GetAllRecords(new List<MelmevoChannel> { this.currentHeatMapSettings.Channel.Channel }).GetEnumerator();
                                        }

                                        bool heatMapIteratorFinished = false;
                                        foreach (var kvpair in positions)
                                        {
                                            // The flag stops further reads once the records are
                                            // used up, so later positions get no heat value. Each
                                            // position advances at least one record before
                                            // skipping earlier ones.
                                            if (HeatMapToggled && HeatMapRadius != 0d && !heatMapIteratorFinished)
                                            {
                                                heatMapIteratorFinished = !recEnumerator.MoveNext();
                                                for (; !heatMapIteratorFinished && recEnumerator.Current.GetUtcTimeIncludingDay() < (double)kvpair.Key; heatMapIteratorFinished = !recEnumerator.MoveNext()) {
                                                }
                                                if (!heatMapIteratorFinished)
                                                {
                                                    if (recEnumerator.Current is Melmevo.SessionManager.ChannelsRecord rec) {
                                                        var v = rec.GetChannelValue(this.currentHeatMapSettings.Channel.Channel, parent, true).GetValueOrDefault(double.NaN);
                                                        if (this.currentHeatMapSettings.Absolute) {
                                                            v = Math.Abs(v);
                                                        }
                                                        heatedPoints.Add((double)kvpair.Key, v);
                                                    }
                                                }
                                            }
                                            // Every position needs an XYPoint, since .Value is
                                            // read without a check.
                                            Melmevo.SessionManager.Position pos= kvpair.Value;
                                            dpts.Add(
                                                new DrawingBoardPolylinePoint(new LatLongAndXY(pos.LatLong, pos.XYPoint.Value, pos.Heading),
                                                new InterpolatableTime { Time = (double)kvpair.Key })
                                                );
                                        }

                                        // Each other vehicle gets its own point list, keyed by the
                                        // vehicle key returned from GetPositions.
                                        if (OtherVehPositions != null)
                                        {
                                            foreach (var pos in OtherVehPositions.Keys)
                                            {
                                                List<DrawingBoardPolylinePoint> otherdpts = new List<DrawingBoardPolylinePoint>(positions.Count);
                                                otherdptsList.Add(pos, otherdpts);

                                                foreach (var pt in OtherVehPositions[pos])
                                                {
                                                    var d1 = pt.Value;
                                                    var p1 = new DrawingBoardPolylinePoint(new LatLongAndXY(d1.LatLong, d1.XYPoint.Value, (d1.Heading)), new InterpolatableTime { Time = (double)pt.Key });
                                                    otherdpts.Add(p1);
                                                }
                                            }
                                        }
                                        // The lines are added on the UI thread. The check is
                                        // repeated there so that a main line (SubDescription 0)
                                        // already present for the session is not added twice.
                                        Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                        {
                                            if (parent != null && parent.Destroyed)
                                                return;
                                            DrawingBoardPolyline line;
                                            if (!mapPolyLines.Any(c => c.Description == sessionName && c.SubDescription == 0)) {
                                                line = new DrawingBoardPolyline(DrawingMode.Session) { Points = dpts, Description = sessionName, HeatValues = heatedPoints, RedrawPixelTolerance = 1d / CubeImageSettings.DefaultImageSettings.MapImageSettings.SmoothCurvatureLevel };
                                                mapPolyLines.Add(line);
                                                if (otherdptsList != null && otherdptsList.Count > 0) {
                                                    int number = 0;
                                                    foreach (var otherdpts in otherdptsList.Values) {
                                                        // Vehicle lines are named "<session> Vehicle <key>",
                                                        // with the key taken by the running counter in the
                                                        // same order as Values. They share the main line's
                                                        // heatedPoints dictionary.
                                                        line = new DrawingBoardPolyline(DrawingMode.Generic) { Points = otherdpts, Description = sessionName + " Vehicle " + otherdptsList.Keys.ToList()[number], HeatValues = heatedPoints, RedrawPixelTolerance = 1d / CubeImageSettings.DefaultImageSettings.MapImageSettings.SmoothCurvatureLevel };
                                                        // Records the first main-line time missing from this
                                                        // vehicle's times, or 0 if every time is present.
                                                        // With main times 1, 2, 3 and vehicle times 2, 3 the
                                                        // value is 1.
                                                        var otherVehicles = dpts?.Select(c => c.OccuredAt.Time).Except(otherdpts.Select(c => c.OccuredAt.Time));
                                                        line.TimeDifferenceInDataPointOccurrance = otherVehicles.Count() == 0 ? 0 : otherVehicles.ElementAt(0);

                                                        mapPolyLines.Add(line);
                                                        number++;

                                                    }
                                                }
                                            }
                                        });
                                    }
                                }

                                // Regions are drawn when there is no parent or when the parent
                                // shows regions on the map. Otherwise an empty list skips them.
                                foreach (Region region in parent?.RegionsShownOnMap != false ? this.sessions[sessionName].Regions.ToList() : new List<Region>())
                                {
                                    // When limited to the selected session and category, only
                                    // regions of the grid's selected category are drawn.
                                    if (parent is MultipleRunsTestViewModel && ((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory) {
                                        if (region.Category != ((MultipleRunsTestViewModel)parent).SelectedGridSession?.SelectedCategory)
                                            continue;
                                    }
                                    // Regions are cut from the session's main line. Without one,
                                    // or for an unselected region, nothing is drawn.
                                    DrawingBoardPolyline mainLine = this.mapPolyLines.FirstOrDefault(c => c.Description == sessionName && c.SubDescription == 0);
                                    if (mainLine != null && region.IsSelected) {

                                        //if region type is aggregate then regions wont work as the starttime and endtime will be same
                                        if (region.AggregateMode == null)
                                        {
                                            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                            {
                                                // Keeps main-line points whose time lies within the
                                                // first two loop times, inclusive at both ends. A
                                                // loop that is null or has fewer than two entries
                                                // yields no points.
                                                var regionpoints = from pt in mainLine.Points where region.TimeHeadingIntersectionLoop!=null && region.TimeHeadingIntersectionLoop.Count >=2 && pt.OccuredAt.Time >= region.TimeHeadingIntersectionLoop[0] && pt.OccuredAt.Time <= region.TimeHeadingIntersectionLoop[1] select pt;
                                                DrawingBoardPolylineRegion line = new DrawingBoardPolylineRegion(regionpoints, colour: region.Brush, drawingStyle: Extensions.ToPolylineDrawingStyle(region.RegionStyle), isSelectable: Visibility.Visible, thickness: region.Thickness) { Description = region.RegionName, SecondCompareSessionName = "", IsVisible = mainLine.IsVisible, CategoryName = region.Category, RegionId = region.Id, RedrawPixelTolerance = 1d / CubeImageSettings.DefaultImageSettings.MapImageSettings.SmoothCurvatureLevel };
                                                mapPolyLineRegions.Add(line);
                                            });
                                        }
                                    }
                                }
                            } finally {
                                session.SessionCloseLock.ExitReadLock();
                            }
                        }
                    }
                }

                // Removes every marker tagged exactly PointFileMarker, one Find at a time until
                // none is left. Outline markers carry a longer tag and are kept.
                DrawingBoardPoint pointFileTooltip = mapPoints.Find(c => (string)c.Tag == PointFileMarker);
                while (pointFileTooltip != null)
                {
                    mapPoints.Remove(pointFileTooltip);
                    pointFileTooltip = mapPoints.Find(c => (string)c.Tag == PointFileMarker);
                }

                // Outline files are drawn only when their Id is among the reference geodetics. The
                // tag built from marker, name and id stops the same file from being added twice.
                foreach (var outline in outlineFiles)
                {
                    if (referenceGeodetics.ContainsKey(outline.Id))
                    {
                        if (outline.IsPointFile)
                        {
                            if (!mapPoints.Any(c => (string)c.Tag == PointFileMarker + outline.Name + "_" + outline.Id))
                            {
                                Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                 {
                                if (parent != null && parent.Destroyed)
                                    return;
                                     // A point file is shown as a single marker at its first
                                     // location, so Locations needs at least one entry. Both
                                     // images are loaded from the file names given by the outline.
                                     var point = new DrawingBoardPoint(new LatLongAndXY(outline.Locations[0].LatLong)) { Description = $"{outline.Name} Point Tooltip", IsVisible = true, Tag = PointFileMarker + outline.Name + "_" + outline.Id, Source = new BitmapImage(new Uri(outline.SolidImageFileName)), ChangedToUnFilledSourceImageAfterFilterApplied = new BitmapImage(new Uri(outline.UnFilledImageFileName)) };

                                mapPoints.Add(point);
                            });
                            }
                        }
                        else
                        {
                            if (!mapPolyLines.Any(c => (string)c.Tag == PointFileMarker + outline.Name + "_" + outline.Id))
                            {
                                // Any other outline becomes a closed violet polyline through all
                                // of its locations, with empty heat values.
                                List<DrawingBoardPolylinePoint> dpts = outline.Locations.Select(d => new DrawingBoardPolylinePoint(d)).ToList();

                                Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                {
                                    if (parent != null && parent.Destroyed)
                                        return;
                                    var line = new DrawingBoardPolyline(DrawingMode.Generic) { Points = dpts, Description = PointFileMarker + outline.Name + "_" + outline.Id, HeatValues = new Dictionary<double, double>(), IsClosed = true, Tag = PointFileMarker + outline.Name + "_" + outline.Id, Colour = new SolidColorBrush(Colors.Violet) };

                                    mapPolyLines.Add(line);
                                });
                            }
                        }
                    }
                }

                //draw gates.
                markerLines.Clear();
                // Gate lines are cleared and rebuilt on each call. Only non-empty gates are drawn,
                // each as a two-point violet line that needs a LatLong on both of its marker
                // points.
                if (parent.MySetting?.Gates != null)
                {
                    foreach (var gate in parent.MySetting.Gates.Where(g => g.IsEmpty == false).ToList())
                    {
                        Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                        {
                            if (parent != null && parent.Destroyed)
                                return;
                            var line = new DrawingBoardPolyline(DrawingMode.Generic) { Points = new List<DrawingBoardPolylinePoint> { new DrawingBoardPolylinePoint(new LatLongAndXY(gate.GateLocationMarkerIndex.LatLong!.Value)), new DrawingBoardPolylinePoint(new LatLongAndXY(gate.GateLocationMarkerPoint.LatLong!.Value)) }, Description = gate.GateName, HeatValues = new Dictionary<double, double>(), IsClosed = false, Colour = new SolidColorBrush(Colors.Violet), Thickness = 2 };

                            markerLines.Add(line);
                        });
                    }
                }
                Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    if (parent != null && parent.Destroyed)
                        return;
                    // Flipping Refresh instead of setting it means every Draw changes its value,
                    // which bound views can react to.
                    Refresh = !Refresh;
                }); ;
            }
            finally
            {
                Loading = false;
                mapDrawConcurrecyController.Release();
            }
        }
        /// <summary>
        /// Always allows the region selection command to run.
        /// </summary>
        private bool CanRegionSelectedOrUnselected(object prm)
        {
            return true;
        }
        /// <summary>
        /// Copies a map region's selection state to the result item with the same Id, and stops at
        /// the first match across all result grids. The parameter must be a
        /// DrawingBoardPolylineRegion, since it is cast without a check. Outside a multiple-runs
        /// test nothing happens.
        /// </summary>
        private void RegionSelectedOrUnselected(object prm)
        {
            DrawingBoardPolylineRegion region = (DrawingBoardPolylineRegion)prm;
            if (parent is MultipleRunsTestViewModel)
            {
                foreach (ResultGridAreaViewModel resultGrid in ((MultipleRunsTestViewModel)parent).ResultGrids)
                {
                    if (!resultGrid.IsEmpty)
                    {
                        if (resultGrid.ResultItems != null)
                        {
                            TestRunResultBase rec = resultGrid.ResultItems.Find(c => c.Id == region.RegionId);
                            if (rec != null)
                            {
                                rec.IsSelected = region.IsSelected;
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reapplies each session's colour, trace style and thickness to its main line and its
        /// other-vehicle lines, then redraws. With no sessions nothing is updated and Draw is not
        /// called.
        /// </summary>
        internal void PolylineColorOrStyleChanged()
        {
            if (sessions != null && sessions.Count > 0)
            {
                foreach (string key in this.sessions.Keys)
                {
                    // Main lines are matched by a Description equal to the session key, and
                    // other-vehicle lines by "<key>-<vehicle key>".
                    DrawingBoardPolyline line = MapPolyLines.Find(c => c.Description == key);
                    if (line != null)
                    {
                        line.Colour = sessions[key].Brush;
                        line.DrawingStyle = sessions[key].MainVehicleTraceStyle.ToPolylineDrawingStyle();
                        // A missing session, or one without a trace thickness, falls back to a
                        // thickness of 1.
                        line.Thickness = sessions[key]?.Session?.TraceThickness ?? 1;
                    }
                    
                    if(sessions[key].SessionData?.OtherVehiclePoints != null && sessions[key].SessionData.OtherVehiclePoints.Count > 0)
                    {
                        foreach(var oky in sessions[key].SessionData.OtherVehiclePoints.Keys)
                        {
                            DrawingBoardPolyline line1 = MapPolyLines.Find(c => c.Description == key + "-" + oky);
                            if (line1 != null)
                            {
                                // A vehicle without its own colour (Item2 null) uses the session
                                // brush. Item3 gives the style and Item4 the thickness.
                                Brush brushColor = sessions[key].SessionData.OtherVehiclePoints[oky].Item2 == null ?
                                sessions[key].Brush : new SolidColorBrush(sessions[key].SessionData.OtherVehiclePoints[oky].Item2.Value.ToMediaColour());
                                line1.Colour = brushColor;
                                line1.DrawingStyle = sessions[key].SessionData.OtherVehiclePoints[oky].Item3.ToPolylineDrawingStyle();
                                line1.Thickness = sessions[key].SessionData.OtherVehiclePoints[oky].Item4;
                            }
                        }
                    }   
                }
                Draw();
            }
        }
        /// <summary>
        /// Reacts to a line-style change message. It shows or hides linked target lines, raises the
        /// ShowVertices and CursorShapes change events, reapplies session styles (which calls Draw
        /// again), and then refreshes the vehicle dimensions on the map.
        /// </summary>
        private void OnMapDrawingLineStyleChanged(object o, MapDrawingLineStyleChangedMessage obj)
        {
            // A line is hidden when targets are not visible, if any line lists its Id in
            // LinkedWithPolyLines.
            MapPolyLines.Where(c => MapPolyLines.Any(d => d.LinkedWithPolyLines != null && d.LinkedWithPolyLines.Contains(c.Id))).ToList().ForEach(c => c.Hidden = !TargetsVisible);
            // Reads the handler once, so the null check and the raise use the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                Melmevo.Utilities.Extensions.Raise(handler, this, nameof(ShowVertices), false);
            Melmevo.Utilities.Extensions.Raise(PropertyChanged, this, nameof(CursorShapes), false);
            PolylineColorOrStyleChanged();
            RefreshVehicleDimensionOnMap();
        }
    }
}
