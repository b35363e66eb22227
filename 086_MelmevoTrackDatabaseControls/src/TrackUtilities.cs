/*
 * Reads a start/finish circuit database XML to list circuits, loads a circuit's recorded track
 * file, converts its latitude/longitude minutes into metre offsets, and renders WPF bitmaps of the
 * track with split markers. GetAllCircuits and GetCircuitsNear build Circuit objects from the XML,
 * and CircuitIdentifier uses GetCircuitsNear to match a recording against the database. The
 * preview path runs LoadCirFile, then GetTrackData or GetDrawnPoints, then an image builder. The
 * two track readers negate latitudes inside the loaded data and temporarily move the shared static
 * BasePoint under a lock, restoring it before they return.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using System.Linq;
using Melmevo.Core;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.LapTiming;

namespace Melmevo.TrackDatabaseControls
{
    using Maths = Melmevo.Core.Maths;
    public static class TrackUtilities
    {
        /// <summary>
        /// Serialises the save, re-base and restore of the static BasePoint in GetTrackData and
        /// GetDrawnPoints, so concurrent previews (for example BackgroundGetPreview off the UI
        /// thread) cannot read each other's base point.
        /// </summary>
        private static readonly object basePointLock = new object();

        /// <summary>
        /// Track extent, start and finish marks and the outline points, all in one metre frame
        /// measured from the re-based BasePoint.
        /// </summary>
        private class CircuitData
        {
            public Point TrackSizeMetres { get; }

            public Point StartPosition { get; }

            public Point FinishPosition { get; }

            public Point[] TrackPosition { get; }

            /// <summary>
            /// Leaves FinishPosition at its default (0,0), which CreatePreviewImage reads as having
            /// no finish marker.
            /// </summary>
            public CircuitData(Point trackSizeMetres, Point startPosition, Point[] trackPosition)
            {
                this.TrackSizeMetres = trackSizeMetres;
                this.StartPosition = startPosition;
                this.TrackPosition = trackPosition;
            }

            public CircuitData(Point trackSizeMetres, Point startPosition, Point finishPosition, Point[] trackPosition) : this(trackSizeMetres, startPosition, trackPosition)
            {
                this.FinishPosition = finishPosition;
            }
        }

        /// <summary>
        /// Rebuilt on every access from the machine-wide application data folder, so every method
        /// here reads the same shared XML file.
        /// </summary>
        public static string StartFinishDatabase => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                 "Melmevo",
                 "Start Finish DataBase",
                 "StartFinishDataBase.xml");

        /// <summary>
        /// XDocument.Load runs before any check, so a missing file makes this call fail. A missing
        /// root element, a missing version attribute or unparseable text all end in a failed
        /// TryParse, which leaves result null.
        /// </summary>
        public static Version? GetStartFinishDatabaseVersion()
        {
            Version.TryParse(
                XDocument.Load(StartFinishDatabase).Element("MelmevoStartFinishDatabase")?.Attribute("version")?.Value
                ?? string.Empty,
                out Version result);

            return result;
        }

        /// <summary>
        /// Prefers "&lt;circuit&gt;.cir" in the country folder when it exists. Otherwise it returns
        /// "&lt;circuit&gt; Circuit.cir" without checking that it exists, so LoadCirFile still has
        /// to test the returned path.
        /// </summary>
        public static string CircuitFile(string country, string circuit)
        {
            string circuitFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "CIR Files", country);
            string preferredNameForCircuit = System.IO.Path.Combine(circuitFolder, circuit + ".cir");

            if (System.IO.File.Exists(preferredNameForCircuit))
            {
                return preferredNameForCircuit;
            }

            return System.IO.Path.Combine(circuitFolder, circuit + " Circuit" + ".cir");
        }

        /// <summary>
        /// Returns null when the database file is absent, unlike GetCircuitsNear, which returns an
        /// empty list in that case.
        /// </summary>
        public static List<Circuit> GetAllCircuits()
        {
            if (string.IsNullOrEmpty(StartFinishDatabase) || !System.IO.File.Exists(StartFinishDatabase))
            {
                return null;
            }

            XDocument doc = XDocument.Load(StartFinishDatabase);

            // Circuits with a combo attribute are skipped. A missing length becomes 0 through
            // Convert.ToInt32(null). Every element under splitinfo, at any depth, becomes a
            // SplitPoint: its element name is parsed case-insensitively as a SplitType, and
            // missing coordinates become 0 through ConvertToDouble. The country name comes from
            // the nearest country ancestor.
            return doc.Descendants(XName.Get("circuit"))
                      .Where(x => x.Attribute(XName.Get("combo")) == null)
                      .Select(x => new Circuit(
                          x.Attribute(XName.Get("name"))?.Value,
                          Convert.ToInt32(x.Attribute(XName.Get("length"))?.Value),
                          x.Descendants(XName.Get("splitinfo"))
                          .Descendants()
                          .Select(c => new SplitPoint(
                              (SplitType)Enum.Parse(typeof(SplitType), c.Name.LocalName, true),
                              c.Attribute(XName.Get("name"))?.Value,
                              new LongitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("long"))?.Value)),
                              new LatitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("lat"))?.Value)),
                              new LongitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("oldlong"))?.Value)),
                              new LatitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("oldlat"))?.Value))
                              )).ToList(),
                          x.Ancestors(XName.Get("country")).First().Attribute(XName.Get("name"))?.Value)
                          ).ToList();
        }

        /// <summary>
        /// Parses with the invariant culture, so "51.5" reads the same under any system locale.
        /// Null, empty or malformed text gives 0 rather than an exception.
        /// </summary>
        internal static double ConvertToDouble(string value)
        {
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// A circuit matches when the point lies inside the box given by its min and max
        /// attributes. If it does not, both ranges are widened and the test is run once more. Combo
        /// circuits are skipped unless includeCombos is set.
        /// </summary>
        public static List<Circuit> GetCircuitsNear(double latitude, double longitude, bool includeCombos = false)
        {
            if (string.IsNullOrEmpty(StartFinishDatabase) || !System.IO.File.Exists(StartFinishDatabase))
            {
                return new List<Circuit>();
            }

            XDocument doc = XDocument.Load(StartFinishDatabase);

            // Pushes each bound outward by a tenth of the range's Width. For example, a Width of
            // 10 moves Min down by 1 and Max up by 1.
            Range<double> GetLongBuffered(Range<double> range)
            {
                double buffer = range.Width * 0.1;
                return new Range<double>(range.Min - buffer, range.Max + buffer);
            }

            // Same widening as GetLongBuffered, applied to the other axis.
            Range<double> GetLatBuffered(Range<double> range)
            {
                double buffer = range.Width * 0.1;
                return new Range<double>(range.Min - buffer, range.Max + buffer);
            }

            return doc.Descendants(XName.Get("circuit"))
                      .Where(xElement =>
                      {
                          if (!includeCombos && xElement.Attribute(XName.Get("combo")) != null)
                          {
                              return false;
                          }

                          // The attributes are read as "x,y" points. The X components form the
                          // range tested against longitude, and the Y components form the range
                          // tested against latitude.
                          Point circuitMax = Point.Parse(xElement.Attribute(XName.Get("max"))?.Value ?? "");
                          Point circuitMin = Point.Parse(xElement.Attribute(XName.Get("min"))?.Value ?? "");

                          Range<double> circuitLat = new Range<double>(circuitMin.X, circuitMax.X);
                          Range<double> circuitLong = new Range<double>(circuitMin.Y, circuitMax.Y);

                          bool contains = circuitLat.Contains(longitude) && circuitLong.Contains(latitude);

                          if (!contains)
                          {
                              circuitLat = GetLatBuffered(circuitLat);
                              circuitLong = GetLongBuffered(circuitLong);
                              contains = circuitLat.Contains(longitude) && circuitLong.Contains(latitude);
                          }

                          return contains;
                      })
                      .Select(x => new Circuit(
                          x.Attribute(XName.Get("name"))?.Value,
                          Convert.ToInt32(x.Attribute(XName.Get("length"))?.Value),
                          x.Descendants(XName.Get("splitinfo"))
                          .Descendants()
                          .Select(c => new SplitPoint(
                              (SplitType)Enum.Parse(typeof(SplitType), c.Name.LocalName, true),
                              c.Attribute(XName.Get("name"))?.Value,
                              new LongitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("long"))?.Value)),
                              new LatitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("lat"))?.Value)),
                              new LongitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("oldlong"))?.Value)),
                              new LatitudeMinutes(ConvertToDouble(c.Attribute(XName.Get("oldlat"))?.Value))
                              )).ToList(),
                          x.Ancestors(XName.Get("country")).First().Attribute(XName.Get("name"))?.Value)
                          ).ToList();
        }

        /// <summary>
        /// Uses a StartFinish split for the start marker, falling back to a Start split, and adds a
        /// Finish split when one exists. If the track file is missing or holds no usable samples,
        /// the chain yields null, so Preview is set to null. Everything here runs on the calling
        /// thread.
        /// </summary>
        public static void GetPreview(this Circuit circuit)
        {
            SplitPoint start = circuit.Splits.FirstOrDefault(s => s.Type == SplitType.StartFinish) ?? circuit.Splits.FirstOrDefault(s => s.Type == SplitType.Start);
            SplitPoint finish = circuit.Splits.FirstOrDefault(s => s.Type == SplitType.Finish);
            CircuitData circuitData = GetTrackData(LoadCirFile(circuit.Country, circuit.Name), start, finish);
            circuit.Preview = CreatePreviewImage(circuitData);
        }

        /// <summary>
        /// Loads and converts the track on the calling thread, then queues only the WPF work (the
        /// shapes and RenderTargetBitmap) to the given dispatcher, because those objects belong to
        /// the thread that creates them. The already-computed circuitData is captured by the queued
        /// lambda.
        /// </summary>
        public static void BackgroundGetPreview(this Circuit circuit, Dispatcher dispatcher)
        {
            SplitPoint start = circuit.Splits.FirstOrDefault(s => s.Type == SplitType.StartFinish) ?? circuit.Splits.FirstOrDefault(s => s.Type == SplitType.Start);
            SplitPoint finish = circuit.Splits.FirstOrDefault(s => s.Type == SplitType.Finish);
            CircuitData circuitData = GetTrackData(LoadCirFile(circuit.Country, circuit.Name), start, finish);

            dispatcher.BeginInvoke(new Action(() => circuit.Preview = CreatePreviewImage(circuitData)));
        }

        /// <summary>
        /// Returns without touching Preview when circuit is null or when GetDrawnPoints yields no
        /// mapping function (no file, or no valid samples). Each requested split is projected into
        /// the same metre frame as the track, then drawn on an image of the given width.
        /// </summary>
        public static void GetImageWithSplits(this Circuit circuit, SplitPoint[] splits, int size)
        {
            if (circuit is null)
            {
                return;
            }

            ParsedData cirFile = LoadCirFile(circuit.Country, circuit.Name);
            (Point trackSizeMetres, Func<SplitPoint, Point>? splitPointToPoints, Point[] trackPosition) = GetDrawnPoints(cirFile);

            if (splitPointToPoints is null)
            {
                return;
            }

            List<(SplitType, Point)> splitsToDraw = splits.Select(x => (x.Type, splitPointToPoints.Invoke(x)))
                                                          .ToList();

            circuit.Preview = CreateImageWithSplits(trackSizeMetres, trackPosition.ToList(), splitsToDraw, size);
        }

        /// <summary>
        /// The image is 128 px wide, and its height follows the track's aspect ratio. For example,
        /// a 400 x 200 m track gives scale 0.32 px/m and a height of ceil(64) = 64 px. A 200 x 400
        /// m track gives the same scale, a height of 128 px, and a 64 px wide outline centred
        /// horizontally.
        /// </summary>
        private static ImageSource? CreatePreviewImage(CircuitData circuitData)
        {
            if (circuitData is null)
            {
                return null;
            }

            int previewSize = 128;
            double scale = previewSize / Math.Max(circuitData.TrackSizeMetres.X, circuitData.TrackSizeMetres.Y);
            int verticalSize = (int)Math.Ceiling(circuitData.TrackSizeMetres.Y * scale);
            Polyline polyline = new Polyline { Stroke = new SolidColorBrush(Color.FromRgb((byte)35, (byte)97, (byte)146)), StrokeThickness = 1 };

            circuitData.TrackPosition.ToList().ForEach(p => polyline.Points.Add(new Point(p.X * scale, p.Y * scale)));
            // Measure reports the outline's actual pixel extent. The offsets then centre it in the
            // bitmap, and the markers reuse the same offsets so they land on the line.
            polyline.Measure(new Size(previewSize, verticalSize));
            double xOffset = (previewSize - polyline.DesiredSize.Width) / 2;
            double yOffset = (verticalSize - polyline.DesiredSize.Height) / 2;
            polyline.Arrange(new Rect(xOffset, yOffset, previewSize, verticalSize));

            // Draws a 5 x 5 ellipse with stroke 5, centred on the scaled position by subtracting
            // half of its measured size, in the same offset frame as the polyline.
            Ellipse CreateSplitMarker(Point position, SolidColorBrush colour)
            {
                Ellipse marker = new Ellipse();
                marker.BeginInit();
                marker.Height = 5;
                marker.Width = 5;
                marker.Stroke = colour;
                marker.StrokeThickness = 5;
                marker.Margin = new Thickness(0, 0, 0, 0);
                marker.EndInit();

                marker.Measure(new Size(previewSize, verticalSize));
                marker.Arrange(new Rect(xOffset + position.X * scale - marker.DesiredSize.Width / 2, yOffset + position.Y * scale - marker.DesiredSize.Height / 2, marker.DesiredSize.Width, marker.DesiredSize.Height));

                return marker;
            }

            Ellipse startLine = CreateSplitMarker(circuitData.StartPosition, Brushes.LimeGreen);
            // The finish counts as present only when both coordinates differ from zero by more
            // than a 1e-11 tolerance. This matches the (0,0) that GetTrackData stores when there
            // is no Finish split.
            bool hasFinish = Maths.Compare(circuitData.FinishPosition.X, 0, 1e-11) != ValueIs.Equal && Maths.Compare(circuitData.FinishPosition.Y, 0, 1e-11) != ValueIs.Equal;
            Ellipse finishLine = hasFinish ? CreateSplitMarker(circuitData.FinishPosition, Brushes.Red) : new Ellipse();

            // At 96 dpi one pixel equals one device-independent unit, so the scaled coordinates
            // map directly to pixels. The outline is rendered first so the markers sit on top.
            RenderTargetBitmap prevImage = new RenderTargetBitmap(previewSize, verticalSize, 96, 96, PixelFormats.Pbgra32);
            prevImage.Render(polyline);
            prevImage.Render(startLine);
            if (hasFinish)
            {
                prevImage.Render(finishLine);
            }

            return prevImage;
        }

        /// <summary>
        /// Defaults to a width of 128 when no width is given, and scales pixels per metre from the
        /// larger track dimension, as CreatePreviewImage does.
        /// </summary>
        private static ImageSource? CreateImageWithSplits(Point trackSizeMetres, List<Point>? trackPosition, List<(SplitType type, Point coordinate)> splits, int? requestedWidth = null)
        {
            if (trackPosition is null)
            {
                return null;
            }

            int size = requestedWidth ?? 128; // The height should scale with the ratio of the track width and height.

            double scale = size / Math.Max(trackSizeMetres.X, trackSizeMetres.Y);
            int verticalSize = (int)Math.Ceiling(trackSizeMetres.Y * scale);
            Size imageSize = new Size(size, verticalSize);

            (Polyline polyline, double xOffset, double yOffset) = CreateScaledMap(trackPosition, imageSize, scale);

            // Keeps markers proportional to the image. A 256 px image gives factor 2, so each
            // split ellipse is 6 units across instead of 3.
            double markerScaleFactor = size / 128.0;

            List<Ellipse> markers = new List<Ellipse>();
            foreach ((SplitType type, Point point) in splits)
            {
                markers.Add(CreateSplitMarker(imageSize, markerScaleFactor, scale, xOffset, yOffset, (type, point)));
            }

            RenderTargetBitmap mapWithMarkers = new RenderTargetBitmap(size, verticalSize, 96, 96, PixelFormats.Pbgra32);
            mapWithMarkers.Render(polyline);

            markers.ForEach(x => mapWithMarkers.Render(x));

            return mapWithMarkers;
        }

        private static (Polyline polyline, double xOffset, double yOffset) CreateScaledMap(List<Point> trackPosition, Size imageSize, double scale)
        {
            // Draws the track as a filled shape with the even-odd rule, not a stroked line. The
            // returned offsets are what keep the markers aligned with it.
            Polyline polyline = new Polyline
            {
                FillRule = FillRule.EvenOdd,
                StrokeLineJoin = PenLineJoin.Round,
                Fill = new SolidColorBrush(Color.FromRgb(35, 97, 146))
            };

            trackPosition.ToList()
                         .ForEach(p => polyline.Points.Add(new Point(p.X * scale, p.Y * scale)));

            polyline.Measure(imageSize);

            double xOffset = (imageSize.Width - polyline.DesiredSize.Width) / 2;
            double yOffset = (imageSize.Height - polyline.DesiredSize.Height) / 2;
            polyline.Arrange(new Rect(xOffset, yOffset, imageSize.Width, imageSize.Height));

            return (polyline, xOffset, yOffset);
        }

        /// <summary>
        /// Start and StartFinish splits are green, Finish splits are red, and all other types are
        /// orange. The size scales with markerScaleFactor while the stroke thickness stays at 5.
        /// </summary>
        private static Ellipse CreateSplitMarker(Size parentSize, double markerScaleFactor, double scale, double xOffset, double yOffset, (SplitType type, Point point) split)
        {
            Ellipse marker = new Ellipse();

            marker.BeginInit();
            switch (split.type)
            {
                case SplitType.StartFinish:
                    marker.Stroke = Brushes.LimeGreen;
                    break;
                case SplitType.Finish:
                    marker.Stroke = Brushes.Red;
                    break;
                case SplitType.Start:
                    marker.Stroke = Brushes.LimeGreen;
                    break;
                default:
                    marker.Stroke = Brushes.Orange;
                    break;
            }
            marker.Height = 3 * markerScaleFactor;
            marker.Width = 3 * markerScaleFactor;
            marker.Fill = marker.Stroke;
            marker.StrokeThickness = 5;
            marker.Margin = new Thickness(0, 0, 0, 0);
            marker.EndInit();

            marker.Measure(parentSize);
            // Centres the marker on the split's scaled position, offset by the same xOffset and
            // yOffset as the track outline.
            marker.Arrange(new Rect(xOffset + split.point.X * scale - marker.DesiredSize.Width / 2, yOffset + split.point.Y * scale - marker.DesiredSize.Height / 2, marker.DesiredSize.Width, marker.DesiredSize.Height));

            return marker;
        }

        /// <summary>
        /// Runs two passes over the samples. A sample is used when there is no satellite channel or
        /// when it reports at least 4 satellites. The first pass negates those samples' latitudes
        /// in the loaded data itself, so north ends up at the top in WPF's downward Y axis, and
        /// collects the bounds. The second pass converts each used sample to metres.
        /// </summary>
        private static CircuitData GetTrackData(ParsedData circuitData, SplitPoint startFinish, SplitPoint finish)
        {
            if (circuitData is null)
            {
                return null;
            }

            // The bounds start from sample 0, with its latitude already negated to match the
            // flipped values, so the data must hold at least one sample.
            Point minimum = new Point(circuitData.Data.LongitudeMinutes[0], -circuitData.Data.LatitudeMinutes[0]);
            Point maximum = new Point(circuitData.Data.LongitudeMinutes[0], -circuitData.Data.LatitudeMinutes[0]);
            int validSampleCount = 0;
            // Counts by the satellite channel when there is one, otherwise by the latitude
            // channel.
            int totalSampleCount = circuitData.Data.Satellites?.Count ?? circuitData.Data.LatitudeMinutes.Count;

            for (int sampleIndex = 0; sampleIndex < totalSampleCount; sampleIndex++)
            {
                if (circuitData.Data.Satellites is null || circuitData.Data.Satellites[sampleIndex] >= 4)
                {
                    circuitData.Data.LatitudeMinutes[sampleIndex] = (LatitudeMinutes)((double)circuitData.Data.LatitudeMinutes[sampleIndex] * -1);
                    validSampleCount++;

                    minimum.X = Math.Min(minimum.X, circuitData.Data.LongitudeMinutes[sampleIndex]);
                    maximum.X = Math.Max(maximum.X, circuitData.Data.LongitudeMinutes[sampleIndex]);
                    minimum.Y = Math.Min(minimum.Y, circuitData.Data.LatitudeMinutes[sampleIndex]);
                    maximum.Y = Math.Max(maximum.Y, circuitData.Data.LatitudeMinutes[sampleIndex]);
                }
            }

            // With no usable samples there is nothing to draw, and returning null makes
            // CreatePreviewImage return null too.
            if (validSampleCount < 1)
            {
                return null;
            }

            // Saves BasePoint and then re-bases it to the smallest longitude and, because
            // minimum.Y is a negated latitude, to the largest real latitude. That point is the
            // top-left of the drawing, so every offset below is a positive distance from it.
            lock (basePointLock)
            {
            Point basePointCurrent = new Point(BasePoint.Longitude, BasePoint.Latitude);
            BasePoint.Clear();
            BasePoint.Calculate(-minimum.Y, minimum.X);

            // The base point cancels out, leaving each axis's extent times 1853.3404, with Ratio
            // applied only to longitude. For example, a longitude span of 0.5 minutes gives 0.5 *
            // Ratio * 1853.3404 metres.
            double x = Math.Abs(((double)BasePoint.Longitude - maximum.X) * BasePoint.Ratio * 1853.3404 - ((double)BasePoint.Longitude - minimum.X) * BasePoint.Ratio * 1853.3404);
            double y = Math.Abs(((double)BasePoint.Latitude - maximum.Y) * 1853.3404 - ((double)BasePoint.Latitude - minimum.Y) * 1853.3404);
            Point trackSizeMetres = new Point(x, y);

            // validSampleCount is reused as the write index, so the second pass must use exactly
            // the same satellite filter as the first or the array will be the wrong size.
            Point[] trackPosition = new Point[validSampleCount];
            validSampleCount = 0;
            for (int sampleIndex = 0; sampleIndex < totalSampleCount; sampleIndex++)
            {
                if (circuitData.Data.Satellites is null || circuitData.Data.Satellites[sampleIndex] >= 4)
                {
                    trackPosition[validSampleCount].X = Math.Abs(((double)BasePoint.Longitude - circuitData.Data.LongitudeMinutes[sampleIndex]) * BasePoint.Ratio * 1853.3404);
                    // The stored latitude is already negated, so -Base - (-lat) equals lat - Base.
                    // Its absolute value is the distance south of the top edge.
                    trackPosition[validSampleCount].Y = Math.Abs((-(double)BasePoint.Latitude - circuitData.Data.LatitudeMinutes[sampleIndex]) * 1853.3404);
                    validSampleCount++;
                }
            }

            // Split coordinates are not negated, so they are subtracted from BasePoint.Latitude
            // directly and land in the same frame as the track samples. A start split must exist
            // at this point.
            Point startPosition = new Point(Math.Abs(((double)BasePoint.Longitude - (double)startFinish.LongitudeMinutes) * BasePoint.Ratio * 1853.3404),
                                            Math.Abs(((double)BasePoint.Latitude - (double)startFinish.LatitudeMinutes) * 1853.3404));

            // Stays (0,0) when there is no Finish split. That value is the signal
            // CreatePreviewImage tests for.
            Point finishPosition = new Point(0, 0);

            if (finish != null)
            {
                finishPosition = new Point(Math.Abs(((double)BasePoint.Longitude - (double)finish.LongitudeMinutes) * BasePoint.Ratio * 1853.3404), Math.Abs(((double)BasePoint.Latitude - (double)finish.LatitudeMinutes) * 1853.3404));
            }

            // Puts back the saved base point, passing latitude then longitude, before the lock is
            // released.
            BasePoint.Clear();
            BasePoint.Calculate(basePointCurrent.Y, basePointCurrent.X);

            return new CircuitData(trackSizeMetres, startPosition, finishPosition, trackPosition);
            }
        }

        /// <summary>
        /// Does the same conversion as GetTrackData, split into helpers. It returns a function that
        /// maps any split into the track's metre frame. A null file or no usable samples gives an
        /// empty result with a null function, which callers test for.
        /// </summary>
        private static (Point trackSizeMetres, Func<SplitPoint, Point>? splitPointToPoints, Point[] trackPosition) GetDrawnPoints(ParsedData? circuitData)
        {
            if (circuitData is null)
            {
                return (new Point(), null, Array.Empty<Point>());
            }

            int totalSampleCount = circuitData.Data.Satellites?.Count ?? circuitData.Data.LatitudeMinutes.Count;
            (int validSampleCount, Point minimum, Point maximum) = CountValidSamplesFlipLatitudeFindBounds(circuitData.Data, totalSampleCount);

            if (validSampleCount < 1)
            {
                return (new Point(), null, Array.Empty<Point>());
            }

            lock (basePointLock)
            {
            Point basePointCurrent = new Point(BasePoint.Longitude, BasePoint.Latitude);
            BasePoint.Clear();
            BasePoint.Calculate(-minimum.Y, minimum.X);

            Point trackSizeMetres = CalculatetrackSize(minimum, maximum);
            Point[] trackPosition = CalculateTrackPositions(circuitData.Data, totalSampleCount, validSampleCount);

            // Copies the base point into locals before it is restored, because the returned lambda
            // runs later and would otherwise read the restored BasePoint.
            LongitudeMinutes basePointCurrentLong = BasePoint.Longitude;
            LatitudeMinutes basePointCurrentLat = BasePoint.Latitude;
            double basePointCurrentRatio = BasePoint.Ratio;

            Func<SplitPoint, Point> splitPointToPoints = ((SplitPoint p) => new Point(Math.Abs(((double)basePointCurrentLong - (double)p.LongitudeMinutes) * basePointCurrentRatio * 1853.3404),
                                                                                       Math.Abs(((double)basePointCurrentLat - (double)p.LatitudeMinutes) * 1853.3404)));

            BasePoint.Clear();
            BasePoint.Calculate(basePointCurrent.Y, basePointCurrent.X);

            return (trackSizeMetres, splitPointToPoints, trackPosition);
            }
        }

        /// <summary>
        /// Expects BasePoint to be re-based already and latitudes to be negated already.
        /// validSampleCount must come from the counting pass with the same satellite filter so the
        /// array fits exactly.
        /// </summary>
        private static Point[] CalculateTrackPositions(MelmevoDataFile.File.Data circuitData, int totalSampleCount, int validSampleCount)
        {
            Point[] trackPosition = new Point[validSampleCount];
            validSampleCount = 0;
            for (int sampleIndex = 0; sampleIndex < totalSampleCount; sampleIndex++)
            {
                if (circuitData.Satellites is null || circuitData.Satellites[sampleIndex] >= 4)
                {
                    trackPosition[validSampleCount].X = Math.Abs(((double)BasePoint.Longitude - circuitData.LongitudeMinutes[sampleIndex]) * BasePoint.Ratio * 1853.3404);
                    trackPosition[validSampleCount].Y = Math.Abs((-(double)BasePoint.Latitude - circuitData.LatitudeMinutes[sampleIndex]) * 1853.3404);
                    validSampleCount++;
                }
            }
            return trackPosition;
        }

        /// <summary>
        /// Expects BasePoint to be re-based already. The base point cancels out, so each axis is
        /// the bounds span times 1853.3404, with Ratio applied only to longitude.
        /// </summary>
        private static Point CalculatetrackSize(Point minimum, Point maximum)
        {
            double x = Math.Abs(((double)BasePoint.Longitude - maximum.X) * BasePoint.Ratio * 1853.3404 - ((double)BasePoint.Longitude - minimum.X) * BasePoint.Ratio * 1853.3404);
            double y = Math.Abs(((double)BasePoint.Latitude - maximum.Y) * 1853.3404 - ((double)BasePoint.Latitude - minimum.Y) * 1853.3404);

            return new Point(x, y);
        }

        /// <summary>
        /// Negates the used latitudes in place, so running it twice on the same data flips them
        /// back. It reads index 0 to seed the bounds, so the data needs at least one sample.
        /// </summary>
        private static (int validSampleCount, Point minimum, Point maximum) CountValidSamplesFlipLatitudeFindBounds(MelmevoDataFile.File.Data circuitData, int totalSampleCount)
        {
            int validSampleCount = 0;
            Point minimum = new Point(circuitData.LongitudeMinutes[0], -circuitData.LatitudeMinutes[0]);
            Point maximum = new Point(circuitData.LongitudeMinutes[0], -circuitData.LatitudeMinutes[0]);
            for (int sampleIndex = 0; sampleIndex < totalSampleCount; sampleIndex++)
            {
                if (circuitData.Satellites is null || circuitData.Satellites[sampleIndex] >= 4)
                {
                    circuitData.LatitudeMinutes[sampleIndex] = (LatitudeMinutes)((double)circuitData.LatitudeMinutes[sampleIndex] * -1);
                    validSampleCount++;

                    minimum.X = Math.Min(minimum.X, circuitData.LongitudeMinutes[sampleIndex]);
                    maximum.X = Math.Max(maximum.X, circuitData.LongitudeMinutes[sampleIndex]);
                    minimum.Y = Math.Min(minimum.Y, circuitData.LatitudeMinutes[sampleIndex]);
                    maximum.Y = Math.Max(maximum.Y, circuitData.LatitudeMinutes[sampleIndex]);
                }
            }
            return (validSampleCount, minimum, maximum);
        }

        /// <summary>
        /// Load the specified cir file into a ParsedData object
        /// </summary>
        /// <param name="country">The country folder holding the circuit file.</param>
        /// <param name="circuit">The name of the circuit.</param>
        /// <returns>A ParsedData containing the data, or null if there was an error.</returns>
        public static MelmevoDataFile.ParsedData LoadCirFile(string country, string circuit)
        {
            // A null or empty country or circuit name returns null before any path is built.
            if (string.IsNullOrEmpty(country) || string.IsNullOrEmpty(circuit))
            {
                return null;
            }

            string file = CircuitFile(country, circuit);

            if (!System.IO.File.Exists(file))
            {
                return null;
            }

            // Requests only the latitude and longitude channels and no calculated channels.
            return LoadSynchronously(
                RequiredChannel.Latitude | RequiredChannel.Longitude,
                RequiredCalculatedChannel.None,
                file);
        }

        /// <summary>
        /// Takes the bounding box of a recording and queries circuits near each of its four
        /// corners, combos included. The results are merged, dropping any circuit whose name and
        /// country match one already collected.
        /// </summary>
        public static List<Circuit> CircuitIdentifier(MelmevoDataFile.ParsedData parsedData)
        {
            double latitudeMin = (double)parsedData.Data.LatitudeMinutes.Min();
            double longitudeMin = (double)parsedData.Data.LongitudeMinutes.Min();
            double latitudeMax = (double)parsedData.Data.LatitudeMinutes.Max();
            double longitudeMax = (double)parsedData.Data.LongitudeMinutes.Max();

            List<Circuit> bottomLeftCircuits = GetCircuitsNear(latitudeMin, longitudeMin, true);
            List<Circuit> bottomRightCircuits = GetCircuitsNear(latitudeMin, longitudeMax, true);
            List<Circuit> topRightCircuits = GetCircuitsNear(latitudeMax, longitudeMax, true);
            List<Circuit> topLeftCircuits = GetCircuitsNear(latitudeMax, longitudeMin, true);
            // The bottom-left result list is reused as the merged list and grows in place.
            // Duplicates within that first list are not removed.
            List<Circuit> circuitsFound = bottomLeftCircuits;

            circuitsFound.AddRange(
                bottomRightCircuits.Where(x => !circuitsFound.Exists(c => string.Equals(c.Name, x.Name) && string.Equals(c.Country, x.Country)))
                );
            circuitsFound.AddRange(
                topLeftCircuits.Where(x => !circuitsFound.Exists(c => string.Equals(c.Name, x.Name) && string.Equals(c.Country, x.Country)))
                );
            circuitsFound.AddRange(
                topRightCircuits.Where(x => !circuitsFound.Exists(c => string.Equals(c.Name, x.Name) && string.Equals(c.Country, x.Country)))
                );

            return circuitsFound;
        }
    }
}
