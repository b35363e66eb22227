/*
 * Turns tracked-object histories and shape captions into canvas-ready drawing data for the board.
 * It works either in map mode, where positions go through latitude/longitude and the map layer's
 * projection, or in a plain local east/north frame scaled to the canvas. PrepareTrackingMap walks
 * every tracked history under trackingLocker. It uses IsOutSide to split each trail into visible
 * segments and ConvertMapPointToCanvasPoint to project points. From these it emits trail
 * polylines, heading markers or cursor shapes, labels and curved predicted paths. PrepareLabel and
 * MoveLabel choose caption positions and store them on the underlying shape. WPF elements are
 * mostly created through Application.Current.Dispatcher.Invoke, so that part runs on the UI
 * thread.
 */
using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Trace = System.Diagnostics.Trace;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using GMap.NET;
using GMap.NET.WindowsPresentation;

using Microsoft.Win32;
using Melmevo.WPF.Utilities;
using Size = System.Windows.Size;
using Control = System.Windows.Controls.Control;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Brush = System.Windows.Media.Brush;
using SystemColors = System.Drawing.SystemColors;
using Geometry = Melmevo.Maths.Geometry;
using Melmevo.Maths;
using Melmevo.Geodetics;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A class that represents the Drawing Board control.
    /// </summary>
    public partial class DrawingBoard : UserControl, INotifyPropertyChanged
    {
        #region Drawing Methods

        /// <summary>
        /// Fills four output lists for the caller to draw. Each entry pairs an element with the
        /// int[] returned by GetDrawingPoints, PrepareTrackingShape or PreparePredictLine. All four
        /// outputs stay null, not empty, when there is no history.
        /// </summary>
        private void PrepareTrackingMap(Geodetic? localReference, Ecef? localEcef, RotationParams rotationPrms, out List<(Polyline, int[])> predictLines, out List<(RealTimePoint, int[])> trackingLines, out List<(Shape, int[])> trackingShapes, out List<(Point, string)?> labels)
        {
            predictLines = null;
            trackingLines = null;
            trackingShapes = null;
            labels = null;
            if (this.trackingPointsHistory.Count == 0)
            {
                return;
            }


            predictLines = new List<(Polyline, int[])>();
            trackingLines = new List<(RealTimePoint, int[])>();
            trackingShapes = new List<(Shape, int[])>();
            labels = new List<(Point, string)?>();
            // trackingLocker is held for the whole walk, so every history and its points are read
            // under one lock.
            using (this.trackingLocker.Lock())
            {
                foreach (var trackingPointsHistoryPair in this.trackingPointsHistory)
                {
                    var trackingPoints = trackingPointsHistoryPair.Value;
                    if (trackingPoints.Count == 0)
                    {
                        continue;
                    }

                    Point? npointOnCanvas;
                    // The newest point is the object's current state. Its heading, caption,
                    // colours and prediction settings are applied to every segment of the trail,
                    // including older ones.
                    var trackingPoint = trackingPoints[trackingPoints.Count - 1];


                    // With no rotation parameters the heading correction is zero.
                    var delta = rotationPrms?.GetDelta((double)trackingPoint.Heading) ?? 0;
                    var pointCollection = new PointCollection();

                    npointOnCanvas = null;
                    foreach (var point in trackingPoints)
                    {
                        // Reset on every point, so after the loop this holds a canvas position
                        // only if the final point was inside the view and converted successfully.
                        npointOnCanvas = null;
                        // A point outside the view ends the current segment, and the next visible
                        // point starts a new one. For example, inside, inside, outside, inside
                        // gives one segment of two points and one of a single point. The side
                        // flags are not used here.
                        if (!IsOutSide(point.MapCoordinate, point.LatLong, out var onLeft, out var onRight, out var onTop, out var onBottom))
                        {
                            npointOnCanvas = ConvertMapPointToCanvasPoint(localReference, localEcef, point.MapCoordinate, ShowMap, point.LatLong, false, rotationPrms);
                            if (npointOnCanvas != null)
                            {
                                pointCollection.Add(npointOnCanvas.Value);
                            }
                        }
                        else if (pointCollection.Count != 0)
                        {
                            // Segments are paired with the newest point, not with the point where
                            // the segment ended.
                            trackingLines.Add((trackingPoint, GetDrawingPoints(pointCollection)));
                            pointCollection = new PointCollection();
                        }
                    }

                    // Label rule: a visible current point with a LabelOffset gets a caption at
                    // point plus offset. A visible point without an offset adds nothing. An
                    // invisible one adds a null entry, so callers must accept null labels.
                    if (npointOnCanvas != null)
                    {
                        if (trackingPoint.LabelOffset != null)
                        {
                            labels.Add((new Point(npointOnCanvas.Value.X + trackingPoint.LabelOffset.Value.X, npointOnCanvas.Value.Y + trackingPoint.LabelOffset.Value.Y), trackingPoint.Caption));
                        }
                    }
                    else
                    {
                        labels.Add(null);
                    }

                    // Flushes the segment still open when the trail ends inside the view.
                    if (pointCollection.Count != 0)
                    {
                        trackingLines.Add((trackingPoint, GetDrawingPoints(pointCollection)));
                    }

                    // A heading marker is drawn only when the current point is visible and an
                    // entry with the same Id exists in TrackingPointsNonUI.
                    if (npointOnCanvas != null && TrackingPointsNonUI != null && TrackingPointsNonUI.Any(c => c.Id == trackingPoint.Id))
                    {
                        if (trackingPoint.Dimesion != null)
                        {
                            List<CursorDimension> cursors = new List<CursorDimension>() { trackingPoint .Dimesion};
                            var someCursor = new CursorShape(null, cursors, this, true);
                            // In north-up map mode the cursor is turned by the negated rotation
                            // delta; otherwise it is turned by the raw heading.
                            var head = (OrientNorth && ShowMap) ? -delta : (double)trackingPoint.Heading;
                            someCursor.SetCentrePoint(localReference, localEcef, trackingPoint.MapCoordinate, npointOnCanvas, head);
                            foreach (var cursor in someCursor.ShapesOfThisCursor)
                            {
                                // The cast requires every cursor shape to carry a RotateTransform.
                                // Its angle is passed on so the prepared drawing points follow the
                                // cursor's rotation.
                                trackingShapes.Add((cursor, PrepareTrackingShape(cursor, npointOnCanvas.Value, ((RotateTransform)cursor.RenderTransform).Angle)));
                            }

                            if (ShowCursorDimensionPoints)
                            {
                                // Vertex markers are added with angle 0, and each marker's caption
                                // is found by matching the string Tag of marker and label.
                                foreach (var el in someCursor.VerticesOfPolygon)
                                {
                                    trackingShapes.Add((el, PrepareTrackingShape(el, npointOnCanvas.Value, 0)));
                                    var labelOfVertex = someCursor.LabelsOfVertices.FirstOrDefault(c => (string)c.Tag == (string)el.Tag);
                                    if (labelOfVertex != null)
                                    {
                                        // Marker centre is taken from its canvas Left/Top plus
                                        // half its size, and the label offset is measured from
                                        // there.
                                        var centrePoint = new Melmevo.Maths.Point(Canvas.GetLeft(el) + el.Width / 2, Canvas.GetTop(el) + el.Height / 2);
                                        var labelOffset = someCursor.GetLabelOffsetForVertices(centrePoint.ToWindowsPoint(), npointOnCanvas.Value, true);
                                        labels.Add((new Point(centrePoint.X + labelOffset.Item1, centrePoint.Y + labelOffset.Item2), labelOfVertex.Text));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Relative corners of a 10-pixel-wide, 10-pixel-tall triangle: base
                            // from x = -5 to 5 at y = 0, apex at y = 10. They are shifted onto the
                            // canvas point below.
                            var fp = new Point(-5, 0);
                            var sp = new Point(0, 10);
                            var tp = new Point(5, 0);

                            Shape shape = null;
                            // Invoke is synchronous, so the polygon exists before it is passed to
                            // PrepareTrackingShape.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                shape = new Polygon() { Points = new PointCollection() { Melmevo.WPF.Utilities.Extensions.Add(fp, npointOnCanvas.Value), Melmevo.WPF.Utilities.Extensions.Add(sp, npointOnCanvas.Value), Melmevo.WPF.Utilities.Extensions.Add(tp, npointOnCanvas.Value) } };
                                shape.Fill = new SolidColorBrush(trackingPoint.Color);
                                shape.ToolTip = trackingPoint.Caption;
                                shape.Tag = trackingPoint.Id;
                            });

                            // North-up display turns the arrow by the negated heading; otherwise
                            // it uses the rotation delta.
                            var angle = OrientNorth ? -(double)(trackingPoint.Heading) : delta;
                            trackingShapes.Add((shape, PrepareTrackingShape(shape, npointOnCanvas.Value, angle)));
                        }
                    }

                    if (trackingPoint.PredictForSeconds != null)
                    {
                        // LogRate is used as points per second: the count is seconds times rate,
                        // and each step advances time by 1 / rate.
                        var approxSeconds = trackingPoint.LogRate;
                        // For example, PredictForSeconds 5 and LogRate 2 give 10 curve points at
                        // times 0.5, 1.0 … 5.0 s. The cast truncates, so 2.5 × 1.5 = 3.75 gives 3.
                        var numCurvePoints = (int)(trackingPoint.PredictForSeconds.Value * approxSeconds);

                        // At least two curve points are needed before a path is drawn.
                        if (numCurvePoints > 1)
                        {
                            var speed = trackingPoint.Speed;
                            var angle = trackingPoint.Heading;
                            // The stored position is in radians; dividing gives degrees, so metre
                            // offsets can be added via ground resolution.
                            var longitude = trackingPoint.LatLong.Longitude / AngleConstants.DegreeToRadians;
                            var latitude = trackingPoint.LatLong.Latitude / AngleConstants.DegreeToRadians;
                            var canvasPoints = new PointCollection();

                            var yawRate = trackingPoint.YawRateInDegreePerSec.Value;
                            // Heading change per step. With a yaw rate of 2 °/s and LogRate 2,
                            // each step turns 1°.
                            var additionalAngle = yawRate / approxSeconds;
                            var point1 = new Melmevo.Maths.Point(trackingPoint.MapCoordinate.East, trackingPoint.MapCoordinate.North);
                            // The centre of the turning circle is computed once from the current
                            // position, speed, yaw rate and heading. Every predicted point is then
                            // taken along that one arc.
                            var centrePoint = Geometry.GetCentrePointOfCurve(point1, speed, yawRate, angle, out var _);

                            var nextPoint = point1;
                            const double approxNumberOfSeconds = 1;
                            // The first predicted point lies one step (1 / LogRate seconds) ahead
                            // of the current position.
                            var index = approxNumberOfSeconds / approxSeconds;

                            // The current position starts the path so the predicted line joins the
                            // trail.
                            var tempPoint = ConvertMapPointToCanvasPoint(localReference, localEcef, trackingPoint.MapCoordinate, ShowMap, trackingPoint.LatLong, false, rotationPrms);
                            if (tempPoint != null)
                            {
                                canvasPoints.Add(tempPoint.Value);
                            }
                            if (ShowMap)
                            {
                                var groundResolutionInLatDegreePerMetre = this.GroundResolutionInLatDegreePerMetre();
                                var groundResolutionInLongDegreePerMetre = this.GroundResolutionInLongDegreePerMetre();
                                // nextPoint is never reassigned, so each curve point's east/north
                                // offset is measured from the starting position and added to the
                                // starting latitude and longitude.
                                for (int i = 0; i < numCurvePoints; i++)
                                {
                                    var point = Geometry.GetNextPointInCurve(nextPoint, centrePoint, null, speed, yawRate, angle, index);
                                    var lg = point.X - nextPoint.X;
                                    var lt = point.Y - nextPoint.Y;
                                    // Metre offsets are turned into degrees by dividing by the
                                    // board's ground resolution values, then converted back to
                                    // radians for Geodetic.
                                    var newLongitude = longitude + (lg / groundResolutionInLongDegreePerMetre);
                                    var newLatitude = latitude + (lt / groundResolutionInLatDegreePerMetre);
                                    // mapPoint is passed as null, so projection uses only the
                                    // computed latitude/longitude.
                                    tempPoint = ConvertMapPointToCanvasPoint(localReference, localEcef, null, ShowMap, new Geodetic(newLatitude * AngleConstants.DegreeToRadians, newLongitude * AngleConstants.DegreeToRadians), false, rotationPrms);
                                    if (tempPoint != null)
                                    {
                                        canvasPoints.Add(tempPoint.Value);
                                    }

                                    // Moves to the next time sample, one step later.
                                    index += 1 / approxSeconds;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < numCurvePoints; i++)
                                {
                                    var point = Geometry.GetNextPointInCurve(nextPoint, centrePoint, null, speed, yawRate, angle, index);
                                    // point1 was built with X = East and Y = North, so Y then X is
                                    // passed to rebuild the tangent-plane point.
                                    var mapPoint = new LocalTangentPlane(point.Y, point.X, 0);
                                    tempPoint = ConvertMapPointToCanvasPoint(localReference, localEcef, mapPoint, ShowMap, null, false, rotationPrms);
                                    if (tempPoint != null)
                                    {
                                        canvasPoints.Add(tempPoint.Value);
                                    }

                                    index += 1 / approxSeconds;
                                }
                            }

                            var predictLine = new Polyline { Points = canvasPoints, Stroke = new SolidColorBrush(trackingPoint.PredictColour), StrokeThickness = trackingPoint.PredictLineThickness, Tag = trackingPoint.Id };

                            // The polyline's points are handed to PreparePredictLine, and the
                            // result is stored beside the line.
                            var drawingPoints = PreparePredictLine(predictLine);
                            predictLines.Add((predictLine, drawingPoints));

                            if (trackingPoint.ShowPredictiveArrow)
                            {
                                // The arrow sits on the last projected point of the predicted
                                // path.
                                var lastPoint = canvasPoints[canvasPoints.Count - 1];
                                // Heading at the end of the path: with heading 30°, 1° per step
                                // and 10 steps, the arrow points at 40°.
                                var angleOfPredictArrow = angle + additionalAngle * numCurvePoints;
                                var fp = new Point(-5, 0);
                                var sp = new Point(0, 10);
                                var tp = new Point(5, 0);
                                var predictArrow = new Polygon() { Points = new PointCollection() { Melmevo.WPF.Utilities.Extensions.Add(fp, lastPoint), Melmevo.WPF.Utilities.Extensions.Add(sp, lastPoint), Melmevo.WPF.Utilities.Extensions.Add(tp, lastPoint) } };
                                predictArrow.Fill = new SolidColorBrush(trackingPoint.PredictColour);
                                predictArrow.ToolTip = trackingPoint.Caption;
                                predictArrow.Tag = trackingPoint.Id;

                                // Without north-up, the arrow angle is built from the final
                                // heading, the rotation delta and the current heading, matching
                                // the rotation used for the live marker.
                                var trueAngle = OrientNorth ? -angleOfPredictArrow : (-angleOfPredictArrow + delta + (double)trackingPoint.Heading);
                                trackingShapes.Add((predictArrow, PrepareTrackingShape(predictArrow, lastPoint, trueAngle)));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Label Drawing

        /// <summary>
        /// Chooses a caption position for one shape and writes it to the shape's label point
        /// properties. It then yields either an interactive label element or a plain (position,
        /// caption, isPolygon) entry. Being an iterator, it does nothing, not even setting the
        /// label points, until it is enumerated.
        /// </summary>
        private IEnumerable<(FrameworkElement, (Point, string, bool)?)> PrepareLabel(List<Point> canvasPoints, IMapObject underlyingShape)
        {
            double? numLabelOnCanvasX;
            double? numLabelOnCanvasY;
            if (underlyingShape is DrawingBoardPolyline)
            {
                // Each pair of canvas points produced by SelectPair gives a segment direction in
                // degrees, from Atan2, in the range -180 to 180.
                var tangents = canvasPoints.SelectPair((c, d) => Math.Atan2(d.Y - c.Y, d.X - c.X) / AngleConstants.DegreeToRadians).ToList();

                // If segment directions spread by 90° or more, the line bends sharply and its
                // centroid may fall far from the line. The label is then placed beside the
                // bounding box edge instead.
                if (tangents.Max() - tangents.Min() >= 90)
                {
                    double xmin = canvasPoints.Min(c => c.X);
                    double ymin = canvasPoints.Min(c => c.Y);
                    double xmax = canvasPoints.Max(c => c.X);
                    double ymax = canvasPoints.Max(c => c.Y);

                    // Average distance of the points to each edge of their bounding box; the
                    // smallest marks the edge the line hugs most.
                    double averageToLeft = canvasPoints.Average(c => Math.Abs(c.X - xmin));
                    double averageToRight = canvasPoints.Average(c => Math.Abs(c.X - xmax));
                    double averageToTop = canvasPoints.Average(c => Math.Abs(c.Y - ymin));
                    double averageToBottom = canvasPoints.Average(c => Math.Abs(c.Y - ymax));

                    // Ties are settled in the order left, right, top, bottom, because of the
                    // if-chain below.
                    var minimum = Math.Min(averageToLeft, Math.Min(averageToRight, Math.Min(averageToTop, averageToBottom)));
                    if (averageToLeft == minimum)
                    {
                        // Left and right placements sit 5 pixels right of their edge, vertically
                        // centred.
                        numLabelOnCanvasX = xmin + 5;
                        numLabelOnCanvasY = (ymin + ymax) / 2;
                    }
                    else if (averageToRight == minimum)
                    {
                        numLabelOnCanvasX = xmax + 5;
                        numLabelOnCanvasY = (ymin + ymax) / 2;
                    }
                    else if (averageToTop == minimum)
                    {
                        numLabelOnCanvasX = (xmin + xmax) / 2;
                        // Top placement sits 5 pixels above the box; bottom placement sits 5
                        // pixels above the bottom edge.
                        numLabelOnCanvasY = ymin - 5;
                    }
                    else
                    {
                        numLabelOnCanvasX = (xmin + xmax) / 2;
                        numLabelOnCanvasY = ymax - 5;
                    }
                }
                else
                {
                    // A gently curving polyline uses the plain average of its points.
                    numLabelOnCanvasX = canvasPoints.Average(c => c.X);
                    numLabelOnCanvasY = canvasPoints.Average(c => c.Y);
                }
            }
            else
            {
                // Shapes other than polylines use the average of their canvas points.
                numLabelOnCanvasX = canvasPoints.Average(c => c.X);
                numLabelOnCanvasY = canvasPoints.Average(c => c.Y);
            }

            double offsetOnCanvasX = 0;
            double offsetOnCanvasY = 0;
            if (underlyingShape is DrawingBoardPoint point)
            {
                // Points require a LabelOffset value. The stored label point includes it, while
                // the unoffset point keeps the raw centre.
                offsetOnCanvasX = point.LabelOffset.Value.X;
                offsetOnCanvasY = point.LabelOffset.Value.Y;
                underlyingShape.LabelPointOnCanvasWithoutOffset = new Point(numLabelOnCanvasX.Value, numLabelOnCanvasY.Value);
                underlyingShape.LabelPointOnCanvas = new Point(numLabelOnCanvasX.Value + offsetOnCanvasX, numLabelOnCanvasY.Value + offsetOnCanvasY);
            }
            else
            {
                underlyingShape.LabelPointOnCanvasWithoutOffset = new Point(numLabelOnCanvasX.Value, numLabelOnCanvasY.Value);
                underlyingShape.LabelPointOnCanvas = new Point(numLabelOnCanvasX.Value, numLabelOnCanvasY.Value);
            }

            // Movable shapes get a DrawingBoardLabel element that reads its position from the
            // shape. Fixed shapes yield only drawing data.
            if (underlyingShape.Movable)
            {
                FrameworkElement textBlock = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    textBlock = new DrawingBoardLabel(this, underlyingShape);
                    textBlock.Tag = "label";
                    textBlock.Focusable = false;
                });
                yield return (textBlock, null);
                // Directly movable points get a second label element, built with the extra true
                // flag.
                if (underlyingShape is DrawingBoardPoint point1 && point1.DirectlyMovable)
                {
                    FrameworkElement label1 = null;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        label1 = new DrawingBoardLabel(this, underlyingShape, true);
                        label1.Tag = "label";
                        label1.Focusable = false;
                    });
                    yield return (label1, null);
                }
            }
            else
            {
                // The bool tells the drawer whether the shape is a polygon.
                yield return (null, (new Point(numLabelOnCanvasX.Value + offsetOnCanvasX, numLabelOnCanvasY.Value + offsetOnCanvasY), underlyingShape.Caption, underlyingShape is DrawingBoardPolygon));
            }
        }

        /// <summary>
        /// Recentres a label on the plain average of the given points, dropping any offset, and
        /// reassigns the shape to the label so it picks up the new position.
        /// </summary>
        private void MoveLabel(List<Point> polygonCanvasPoints, IMapObject underlyingShape, DrawingBoardLabel label)
        {
            var numLabelOnCanvasX = polygonCanvasPoints.Average(c => c.X);
            var numLabelOnCanvasY = polygonCanvasPoints.Average(c => c.Y);
            underlyingShape.LabelPointOnCanvas = new Point(numLabelOnCanvasX, numLabelOnCanvasY);
            underlyingShape.LabelPointOnCanvasWithoutOffset = underlyingShape.LabelPointOnCanvas;
            label.UnderlyingShape = underlyingShape;
        }
        #endregion

        /// <summary>
        /// Reports whether a point lies beyond the visible area and on which sides. Map mode
        /// compares latitude/longitude against the map's corners; otherwise east/north is compared
        /// against the on-screen corner coordinates. Missing view information counts as inside.
        /// </summary>
        private bool IsOutSide(LocalTangentPlane? pointXY, Geodetic? pointLatLong, out bool onleft, out bool onright, out bool ontop, out bool onbottom)
        {
            if (this.ShowMap)
            {
                // Without a position, visible map or reference, every flag is false and the point
                // counts as inside.
                if (pointLatLong == null || map == null || map.IsVisible == false || reference == null)
                {
                    onleft = false;
                    onright = false;
                    ontop = false;
                    onbottom = false;
                }
                else
                {
                    // When the map is rotated, the corners need not be the extremes, so the min
                    // and max of both corners give the bounds.
                    var rightLongitude = map.AngleRotated == 0 ? map.TopRightLatLong(reference.Value).Longitude : Math.Max(map.TopRightLatLong(reference.Value).Longitude, map.BottomLeftLatLong(reference.Value).Longitude);
                    var leftLongitude = map.AngleRotated == 0 ? map.BottomLeftLatLong(reference.Value).Longitude : Math.Min(map.TopRightLatLong(reference.Value).Longitude, map.BottomLeftLatLong(reference.Value).Longitude);
                    var bottomLatitude = map.AngleRotated == 0 ? map.BottomLeftLatLong(reference.Value).Latitude : Math.Min(map.TopRightLatLong(reference.Value).Latitude, map.BottomLeftLatLong(reference.Value).Latitude);
                    var topLatitude = map.AngleRotated == 0 ? map.TopRightLatLong(reference.Value).Latitude : Math.Max(map.TopRightLatLong(reference.Value).Latitude, map.BottomLeftLatLong(reference.Value).Latitude);

                    // While any rotation is active, each side grows by half the larger of width
                    // and height. For example, 0.02° × 0.01° grows by 0.01° per side to 0.04° ×
                    // 0.03°, so points rotated into view are not clipped.
                    if (OrientNorth || fixedMapRotationValue != null || this.manualMapRotationValue != null)
                    {
                        var longWidth = rightLongitude - leftLongitude;
                        var latHeight = topLatitude - bottomLatitude;
                        var val = Math.Max(longWidth, latHeight) / 2;
                        leftLongitude -= val;
                        rightLongitude += val;
                        bottomLatitude -= val;
                        topLatitude += val;
                    }

                    onleft = pointLatLong.Value.Longitude < leftLongitude;
                    onright = pointLatLong.Value.Longitude > rightLongitude;
                    onbottom = pointLatLong.Value.Latitude < bottomLatitude;
                    ontop = pointLatLong.Value.Latitude > topLatitude;
                }
            }
            else
            {
                if (mapLowerLeftCornerOnScreen == null || mapTopRightCornerOnScreen == null)
                {
                    onleft = false;
                    onright = false;
                    ontop = false;
                    onbottom = false;
                }
                else
                {
                    // rightEast holds the lower-left east value and leftEast the top-right one.
                    // The comparisons below use them as the lower and upper east limits.
                    var rightEast = mapLowerLeftCornerOnScreen.Value.East;
                    var leftEast = mapTopRightCornerOnScreen.Value.East;
                    var bottomNorth = mapLowerLeftCornerOnScreen.Value.North;
                    var topNorth = mapTopRightCornerOnScreen.Value.North;

                    // Same rotation margin as in map mode, applied in the local metre frame.
                    if (OrientNorth || fixedMapRotationValue != null || this.manualMapRotationValue != null)
                    {
                        var longWidth = leftEast - rightEast;
                        var latHeight = topNorth - bottomNorth;
                        var val = Math.Max(longWidth, latHeight) / 2;
                        rightEast -= val;
                        leftEast += val;
                        bottomNorth -= val;
                        topNorth += val;
                    }

                    // pointXY must have a value in this mode; only pointLatLong is checked in map
                    // mode.
                    onleft = pointXY.Value.East < rightEast;
                    onright = pointXY.Value.East > leftEast;
                    onbottom = pointXY.Value.North < bottomNorth;
                    ontop = pointXY.Value.North > topNorth;
                }
            }

            return onleft || onright || ontop || onbottom;
        }

        /// <summary>
        /// Projects a position onto myCanvas. Map mode uses the map layer's latitude/longitude
        /// projection. The local frame scales east/north linearly between the on-screen corners and
        /// then applies map rotation. It returns null when neither mode has what it needs.
        /// </summary>
        internal Point? ConvertMapPointToCanvasPoint(Geodetic? localReference, Ecef? localEcef, LocalTangentPlane? mapPoint, bool useArielPhoto, Geodetic? latlong = null, bool dontRotate = false, RotationParams mapRotationPrms = null)
        {
            if (useArielPhoto && map != null)
            {
                // A supplied latlong takes precedence; the tangent-plane point is converted only
                // when latlong is missing.
                if (latlong == null && mapPoint != null)
                {
                    latlong = this.ConvertMapPointToLatLong(mapPoint, localReference);
                }

                return map.ConvertLatLongToCanvasPoint(latlong.Value, myCanvas);
            }
            else if (mapLowerLeftCornerOnScreen != null && mapTopRightCornerOnScreen != null)
            {
                // Linear scaling: on an 800-pixel-wide canvas showing 400 m, a point 100 m east of
                // the lower-left corner lands at x = 200. Y grows with North, with no flip here.
                var numX = myCanvas.ActualWidth * ((mapPoint.Value.East - mapLowerLeftCornerOnScreen.Value.East) / mapWidth);
                var numY = myCanvas.ActualHeight * ((mapPoint.Value.North - mapLowerLeftCornerOnScreen.Value.North) / mapHeight);
                var centrePoint = new Point(numX, numY);

                if (dontRotate == false)
                {
                    if (mapRotationPrms == null)
                    {
                        // Rotation parameters are computed only when the caller did not pass them.
                        mapRotationPrms = this.GetMapRotation(localReference, localEcef);
                    }
                    if (mapRotationPrms != null && localEcef != null)
                    {
                        // The rotation centre is projected with dontRotate set, which stops the
                        // recursion after one level.
                        var rotatePoint = ConvertMapPointToCanvasPoint(localReference, localEcef, mapRotationPrms.RotationCentrePointXY, false, null, true);
                        if (rotatePoint != null)
                        {
                            var point = centrePoint.ToMelmevoPoint();
                            Geometry.RotatePoint(ref point, rotatePoint.Value.ToMelmevoPoint(), mapRotationPrms.MapRotationAngle);

                            // The canvas middle is rotated about the same centre, and the point is
                            // then shifted by the middle's displacement. This keeps the canvas
                            // middle fixed after rotation.
                            var origin = new Point(myCanvas.ActualWidth / 2, myCanvas.ActualHeight / 2).ToMelmevoPoint();
                            Geometry.RotatePoint(ref origin, rotatePoint.Value.ToMelmevoPoint(), mapRotationPrms.MapRotationAngle);

                            var x = myCanvas.ActualWidth / 2 - origin.X;
                            var y = myCanvas.ActualHeight / 2 - origin.Y;
                            point.X += x;
                            point.Y += y;

                            centrePoint = point.ToWindowsPoint();
                        }
                    }
                }

                return centrePoint;
            }
            else
            {
                // Neither map mode nor corner coordinates are available, so no canvas position
                // exists.
                return null;
            }
        }
    }
}
