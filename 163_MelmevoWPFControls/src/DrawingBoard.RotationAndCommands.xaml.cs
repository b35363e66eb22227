using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Windows.Documents;
using GMap.NET.WindowsPresentation;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.MathsChannel;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls.Properties;
using Melmevo.WPF.Utilities;
using System.Windows.Interactivity;
using System.Windows.Media.Effects;
using BitmapExt = Melmevo.Maths.BitmapExt;
using Point = Melmevo.Maths.Point;
using Size = Melmevo.Maths.Size;
using Melmevo.DataTypes;
using Melmevo.Core.Reactive;
using HorizontalAlignment = Melmevo.WPF.Controls.DrawingBoardInfo.HorizontalAlignment;
using VerticalAlignment = Melmevo.WPF.Controls.DrawingBoardInfo.VerticalAlignment;
using WinPoint = System.Windows.Point;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for DrawingBoard.xaml
    /// </summary>
    public partial class DrawingBoard : INotifyPropertyChanged
    {
        #region Internal Methods

        internal RotationParams GetMapRotation(Geodetic? localreference,
            Melmevo.Geodetics.Ecef? localecef, string? cursor = null)
        {
            // If the user wants to rotate the map manually, we allow this to happen
                // Just make sure the rotation angle is sensible.
            if ((mapCentreLatLongOnScreen != null && mapCentrePointOnScreen != null) && (fixedMapRotationValue != null || manualMapRotationValue != null))
                {
                return  new RotationParams
                        {
                            MapRotationAngle = manualMapRotationValue != null ? manualMapRotationValue.Value : fixedMapRotationValue.Value,
                            RotationCentrePointLatLong = mapCentreLatLongOnScreen.Value,
                            RotationCentrePointXY = new LocalTangentPlane(mapCentrePointOnScreen.Value.North, mapCentrePointOnScreen.Value.East, mapCentrePointOnScreen.Value.Down)
                        };
                }
            // If no cursor is passed, the cursor the board is centred on is used.
            cursor ??= CentreOnCursorNonUI;
            if (OrientNorth
                && !string.IsNullOrEmpty(cursor)
                && TrackingPointsNonUI is { Count: > 0 })
            {
                var orientationRotationParams = new RotationParams();
                RealTimePoint? rotationCentreTrackPoint = null;
                if (!string.IsNullOrEmpty(orientationTrackPointId))
                {
                    var candidate = TrackingPointsNonUI.Find(c => c.Id == orientationTrackPointId);
                    if (candidate != null)
                    {
                        rotationCentreTrackPoint = candidate;
                    }
                }

                // Falls back to the first tracking point and stores its id, so later calls keep
                // rotating around that same vehicle.
                if (rotationCentreTrackPoint == null)
                {
                    // The rotation track has been deleted or we're changing its Track ID to another one.
                    // We have to change the rotation track id to an existing one to avoid a crash.
                     var rotationTrackingPoint = TrackingPointsNonUI[0];
                    rotationCentreTrackPoint = rotationTrackingPoint;
                    orientationTrackPointId = rotationTrackingPoint.Id;
                }

                orientationRotationParams.RotationCentrePointLatLong = rotationCentreTrackPoint.LatLong;
                orientationRotationParams.RotationCentrePointXY = rotationCentreTrackPoint.MapCoordinate;
                // This is a very unlikely scenario but just to cover all bases we will use the GPS Position to compute Map Coordinate if the track point is at the local datum.
                if (orientationRotationParams.RotationCentrePointXY is { East: 0, North: 0 } &&
                    localreference != null && localecef != null)
                {
                    orientationRotationParams.RotationCentrePointXY = rotationCentreTrackPoint.LatLong.ToEcefEGM96().ToNed(localreference.Value, localecef.Value);
                }

                // Starts a smooth turn only when no turn is under way and an earlier tracking
                // angle exists. On the very first call previousRotationAngleWhileTracking is null,
                // so the map snaps straight to the heading further down.
                if (targetHeading == null && previousRotationAngleWhileTracking != null)
                {
                    // Shortest angular gap between the current map angle and the vehicle heading,
                    // folded into 0 to 180. For 350 and 10 the raw difference is 340, which
                    // becomes 20.
                    var currentAngle = Math.Abs(previousRotationAngleWhileTracking.Value - rotationCentreTrackPoint.Heading);
                    if (currentAngle > 180)
                    {
                        currentAngle = 360 - currentAngle;
                    }
                    
                    // If the angle that we're changing to is close to the current bearing, we'll just use that bearing.
                    if (currentAngle < 1)
                    {
                        orientationRotationParams.MapRotationAngle = previousRotationAngleWhileTracking.Value;
                        return orientationRotationParams;
                    }
                    
                    targetHeading = rotationCentreTrackPoint.Heading;
                    // Signed difference wrapped into -180 to 180, so the map turns the short way
                    // round. For target 10 and current 350 the raw value is -340, which wraps to
                    // +20.
                    var angleAbsDiff = targetHeading.Value - previousRotationAngleWhileTracking.Value;
                    if (angleAbsDiff > 180)
                    {
                        angleAbsDiff -= 360;
                    }

                    if (angleAbsDiff < -180)
                    {
                        angleAbsDiff = 360 + angleAbsDiff;
                    }

                    // Each call moves the map by this step. The step is twice the wrapped
                    // difference divided by the first track point's LogRate, so the turn takes
                    // about LogRate / 2 calls. For a 20 degree gap at LogRate 10, each call turns
                    // 4 degrees. A LogRate of zero would make the step infinite.
                    headingShiftStep = 2 * angleAbsDiff / TrackingPointsNonUI[0].LogRate;
                }

                if (targetHeading != null)
                {
                    // During a turn the vehicle may keep turning. When its heading drifts more
                    // than one degree from the target, the target and step are worked out again
                    // from the current map angle.
                    var absDiff = rotationCentreTrackPoint.Heading - targetHeading.Value;
                    if (absDiff > 180)
                    {
                        absDiff -= 360;
                    }

                    if (absDiff < -180)
                    {
                        absDiff = 360 + absDiff;
                    }
                    if (Math.Abs(absDiff) > 1)
                    {
                        targetHeading = rotationCentreTrackPoint.Heading;
                        var angleAbsDiff = targetHeading.Value - previousRotationAngleWhileTracking.Value;
                        if (angleAbsDiff > 180)
                        {
                            angleAbsDiff -= 360;
                        }

                        if (angleAbsDiff < -180)
                        {
                            angleAbsDiff = 360 + angleAbsDiff;
                        }

                        headingShiftStep = 2 * angleAbsDiff / TrackingPointsNonUI[0].LogRate;
                    }
                    var angleDiff = targetHeading.Value - previousRotationAngleWhileTracking.Value;
                    if (angleDiff > 180)
                    {
                        angleDiff -= 360;
                    }

                    if (angleDiff < -180)
                    {
                        angleDiff = 360 + angleDiff;
                    }
                    if (Math.Abs(angleDiff) > 0)
                    {
                        // While the gap left is larger than one step, the map moves by one step.
                        // The result is wrapped back into -180 to 180 so the stored angle stays in
                        // range across the 180 boundary.
                        if (Math.Abs(angleDiff) > Math.Abs(headingShiftStep))
                        {
                            var appliedRotation = previousRotationAngleWhileTracking.Value + headingShiftStep;
                            if (appliedRotation > 180)
                            {
                                appliedRotation -= 360;
                            }

                            if (appliedRotation < -180)
                            {
                                appliedRotation = 360 + appliedRotation;
                            }

                            previousRotationAngleWhileTracking = appliedRotation;
                            orientationRotationParams.MapRotationAngle = previousRotationAngleWhileTracking.Value;
                            return orientationRotationParams;
                        }
                        // We're close enough. Make the new Final heading just the actual heading.
                        previousRotationAngleWhileTracking = targetHeading.Value;
                        targetHeading = null;
                        headingShiftStep = 0;
                        orientationRotationParams.MapRotationAngle = previousRotationAngleWhileTracking.Value;
                        return orientationRotationParams;
                    }
                }

                // Reached when no turn is active and there is no previous angle, or the gap is
                // exactly zero. The map jumps to the heading and it is stored as the new base.
                previousRotationAngleWhileTracking = rotationCentreTrackPoint.Heading;
                orientationRotationParams.MapRotationAngle = rotationCentreTrackPoint.Heading;
                return orientationRotationParams;
            }
            else if (OrientNorth && !string.IsNullOrEmpty(cursor) && cursorPoints != null && cursorPoints.Count != 0)
            {
                var targetPoint = cursorPoints.Find(
                    // ReSharper disable once PossibleUnintendedReferenceComparison
                    c => c.Description == cursor);

                // When another cursor is asked for, that cursor sets the rotation centre. The
                // angle still comes from the centred cursor's heading when that cursor is found
                // and has a heading.
                DrawingBoardPoint? referencePoint = null;
                if (cursor != CentreOnCursorNonUI)
                {
                    referencePoint = cursorPoints.Find(
                        // ReSharper disable once PossibleUnintendedReferenceComparison
                        c => c.Description == CentreOnCursorNonUI);
                }

                if (targetPoint != null && targetPoint.HeadingInDegree != null)
                {
                    var rotationParams = new RotationParams
                    {
                        RotationCentrePointLatLong = targetPoint.LatLongLocation.Value,
                        RotationCentrePointXY = new LocalTangentPlane(targetPoint.Location.Value.North,
                            targetPoint.Location.Value.East, targetPoint.Location.Value.Down),
                        MapRotationAngle = (referencePoint?.HeadingInDegree ?? targetPoint.HeadingInDegree).Value,
                    };
                    // The last offline rotation is remembered.
                    previousOfflineRotationParams = rotationParams;
                    return rotationParams;
                }
            }

            // No rotation applies, so any turn in progress is reset. This keeps a later tracking
            // session from resuming a stale target.
            targetHeading = null;
            headingShiftStep = 0;
            return null;
        }


        internal void DraggingShape(Geodetic? localReference, Melmevo.Geodetics.Ecef? localEcef, IMapObject shape,
            double xCanvasPoint, double yCanvasPoint, double dragStartCanvasPointX, double dragStartCanvasPointY, bool finished)
        {
            // Dragged points are converted with the same map mode the board is drawn in, so their
            // start positions line up with what is on screen.
            var realTimeMode = ShowMap;
            draggingPointAdorner ??= new DraggingPointAdorner(myCanvas);

            // The dragging adorner is added to the rubber-band layer only once, however many drag
            // events arrive.
            if (rubberBandLayer != null && !rubberBandLayer.ContainsAdorner<DraggingPointAdorner>(myCanvas))
            {
                rubberBandLayer.Add(draggingPointAdorner);
            }

            if (shape is IMultiPointShape)
            {
                //we are dragging an polyline or a polygon
                var selectedShape = shape as IMultiPointShape;
                var newpoints = new List<DrawingBoardPolylinePoint>();
                // The shape is drawn again at each move. The offset is always measured from the
                // drag start, so this assumes the shape's points were not already moved by an
                // earlier call in the same drag.
                double deltaX = xCanvasPoint - dragStartCanvasPointX;
                double deltaY = yCanvasPoint - dragStartCanvasPointY;
                foreach (var p in selectedShape.Points)
                {
                    Point? canvasPoint = ConvertMapPointToCanvasPoint(localReference, localEcef, p.Location,
                        realTimeMode, p.LatLongLocation, false);
                    // A point that cannot be placed on the canvas is dropped from the new point
                    // list, so the shape can lose vertices.
                    if (canvasPoint != null)
                    {
                        var newCanvasPoint = new WinPoint(canvasPoint.Value.X + deltaX, canvasPoint.Value.Y + deltaY);
                        var mapPoint = (Melmevo.Geodetics.LocalTangentPlane?)ConvertCanvasPointToMapPoint(newCanvasPoint, localReference, localEcef);
                        var latLongPoint = ConvertCanvasPointToLatLong(newCanvasPoint);
                        // Since we directly modifying the location of the polygon points, no need to handle interpolatable time here.
                        newpoints.Add(new DrawingBoardPolylinePoint(
                                    new LatLongAndXY(
                                        latLongPoint,
                                        mapPoint),
                                    new InterpolatableTime()));
                    }
                }

                selectedShape.Points = newpoints;
                Draw(true);
            }
            else if (shape is DrawingBoardPoint)
            {
                //we are dragging a marker
                var newTopLeft = new WinPoint(
                    xCanvasPoint,
                    yCanvasPoint);
                draggingPointAdorner.Animate(newTopLeft);

                // A marker only shows the adorner while dragging. Its Location is written once,
                // when the drag finishes.
                if (finished)
                {
                    draggingPointAdorner.FinishAnimation();
                    
                    var m = (DrawingBoardPoint)shape;
                    var mapPoint = (Melmevo.Geodetics.LocalTangentPlane?)ConvertCanvasPointToMapPoint(newTopLeft, localReference, localEcef);
                    //Update the position of the shape.
                    m.Location = mapPoint;
                }
            }
        }

        private Melmevo.Geodetics.Geodetic ConvertMapPointToLatLong(LocalTangentPlane? mapPoint,
            Geodetic? localReference)
        {
            return mapPoint.Value.ToEcefEGM96(localReference.Value).ToGeodeticEGM96();
        }

        /// <summary>
        /// Converts a canvas point to a latitude and longitude.
        /// </summary>
        /// <param name="canvasPoint">The map point.</param>
        /// <returns>A Point with longitude as X and latitude as Y.</returns>
        private Geodetic? ConvertCanvasPointToLatLong(WinPoint canvasPoint)
        {
            if (ShowMap && map != null)
            {
                return map.ConvertCanvasPointToLatLong(canvasPoint, myCanvas);
            }

            return null;
        }

        private Melmevo.Geodetics.LocalTangentPlane? ConvertCanvasPointToMapPoint(WinPoint canvasPoint, Geodetic? localReference, Ecef? localEcef)
        {
            // With the map shown, the point goes through the map's latitude and longitude and then
            // into local NED. The result is null if the map cannot place the canvas point.
            if (ShowMap && map != null && localReference.HasValue)
            {
                Geodetic? latLong;
                
                if (!localEcef.HasValue)
                    // this shouldn't happen, since we can't get 'null' with localReference, but just in case
                    localEcef = localReference.Value.ToEcefEGM96();

                latLong = map.ConvertCanvasPointToLatLong(canvasPoint, this.myCanvas);
                if (latLong.HasValue)
                {
                    var ecef = latLong.Value.ToEcefEGM96();
                    return ecef.ToNed(localReference.Value, localEcef.Value);
                }

                return null;
            }

            // Without the map, a rotated view is first turned back so the straight linear scaling
            // below can be used.
            var rotationParams = GetMapRotation(localReference, localEcef);
            if (rotationParams != null)
            {
                // Get the correct canvas point for the unrotated rotation point.
                var newMapRotationCentrePoint = ConvertMapPointToCanvasPoint(localReference, localEcef,
                    rotationParams.RotationCentrePointXY, false, null, true);
                
                if (newMapRotationCentrePoint != null)
                {
                    // We have to Un-rotate the Mouse Position Point to get the actual point it belongs to.
                    var invertedRotationPosPoint = canvasPoint.ToMelmevoPoint();
                    Melmevo.Maths.Geometry.RotatePoint(ref invertedRotationPosPoint, 
                        newMapRotationCentrePoint.Value.ToMelmevoPoint(), 
                        -rotationParams.MapRotationAngle);
                    
                    // Calculate Offsets since we are centering on a point that isn't the center of the canvas.
                    var canvasCentrePoint = new WinPoint(myCanvas.ActualWidth / 2, myCanvas.ActualHeight / 2).ToMelmevoPoint();
                    // The canvas centre is turned back around the same pivot. Its shift from the
                    // true centre is the offset caused by rotating around a point that is not the
                    // canvas centre.
                    Melmevo.Maths.Geometry.RotatePoint(ref canvasCentrePoint, 
                        newMapRotationCentrePoint.Value.ToMelmevoPoint(), 
                        -rotationParams.MapRotationAngle);
                    var newRotationPointOffsetX = myCanvas.ActualWidth / 2 - canvasCentrePoint.X;
                    var newRotationPointOffsetY = myCanvas.ActualHeight / 2 - canvasCentrePoint.Y;
                    
                    // Move the Inverted Rotation Position by the offsets to get the point in terms of the map
                    invertedRotationPosPoint.X += newRotationPointOffsetX;
                    invertedRotationPosPoint.Y += newRotationPointOffsetY;
                    
                    // Update the canvas point to now be the new position on the map.
                    canvasPoint = new WinPoint(invertedRotationPosPoint.X, invertedRotationPosPoint.Y);
                }
            }

            // Linear scaling from the lower-left map corner: a fraction of the canvas width or
            // height times the map's extent in metres. Canvas Y grows downward while North is
            // added, so this depends on the sign used for mapHeight.
            var xOffset = mapLowerLeftCornerOnScreen.Value.East + (mapWidth * (canvasPoint.X / myCanvas.ActualWidth));
            var yOffset = mapLowerLeftCornerOnScreen.Value.North + (mapHeight * (canvasPoint.Y / myCanvas.ActualHeight));

            // LocalTangentPlane takes North, East, Down, so y goes first.
            return new Melmevo.Geodetics.LocalTangentPlane(yOffset, xOffset, 0);
        }
        #endregion Internal Methods

        #region Utility
        private bool IsInOfflineMode => TrackingPointsNonUI == null || TrackingPointsNonUI.Count == 0;

        /// <summary>
        /// Refreshes the cursor.
        /// </summary>
        /// <param name="referenceLocal">The reference for LTP.</param>
        private void RefreshCursor(Geodetic? referenceLocal, Melmevo.Geodetics.Ecef? ecefLocal)
        {
            // CursorPoints is shown in App only when it's offline
            if (cursorCrosses != null && IsInOfflineMode)
            {
                //Cursor re-drawed
                cursorToRefreshForMouseDown = false;
                List<DrawingBoardPoint> linkedPoints = null;

                // re-draw the cursor
                if (referenceLocal != null)
                {
                    // Each cursor is moved only when its matching polyline, found by Description,
                    // exists and is visible. Points linked to it are moved as well.
                    foreach (var cursorPoint in cursorPoints)
                    {
                        var polyLine = PolyLines?.Find(c => c.Description == cursorPoint.Description);
                        if (polyLine is { Hidden: false })
                        {
                            var pointsToMove = GetLinkedPoints(cursorPoint, polyLine);
                            ChangeCursorLocation(cursorPoint);
                            if (pointsToMove != null)
                            {
                                if (linkedPoints == null)
                                {
                                    linkedPoints = new List<DrawingBoardPoint>();
                                }

                                linkedPoints.AddRange(pointsToMove);
                                pointsToMove.ForEach(ChangeCursorLocation);
                            }
                        }
                    }
                }

                // Since we want to make linked shapes track so we need to keep the main point to avoid removal.
                for (var i = cursorCrosses.Count - 1; i >= 0; i--)
                {
                    if (!cursorPoints.Any(cursorPoint => cursorPoint.CheckEquivalentShape(cursorCrosses[i])))
                    {
                        if (linkedPoints == null || !linkedPoints.Any(linkedPoint => linkedPoint.CheckEquivalentShape(cursorCrosses[i])))
                        {
                            foreach (var shapeOfThisCursor in cursorCrosses[i].ShapesOfThisCursor)
                                myCanvas.Children.Remove(shapeOfThisCursor);
                            foreach (var vertice in cursorCrosses[i].VerticesOfPolygon)
                                myCanvas.Children.Remove(vertice);
                            foreach (var label in cursorCrosses[i].LabelsOfVertices)
                                myCanvas.Children.Remove(label);
                            if (cursorCrosses[i].LabelsOfThisCursor != null)
                                foreach (var label in cursorCrosses[i].LabelsOfThisCursor)
                                    myCanvas.Children.Remove(label);
                            cursorCrosses.RemoveAt(i);
                        }
                    }
                }
            }
        }

        private WinPoint CanvasCentrePoint => new(myCanvas.ActualWidth / 2, myCanvas.ActualHeight / 2);

        /// <summary>
        /// Re-initialise the commands when the data context is set.
        /// </summary>
        private void DrawingBoard_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitialiseCommands();
        }

        /// <summary>
        /// Initialises all the commands of DrawingBoard.
        /// </summary>
        public void InitialiseCommands()
        {
            RefreshCommand = new MelmevoCommand(Refresh, CanRefresh);
            ClearTrackingPointsCommand = new MelmevoCommand(ClearTrackingPoints, CanClearTrackingPoints);
            ClearMeasurementCommand = new MelmevoCommand(ClearMeasurement, CanClearMeasurement);
            RefreshHeatMapOnlyCommand = new MelmevoCommand(RefreshHeatMapOnly, CanReRefreshHeatMapOnly);
            ZoomDefaultCommand = new MelmevoCommand(ZoomDefault, CanZoomDefault);
            ZoomInCommand = new MelmevoCommand(ZoomIn, CanZoomIn);
            ZoomOutCommand = new MelmevoCommand(ZoomOut, CanZoomOut);
            RotateSelectedPolygonAntiClockwiseCommand = new MelmevoCommand(RotateSelectedPolygonAntiClockwise, CanRotateSelectedPolygonAntiClockwise);
            RotateSelectedPolygonClockwiseCommand = new MelmevoCommand(RotateSelectedPolygonClockwise, CanRotateSelectedPolygonClockwise);
            ClearMapToolTipCommand = new MelmevoCommand(ClearMapToolTip, CanClearMapToolTip);
        }

        /// <summary>
        /// Clears the tracking points. If the parameter is null, clear all.
        /// Otherwise, only clears the tracking points of the specific vehicle of its id.
        /// </summary>
        /// <param name="parameter">Id for the vehicle to remove tracking points for, or null for all.</param>
        private void ClearTrackingPoints(object parameter)
        {
            // The history is cleared under the tracking lock. The redraw happens after the lock is
            // released.
            using(trackingLocker.Lock())
            {
                // No parameters given, clear all points for all vehciles.
                if (parameter == null)
                {
                    trackingPointsHistory.Clear();
                }
                else
                {
                    // Find the tracking list for the given id, and remove all points, but the last one
                    var trackingId = (string)parameter;
                    // Keeps the newest point of that vehicle so its current position is still
                    // shown. Unknown ids and lists with one point are left alone.
                    if (trackingPointsHistory.ContainsKey(trackingId) && trackingPointsHistory[trackingId].Count > 1)
                    {
                        trackingPointsHistory[trackingId].RemoveRange(0, trackingPointsHistory[trackingId].Count-1);
                    }
                }
            }
            // Refresh the map, ensuring points are removed
            ApplyZoomAndRedraw(false, false);
        }
        /// <summary>
        /// Determines whether [can clear tracking points].
        /// </summary>
        private bool CanClearTrackingPoints(object parameter)
        {
            return true;
        }

        private void ClearMeasurement(object param)
        {
            ClearMeasurement(true);
        }

        private void ClearMeasurement(bool redraw)
        {
            // Remove the old measurement line, if there was one.
            if (measurementLine != null)
            {
                // The line is matched by reference. The measurement line itself is kept, and only
                // its copy in MarkerLines is removed.
                var oldLine = MarkerLines.Find(c => (c == measurementLine));
                if (oldLine != null)
                {
                    MarkerLines.Remove(oldLine);
                }
            }
            // Redraw, removing the old line
            if (redraw)
            {
                Draw(false);
            }

            MeasureResultsCommand?.Execute(null);
        }

        private bool CanClearMeasurement(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Refreshes the heat map only.
        /// </summary>
        /// <param name="parameter"></param>
        private void RefreshHeatMapOnly(object parameter)
        {
            DrawHeatMap();
        }

        /// <summary>
        /// Determines whether this instance [can re refresh heat map only] the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        private bool CanReRefreshHeatMapOnly(object parameter)
        {
            return true;
        }

        private void RemoveTrackingPoint(string trackingId)
        {
            if (trackingPointsHistory.ContainsKey(trackingId))
            {
                trackingPointsHistory.Remove(trackingId);
            }

            if (trackingPointsReference.ContainsKey(trackingId))
            {
                trackingPointsReference.Remove(trackingId);
            }

            // Clears the orientation id when its vehicle is removed. GetMapRotation then falls
            // back to the first remaining track.
            if (orientationTrackPointId == trackingId)
            {
                orientationTrackPointId = null;
            }
        }

        private bool CanRotateSelectedPolygonAntiClockwise(object parameter)
        {
            return SelectedPolygon != null;
        }

        private void RotateSelectedPolygonAntiClockwise(object parameter)
        {
            // The command parameter must be a boxed double in the default angle unit. Any other
            // type throws on the cast. Clockwise rotation passes the negated angle.
            var angleInRadians = AngleConstants.ConvertFromDefaultAngleUnit((double)parameter, AngleUnit.Radian);
            RotateSelectedPolygon(reference, referenceEcef, angleInRadians);
        }

        private bool CanRotateSelectedPolygonClockwise(object parameter)
        {
            return SelectedPolygon != null;
        }

        private void RotateSelectedPolygonClockwise(object parameter)
        {
            var angleInRadians =
                AngleConstants.ConvertFromDefaultAngleUnit(-(double)parameter, AngleUnit.Radian);
            RotateSelectedPolygon(reference, referenceEcef, angleInRadians);
        }

        private void RotateSelectedPolygon(Geodetic? localReference, Melmevo.Geodetics.Ecef? localEcef, double angleInRadians)
        {
            // Rotates around the plain average of the vertices, not the area centroid. Shapes with
            // fewer than two points are left as they are.
            if (SelectedPolygon.Points != null && SelectedPolygon.Points.Count > 1)
            {
                double? cx = null;
                double? cy = null;
                if (SelectedPolygon.Points.Any(c => c.Location != null))
                {
                    cx = SelectedPolygon.Points.Where(c => c.Location != null).Average(c => c.Location.Value.East);
                    cy = SelectedPolygon.Points.Where(c => c.Location != null).Average(c => c.Location.Value.North);
                }

                var newPoints = new List<DrawingBoardPolylinePoint>();

                foreach (var p in SelectedPolygon.Points)
                {
                    Geodetic? newLatlong = null;
                    LocalTangentPlane? tp = null;
                    if (p.Location != null)
                    {
                        // The centre is the average of the points that have a Location, so cx
                        // and cy are set whenever this point has one.
                        var tx = p.Location.Value.East - cx.Value;
                        var ty = p.Location.Value.North - cy.Value;

                        //rotate x and y
                        var ox = tx * Math.Cos(angleInRadians) - ty * Math.Sin(angleInRadians);
                        var oy = ty * Math.Cos(angleInRadians) + tx * Math.Sin(angleInRadians);

                        tp = new LocalTangentPlane(oy + cy.Value, ox + cx.Value, p.Location.Value.Down);

                        newLatlong = ConvertMapPointToLatLong(tp, localReference);
                    }
                    // Since we directly modifying the location of the polygon points, no need to handle interpolatable time here.
                    newPoints.Add(new DrawingBoardPolylinePoint(
                        new LatLongAndXY(
                        newLatlong,
                        tp),
                        new InterpolatableTime()));
                }

                SelectedPolygon.Points = newPoints;

                // Redraws before telling listeners, so the command sees the polygon already moved.
                Refresh(null);

                if (PolygonPointsTransformedCommand != null)
                {
                    PolygonPointsTransformedCommand.Execute(SelectedPolygon);
                }
            }
        }
        /// <summary>
        /// Event when the fixed centre point changes, set the centrepoint that will not change as a result of UI interaction
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void FixedCentrePointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var db = (DrawingBoard)d;
            db.FixedCentrePointNonUI = db.FixedCentrePoint;
        }

        private void RefreshMapAfterDelay(object? state)
        {
            // Each timer is one-shot. It is disposed here, and the work then runs on the UI thread
            // because Timer callbacks run on a pool thread.
            mapRefreshAfterDelay?.Dispose();
            mapRefreshAfterDelay = null;
            Helper.TryInvokeOnOwningDispatcher(this, () =>
            {
                sizeChanged = true;
                SetZoomAndOffset();
                Draw(false);
            });
        }

        /// <summary>
        /// Called when the MapArea resized, call Draw() to make sure the map is in the right size.
        /// </summary>
        private void MapArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Refreshes the map so the canvas is the right size, which will fix some drawings not properly resizing to fit the screen, for example DrawInfoStatic
            // Set width and height here to prevent the app from crashing when loading multiple routes
            if (myCanvas.ActualWidth == 0 || myCanvas.ActualHeight == 0)
            {
                return;
            }
            
            CanvasWidthNonUI = myCanvas.ActualWidth;
            CanvasHeightNonUI = myCanvas.ActualHeight;
            if (CanvasWidthNonUI == 0 || CanvasHeightNonUI == 0)
            {
                return;
            }

            VerticalTickbarHeightNonUI = verticalTickBar.ActualHeight;
            HorizontalTickbarWidthNonUI = horizontalTickBar.ActualWidth;

            // Waits for the tick bars to be measured, unless live tracking data is present.
            if (TrackingPointsNonUI == null && (VerticalTickbarHeightNonUI == 0 || HorizontalTickbarWidthNonUI == 0))
            {
                return;
            }
            // Debounce: each resize restarts a one-second timer, so a burst of resizes causes a
            // single redraw.
            mapRefreshAfterDelay?.Dispose();
            mapRefreshAfterDelay = null;
            mapRefreshAfterDelay = new Timer(RefreshMapAfterDelay, null, 1000, Timeout.Infinite);
        }

        internal void MakeSelection(IMapObject? selectedObj)
        {
            SelectedShape = selectedObj;
            if (selectedObj != null)
            {
                selectedObj.Selected = true;
            }
            // Passes the new selection as the one to keep, so every other shape is deselected and
            // the board is always refreshed.
            ClearSelection(selectedObj, true);
        }

        internal void ClearSelection(IMapObject except = null, bool forceRefresh = false)
        {
            var otherItemSelected = false;
            // SelectedPolygon is replaced only when the kept shape is a polygon, so selecting
            // another kind of shape leaves it unchanged.
            if (except is DrawingBoardPolygon)
            {
                SelectedPolygon = except as DrawingBoardPolygon;
            }
            SelectedShape = except;

            if (Polygons != null)
            {
                foreach (var m in Polygons)
                {
                    if (except == null || m != except)
                    {
                        if (m.Selected)
                        {
                            otherItemSelected = true;
                            m.Selected = false;
                        }
                    }
                }
            }

            if (PolyLines != null)
            {
                foreach (var m in PolyLines)
                {
                    if (except == null || m != except)
                    {
                        if (m.Selected)
                        {
                            otherItemSelected = true;
                            m.Selected = false;
                        }
                    }
                }
            }

            if (Points != null)
            {
                foreach (var m in Points)
                {
                    if (except == null || m != except)
                    {
                        if (m.Selected)
                        {
                            otherItemSelected = true;
                            m.Selected = false;
                        }
                    }
                }
            }

            // Refreshes only when something changed or a refresh was asked for, to avoid redraws
            // on empty clicks.
            if (forceRefresh || otherItemSelected)
            {
                Refresh(null);
            }
        }
        #endregion	



        #region Event Handlers
    
        private void MyCanvas_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Clear the Current Selection if there is any.
                ClearSelection();
            }
            
            // Clicks on toolbar buttons must not pan or zoom. The selection has already been
            // cleared above.
            if (e.OriginalSource is DependencyObject { } source && source.FindVisualParent<Button>() is not null)
            {
                // Users click one of buttons in ZoomToolBar, skip zoom and pan
                return;
            }

            ZoomToolBarVisible = false;
            if (!IsMapReady)
                return;

            // A double click zooms in at the pointer and does not start a pan.
            if (e.ClickCount >= 2)
            {
                ZoomIn(Mouse.GetPosition(myCanvas));
                return;
            }

            // Do not start to pan if the drag mouse is over a label.
            if ((e?.OriginalSource as FrameworkElement)?.FindVisualParent<DrawingBoardLabel>() != null)
            {
                return;
            }

            // Handled here so parent controls do not also act on the press.
            e.Handled = true;
            
            // Endpoint dragging in measure mode needs the left button and a pointer already over
            // that endpoint.
            measureModeDraggingStartPoint = LeftMouseMode == eLeftMouseMode.Measure &&
                                            e.LeftButton == MouseButtonState.Pressed &&
                                            measureModeMouseOverStartPoint;

            measureModeDraggingEndPoint = LeftMouseMode == eLeftMouseMode.Measure &&
                                          e.LeftButton == MouseButtonState.Pressed &&
                                          measureModeMouseOverEndPoint;
            
            if (AllowZoomAndPan)
            {
                dragStartCanvasControlPoint = e.GetPosition(myCanvas);
                dragStartControlPoint = e.GetPosition(this);
                dragStartPoint = ConvertCanvasPointToMapPoint(dragStartCanvasControlPoint.Value, reference, referenceEcef);
                // The mouse is captured so the drag goes on when the pointer leaves the canvas.
                Mouse.Capture(myCanvas);
            }
        }

        #endregion Event Handlers
        
        /// <summary>
        /// Lower-bound search: returns the first index whose time is not less than targetTime, or
        /// points.Count when every point is earlier. Points must be sorted by time. For times 1, 3,
        /// 3, 5 and target 3 it returns 1; for target 6 it returns 4.
        /// </summary>
        private static int BinarySearchTimeIndex(List<DrawingBoardPolylinePoint> points, double targetTime)
        {
            int left = 0, right = points.Count;
            while (left < right)
            {
                // Written as left plus half the gap so the midpoint cannot overflow the way (left
                // + right) / 2 could.
                var mid = left + ((right - left) / 2);
                if (points[mid].OccuredAt.Time < targetTime)
                {
                    left = mid + 1;
                }
                else
                {
                    right = mid;
                }
            }
            return left;
        }
    }
}
