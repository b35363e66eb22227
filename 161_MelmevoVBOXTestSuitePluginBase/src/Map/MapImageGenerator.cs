/*
 * Renders the east/north tracks of one or more test runs onto one bitmap, which can then be saved
 * as a PNG. The constructor sizes the image and calls AddRun for each run. AddRun pulls the run's
 * session positions and adds interpolated points at the exact start and end times. It may rotate
 * the points, then widens the shared bounding box and queues the track. Draw must come after
 * construction: it fits that box to the image's aspect ratio with a 10% margin, converts each
 * queued track to pixels and draws polylines.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Geometry = Melmevo.Maths.Geometry;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using Point = Melmevo.Maths.Point;
using Position = Melmevo.SessionManager.Position;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public class MapImageGenerator
    {
        private int imageWidth;
        private int imageHeight;
        private PluginViewModelBase plugin;
        /// <summary>
        /// Bounding box of every queued point after rotation; it starts inverted so the first point
        /// replaces each limit, and Draw later moves xmin and ymin to centre the data.
        /// </summary>
        double xmin = double.MaxValue;
        double ymin = double.MaxValue;
        double xmax = double.MinValue;
        double ymax = double.MinValue;
        WriteableBitmap bitmap;
        double totalWidth;
        double totalHeight;
        bool orientBasedonHeadingOfFirstSample = false;
        /// <summary>
        /// Set once, from the first run whose session has a heading, and reused with rotationCentre
        /// for later runs, so all tracks turn by the same angle about the same point.
        /// </summary>
        private double? rotationAngle;
        private Point rotationCentre;

        class DrawDetail
        {
            MultipleRunsTest.RunDrawDetail detail;
            List<Point> positions;
            /// <summary>
            /// Pixel coordinates of Positions, filled in by Draw.
            /// </summary>
            List<Point> controlPoints;
            public DrawDetail(MultipleRunsTest.RunDrawDetail detail, List<Point> positions)
            {
                this.detail = detail;
                this.positions = positions;
            }
            public MultipleRunsTest.RunDrawDetail Detail { get => detail; }
            public List<Point> Positions { get => positions; }
            public List<Point> ControlPoints { get => controlPoints; set => controlPoints = value; }
        }
        /// <summary>
        /// Runs that produced at least one point, in the order given to the constructor.
        /// </summary>
        List<DrawDetail> toDraw = new List<DrawDetail>();

        public MapImageGenerator(PluginViewModelBase plugin, List<MultipleRunsTest.RunDrawDetail> details)
        {
            this.plugin = plugin;

            // All runs share one bitmap, sized by the largest requested width and the largest
            // requested height, which may come from different runs.
            imageWidth = details.Max(c => c.ImageWidthInPixels);
            imageHeight = details.Max(c => c.ImageHeightInPixels);
            // One FaceUp run is enough to turn on rotation for every run.
            orientBasedonHeadingOfFirstSample = details.Any(c => c.FaceUp);
            bitmap = BitmapFactory.New(imageWidth, imageHeight);

            foreach (MultipleRunsTest.RunDrawDetail detail in details)
                AddRun(detail);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at that path.
        /// </summary>
        internal void SaveToPngFile(string pngFileFullPath)
        {
            new Image().Source = bitmap;

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var fileStream = new FileStream(pngFileFullPath, FileMode.Create))
            {
                encoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Set by Draw only after polylines were drawn; it stays false when Draw returns null.
        /// </summary>
        public bool Done { get; private set; }

        internal WriteableBitmap Draw()
        {
            bitmap.Clear();
            // The bitmap is cleared first, so an early null return still leaves it empty.
            if (toDraw.Count == 0)
                return null;

            totalWidth = xmax - xmin;
            totalHeight = ymax - ymin;
            // When all points share one X or one Y, such as a single point or a track straight
            // along an axis, there is no area to scale and nothing is drawn.
            if ((Melmevo.Core.Maths.Compare(totalWidth, 0) == ValueIs.Equal) || (Melmevo.Core.Maths.Compare(totalHeight, 0) == ValueIs.Equal))
                return null;

            double width = (xmax - xmin);
            double height = (ymax - ymin);
            // The side that needs the larger scale fixes it and the other side is stretched to the
            // image's aspect ratio, so the map is not distorted. Example: data 100 by 50 in a 200
            // by 100 image gives totalWidth 100, totalHeight 50.
            if (width * imageHeight <= height * imageWidth)
            {
                totalHeight = height;
                totalWidth = height * imageWidth / imageHeight;
            }
            else
            {
                totalWidth = width;
                totalHeight = width * imageHeight / imageWidth;
            }

            // 10% margin: continuing the 100 by 50 example, the view becomes 110 by 55.
            totalWidth = 1.1 * totalWidth;
            totalHeight = 1.1 * totalHeight;

            // Moves the origin so the data sits in the middle of the enlarged view; in the example
            // xmin drops by 5 and ymin by 2.5. The shifted values stay in the fields that
            // ConvertToImagePoint reads.
            xmin = xmin - totalWidth / 2 + width / 2;
            ymin = ymin - totalHeight / 2 + height / 2;

            foreach (var d in toDraw)
            {
                List<Point> resampled = new List<Point>();
                foreach (Point pt in d.Positions)
                {
                    Point p = ConvertToImagePoint(pt);
                    resampled.Add(p);
                }
                d.ControlPoints = resampled;

            }

            // Flattens each track into the x,y,x,y int array that DrawPolyline takes, rounding to
            // the nearest pixel.
            foreach (var d in toDraw)
            {
                int[] points = new int[d.Positions.Count * 2];

                for (int i = 0; i < d.ControlPoints.Count; i++)
                {
                    Point p = d.ControlPoints[i];
                    points[i * 2] = (int)Math.Round(p.X);
                    points[i * 2 + 1] = (int)Math.Round(p.Y);
                }

                // Runs without a colour are drawn in black.
                bitmap.DrawPolyline(points, d.Detail.Color ?? Colors.Black, LineDrawingMode.HighQuality, d.Detail.Thickness);
            }

            Done = true;

            return bitmap;
        }
        
        /// <summary>
        /// X grows right from xmin, while Y is flipped because image rows grow downward and North
        /// grows up. Example: with totalHeight 55 and imageHeight 100, a point at ymin lands on row
        /// 100 and one 55 above it on row 0.
        /// </summary>
        private Point ConvertToImagePoint(Point pt)
        {
            return new Point(imageWidth * (pt.X - xmin) / totalWidth, imageHeight - imageHeight * (pt.Y - ymin) / totalHeight);
        }

        /// <summary>
        /// Only a MultipleRunsTestViewModel plugin yields a track; for other plugins, or when the
        /// session or run is not found, nothing is queued.
        /// </summary>
        private void AddRun(MultipleRunsTest.RunDrawDetail RunDetail)
        {
            if (plugin is MultipleRunsTest.MultipleRunsTestViewModel multipleRunsVm)
            {
                MultipleRunsTest.ResultGridAreaViewModel relevantResultGrid = multipleRunsVm.ResultGrids.Find(c => c.IsEmpty == false && c.Session.SessionKey == RunDetail.SessionKey);
                MultipleRunsTest.TestRunResultBase myRun = relevantResultGrid?.ResultItems.FirstOrDefault(c => c.Run == RunDetail.Run);

                if (myRun != null)
                {
                    KeyValuePair<TimeSeconds, Position> kvpRunStart = new KeyValuePair<TimeSeconds, Position>();
                    KeyValuePair<TimeSeconds, Position> kvpRunEnd = new KeyValuePair<TimeSeconds, Position>();
                    // Positions of the whole session keyed by time; the run is cut out of them
                    // below.
                    var positions = SessionManager.SessionBaseExtension.GetPositions(SessionManager.SessionsMaster.Instance.GetSession(plugin?.HostId, RunDetail.SessionKey), out var _);
                    // Samples inside the run's time range, inclusive at both ends.
                    List<KeyValuePair<TimeSeconds, Position>> MyData = positions.Where(c => c.Key >= myRun.StartTime && c.Key <= myRun.EndTime).Select(d => new KeyValuePair<TimeSeconds, Position>(d.Key, d.Value)).ToList();
                    // When the start falls between samples, the last sample before it is kept so a
                    // point can be interpolated at that time; if the start is an exact sample, the
                    // key stays default and no point is added.
                    if (!positions.ContainsKey(myRun.StartTime))
                    {
                        //If the runStart was in the middle somewhere, then we must interpolae a point for the start
                        kvpRunStart = positions.LastOrDefault(c => c.Key < myRun.StartTime);
                    }
                    if (!positions.ContainsKey(myRun.EndTime))
                    {
                        //If the runEnd was in the middle somewhere, then we must interpolae a point for the end
                        kvpRunEnd = positions.FirstOrDefault(c => c.Key > myRun.EndTime);
                    }

                    // Linear interpolation between the sample before the start and the first
                    // sample inside the run. Example: samples at 10.0 s and 11.0 s with the start
                    // at 10.4 s give required 0.4, available 0.6 and ratio 0.4, so the new point
                    // lies 40% of the way along.
                    if (MyData.Count != 0 && Melmevo.Core.Maths.Compare(kvpRunStart.Key, default(TimeSeconds)) != ValueIs.Equal)
                    {
                        double available = MyData[0].Key - myRun.StartTime;
                        double required = myRun.StartTime - kvpRunStart.Key;
                        var ratio = required / (required + available);

                        var diffEast = (MyData[0].Value.XYPoint.Value.East - kvpRunStart.Value.XYPoint.Value.East);
                        var newEast = kvpRunStart.Value.XYPoint.Value.East + diffEast * ratio;

                        var diffNorth = (MyData[0].Value.XYPoint.Value.North - kvpRunStart.Value.XYPoint.Value.North);
                        var newNorth = kvpRunStart.Value.XYPoint.Value.North + diffNorth * ratio;

                        MyData.Insert(0, new KeyValuePair<TimeSeconds, Position>(myRun.StartTime, new Position(null, new LocalTangentPlane(newNorth, newEast, 0), null)));
                    }
                    // Same interpolation at the end, with the ratio measured from the last sample
                    // inside the run: samples at 20.0 s and 21.0 s with the end at 20.25 s give
                    // ratio 0.25.
                    if (MyData.Count != 0 && kvpRunEnd.Key != default(TimeSeconds))
                    {
                        double available = myRun.EndTime - MyData[^1].Key;
                        double required = kvpRunEnd.Key - myRun.EndTime;
                        var ratio = available / (available + required);

                        var diffEast = (kvpRunEnd.Value.XYPoint.Value.East - MyData[^1].Value.XYPoint.Value.East);
                        var newEast = MyData[^1].Value.XYPoint.Value.East + diffEast * ratio;

                        var diffNorth = (kvpRunEnd.Value.XYPoint.Value.North - MyData[^1].Value.XYPoint.Value.North);
                        var newNorth = MyData[^1].Value.XYPoint.Value.North + diffNorth * ratio;

                        MyData.Add(new KeyValuePair<TimeSeconds, Position>(myRun.EndTime, new Position(null, (LocalTangentPlane)new Melmevo.DataSource.LocalTangentPlane(newNorth, newEast, 0), null)));
                    }


                    if (orientBasedonHeadingOfFirstSample && !rotationAngle.HasValue)
                    {
                        // The heading comes from the first sample of the whole session that has
                        // one, not from the run's own start, and that sample's position becomes
                        // the rotation centre.
                        var FirstItem = positions.FirstOrDefault(c => c.Value.Heading != null);
                        if (FirstItem.Value.Heading != null)
                        {
                            rotationAngle = FirstItem.Value.Heading;

                            rotationCentre = new Point(FirstItem.Value.XYPoint.Value.East, FirstItem.Value.XYPoint.Value.North);
                        }
                    }

                    if (MyData.Count != 0)
                    {
                        var points = MyData.Select(c => new Point(c.Value.XYPoint.Value.East, c.Value.XYPoint.Value.North)).ToList();

                        if (rotationAngle.HasValue)
                        {
                            List<Point> rotated = new List<Point>();
                            foreach (Point pt in points)
                            {
                                // Each point is copied before it is rotated about rotationCentre
                                // by rotationAngle.
                                Point n = new Point(pt.X, pt.Y);
                                Geometry.RotatePoint(ref n, rotationCentre, rotationAngle.Value);
                                rotated.Add(n);
                            }
                            points = rotated;
                        }

                        points.ForEach(pt =>
                        {
                            //We calc these so we can comput the minimal rectangle to encompass the resulting image
                            if (pt.X < xmin) xmin = pt.X;
                            if (pt.X > xmax) xmax = pt.X;
                            if (pt.Y < ymin) ymin = pt.Y;
                            if (pt.Y > ymax) ymax = pt.Y;
                        });

                        // Runs whose time range holds no samples are not queued and do not affect
                        // the bounds.
                        toDraw.Add(new DrawDetail(RunDetail, points));
                    }
                }
            }
        }
    }
}
