/*
 * DrawAsynch is one drawing pass for the board: it turns polylines, polygons, points, selected
 * polyline regions, marker lines and tracking history into canvas coordinates off the UI thread,
 * then queues the actual drawing onto the dispatcher. A pass takes drawasyncLocker, converts
 * shapes into the local NED frame around the given reference, and recomputes the whole-map extent
 * and default zoom only when no centre exists yet or the size changed. When the map is shown, it
 * may hand the visible corners to the map, and if that changes the map transform it starts
 * ResetMap and ends the pass early. The shared killOtherDrawPendings flag makes non-priority
 * passes give up until a priority pass clears it. Every exit inside the try block releases the
 * lock, clears drawingInProgress and raises PropertyChanged for IsMapReady.
 */
using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Point = System.Windows.Point;
using LinqExtensions = Melmevo.Utilities.Extensions;

namespace Melmevo.WPF.Controls
{
    public partial class DrawingBoard : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Draw the shapes.
        /// </summary>
        /// <param name="mapWindowOpen">True if the map window is open and needs drawing.</param>
        /// <param name="captureCursorOverShape">True if cursor is to be captured.</param>
        /// <param name="polylines">Polyline shapes array.</param>
        /// <param name="polygons">Polygon shapes array.</param>
        /// <param name="points">Point shapes array.</param>
        /// <param name="regions">Region shapes array.</param>
        /// <param name="markerLines">Marker lines shapes array.</param>
        /// <param name="localReference">WGS84 local reference on the datum for NED coordinates.</param>
        /// <param name="localReferenceEcef">Local reference ECEF coords.</param>
        /// <param name="waitForLock">True if we need to wait for the thread to draw.</param>
        /// <param name="priority">True if priority be given to the drawing.</param>
        /// <param name="mapControlTransformChange">True if the Map Control transform changes.</param>
        private void DrawAsynch(bool mapWindowOpen, bool captureCursorOverShape, List<DrawingBoardPolyline> polylines,
                                List<DrawingBoardPolygon> polygons, List<DrawingBoardPoint> points, List<DrawingBoardPolylineRegion> regions,
                                List<DrawingBoardPolyline> markerLines, Geodetic? localReference, Ecef? localReferenceEcef,
                                bool waitForLock = false, bool priority = false,
                                bool mapControlTransformChange = false)
        {
            // Whether this call holds drawasyncLocker; a forced or priority pass always blocks
            // until it gets the lock, while an ordinary pass only tries once.
            bool lookUp;
            if (waitForLock || priority)
            {
                lookUp = true;
                Monitor.Enter(drawasyncLocker);
            }
            else
            {
                // A zero timeout makes the attempt non-blocking, so an ordinary pass that arrives
                // while another pass holds the lock is dropped rather than queued.
                lookUp = Monitor.TryEnter(drawasyncLocker, 0);
            }

            // Nothing has been acquired on this path, so returning here must not call
            // Monitor.Exit.
            if (!lookUp)
            {
                return;
            }

            // While a reset is pending, ordinary passes release the lock and give up; this exit
            // sits before the try block, so it has to release the lock itself.
            if (killOtherDrawPendings && !priority)
            {
                Monitor.Exit(drawasyncLocker);
                return;
            }

            // Only a priority pass clears the flag, so the first priority draw after ResetMap
            // starts lets later ordinary passes through again.
            if (killOtherDrawPendings && priority)
            {
                killOtherDrawPendings = false;
            }

            // Callers set mapControlTransformChange so that MapControlTransformChanged runs on the
            // control's own dispatcher before any geometry is worked out.
            if (mapControlTransformChange)
            {
                Helper.TryInvokeOnOwningDispatcher(this, MapControlTransformChanged);
            }

            // From here on every return, including the early ones, goes through the finally block,
            // which releases drawasyncLocker.
            try
            {
                if (mapWindowOpen)
                {
                    // The close button of the map window is disabled asynchronously, so this pass
                    // does not wait for the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => this.MapWindowCloseButtonEnabled(false)));
                }

                // A fresh list replaces the per-pass canvas collections and keeps the previous
                // count as its starting capacity; later region drawing reads this list to find a
                // polyline's canvas points.
                this.linePointsInCanvas = new List<CanvasPointOfPolylineCollection>(this.linePointsInCanvas.Count);

                // Heat-map points reduced in an earlier pass are discarded so they do not mix with
                // this pass's geometry.
                this.reducedCanvasPointsForHeatMap.Clear();

                // A canvas with no width or height has nothing to map onto, so the images are
                // cleared and the pass ends.
                if (this.CanvasWidthNonUI == 0 || this.CanvasHeightNonUI == 0)
                {
                    this.ClearImages();
                    return;
                }

                bool showMap = this.ShowMap;
                // Labels are gathered in this list while shapes are processed.
                List<(FrameworkElement label, (Point point, string text, bool showFromStart)? data)> labels = new List<(FrameworkElement label, (Point point, string text, bool showFromStart)? data)>();
                // Collects the quoted descriptions of shapes skipped because they fall outside the
                // visible corners, separated by commas; it becomes ErrorMessage when the pass is
                // drawn.
                StringBuilder shapesOutsideExtent = new StringBuilder();
                // The three lists below are built here off the UI thread and only read by
                // FinallyDraw once the pass has been queued.
                List<(DrawingBoardPolygon polygon, int[] points)> polygonsToDraw = new List<(DrawingBoardPolygon polygon, int[] points)>();
                List<(DrawingBoardPolyline polyline, CanvasPointOfPolylineCollection points, int? arrows)> polylinesToDraw = new List<(DrawingBoardPolyline polyline, CanvasPointOfPolylineCollection points, int? arrows)>();
                List<(DrawingBoardPolylineRegion region, int[] points)> polylineRegionsToDraw = new List<(DrawingBoardPolylineRegion region, int[] points)>();
                // The extremes start inverted at MaxValue and MinValue so the first coordinate
                // passed to ExpandExtent can set both bounds.
                double minimumEast = double.MaxValue;
                double maximumEast = double.MinValue;
                double minimumNorth = double.MaxValue;
                double maximumNorth = double.MinValue;
                double minimumLongitude = double.MaxValue;
                double maximumLongitude = double.MinValue;
                double minimumLatitude = double.MaxValue;
                double maximumLatitude = double.MinValue;

                // Each shape converts itself into the local frame of localReference before any
                // extent or canvas position is computed; tracking points are recomputed under
                // trackingLocker because their history is shared with other threads.
                if (localReferenceEcef.HasValue)
                {
                    polylines?.ForEach(polyline =>
                        polyline.SetupBeforeDrawingAsync(localReference.Value, localReferenceEcef.Value));
                    polygons?.ForEach(polygon =>
                        polygon.SetupBeforeDrawingAsync(localReference.Value, localReferenceEcef.Value));
                    if (this.trackingPointsHistory.Count != 0)
                    {
                        using (trackingLocker.Lock())
                        {
                            foreach (var trackingPoints in this.trackingPointsHistory.Values)
                            {
                                for (var i = 0; i < trackingPoints.Count; i++)
                                {
                                    var trackingPoint = trackingPoints[i];
                                    // MapCoordinate is overwritten in place, so tracking points
                                    // always hold NED values for the latest reference.
                                    trackingPoint.MapCoordinate = trackingPoint.EcefCoOrd.ToNed(localReference.Value, localReferenceEcef.Value);
                                }
                            }
                        }
                    }

                    markerLines?.ForEach(markerLine => markerLine.SetupBeforeDrawingAsync(localReference.Value, localReferenceEcef.Value));
                }

                // Without an ECEF reference none of the setup above ran and nothing can be placed,
                // so the images are cleared and the pass ends.
                if (!localReferenceEcef.HasValue)
                {
                    this.ClearImages();
                    return;
                }

                // The whole-map extent is rebuilt only on the first pass or after a resize;
                // otherwise the existing centre and corners are kept and the following block is
                // skipped.
                if (this.mapCentrePointOnScreen == null || this.sizeChanged)
                {
                    if (polylines != null)
                    {
                        // Shapes that are shown only within the bounds of other shapes never widen
                        // the extent; they are only checked against it later.
                        foreach (var polyLines in polylines.Where(c => !c.ShowOnlyWhenWithinTheBoundsOfOtherShapes))
                        {
                            foreach (var point in polyLines.Points)
                            {
                                // A point without a local location still adds its latitude and
                                // longitude below.
                                if (point.Location != null)
                                {
                                    this.ExpandExtent(ref minimumEast, ref maximumEast, point.Location.Value.East);
                                    this.ExpandExtent(ref minimumNorth, ref maximumNorth, point.Location.Value.North);
                                }

                                // An explicit LatLongLocation wins; otherwise an approximate
                                // lat/long is derived from the polyline's own reference.
                                var longitude = point.LatLongLocation == null ? point.LessAccurateLatLong(polyLines.Reference).Longitude : point.LatLongLocation.Value.Longitude;
                                var latitude = point.LatLongLocation == null ? point.LessAccurateLatLong(polyLines.Reference).Latitude : point.LatLongLocation.Value.Latitude;
                                this.ExpandExtent(ref minimumLongitude, ref maximumLongitude, longitude);
                                this.ExpandExtent(ref minimumLatitude, ref maximumLatitude, latitude);
                            }
                        }
                    }

                    if (polygons != null)
                    {
                        foreach (var polygon in polygons)
                        {
                            // Polygons follow the same rule as polylines: bounds-only polygons add
                            // nothing to the extent.
                            if (polygon.ShowOnlyWhenWithinTheBoundsOfOtherShapes)
                            {
                                continue;
                            }

                            foreach (var point in polygon.Points)
                            {
                                if (point.Location != null)
                                {
                                    this.ExpandExtent(ref minimumEast, ref maximumEast, point.Location.Value.East);
                                    this.ExpandExtent(ref minimumNorth, ref maximumNorth, point.Location.Value.North);
                                }

                                var longitude = point.LatLongLocation == null ? point.LessAccurateLatLong(polygon.Reference).Longitude : point.LatLongLocation.Value.Longitude;
                                var latitude = point.LatLongLocation == null ? point.LessAccurateLatLong(polygon.Reference).Latitude : point.LatLongLocation.Value.Latitude;
                                this.ExpandExtent(ref minimumLongitude, ref maximumLongitude, longitude);
                                this.ExpandExtent(ref minimumLatitude, ref maximumLatitude, latitude);
                            }
                        }
                    }

                    if (points != null)
                    {
                        foreach (var point in points)
                        {
                            // A point's Location is an offset from its own Reference, so the
                            // reference's NED position is worked out first and added to the offset
                            // below.
                            var pointNed = point.Reference.ToEcefEGM96().ToNed(localReference.Value, localReferenceEcef.Value);
                            if (point.ShowOnlyWhenWithinTheBoundsOfOtherShapes)
                            {
                                continue;
                            }

                            if (point.Location != null)
                            {
                                this.ExpandExtent(ref minimumEast, ref maximumEast, point.Location.Value.East + pointNed.East);
                                this.ExpandExtent(ref minimumNorth, ref maximumNorth, point.Location.Value.North + pointNed.North);
                            }

                            // Points without a LatLongLocation pass NaN into the lat/long extent
                            // instead of a coordinate.
                            this.ExpandExtent(ref minimumLongitude, ref maximumLongitude, point.LatLongLocation == null ? double.NaN : point.LatLongLocation.Value.Longitude);
                            this.ExpandExtent(ref minimumLatitude, ref maximumLatitude, point.LatLongLocation == null ? double.NaN : point.LatLongLocation.Value.Latitude);
                        }
                    }

                    // Tracking history widens the extent using the MapCoordinate values refreshed
                    // earlier in this pass.
                    if (this.trackingPointsHistory.Count != 0)
                    {
                        using (trackingLocker.Lock())
                        {
                            foreach (var trackingPoints in this.trackingPointsHistory.Values)
                            {
                                for (var i = 0; i < trackingPoints.Count; i++)
                                {
                                    var trackingPoint = trackingPoints[i];
                                    this.ExpandExtent(ref minimumEast, ref maximumEast, trackingPoint.MapCoordinate.East);
                                    this.ExpandExtent(ref minimumNorth, ref maximumNorth, trackingPoint.MapCoordinate.North);
                                    this.ExpandExtent(ref minimumLongitude, ref maximumLongitude, trackingPoint.LatLong.Longitude);
                                    this.ExpandExtent(ref minimumLatitude, ref maximumLatitude, trackingPoint.LatLong.Latitude);
                                }
                            }
                        }
                    }

                    // Marker lines widen the extent in the same way as polylines.
                    if (markerLines != null && markerLines.Count != 0)
                    {
                        foreach (var markerLine in markerLines)
                        {
                            foreach (var point in markerLine.Points)
                            {
                                if (point.Location != null)
                                {
                                    this.ExpandExtent(ref minimumEast, ref maximumEast, point.Location.Value.East);
                                    this.ExpandExtent(ref minimumNorth, ref maximumNorth, point.Location.Value.North);
                                }

                                var longitude = point.LatLongLocation == null ? point.LessAccurateLatLong(markerLine.Reference).Longitude : point.LatLongLocation.Value.Longitude;
                                var latitude = point.LatLongLocation == null ? point.LessAccurateLatLong(markerLine.Reference).Latitude : point.LatLongLocation.Value.Latitude;
                                this.ExpandExtent(ref minimumLongitude, ref maximumLongitude, longitude);
                                this.ExpandExtent(ref minimumLatitude, ref maximumLatitude, latitude);
                            }
                        }
                    }

                    // A new centre and corners are computed only when none exist; after a plain
                    // resize the stored corners are reused and only the aspect correction below is
                    // redone.
                    if (this.mapCentrePointOnScreen == null)
                    {
                        // The extent is padded by 7.5% of its span on each side, so an east range
                        // of 0 to 100 becomes -7.5 to 107.5, a span of 115.
                        var xRange = maximumEast - minimumEast;
                        var yRange = maximumNorth - minimumNorth;
                        maximumEast += xRange * 0.075;
                        minimumEast -= xRange * 0.075;
                        maximumNorth += yRange * 0.075;
                        minimumNorth -= yRange * 0.075;

                        xRange = maximumEast - minimumEast;
                        yRange = maximumNorth - minimumNorth;
                        var fixedCentrePoint = this.FixedCentrePointNonUI;
                        double metresEast;
                        double metresNorth;
                        // With a fixed centre the span must reach the farther edge on both sides:
                        // for east bounds 0 and 100 with the centre at 30, it is max(70, 30) × 2 =
                        // 140 metres.
                        if (fixedCentrePoint != null)
                        {
                            metresEast = Math.Max(maximumEast - fixedCentrePoint.Value.East, fixedCentrePoint.Value.East - minimumEast) * 2;
                            metresNorth = Math.Max(maximumNorth - fixedCentrePoint.Value.North, fixedCentrePoint.Value.North - minimumNorth) * 2;
                            this.mapCentrePointOnScreen = this.FixedCentrePointNonUI;
                        }
                        else
                        {
                            // Without a fixed centre the view is centred on the middle of the
                            // padded extent and on the middle of the lat/long extent.
                            metresEast = maximumEast - minimumEast;
                            metresNorth = maximumNorth - minimumNorth;
                            this.mapCentrePointOnScreen = new LocalTangentPlane((minimumNorth + yRange / 2), (minimumEast + xRange / 2), 0d);
                            this.mapCentreLatLongOnScreen = new Geodetic((minimumLatitude + maximumLatitude) / 2, (minimumLongitude + maximumLongitude) / 2, 0d);
                        }

                        // A zero or near-zero span, as with a single point, would give a
                        // degenerate view, so it falls back to 50 metres.
                        if (metresNorth <= 0.000001)
                        {
                            metresNorth = 50;
                        }

                        if (metresEast <= 0.000001)
                        {
                            metresEast = 50;
                        }

                        // When the map is shown, neither span may be smaller than
                        // HighZoomMinimumMapWidthInMetres.
                        if (this.ShowMap && metresEast < DrawingBoard.HighZoomMinimumMapWidthInMetres)
                        {
                            metresEast = DrawingBoard.HighZoomMinimumMapWidthInMetres;
                        }

                        if (this.ShowMap && metresNorth < DrawingBoard.HighZoomMinimumMapWidthInMetres)
                        {
                            metresNorth = DrawingBoard.HighZoomMinimumMapWidthInMetres;
                        }
                        // Half of the buffer factor is applied on each side of the centre: with a
                        // factor of 1.2 and a 140 m span the corners lie 84 m either side, 168 m
                        // in total.
                        var buffer = this.DefaultZoomExtentBufferFactorNonUI * 0.5d;
                        this.lowerLeftCornerOnWholeMap = new LocalTangentPlane((this.mapCentrePointOnScreen.Value.North - (metresNorth * buffer)), (this.mapCentrePointOnScreen.Value.East - (metresEast * buffer)), 0d);
                        this.topRightCornerOnWholeMap = new LocalTangentPlane((this.mapCentrePointOnScreen.Value.North + (metresNorth * buffer)), (this.mapCentrePointOnScreen.Value.East + (metresEast * buffer)), 0d);
                    }

                    // The resize has now been handled, so the next pass reuses the corners unless
                    // the size changes again.
                    this.sizeChanged = false;
                    this.availableWidthForWholeMapCorrectingForAspectRatio = this.topRightCornerOnWholeMap.Value.East - this.lowerLeftCornerOnWholeMap.Value.East;
                    this.availableHeightForWholeMapCorrectingForAspectRatio = this.topRightCornerOnWholeMap.Value.North - this.lowerLeftCornerOnWholeMap.Value.North;

                    // The ratio test below divides by the height and uses the canvas size, so it
                    // only runs when all four values are non-zero.
                    if (this.availableHeightForWholeMapCorrectingForAspectRatio != 0 && this.availableWidthForWholeMapCorrectingForAspectRatio != 0 && this.myCanvas.ActualHeight != 0 && this.myCanvas.ActualWidth != 0)
                    {
                        // The shorter side is grown to match AspectRatio: with width 200, height
                        // 100 and a ratio of 1.5, 200/100 = 2 exceeds 1.5, so the height becomes
                        // 200/1.5 ≈ 133.3.
                        if (this.availableWidthForWholeMapCorrectingForAspectRatio / this.availableHeightForWholeMapCorrectingForAspectRatio > this.AspectRatio)
                        {
                            this.availableHeightForWholeMapCorrectingForAspectRatio = this.availableWidthForWholeMapCorrectingForAspectRatio * (1 / this.AspectRatio);
                        }
                        else
                        {
                            this.availableWidthForWholeMapCorrectingForAspectRatio = this.availableHeightForWholeMapCorrectingForAspectRatio * this.AspectRatio;
                        }
                    }

                    // SetZoomAndOffset uses the corrected available width and height just set.
                    this.SetZoomAndOffset();
                    // The view is saved as the default zoom only at zoom ratio 1, with no cursor
                    // centring and no map, so later zooming has an unzoomed state to return to.
                    if (zoomRatio == 1 && string.IsNullOrEmpty(this.CentreOnCursorNonUI) && !this.ShowMap)
                    {
                        mapCentrePointOnScreenDefaultZoom = mapCentrePointOnScreen;
                        mapTopRightCornerOnScreenDefaultZoom = mapTopRightCornerOnScreen;
                        mapLowerLeftCornerOnScreenDefaultZoom = mapLowerLeftCornerOnScreen;
                        mapCentreLatLongOnScreenDefaultZoom = mapCentreLatLongOnScreen;
                        // Corners are converted to geodetic only when IsFinitePosition accepts
                        // them, using the board's stored reference rather than the method's
                        // parameters.
                        if (IsFinitePosition(mapTopRightCornerOnScreenDefaultZoom))
                        {
                            mapTopRightCornerLatLongDefaultZoom = mapTopRightCornerOnScreenDefaultZoom.Value.ToEcefEGM96(reference.Value).ToGeodeticEGM96();
                        }

                        if (IsFinitePosition(mapLowerLeftCornerOnScreen))
                        {
                            mapLowerLeftCornerLatLongDefaultZoom = mapLowerLeftCornerOnScreen.Value.ToEcefEGM96(reference.Value).ToGeodeticEGM96();
                        }
                    }
                }

                // Map rotation is worked out once per pass and passed into every canvas conversion
                // below; with no rotation parameters the angle is 0.
                var rotationPrms = this.GetMapRotation(localReference, localReferenceEcef);
                this.MapRotationAngle = rotationPrms?.MapRotationAngle ?? 0;

                if (this.ShowMap && this.map != null)
                {
                    if (this.mapCentreLatLongOnScreen != null)
                    {
                        // Box-zoom corners are stored in radians and converted to degrees here;
                        // Min and Max order them so the box works whichever way it was dragged.
                        if (this.boxZoomStartLatLong != null && this.boxZoomEndLatLong != null)
                        {
                            // Box zoom is active so calculate the new offset and zoom ratio based on the box corners.
                            double startLatitudeInDeg = this.boxZoomStartLatLong.Value.Latitude / AngleConstants.DegreeToRadians;
                            double endLatitudeInDeg = this.boxZoomEndLatLong.Value.Latitude / AngleConstants.DegreeToRadians;
                            double startLongitudeInDeg = this.boxZoomStartLatLong.Value.Longitude / AngleConstants.DegreeToRadians;
                            double endLongitudeInDeg = this.boxZoomEndLatLong.Value.Longitude / AngleConstants.DegreeToRadians;
                            double west = Math.Min(startLongitudeInDeg, endLongitudeInDeg);
                            double east = Math.Max(startLongitudeInDeg, endLongitudeInDeg);
                            double south = Math.Min(startLatitudeInDeg, endLatitudeInDeg);
                            double north = Math.Max(startLatitudeInDeg, endLatitudeInDeg);
                            // Invoke blocks until BoxZoom has run on the UI thread; both corners
                            // are then cleared so a box zoom is applied only once.
                            Application.Current.Dispatcher.Invoke(() => BoxZoom(west, east, south, north));

                            boxZoomStartLatLong = null;
                            boxZoomEndLatLong = null;
                        }
                        else if (this.mapLowerLeftCornerOnScreen != null && this.mapTopRightCornerOnScreen != null)
                        {
                            // Cached lat/long corners are used when available; otherwise the
                            // on-screen NED corners are converted.
                            var south = mapLowerLeftCornerLatLongOnScreen ?? this.ConvertMapPointToLatLong(this.mapLowerLeftCornerOnScreen, localReference);
                            var north = mapTopRightCornerLatLongOnScreen ?? this.ConvertMapPointToLatLong(this.mapTopRightCornerOnScreen, localReference);
                            var west = north.Longitude / AngleConstants.DegreeToRadians;
                            var east = south.Longitude / AngleConstants.DegreeToRadians;
                            var south1 = south.Latitude / AngleConstants.DegreeToRadians;
                            var north2 = north.Latitude / AngleConstants.DegreeToRadians;
                            var transformationChanged = false;
                            // Invoke runs synchronously, so transformationChanged is set before it
                            // is tested below.
                            Application.Current.Dispatcher.Invoke(() => transformationChanged = SetMapBoundaryFromScreen(east, west, north2, south1));
                            if (transformationChanged)
                            {
                                // When the map boundary changed its transform, the rest of this
                                // pass would use stale geometry: ordinary passes are blocked,
                                // ResetMap runs on the thread pool, and this pass returns through
                                // the finally block.
                                this.killOtherDrawPendings = true;
                                Task.Run(this.ResetMap);
                                return;
                            }
                        }
                    }
                }

                // Axis data also reports the tickbar height and width in map units.
                List<(DrawingBoardPolyline, double, double)> axisData = this.PrepareAxisData(localReference, localReferenceEcef, out double tickbarMapHeight, out double tickbarMapWidth);

                if (polygons != null)
                {
                    foreach (var polygon in polygons)
                    {
                        // Polygons with fewer than three points are skipped and do not appear in
                        // the extent message either.
                        if (polygon.Points.Count < 3)
                        {
                            // Minimum 3 points to make a polygon.
                            continue;
                        }

                        // A bounds-only polygon whose extreme coordinates fall outside the
                        // on-screen corners is listed in shapesOutsideExtent and not drawn.
                        if (polygon.ShowOnlyWhenWithinTheBoundsOfOtherShapes)
                        {
                            var minimumPolygonEast = polygon.Points.Max(c => c.Location.Value.East);
                            var maximumPolygonEast = polygon.Points.Min(c => c.Location.Value.East);
                            var minimumPolygonNorth = polygon.Points.Max(c => c.Location.Value.North);
                            var maximumPolygonNorth = polygon.Points.Min(c => c.Location.Value.North);
                            if (minimumPolygonEast < this.mapLowerLeftCornerOnScreen.Value.East
                                || maximumPolygonEast > this.mapTopRightCornerOnScreen.Value.East
                                || minimumPolygonNorth < this.mapLowerLeftCornerOnScreen.Value.North
                                || maximumPolygonNorth > this.mapTopRightCornerOnScreen.Value.North)
                            {
                                if (shapesOutsideExtent.Length != 0)
                                {
                                    shapesOutsideExtent.Append(", ");
                                }

                                shapesOutsideExtent.Append("'" + polygon.Description + "'");
                                continue;
                            }
                        }

                        List<Point> canvasPoints = new List<Point>();
                        foreach (DrawingBoardPolylinePoint point in polygon.Points)
                        {
                            // Each vertex goes through ConvertMapPointToCanvasPoint with the same
                            // rotation parameters, and the result is read with Value, so a null
                            // result would throw here.
                            var canvasPoint = ConvertMapPointToCanvasPoint(localReference, localReferenceEcef, point.Location, showMap, point.LatLongLocation, false, rotationPrms);
                            Point localPoint = canvasPoint.Value;
                            canvasPoints.Add(localPoint);
                        }

                        // The array holds one extra X,Y pair to close the ring: three vertices
                        // give 8 ints, with the last pair copying the first.
                        int[] polygonPoints = new int[(canvasPoints.Count + 1) * 2];
                        for (int i = 0; i < canvasPoints.Count; i++)
                        {
                            polygonPoints[i * 2] = (int)canvasPoints[i].X;
                            polygonPoints[(i * 2) + 1] = (int)canvasPoints[i].Y;
                        }

                        polygonPoints[canvasPoints.Count * 2] = polygonPoints[0];
                        polygonPoints[(canvasPoints.Count * 2) + 1] = polygonPoints[1];

                        polygonsToDraw.Add((polygon, polygonPoints));

                        // A polygon whose label is being dragged has its label moved instead of
                        // rebuilt; the polygon itself was already queued above.
                        if (this.MovingLabel != null && this.MovingLabel.UnderlyingShape is DrawingBoardPolygon)
                        {
                            if (this.MovingLabel.UnderlyingShape.ExternalID.Equals(polygon.ExternalID))
                            {
                                MoveLabel(canvasPoints, polygon, this.MovingLabel);
                                continue;
                            }
                        }

                        labels.AddRange(this.PrepareLabel(canvasPoints, polygon));
                    }
                }

                // Polylines are turned into canvas collections tagged with the polyline Id, so
                // that one caption label is made per polyline even when it is split into several
                // collections.
                if (polylines != null)
                {
                    var polylineGuidRecognition = new List<(Guid, CanvasPointOfPolylineCollection)>();
                    foreach (var polyLine in polylines)
                    {
                        // An empty polyline has nothing to convert and is skipped.
                        if (polyLine.Points.Count == 0)
                        {
                            // Minimum 1 point to make a polyline.
                            continue;
                        }

                        // A bounds-only polyline is checked against the on-screen corners in the
                        // same way as polygons.
                        if (polyLine.ShowOnlyWhenWithinTheBoundsOfOtherShapes)
                        {
                            var minimumPolyLineEast = polyLine.Points.Max(c => c.Location.Value.East);
                            var maximumPolyLineEast = polyLine.Points.Min(c => c.Location.Value.East);
                            var minimumPolyLineNorth = polyLine.Points.Max(c => c.Location.Value.North);
                            var maximumPolyLineNorth = polyLine.Points.Min(c => c.Location.Value.North);
                            if (minimumPolyLineEast < this.mapLowerLeftCornerOnScreen.Value.East
                                || maximumPolyLineEast > this.mapTopRightCornerOnScreen.Value.East
                                || minimumPolyLineNorth < this.mapLowerLeftCornerOnScreen.Value.North
                                || maximumPolyLineNorth > this.mapTopRightCornerOnScreen.Value.North)
                            {
                                if (shapesOutsideExtent.Length != 0)
                                {
                                    shapesOutsideExtent.Append(", ");
                                }

                                shapesOutsideExtent.Append("'" + polyLine.Description + "'");
                                continue;
                            }
                        }

                        // At zoom ratio 1 a polyline maps to one collection, which is kept only
                        // when it has at least two points; when zoomed, a polyline can come back
                        // as several collections, each added with the polyline's Id.
                        if (zoomRatio == 1)
                        {
                            var collection = GetCanvasPointCollectionByUsingMultipleThreads(localReference, localReferenceEcef, polyLine, showMap, rotationPrms);
                            if (collection.Count > 1)
                            {
                                polylineGuidRecognition.Add((polyLine.Id, collection));
                            }
                        }
                        else
                        {
                            var collections = GetCanvasPointCollectionListByUsingMultipleThreads(polyLine, showMap, rotationPrms, localReference, localReferenceEcef);
                            polylineGuidRecognition.AddRange(collections.Select(c => (polyLine.Id, c)));
                        }
                    }

                    double? distance = null;
                    // When vertices are shown, vertex spacing is sampled from the first
                    // collection's first and last segments in canvas units, and the shorter one is
                    // kept.
                    if (ShowVerticesNonUI && polylineGuidRecognition.Count > 0)
                    {
                        var firstCollection = polylineGuidRecognition[0].Item2;
                        if (firstCollection.Count > 1)
                        {
                            var distance1 = Math.Sqrt(((firstCollection[1].Item1.Point.X - firstCollection[0].Item1.Point.X) * (firstCollection[1].Item1.Point.X - firstCollection[0].Item1.Point.X)) + ((firstCollection[1].Item1.Point.Y - firstCollection[0].Item1.Point.Y) * (firstCollection[1].Item1.Point.Y - firstCollection[0].Item1.Point.Y)));
                            var distance2 = Math.Sqrt(((firstCollection[firstCollection.Count - 1].Item1.Point.X - firstCollection[firstCollection.Count - 2].Item1.Point.X) * (firstCollection[firstCollection.Count - 1].Item1.Point.X - firstCollection[firstCollection.Count - 2].Item1.Point.X)) + ((firstCollection[firstCollection.Count - 1].Item1.Point.Y - firstCollection[firstCollection.Count - 2].Item1.Point.Y) * (firstCollection[firstCollection.Count - 1].Item1.Point.Y - firstCollection[firstCollection.Count - 2].Item1.Point.Y)));
                            distance = Math.Min(distance1, distance2);
                        }
                    }

                    Guid guidToBeChecked = Guid.Empty;
                    foreach (var polyline in polylineGuidRecognition)
                    {
                        var collection = polyline.Item2;
                        this.RegisterPolyline(collection.Polyline, collection);
                        // Arrow count comes from that spacing: over 60 gives 2, over 20 gives 1,
                        // otherwise null; with no spacing the comparison is false and null is
                        // used.
                        polylinesToDraw.Add((collection.Polyline, collection, distance > 20 ? (distance > 60 ? 2 : 1) : (int?)null));

                        // guidToBeChecked remembers the Id that last got a label, so the
                        // consecutive collections of one split polyline get a single caption
                        // label; only polylines that cannot be selected by the cursor, have a
                        // caption and have at least two points get one.
                        if (!guidToBeChecked.Equals(polyline.Item1) && collection.Polyline.CantBeSelectedByCursor && !string.IsNullOrEmpty(collection.Polyline.Caption) && collection.Count > 1)
                        {
                            guidToBeChecked = polyline.Item1;
                            labels.AddRange(this.PrepareLabel(collection.Select(c => c.Item1.Point).ToList(), collection.Polyline));
                        }
                    }
                }

                // Regions only apply when regions exist and polylines were given, because each
                // region is located through its polyline.
                var regionsApplicable = regions != null && regions.Count != 0 && polylines != null;
                if (regionsApplicable)
                {
                    foreach (DrawingBoardPolylineRegion region in regions)
                    {
                        if (region.IsSelected)
                        {
                            DrawingBoardPolyline selectedLine = polylines.FirstOrDefault(c => c.Id.Equals(region.PolyLineID));
                            if (selectedLine != null)
                            {
                                // Every canvas collection in linePointsInCanvas that belongs to
                                // the selected region's polyline is processed separately.
                                for (int i = 0; i < this.linePointsInCanvas.Count; i++)
                                {
                                    if (this.linePointsInCanvas[i].Polyline?.Id == selectedLine.Id)
                                    {
                                        CanvasPointOfPolyline? lastPoint = null;
                                        CanvasPointOfPolyline? firstPoint = null;
                                        List<Tuple<Point, double>> tempTimesAndPoints = new List<Tuple<Point, double>>();
                                        var pCollection = this.linePointsInCanvas[i];

                                        if (pCollection[0].Item1.Time.Time <= region.EndTime || pCollection[pCollection.Count - 1].Item1.Time.Time >= region.StartTime)
                                        {
                                            // Points whose time lies within the region are
                                            // collected; lastPoint ends as the last point before
                                            // the first in-range point, and firstPoint is the
                                            // first point after the in-range run.
                                            foreach (var (canvasPoint, _) in pCollection)
                                            {
                                                var time = canvasPoint.Time.Time;
                                                if (time >= region.StartTime && time <= region.EndTime)
                                                {
                                                    tempTimesAndPoints.Add(new Tuple<Point, double>(canvasPoint.Point, time));
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (tempTimesAndPoints.Count != 0 && firstPoint == null)
                                                    {
                                                        firstPoint = canvasPoint;
                                                    }
                                                }

                                                if (tempTimesAndPoints.Count == 0)
                                                {
                                                    lastPoint = canvasPoint;
                                                }
                                            }
                                        }

                                        // The clipped run is extended to the exact region
                                        // boundaries by interpolating linearly by time; the time
                                        // test avoids dividing by zero.
                                        if (tempTimesAndPoints.Count != 0)
                                        {
                                            var firstPointInMap = tempTimesAndPoints[0];
                                            if (lastPoint != null)
                                            {
                                                if (lastPoint.Value.Time.Time != firstPointInMap.Item2)
                                                {
                                                    // Example: lastPoint at x 0 and time 10, first
                                                    // in-range point at x 40 and time 14, and StartTime
                                                    // 12 give x = 0 + 40 × (12 − 10)/(14 − 10) = 20.
                                                    var tempPoint1X = lastPoint.Value.Point.X + ((firstPointInMap.Item1.X - lastPoint.Value.Point.X) * (region.StartTime - lastPoint.Value.Time.Time) / (firstPointInMap.Item2 - lastPoint.Value.Time.Time));
                                                    var tempPoint1Y = lastPoint.Value.Point.Y + ((firstPointInMap.Item1.Y - lastPoint.Value.Point.Y) * (region.StartTime - lastPoint.Value.Time.Time) / (firstPointInMap.Item2 - lastPoint.Value.Time.Time));
                                                    Tuple<Point, double> tempPoint1 = new Tuple<Point, double>(new Point(tempPoint1X, tempPoint1Y), 0);
                                                    tempTimesAndPoints.Insert(0, tempPoint1);
                                                }
                                            }

                                            var lastPointInMap = tempTimesAndPoints[tempTimesAndPoints.Count - 1];
                                            if (firstPoint != null)
                                            {
                                                if (firstPoint.Value.Time.Time != lastPointInMap.Item2)
                                                {
                                                    // The end boundary is interpolated the same way,
                                                    // between the last in-range point and the first
                                                    // point after the region, at EndTime.
                                                    var tempPoint2X = lastPointInMap.Item1.X + ((firstPoint.Value.Point.X - lastPointInMap.Item1.X) * (region.EndTime - lastPointInMap.Item2) / (firstPoint.Value.Time.Time - lastPointInMap.Item2));
                                                    var tempPoint2Y = lastPointInMap.Item1.Y + ((firstPoint.Value.Point.Y - lastPointInMap.Item1.Y) * (region.EndTime - lastPointInMap.Item2) / (firstPoint.Value.Time.Time - lastPointInMap.Item2));
                                                    Tuple<Point, double> tempPoint2 = new Tuple<Point, double>(new Point(tempPoint2X, tempPoint2Y), 0);
                                                    tempTimesAndPoints.Add(tempPoint2);
                                                }
                                            }
                                        }

                                        List<Point> limitedRegionPoints = tempTimesAndPoints.Select(c => c.Item1).ToList();
                                        if (limitedRegionPoints.Count != 0)
                                        {
                                            // Unlike polygons, region points are not closed back
                                            // to the first pair, and coordinates are cut to ints.
                                            int[] localPoints = new int[limitedRegionPoints.Count * 2];
                                            for (int i2 = 0; i2 < limitedRegionPoints.Count; i2++)
                                            {
                                                localPoints[i2 * 2] = (int)limitedRegionPoints[i2].X;
                                                localPoints[(i2 * 2) + 1] = (int)limitedRegionPoints[i2].Y;
                                            }

                                            polylineRegionsToDraw.Add((region, localPoints));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Marker lines are prepared with the same rotation and receive
                // shapesOutsideExtent, so skipped marker lines can add to the same message.
                var markerLinesToDraw = this.PrepareMarkerLines(localReference, localReferenceEcef, rotationPrms, shapesOutsideExtent, markerLines);
                // The measurement line's canvas ends are reset on each pass and set again only if
                // that exact line object is among the prepared marker lines.
                this.measurmentLineCanvasPoint = null;
                if (markerLinesToDraw != null)
                {
                    foreach ((DrawingBoardPolyline, Point, Point) markerLine in markerLinesToDraw)
                    {
                        if (markerLine.Item1 == this.measurementLine)
                        {
                            this.measurmentLineCanvasPoint = (markerLine.Item2, markerLine.Item3);
                        }

                        // Only marker lines with a caption get a label, placed from the line's two
                        // canvas ends.
                        if (!string.IsNullOrEmpty(markerLine.Item1.Caption))
                        {
                            labels.AddRange(this.PrepareLabel(new List<Point>() { markerLine.Item2, markerLine.Item3 }, markerLine.Item1));
                        }
                    }
                }

                var pointsToDraw = new List<(DrawingBoardPoint point, Point canvasPoint)>();
                if (points != null)
                {
                    foreach (DrawingBoardPoint point in points)
                    {
                        LocalTangentPlane? pointNed;
                        Geodetic location;
                        // A missing or zero offset places the point at its Reference; otherwise
                        // the offset is converted either on plain WGS84 with no geoid or through
                        // EGM96, depending on IsWGS84Location.
                        if (point.Location == null || (point.Location.Value.East == 0 && point.Location.Value.North == 0))
                        {
                            location = point.Reference;
                        }
                        else if (point.IsWGS84Location)
                        {
                            location = point.Location.Value.ToEcef(point.Reference, Datum.WGS84, (Geoid)null).ToGeodetic(Datum.WGS84, (Geoid)null);
                        }
                        else
                        {
                            location = point.Location.Value.ToEcefEGM96(point.Reference).ToGeodeticEGM96();
                        }

                        pointNed = location.ToEcefEGM96().ToNed(localReference.Value, localReferenceEcef.Value);
                        // A bounds-only point outside the on-screen corners is listed in the
                        // extent message and not drawn.
                        if (point.ShowOnlyWhenWithinTheBoundsOfOtherShapes)
                        {
                            if (pointNed.Value.East > this.mapTopRightCornerOnScreen.Value.East
                                || pointNed.Value.East < this.mapLowerLeftCornerOnScreen.Value.East
                                || pointNed.Value.North > this.mapTopRightCornerOnScreen.Value.North
                                || pointNed.Value.North < this.mapLowerLeftCornerOnScreen.Value.North)
                            {
                                if (shapesOutsideExtent.Length != 0)
                                {
                                    shapesOutsideExtent.Append(", ");
                                }

                                shapesOutsideExtent.Append("'" + point.Description + "'");
                                continue;
                            }
                        }

                        // The result of ConvertMapPointToCanvasPoint is read with Value, so a null
                        // canvas point would throw here.
                        Point? canvasPoint = this.ConvertMapPointToCanvasPoint(localReference, localReferenceEcef, pointNed, showMap, location, false, rotationPrms);
                        pointsToDraw.Add((point, canvasPoint.Value));

                        if (!point.ShowOnlyWhenWithinTheBoundsOfOtherShapes)
                        {
                            minimumEast = Math.Min(minimumEast, pointNed.Value.East);
                            maximumEast = Math.Max(maximumEast, pointNed.Value.East);
                            minimumNorth = Math.Min(minimumNorth, pointNed.Value.North);
                            maximumNorth = Math.Max(maximumNorth, pointNed.Value.North);
                        }

                        if (!string.IsNullOrEmpty(point.Description))
                        {
                            // A label needs a description and a LabelOffset.
                            if (point.LabelOffset != null && canvasPoint != null)
                            {
                                labels.AddRange(this.PrepareLabel(new List<Point>() { canvasPoint.Value }, point));
                            }
                        }
                    }
                }

                // Drawing is queued with BeginInvoke and does not wait, so FinallyDraw may run
                // after this pass has returned and released the lock; it only reads the lists
                // built by this pass.
                Application.Current.Dispatcher.BeginInvoke(new Action(FinallyDraw));

                void FinallyDraw()
                {
                    string errorFrame = shapesOutsideExtent.ToString();
                    // Shapes are drawn as points, then polylines, then selected regions, then
                    // marker lines.
                    foreach (var pointToDraw in pointsToDraw)
                    {
                        this.DrawPoint(pointToDraw.point, pointToDraw.canvasPoint);
                    }

                    foreach (var polylineToDraw in polylinesToDraw)
                    {
                        this.DrawPolyline(polylineToDraw.polyline, polylineToDraw.points);
                    }

                    if (regionsApplicable)
                    {
                        foreach (var (regionToDraw, regionPoints) in polylineRegionsToDraw)
                        {
                            this.DrawPolylineRegion(regionToDraw, regionPoints);
                        }
                    }

                    if (markerLinesToDraw != null)
                    {
                        foreach (var (markerLine, startCanvasPoint, endCanvasPoint) in markerLinesToDraw)
                        {
                            this.DrawLineMarker(markerLine, startCanvasPoint, endCanvasPoint);
                        }
                    }

                    if (errorFrame.Length != 0)
                    {
                        errorFrame = "One or more shapes were not drawn in the correct position because they lie outside of said XML file's 'Location Extents': " + errorFrame;
                    }

                    // ErrorMessage is cleared when no shape was left out, so an earlier message
                    // does not remain once every shape fits.
                    this.ErrorMessage = errorFrame.Length == 0 ? null : errorFrame;
                }
            }
            finally
            {
                // This runs on every exit from the try block, including the early returns for an
                // empty canvas, a missing reference and a map reset.
                LinqExtensions.Raise(this.PropertyChanged, this, "IsMapReady", false);
                drawingInProgress = false;
                Monitor.Exit(drawasyncLocker);
            }
        }
    }
}
