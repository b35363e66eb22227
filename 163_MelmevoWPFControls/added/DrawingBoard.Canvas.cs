using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Melmevo.Geodetics;
using DistanceConstants = Melmevo.DataSource.DistanceConstants;
using UnitsCache = Melmevo.DataSource.UnitsCache;
using Point = System.Windows.Point;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The drawing board's conversions of shapes to canvas pixels, distances on the canvas and on
    /// the map plane, and the scale of the view.
    /// </summary>
    public partial class DrawingBoard
    {
        /// <summary>The points as x, y pairs of whole pixels.</summary>
        private static int[] GetDrawingPoints(PointCollection points)
        {
            var drawingPoints = new int[points.Count * 2];
            for (int i = 0; i < points.Count; i++)
            {
                drawingPoints[i * 2] = (int)points[i].X;
                drawingPoints[(i * 2) + 1] = (int)points[i].Y;
            }
            return drawingPoints;
        }

        private static int[] PreparePredictLine(Polyline predictLine) => GetDrawingPoints(predictLine.Points);

        /// <summary>
        /// The outline of a tracking shape turned by <paramref name="angle"/> degrees about
        /// <paramref name="centre"/>, as x, y pairs (a polygon's ring closed; an ellipse as the two
        /// corners of its box). The shape is read on the thread that made it.
        /// </summary>
        private static int[] PrepareTrackingShape(Shape shape, Point centre, double angle)
        {
            return shape.Dispatcher.Invoke(() =>
            {
                List<Point> outline;
                if (shape is Polygon polygon)
                {
                    outline = polygon.Points.ToList();
                    if (outline.Count != 0)
                    {
                        outline.Add(outline[0]);
                    }
                }
                else if (shape is Polyline polyline)
                {
                    outline = polyline.Points.ToList();
                }
                else
                {
                    double left = Canvas.GetLeft(shape), top = Canvas.GetTop(shape);
                    outline = new List<Point> { new Point(left, top), new Point(left + shape.Width, top + shape.Height) };
                }

                var points = new PointCollection();
                foreach (var point in outline)
                {
                    var turned = point.ToMelmevoPoint();
                    Melmevo.Maths.Geometry.RotatePoint(ref turned, centre.ToMelmevoPoint(), angle);
                    points.Add(turned.ToWindowsPoint());
                }
                return GetDrawingPoints(points);
            });
        }

        /// <summary>
        /// The canvas points of the whole polyline (conversions shared out over threads for long
        /// lines); consecutive points on the same pixel are kept once.
        /// </summary>
        private CanvasPointOfPolylineCollection GetCanvasPointCollectionByUsingMultipleThreads(Geodetic? localReference, Ecef? localReferenceEcef, DrawingBoardPolyline polyline, bool showMap, RotationParams rotationPrms)
        {
            var canvasPoints = ConvertPolylinePoints(localReference, localReferenceEcef, polyline.Points, showMap, rotationPrms);
            var collection = new CanvasPointOfPolylineCollection(polyline);
            for (int i = 0; i < canvasPoints.Length; i++)
            {
                AddCanvasPoint(collection, canvasPoints[i], polyline.Points[i].OccuredAt);
            }
            return collection;
        }

        /// <summary>
        /// The canvas points of the parts of the polyline that lie in the view, one collection per
        /// part; the points just outside are kept so that each part runs to the edge.
        /// </summary>
        private List<CanvasPointOfPolylineCollection> GetCanvasPointCollectionListByUsingMultipleThreads(DrawingBoardPolyline polyline, bool showMap, RotationParams rotationPrms, Geodetic? localReference, Ecef? localReferenceEcef)
        {
            var points = polyline.Points;
            var outside = points.Select(IsOutsideView).ToArray();
            var canvasPoints = ConvertPolylinePoints(localReference, localReferenceEcef, points, showMap, rotationPrms);
            var collections = new List<CanvasPointOfPolylineCollection>();
            CanvasPointOfPolylineCollection current = null;
            for (int i = 0; i < points.Count; i++)
            {
                bool inView = !outside[i] || (i > 0 && !outside[i - 1]) || (i + 1 < points.Count && !outside[i + 1]);
                if (!inView)
                {
                    current = null;
                    continue;
                }
                if (current == null)
                {
                    current = new CanvasPointOfPolylineCollection(polyline);
                    collections.Add(current);
                }
                AddCanvasPoint(current, canvasPoints[i], points[i].OccuredAt);
            }
            collections.RemoveAll(c => c.Count < 2);
            return collections;
        }

        /// <summary>A point with no position counts as outside.</summary>
        private bool IsOutsideView(DrawingBoardPolylinePoint point)
            => (point.Location == null && (point.LatLongLocation == null || !ShowMap)) || IsOutSide(point.Location, point.LatLongLocation, out _, out _, out _, out _);

        private Point?[] ConvertPolylinePoints(Geodetic? localReference, Ecef? localReferenceEcef, List<DrawingBoardPolylinePoint> points, bool showMap, RotationParams rotationPrms)
        {
            var canvasPoints = new Point?[points.Count];
            void Convert(int i) => canvasPoints[i] = points[i].Location == null && points[i].LatLongLocation == null
                ? null
                : ConvertMapPointToCanvasPoint(localReference, localReferenceEcef, points[i].Location, showMap, points[i].LatLongLocation, false, rotationPrms);

            // Over the map the conversion may wait on the UI thread, so it stays on this thread.
            if (showMap || points.Count <= MaxChunkSize)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    Convert(i);
                }
            }
            else
            {
                Parallel.For(0, ((points.Count - 1) / MaxChunkSize) + 1, chunk =>
                {
                    for (int i = chunk * MaxChunkSize; i < Math.Min(points.Count, (chunk + 1) * MaxChunkSize); i++)
                    {
                        Convert(i);
                    }
                });
            }
            return canvasPoints;
        }

        /// <summary>Adds the point with its distance along the line in pixels, unless it repeats the last pixel.</summary>
        private static void AddCanvasPoint(CanvasPointOfPolylineCollection collection, Point? canvasPoint, InterpolatableTime time)
        {
            if (canvasPoint == null || double.IsNaN(canvasPoint.Value.X) || double.IsNaN(canvasPoint.Value.Y))
            {
                return;
            }
            double distance = 0;
            if (collection.Count != 0)
            {
                var (last, lastDistance) = collection[collection.Count - 1];
                if ((int)last.Point.X == (int)canvasPoint.Value.X && (int)last.Point.Y == (int)canvasPoint.Value.Y)
                {
                    return;
                }
                distance = lastDistance + last.Point.DistanceFrom(canvasPoint.Value);
            }
            collection.Add((new CanvasPointOfPolyline(canvasPoint.Value, time), distance));
        }

        /// <summary>Keeps the drawn points of a visible polyline for finding shapes under the mouse and for the heat map.</summary>
        private void RegisterPolyline(DrawingBoardPolyline polyline, CanvasPointOfPolylineCollection collection)
        {
            if (polyline.Hidden)
            {
                return;
            }
            // A new list each time, so that the UI thread can go through the one it holds.
            linePointsInCanvas = new List<CanvasPointOfPolylineCollection>(linePointsInCanvas) { collection };
            if (HeatMapRadiusNonUI > 0)
            {
                reducedCanvasPointsForHeatMap.Add(collection);
            }
        }

        /// <summary>
        /// The marker lines to draw from their first to their last point; lines to be shown only
        /// within the view that leave it are named in <paramref name="shapesOutsideExtent"/>
        /// instead. The canvas points of every line drawn are kept, with its caption, for the
        /// mouse.
        /// </summary>
        private List<(DrawingBoardPolyline, Point, Point)> PrepareMarkerLines(Geodetic? localReference, Ecef? localReferenceEcef, RotationParams rotationPrms, StringBuilder shapesOutsideExtent, List<DrawingBoardPolyline> markerLines)
        {
            if (markerLines == null)
            {
                markerLinesCanvasPoints = null;
                return null;
            }

            var toDraw = new List<(DrawingBoardPolyline, Point, Point)>();
            var canvasPointsOfLines = new List<(Guid, string, List<Point>)>();
            foreach (var markerLine in markerLines.Where(c => c.Points.Count > 1))
            {
                if (markerLine.ShowOnlyWhenWithinTheBoundsOfOtherShapes && markerLine.Points.Any(IsOutsideView))
                {
                    if (shapesOutsideExtent.Length != 0)
                    {
                        shapesOutsideExtent.Append(", ");
                    }
                    shapesOutsideExtent.Append("'" + markerLine.Description + "'");
                    continue;
                }

                var canvasPoints = markerLine.Points
                    .Select(p => ConvertMapPointToCanvasPoint(localReference, localReferenceEcef, p.Location, ShowMap, p.LatLongLocation, false, rotationPrms))
                    .Where(p => p != null).Select(p => p.Value).ToList();
                if (canvasPoints.Count > 1)
                {
                    toDraw.Add((markerLine, canvasPoints[0], canvasPoints[canvasPoints.Count - 1]));
                    canvasPointsOfLines.Add((markerLine.Id, markerLine.Caption, canvasPoints));
                }
            }

            markerLinesCanvasPoints = canvasPointsOfLines;
            return toDraw;
        }

        /// <summary>
        /// The two rulers of the view: each axis (along the bottom and up the left edge) with its
        /// labelled and small tick units in the user's distance unit, which the tick bars are set
        /// to. Gives the view's height and width in metres.
        /// </summary>
        private List<(DrawingBoardPolyline, double, double)> PrepareAxisData(Geodetic? localReference, Ecef? localReferenceEcef, out double tickbarMapHeight, out double tickbarMapWidth)
        {
            var axes = new List<(DrawingBoardPolyline, double, double)>();
            tickbarMapHeight = mapHeight;
            tickbarMapWidth = mapWidth;
            if (mapLowerLeftCornerOnScreen == null || mapTopRightCornerOnScreen == null || localReference == null)
            {
                return axes;
            }

            var lowerLeft = mapLowerLeftCornerOnScreen.Value;
            var topRight = mapTopRightCornerOnScreen.Value;
            viewPortWidthInMetre = tickbarMapWidth = topRight.East - lowerLeft.East;
            viewPortHeightInMetre = tickbarMapHeight = topRight.North - lowerLeft.North;

            var units = UnitsCache.DistanceUnits;
            double left = DistanceConstants.ConvertFromDefaultDistanceUnit(lowerLeft.East, units);
            double right = DistanceConstants.ConvertFromDefaultDistanceUnit(topRight.East, units);
            double bottom = DistanceConstants.ConvertFromDefaultDistanceUnit(lowerLeft.North, units);
            double top = DistanceConstants.ConvertFromDefaultDistanceUnit(topRight.North, units);
            double horizontalUnit = lastHorizontalUnit = ((right - left) / 5).GetNearestGridUnit();
            double verticalUnit = lastVerticalUnit = ((top - bottom) / 5).GetNearestGridUnit();

            DrawingBoardPolyline Axis(string name, LocalTangentPlane end) => new DrawingBoardPolyline(name, Brushes.Gray, 1, false,
                new DrawingBoardPolylinePoint(new LatLongAndXY(ConvertMapPointToLatLong(lowerLeft, localReference), lowerLeft), new InterpolatableTime()),
                new DrawingBoardPolylinePoint(new LatLongAndXY(ConvertMapPointToLatLong(end, localReference), end), new InterpolatableTime()),
                localReference.Value);
            axes.Add((Axis("Horizontal axis", new LocalTangentPlane(lowerLeft.North, topRight.East, 0)), horizontalUnit, horizontalUnit / 5));
            axes.Add((Axis("Vertical axis", new LocalTangentPlane(topRight.North, lowerLeft.East, 0)), verticalUnit, verticalUnit / 5));

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool drawTicks = ShowRuler && ShowScaleNonUI;
                horizontalTickBar.LeftXPositionInMap = left;
                horizontalTickBar.RightXPositionInMap = right;
                horizontalTickBar.UnitWidth = horizontalUnit;
                horizontalTickBar.SmallUnitWidth = horizontalUnit / 5;
                horizontalTickBar.UnitText = UnitsCache.DistanceUnitText;
                horizontalTickBar.DrawTicks = drawTicks;
                verticalTickBar.BottomYPositionInMap = bottom;
                verticalTickBar.TopYPositionInMap = top;
                verticalTickBar.UnitHeight = verticalUnit;
                verticalTickBar.SmallUnitHeight = verticalUnit / 5;
                verticalTickBar.UnitText = UnitsCache.DistanceUnitText;
                verticalTickBar.DrawTicks = drawTicks;
                horizontalTickBar.Refresh();
                verticalTickBar.Refresh();
            }));
            return axes;
        }

        /// <summary>
        /// The square of the pixel distance from <paramref name="point"/> to the segment a-b;
        /// <paramref name="ratio"/> says how far along the segment (0 to 1) the nearest point lies.
        /// </summary>
        private static double GetDistanceSquare(Point a, Point b, Point point, out double ratio)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, lengthSquared = (dx * dx) + (dy * dy);
            ratio = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, (((point.X - a.X) * dx) + ((point.Y - a.Y) * dy)) / lengthSquared));
            double ex = point.X - (a.X + (ratio * dx)), ey = point.Y - (a.Y + (ratio * dy));
            return (ex * ex) + (ey * ey);
        }

        /// <summary>
        /// The same on the map plane (east, north): gives the nearest point of the segment, its
        /// depth taken between the ends; infinite when a point is missing.
        /// </summary>
        private static double GetDistanceSquare(LocalTangentPlane? a, LocalTangentPlane? b, LocalTangentPlane? point, out LocalTangentPlane? interceptPoint, out double ratio)
        {
            interceptPoint = null;
            ratio = 0;
            if (a == null || b == null || point == null)
            {
                return double.PositiveInfinity;
            }
            double distanceSquare = GetDistanceSquare(new Point(a.Value.East, a.Value.North), new Point(b.Value.East, b.Value.North), new Point(point.Value.East, point.Value.North), out ratio);
            interceptPoint = new LocalTangentPlane(a.Value.North + ((b.Value.North - a.Value.North) * ratio), a.Value.East + ((b.Value.East - a.Value.East) * ratio), a.Value.Down + ((b.Value.Down - a.Value.Down) * ratio));
            return distanceSquare;
        }

        /// <summary>Widens the range to take in the value; NaN leaves it unchanged.</summary>
        private void ExpandExtent(ref double minimum, ref double maximum, double value)
        {
            if (double.IsNaN(value))
            {
                return;
            }
            minimum = Math.Min(minimum, value);
            maximum = Math.Max(maximum, value);
        }

        private static bool IsFinitePosition(LocalTangentPlane? position)
            => position != null && !double.IsNaN(position.Value.North) && !double.IsInfinity(position.Value.North)
               && !double.IsNaN(position.Value.East) && !double.IsInfinity(position.Value.East);

        /// <summary>Metres per canvas pixel: the map's ground resolution, or the view's width over the canvas width.</summary>
        internal double GroundResolutionInMetres()
            => currentGroundResolution ??= ShowMap && map != null ? OnMapThread(map.GetGroundResolution) : mapWidth / CanvasWidthNonUI;

        /// <summary>Metres per degree of latitude over the map (on the mean earth sphere without one).</summary>
        private double GroundResolutionInLatDegreePerMetre()
            => currentGroundLatDistancePerDegreeInMetre ??= map != null ? OnMapThread(map.GroundLatResolutionInMetresPerDegree) : Geodetic.MeanEarthRadius * Math.PI / 180;

        /// <summary>Metres per degree of longitude over the map (at the reference's latitude without one).</summary>
        private double GroundResolutionInLongDegreePerMetre()
            => currentGroundLongDistancePerDegreeInMetre ??= map != null ? OnMapThread(map.GroundLngResolutionInMetersPerDegree)
                : Geodetic.MeanEarthRadius * Math.PI / 180 * Math.Cos(reference?.Latitude ?? 0);

        private double OnMapThread(Func<double> measure) => map.Dispatcher.CheckAccess() ? measure() : map.Dispatcher.Invoke(measure);
    }
}
