using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Melmevo.Geodetics;
using Point = System.Windows.Point;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The drawing board's drawing passes: the shapes are worked out off the UI thread
    /// (DrawAsynch) and painted into bitmap layers over the canvas, then the tracking points,
    /// heat map and cursors are added on the UI thread.
    /// </summary>
    public partial class DrawingBoard
    {
        /// <summary>The elements (image points, tracking captions) placed on the canvas for the picture shown.</summary>
        private readonly List<UIElement> frameElements = new List<UIElement>();

        /// <summary>Set once a picture is complete: the next shape drawn starts a new picture.</summary>
        private bool clearOnNextShape = true;

        /// <summary>The bitmap layers at the bottom of the canvas.</summary>
        private int layerCount;

        /// <summary>A draw was asked for while another was under way.</summary>
        private volatile bool redrawWhenFree;

        /// <summary>
        /// Draws the board again, the shapes worked out on a worker thread unless
        /// <paramref name="drawSynchronously"/>. Requests made while a draw is under way collapse
        /// into one more draw after it (none for a draw that <paramref name="canIgnoreWhenBusy"/>);
        /// a <paramref name="priority"/> draw waits for its turn and goes before those put off
        /// after the map moved.
        /// </summary>
        internal void Draw(bool drawSynchronously = false, bool canIgnoreWhenBusy = false, bool mapControlTransformChange = false, bool priority = false)
        {
            if (!PrepareForDrawing())
            {
                return;
            }

            var polylines = PolyLines?.ToList();
            var polygons = Polygons?.ToList();
            var points = Points?.ToList();
            var regions = PolyLineRegions?.ToList();
            var markerLines = MarkerLines?.ToList();
            bool captureCursorOverShape = CaptureCursorOverShape;
            bool mapWindowOpen = MapWindowCloseButtonEnabled != null;
            Geodetic? localReference = reference;
            Ecef? localReferenceEcef = referenceEcef;

            void Work()
            {
                bool taken = false;
                try
                {
                    if (priority && !drawSynchronously)
                    {
                        Monitor.Enter(drawasyncLocker, ref taken);
                    }
                    else
                    {
                        Monitor.TryEnter(drawasyncLocker, 0, ref taken);
                    }

                    if (!taken)
                    {
                        // A draw that must not be lost is made again once the one under way ends.
                        if (canIgnoreWhenBusy)
                        {
                            return;
                        }
                        redrawWhenFree = true;
                        Monitor.TryEnter(drawasyncLocker, 0, ref taken);
                        if (!taken)
                        {
                            return;
                        }
                        redrawWhenFree = false;
                    }

                    if (killOtherDrawPendings && !priority)
                    {
                        return;
                    }

                    drawingInProgress = true;
                    DrawAsynch(mapWindowOpen, captureCursorOverShape, polylines, polygons, points, regions, markerLines, localReference, localReferenceEcef, false, priority, mapControlTransformChange);
                    // Queued after the shapes DrawAsynch queued, so it completes that picture.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => AfterDraw(mapWindowOpen)));
                }
                finally
                {
                    if (taken)
                    {
                        Monitor.Exit(drawasyncLocker);
                        if (redrawWhenFree)
                        {
                            redrawWhenFree = false;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => Draw()));
                        }
                    }
                }
            }

            if (drawSynchronously)
            {
                Work();
            }
            else
            {
                Task.Run(Work);
            }
        }

        /// <summary>
        /// Takes the first shape's reference as the board's when it has none, and sizes the bitmap
        /// layers to the canvas; false when there is nothing to place.
        /// </summary>
        private bool PrepareForDrawing()
        {
            if (!reference.HasValue)
            {
                Geodetic? first = PolyLines?.FirstOrDefault()?.Reference ?? Polygons?.FirstOrDefault()?.Reference
                    ?? Points?.FirstOrDefault()?.Reference ?? MarkerLines?.FirstOrDefault()?.Reference;
                if (first == null)
                {
                    ClearImages();
                    return false;
                }
                reference = first;
                referenceEcef = first.Value.ToEcefEGM96();
            }

            cursorCrosses ??= new List<CursorShape>();
            cursorPoints ??= new List<DrawingBoardPoint>();
            int width = Math.Max(1, (int)myCanvas.ActualWidth), height = Math.Max(1, (int)myCanvas.ActualHeight);
            PrepareLayer(ref imgForRegions, ref writeableBmpForRegions, width, height);
            PrepareLayer(ref mainImage, ref writeableBmp, width, height);
            PrepareLayer(ref imgForMarkerLines, ref writeableBmpForMarkerLines, width, height);
            PrepareLayer(ref imgForTracking, ref writeableBmpForTracking, width, height);
            return true;
        }

        /// <summary>An image over the whole canvas (below the shapes placed on it) showing a bitmap of the canvas size.</summary>
        private void PrepareLayer(ref Image image, ref WriteableBitmap bitmap, int width, int height)
        {
            if (image == null)
            {
                image = new Image { IsHitTestVisible = false, Stretch = Stretch.None };
                myCanvas.Children.Insert(layerCount++, image);
            }
            if (bitmap == null || bitmap.PixelWidth != width || bitmap.PixelHeight != height)
            {
                bitmap = BitmapFactory.New(width, height);
                image.Source = bitmap;
            }
        }

        /// <summary>Clears every layer and the elements of the picture shown (from any thread).</summary>
        private void ClearImages()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var bitmap in new[] { writeableBmp, writeableBmpForRegions, writeableBmpForMarkerLines, writeableBmpForTracking })
                {
                    bitmap?.Clear();
                }
                RemoveFrameElements();
                clearOnNextShape = true;
            }));
        }

        /// <summary>The first shape of a new picture clears the last one.</summary>
        private void BeginShapes()
        {
            if (!clearOnNextShape)
            {
                return;
            }
            clearOnNextShape = false;
            writeableBmp?.Clear();
            writeableBmpForRegions?.Clear();
            writeableBmpForMarkerLines?.Clear();
            RemoveFrameElements();
        }

        private void RemoveFrameElements()
        {
            frameElements.ForEach(e => myCanvas.Children.Remove(e));
            frameElements.Clear();
        }

        private void AddFrameElement(UIElement element, double left, double top)
        {
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
            myCanvas.Children.Add(element);
            frameElements.Add(element);
        }

        /// <summary>Completes the picture: tracking points, heat map and cursors.</summary>
        private void AfterDraw(bool mapWindowOpen)
        {
            BeginShapes();
            DrawTracking();
            DrawHeatMap();
            RefreshCursor(reference, referenceEcef);
            clearOnNextShape = true;
            if (mapWindowOpen)
            {
                MapWindowCloseButtonEnabled?.Invoke(true);
            }
        }

        private static Color ColourOf(Brush brush, Color otherwise) => (brush as SolidColorBrush)?.Color ?? otherwise;

        /// <summary>A point as its image (the selection image when selected), or as a dot of its size and colour.</summary>
        private void DrawPoint(DrawingBoardPoint point, Point canvasPoint)
        {
            BeginShapes();
            var image = point.Selected && point.SelectionImage != null ? point.SelectionImage : point.Image;
            if (image != null)
            {
                var size = point.ImageSize;
                var element = new Image { Source = image, Width = size.Width, Height = size.Height, Opacity = point.Opacity, IsHitTestVisible = false };
                if (point.RotationAngle != null)
                {
                    element.RenderTransform = new RotateTransform(point.RotationAngle.Value, size.Width / 2, size.Height / 2);
                }
                AddFrameElement(element, canvasPoint.X - (size.Width / 2), canvasPoint.Y - (size.Height / 2));
                return;
            }

            var colour = point.Selected ? SelectedMarkerLineColorNonUI : ColourOf(point.Colour, Colors.Black);
            int x = (int)canvasPoint.X, y = (int)canvasPoint.Y;
            for (int radius = 1; radius <= Math.Max(1, (int)point.Size); radius++)
            {
                writeableBmp.DrawEllipse(x - radius, y - radius, x + radius, y + radius, colour);
            }
        }

        /// <summary>A polyline in its style (its vertices marked when asked for), in the selection colour when selected.</summary>
        private void DrawPolyline(DrawingBoardPolyline polyline, CanvasPointOfPolylineCollection points)
        {
            BeginShapes();
            if (polyline.Hidden || points.Count == 0)
            {
                return;
            }

            var colour = polyline.Selected ? SelectedMarkerLineColorNonUI : ColourOf(polyline.Colour, Colors.Black);
            switch (polyline.DrawingStyle)
            {
                case PolylineDrawingStyle.Dashed:
                    DrawDashedPolyline(points, colour, polyline.Thickness);
                    break;
                case PolylineDrawingStyle.Dotted:
                    DrawDottedPolyLine(points, colour, polyline.Thickness);
                    break;
                case PolylineDrawingStyle.Pointed:
                    foreach (var (point, _) in points)
                    {
                        writeableBmp.FillCircleWu(point.Point.X, point.Point.Y, Math.Max(1d, polyline.Thickness), colour);
                    }
                    break;
                case PolylineDrawingStyle.Segmented:
                    for (int i = 1; i < points.Count; i++)
                    {
                        writeableBmp.DrawLine(points[i - 1].Item1.Point.X, points[i - 1].Item1.Point.Y, points[i].Item1.Point.X, points[i].Item1.Point.Y, colour, LineDrawingMode.NoDots, polyline.Thickness);
                    }
                    break;
                default:
                    if (polyline.IsSmoothDisplay)
                    {
                        writeableBmp.DrawPolylineThickWu(points.SelectMany(c => new[] { c.Item1.Point.X, c.Item1.Point.Y }), colour, polyline.Thickness);
                    }
                    else
                    {
                        writeableBmp.DrawPolyline(points.SelectMany(c => new[] { (int)c.Item1.Point.X, (int)c.Item1.Point.Y }).ToArray(), colour, LineDrawingMode.NoDots, polyline.Thickness);
                    }
                    break;
            }

            if (ShowVerticesNonUI)
            {
                foreach (var (point, _) in points)
                {
                    writeableBmp.DrawEllipse((int)point.Point.X - 2, (int)point.Point.Y - 2, (int)point.Point.X + 2, (int)point.Point.Y + 2, colour);
                }
            }
        }

        /// <summary>The stretch of a polyline inside a selected region, drawn wide in the selection colour.</summary>
        private void DrawPolylineRegion(DrawingBoardPolylineRegion region, int[] points)
        {
            BeginShapes();
            if (!HideMapRegions)
            {
                writeableBmpForRegions.DrawPolyline(points, SelectedMarkerLineColorNonUI, LineDrawingMode.NoDots, 5);
            }
        }

        /// <summary>A marker line from start to end, with an arrow head at the end when it shows one.</summary>
        private void DrawLineMarker(DrawingBoardPolyline markerLine, Point start, Point end)
        {
            BeginShapes();
            var colour = markerLine == SelectedMarkerLineNonUI ? SelectedMarkerLineColorNonUI : ColourOf(markerLine.Colour, Colors.Black);
            writeableBmpForMarkerLines.DrawLine(start.X, start.Y, end.X, end.Y, colour, LineDrawingMode.NoDots, markerLine.Thickness);
            double length = start.DistanceFrom(end);
            if (markerLine.ShowArrow && length > 0)
            {
                // Back along the line by the arrow's height, then out to either side by its half width.
                double ux = (end.X - start.X) / length, uy = (end.Y - start.Y) / length;
                double bx = end.X - (ux * ArrowHalfHeight * 2), by = end.Y - (uy * ArrowHalfHeight * 2);
                writeableBmpForMarkerLines.DrawLine(end.X, end.Y, bx - (uy * ArrowHalfWidth), by + (ux * ArrowHalfWidth), colour, LineDrawingMode.NoDots, markerLine.Thickness);
                writeableBmpForMarkerLines.DrawLine(end.X, end.Y, bx + (uy * ArrowHalfWidth), by - (ux * ArrowHalfWidth), colour, LineDrawingMode.NoDots, markerLine.Thickness);
            }
        }

        /// <summary>The line from one point to the other as dashes of 10 pixels with gaps of 10, starting with a gap when asked.</summary>
        private static void DrawBrokenLines(WriteableBitmap bitmap, Point from, Point to, Color colour, LineDrawingMode mode, double thickness, bool startWithGap)
        {
            const double dash = 10;
            double length = from.DistanceFrom(to);
            bool draw = !startWithGap;
            for (double start = 0; start < length; start += dash, draw = !draw)
            {
                if (draw)
                {
                    double end = Math.Min(length, start + dash);
                    bitmap.DrawLine(from.X + ((to.X - from.X) * start / length), from.Y + ((to.Y - from.Y) * start / length),
                        from.X + ((to.X - from.X) * end / length), from.Y + ((to.Y - from.Y) * end / length), colour, mode, thickness);
                }
            }
        }

        /// <summary>The paths, markers, predicted paths and captions of the tracked points.</summary>
        private void DrawTracking()
        {
            writeableBmpForTracking?.Clear();
            if (writeableBmpForTracking == null || !reference.HasValue)
            {
                return;
            }

            PrepareTrackingMap(reference, referenceEcef, GetMapRotation(reference, referenceEcef), out var predictLines, out var trackingLines, out var trackingShapes, out var labels);
            if (trackingLines == null)
            {
                return;
            }

            foreach (var (point, line) in trackingLines)
            {
                writeableBmpForTracking.DrawPolyline(line, point.Color, LineDrawingMode.NoDots, point.Thickness);
            }
            foreach (var (line, linePoints) in predictLines)
            {
                writeableBmpForTracking.DrawPolyline(linePoints, ColourOf(line.Stroke, Colors.Black), LineDrawingMode.NoDots, line.StrokeThickness);
            }
            foreach (var (shape, outline) in trackingShapes)
            {
                var colour = shape.Dispatcher.Invoke(() => ColourOf(shape.Fill ?? shape.Stroke, Colors.Black));
                if (shape is Ellipse)
                {
                    writeableBmpForTracking.DrawEllipse(outline[0], outline[1], outline[2], outline[3], colour);
                }
                else
                {
                    writeableBmpForTracking.DrawPolyline(outline, colour, LineDrawingMode.NoDots, 1);
                }
            }
            foreach (var label in labels.Where(c => c != null && !string.IsNullOrEmpty(c.Value.Item2)))
            {
                AddFrameElement(new TextBlock { Text = label.Value.Item2, IsHitTestVisible = false }, label.Value.Item1.X, label.Value.Item1.Y);
            }
        }

        /// <summary>
        /// The density of the drawn polyline points as colours over the regions layer: each point
        /// adds, within the heat map radius, one less its distance over the radius; densities from
        /// the minimum to the maximum (from the data when not set) run from the start colour to the
        /// end colour (hue, saturation, lightness), lower ones stay clear.
        /// </summary>
        private void DrawHeatMap()
        {
            var bitmap = writeableBmpForRegions;
            double radius = HeatMapRadiusNonUI;
            if (bitmap == null || !(radius > 0))
            {
                return;
            }

            int width = bitmap.PixelWidth, height = bitmap.PixelHeight, r = (int)Math.Ceiling(radius);
            var density = new double[width * height];
            foreach (var collection in reducedCanvasPointsForHeatMap.ToArray())
            {
                foreach (var (point, _) in collection)
                {
                    int px = (int)point.Point.X, py = (int)point.Point.Y;
                    for (int y = Math.Max(0, py - r); y <= Math.Min(height - 1, py + r); y++)
                    {
                        for (int x = Math.Max(0, px - r); x <= Math.Min(width - 1, px + r); x++)
                        {
                            double distance = Math.Sqrt(((x - px) * (x - px)) + ((y - py) * (y - py)));
                            if (distance < radius)
                            {
                                density[(y * width) + x] += 1 - (distance / radius);
                            }
                        }
                    }
                }
            }

            double maximum = HeatMapMaxVal ?? density.Max(), minimum = HeatMapMinVal ?? 0;
            if (!(maximum > minimum))
            {
                return;
            }

            var pixels = new int[width * height];
            var rect = new Int32Rect(0, 0, width, height);
            bitmap.CopyPixels(rect, pixels, width * 4, 0);
            var (h0, s0, l0) = HeatMapStartColourNonUI;
            var (h1, s1, l1) = HeatMapEndColourNonUI;
            for (int i = 0; i < density.Length; i++)
            {
                if (density[i] > minimum)
                {
                    double t = Math.Min(1, (density[i] - minimum) / (maximum - minimum));
                    var colour = FromHsl(h0 + ((h1 - h0) * t), s0 + ((s1 - s0) * t), l0 + ((l1 - l0) * t));
                    pixels[i] = (0xFF << 24) | (colour.R << 16) | (colour.G << 8) | colour.B;
                }
            }
            bitmap.WritePixels(rect, pixels, width * 4, 0);
        }

        /// <summary>The colour of a hue [deg], saturation and lightness [0 to 1].</summary>
        private static Color FromHsl(double hue, double saturation, double lightness)
        {
            double chroma = (1 - Math.Abs((2 * lightness) - 1)) * saturation;
            double h = (((hue % 360) + 360) % 360) / 60;
            double x = chroma * (1 - Math.Abs((h % 2) - 1));
            var (r, g, b) = h < 1 ? (chroma, x, 0d) : h < 2 ? (x, chroma, 0d) : h < 3 ? (0d, chroma, x) : h < 4 ? (0d, x, chroma) : h < 5 ? (x, 0d, chroma) : (chroma, 0d, x);
            double m = lightness - (chroma / 2);
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }
    }
}
