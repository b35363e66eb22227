/*
 * Draws surveyed local tangent plane points as a connected path into a WriteableBitmap shown by
 * one child Image. Points arrive through Update or as a tuple on the default messenger, which is
 * redrawn on the UI thread at a fixed 300-pixel control size. DrawPoints scales, centres and joins
 * the points and picks the vertex that matches an entry point or index. Update then may cross the
 * last vertex and marks the matched one with a red dot, whose index it sends back on the
 * messenger.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using Melmevo.VBox.Setup;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melmevo.SetupUI.VBOX4
{
    public class LivePreviewCanvas : Canvas, IDisposable
    {
        private WriteableBitmap PositionBmp = null;
        private Image PositionImage = null;
        private bool disposed = false;

        public LivePreviewCanvas() : base()
        {
            PositionImage = new Image();
            Children.Add(PositionImage);
            // Delivery matches on tuple element types and their order, not on element names, so
            // senders must use exactly this shape; the registration lasts until Dispose.
            Messenger.Default.Register<(Geodetic LastPoint, List<(SurveyModeDataEntryType PointType, LocalTangentPlane Point)> Points, bool ShowLastPoint, Point? EntryPoint, int? EntryPointIndex)>(this, OnSurveyedPointsChanged);
        }

        /// <summary>
        /// Falls back to Dispose so the messenger registration is removed even if the owner never
        /// disposed the canvas.
        /// </summary>
        ~LivePreviewCanvas()
        {
            Dispose();
        }

        /// <summary>
        /// Each call redraws from scratch. controlSize, not the actual size, sets the scale, and
        /// the path is laid out around (controlSize/2, controlSize/2) in the bitmap.
        /// </summary>
        public void Update(IList<(SurveyModeDataEntryType PointType, LocalTangentPlane Point)> points, bool showLastPoint, int controlSize, Point? entryPoint = null, int? entryPointIndex = null)
        {
            // Before layout the actual size is zero or NaN, so nothing is drawn and the previous
            // image stays.
            if (double.IsNaN(ActualWidth) || double.IsNaN(ActualHeight) || ActualWidth == 0 || ActualHeight == 0)
            {
                return;
            }

            // Only create a new bitmap if we need to, otherwise reuse the existing one
            if (PositionBmp == null || PositionBmp.Width != ActualWidth || PositionBmp.Height != ActualHeight)
            {
                PositionBmp = BitmapFactory.New((int)ActualWidth, (int)ActualHeight);
            }
            else
            {
                PositionBmp.Clear();
            }

            if (points?.Count > 0)
            {
                Point currentPosition;
                (int? EntryPointIndex, Point? EntryPoint) entryPointInfo;

                // We need at least two points to draw a path, so if we don't have
                // them this is just the first point
                if (points.Count > 1)
                {
                    currentPosition = DrawPoints(points, controlSize, entryPoint, entryPointIndex, out entryPointInfo);
                }
                else
                {
                    // One point gives no path, so the cross goes at the centre of the controlSize
                    // square, e.g. (150, 150) for 300, and no entry point is matched.
                    currentPosition = new Point(controlSize / 2, controlSize / 2);
                    entryPointInfo = (null, null);
                }

                if (showLastPoint)
                {
                    DrawCurrentPosition(currentPosition, controlSize);
                }

                if (entryPointInfo.EntryPointIndex.HasValue && entryPointInfo.EntryPoint.HasValue)
                {
                    ShowEntryPoint(entryPointInfo.EntryPoint.Value, controlSize);
                    // The matched vertex index is sent with the "AdasLines" token, so only
                    // recipients registered with that token and this tuple type receive it.
                    Messenger.Default.Send((Messages.NewSignPostEntryPoint, entryPointInfo.EntryPointIndex.Value), "AdasLines");
                }
            }

            PositionImage.Source = PositionBmp;
        }

        private void DrawCurrentPosition(Point currentPosition, int controllSize)
        {
            PositionBmp.DrawLine(currentPosition.X - 5, currentPosition.Y - 5,
                currentPosition.X + 5, currentPosition.Y + 5, Colors.Gray, LineDrawingMode.BitBlt, 1);
            PositionBmp.DrawLine(currentPosition.X + 5, currentPosition.Y - 5,
                currentPosition.X - 5, currentPosition.Y + 5, Colors.Gray, LineDrawingMode.BitBlt, 1);
        }

        /// <summary>
        /// Messenger callbacks can come from any thread; Dispatcher.Invoke runs the redraw on the
        /// UI thread and blocks the sender until it finishes.
        /// </summary>
        private void OnSurveyedPointsChanged((Geodetic LastPoint, List<(SurveyModeDataEntryType PointType, LocalTangentPlane Point)> Points, bool ShowLastPoint, Point? EntryPoint, int? EntryPointIndex) data)
        {
            Dispatcher.Invoke(() =>
            {
                Update(data.Points, data.ShowLastPoint, 300, data.EntryPoint, data.EntryPointIndex);
            });
        }

        private void ShowEntryPoint(Point entryPoint, int controlSize)
        {
            PositionBmp.FillEllipseCentered((int)entryPoint.X, (int)entryPoint.Y, 5, 5, Colors.Red);
        }

        /// <summary>
        /// Draws a line to join consecutive points and finds which of them in the path is the entry point.
        /// If we've provided an entry point, then we will pick the path point nearest to this, otherwise if we've provided
        /// the index of which point is the entry point, we can confirm which of the points is the entry point without
        /// requiring this information.
        /// </summary>
        private System.Windows.Point DrawPoints(IList<(SurveyModeDataEntryType PointType, LocalTangentPlane Point)> points, int controlSize, Point? entryPoint, int? entryPointIndex,
            out (int? EntryPointIndex, Point? EntryPoint) expectedEntryPoint)
        {
            // Stays (null, null) unless some vertex matches; with fewer than two points the
            // matching loop does not run.
            expectedEntryPoint = (null, null);
            // First pass finds the bounding box in east and negated north, negating north because
            // screen Y grows downward.
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            points.ForEach(p =>
            {
                if (p.Point.East < minX)
                {
                    minX = p.Point.East;
                }

                if (p.Point.East > maxX)
                {
                    maxX = p.Point.East;
                }

                if (-p.Point.North < minY)
                {
                    minY = -p.Point.North;
                }

                if (-p.Point.North > maxY)
                {
                    maxY = -p.Point.North;
                }
            });

            double _minX = minX, _minY = minY, _maxX = maxX, _maxY = maxY;

            // Ensure we have enough buffer space around the points because DrawLine() seems to draw outside of them
            // (handle the case where there is only one point)
            double bufferX = points.Count < 2 || maxX == minX ? 5 : (maxX - minX) / 2;
            // Each axis is padded by half its range on both sides, so the points fill the middle
            // half; a zero range gets a fixed pad of 5 instead, which keeps the scale divisions
            // below from dividing by zero.
            maxX += bufferX;
            minX -= bufferX;

            double bufferY = points.Count < 2 || maxY == minY ? 5 : (maxY - minY) / 2;
            maxY += bufferY;
            minY -= bufferY;

            double scaleX = 1.0;
            double scaleY = 1.0;
            double width = maxX - minX;
            double height = maxY - minY;

            // The longer padded axis keeps scale 1 and the shorter is shrunk by their ratio, so
            // both axes get equal pixels per unit. E.g. ranges of 100 east and 50 north pad to 200
            // by 100, giving scaleY 0.5 and 1.5 pixels per unit on both axes for controlSize 300.
            if (width > height)
            {
                scaleY = height / width;
            }
            else
            {
                scaleX = width / height;
            }

            _minX = double.MaxValue;
            _minY = double.MaxValue;
            _maxX = double.MinValue;
            _maxY = double.MinValue;

            List<Point> pointsToPlot = new List<Point>(points.Count);
            points.ForEach(p =>
            {
                pointsToPlot.Add(ToScreenPoint(p.Point));
                _minX = Math.Min(pointsToPlot[pointsToPlot.Count - 1].X, _minX);
                _maxX = Math.Max(pointsToPlot[pointsToPlot.Count - 1].X, _maxX);
                _minY = Math.Min(pointsToPlot[pointsToPlot.Count - 1].Y, _minY);
                _maxY = Math.Max(pointsToPlot[pointsToPlot.Count - 1].Y, _maxY);
            });

            // These offsets centre the plotted extent on controlSize/2 (integer division). In the
            // example X spans 75 to 225 with offset 0, while Y spans 37.5 to 112.5, extent 75, so
            // yOffset 75 moves it to 112.5 to 187.5.
            double xOffset = controlSize / 2 - (_maxX - _minX);
            double yOffset = controlSize / 2 - (_maxY - _minY);
            double expectedEntryPointDistance = double.MaxValue;
            // Starting from vertex 0 makes the first drawn segment zero-length, at vertex 0.
            Point previousPoint = new Point(pointsToPlot[0].X + xOffset, pointsToPlot[0].Y + yOffset);

            if (pointsToPlot.Count > 1)
            {
                for (int i = 0; i < pointsToPlot.Count; i++)
                {
                    Point point = new Point(pointsToPlot[i].X + xOffset, pointsToPlot[i].Y + yOffset);
                    // A given entry point takes priority over the index: the nearest vertex is
                    // kept, the first one on ties since the test is strict. The index is used only
                    // without an entry point, and one outside the list matches nothing.
                    if (entryPoint.HasValue)
                    {
                        double distanceToEntryPoint = DistanceBetween(entryPoint.Value, point);
                        if (distanceToEntryPoint < expectedEntryPointDistance)
                        {
                            expectedEntryPointDistance = distanceToEntryPoint;
                            expectedEntryPoint = (i, new Point(point.X, point.Y));
                        }
                    }
                    //For entry point value
                    else if (entryPointIndex.HasValue && i == entryPointIndex.Value)
                    {
                        expectedEntryPoint = (i, new Point(point.X, point.Y));
                    }
                    PositionBmp.DrawLine(previousPoint.X, previousPoint.Y, point.X, point.Y, Colors.SteelBlue, LineDrawingMode.BitBlt, 1);
                    previousPoint = point;
                }
            }

            // The last offset vertex, where Update draws the current-position cross.
            return previousPoint;

            Point ToScreenPoint(LocalTangentPlane ltp)
            {
                return new Point((ltp.East - minX) * (controlSize / (maxX - minX) * scaleX),
                    (-ltp.North - minY) * (controlSize / (maxY - minY) * scaleY));
            }
        }

        public void Dispose()
        {
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }
        private void DisposeOfThis()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                Messenger.Default.Unregister<(Geodetic LastPoint, List<(SurveyModeDataEntryType PointType, LocalTangentPlane Point)> Points, bool ShowLastPoint, Point? EntryPoint, int? EntryPointIndex)>(this, OnSurveyedPointsChanged);
            }
        }

        /// <summary>
        /// Returns the distance between two points, p1 and p2
        /// </summary>
        internal static double DistanceBetween(Point p1, Point p2)
        {
            return Math.Sqrt(((p1.X - p2.X) * (p1.X - p2.X)) + ((p1.Y - p2.Y) * (p1.Y - p2.Y)));
        }
    }
}
