/*
 * Builds the WPF shapes for a cursor's dimensions on a DrawingBoard canvas and moves them each
 * time the cursor moves. The constructor turns each CursorDimension into a Polygon or Polyline.
 * Each polygon vertex also gets a hidden Ellipse marker and a TextBlock label. Everything is
 * tagged with the dimension Id, and vertex items with "Id:label", so later passes can find them
 * again. SetCentrePoint takes either a map point, which it first resolves to a local tangent-plane
 * position, a canvas point and a heading, or those values directly. It then rebuilds every shape's
 * points around the canvas centre, rotates them, and places the vertex markers and labels.
 * Properties expose the shape, marker and label lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.WPF.Utilities;
using Point = System.Windows.Point;
using DpiHelper = Melmevo.WPF.Utilities.DpiHelper;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Holds the canvas shapes for one cursor. The same Tag strings are reused across the shape,
    /// vertex and label lists, and SetCentrePoint relies on them to match items back to their
    /// dimension.
    /// </summary>
    public class CursorShape
    {
        /// <summary>
        /// Contains one Polygon or Polyline per dimension, tagged with the dimension Id. It is
        /// filled only by the constructor.
        /// </summary>
        private List<Shape> shapesOfThisCursor;
        /// <summary>
        /// Contains one vertex marker per polygon point, tagged "Id:vertexlabel". Markers start
        /// collapsed and are shown only by SetCentrePoint.
        /// </summary>
        private List<Ellipse> verticesOfPolygon;
        private const string CrossLine1ID = "L1";
        private const string CrossLine2ID = "L2";
        /// <summary>
        /// The dimension list passed in by the caller. It is kept as the same instance and
        /// enumerated again on every SetCentrePoint call.
        /// </summary>
        private List<CursorDimension> dimensions;
        /// <summary>
        /// When true, no Polylines are built. SetCentrePoint then takes the first shape and first
        /// label for a polygon instead of matching by Id.
        /// </summary>
        private bool realTimeTracking;
        private string decription;
        private DrawingBoard parent;
        private List<TextBlock> labelsOfVertices;
        private Dictionary<string, Size> labelsOfVerticesSize;
        /// <summary>
        /// Stays null unless at least one polygon with a label was built.
        /// </summary>
        private List<TextBlock> labelsOfThisCursor;

        /// <summary>
        /// Shapes are built once here; SetCentrePoint only rewrites their points and transforms, so
        /// dimensions added to the list later get no shape.
        /// </summary>
        internal CursorShape(string lineDescription, List<CursorDimension> dimensions, DrawingBoard parent, bool realTimeTracking = false)
        {
            decription = lineDescription;
            this.parent = parent;
            shapesOfThisCursor = new List<Shape>();
            this.dimensions = dimensions;
            this.realTimeTracking = realTimeTracking;
            verticesOfPolygon = new List<Ellipse>();
            labelsOfVertices = new List<TextBlock>();
            foreach (var dimension in this.dimensions)
            {
                if (dimension.IsPolygon)
                {
                    // A Polygon is created only when there are at least three points and a brush.
                    // Vertex markers and labels below are still created for every point, even when
                    // no polygon was made.
                    if (dimension.PointsShape.Count >= 3 && dimension.Brush != null)
                    {
                        // Distance dimensions are filled with the stroke colour at alpha 128, so
                        // the area is half transparent. Other types are filled with the stroke
                        // brush itself.
                        SolidColorBrush fillBrush = dimension.UnitType == MovableThumbComponent.VariableType.Distance
                            ? new SolidColorBrush(Color.FromArgb(128, dimension.Brush.Color.R, dimension.Brush.Color.G, dimension.Brush.Color.B))
                            : dimension.Brush;
                        shapesOfThisCursor.Add(new Polygon()
                        {
                            StrokeThickness = dimension.Thickness,
                            Stroke = dimension.Brush,
                            Tag = dimension.Id,
                            Fill = fillBrush
                        });
                        if (!string.IsNullOrEmpty(dimension.Label))
                        {
                            if (labelsOfThisCursor == null)
                            {
                                // Created lazily on the first labelled polygon.
                                labelsOfThisCursor = new List<TextBlock>();
                            }
                            //https://social.msdn.microsoft.com/Forums/en-US/606c8690-687e-4bf4-8e1c-f4e1321bbf3c/wpf-textblock-size-to-content?forum=wpf
                            labelsOfThisCursor.Add(
                                new TextBlock()
                                {
                                    Text = dimension.Label,
                                    Tag = dimension.Id,
                                    LayoutTransform = new ScaleTransform()
                                    {
                                        ScaleY = parent.ScaleYNonUI
                                    }
                                });
                        }
                    }
                    // Each point's vertexlabel becomes part of the Tag, so duplicate labels within
                    // one dimension map to the same tag and Find returns only the first match.
                    foreach ((string vertexlabel, Point point) in dimension.PointsShape)
                    {
                        verticesOfPolygon.Add(new Ellipse()
                        {
                            Stroke = Brushes.Black,
                            Fill = Brushes.Black,
                            Width = 5,
                            Height = 5,
                            Visibility = Visibility.Collapsed,
                            Tag = dimension.Id + ":" + vertexlabel
                        });
                        if (labelsOfVertices == null)
                        {
                            labelsOfVertices = new List<TextBlock>();
                        }

                        //https://github.com/dotnet/wpf/issues/859
                        //https://docs.microsoft.com/en-us/windows/win32/hidpi/high-dpi-improvements-for-desktop-applications
                        //https://docs.microsoft.com/en-us/dotnet/api/system.windows.presentationsource.getcompositiontargetcore
                        //how to scale the textblock according to dpi.
                        FormattedText formattedText = new FormattedText(
                            vertexlabel,
                            System.Globalization.CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Segoe UI"),
                            12,
                            Brushes.Black,
                            VisualTreeHelper.GetDpi(this.parent).PixelsPerDip);
                        // The vertex label uses the same "Id:vertexlabel" tag as its Ellipse, so
                        // ShowVertices can pair them.
                        labelsOfVertices.Add(
                            new TextBlock()
                            {
                                Text = vertexlabel,
                                Tag = dimension.Id + ":" + vertexlabel,
                                LayoutTransform = new ScaleTransform()
                                {
                                    ScaleY = parent.ScaleYNonUI
                                }
                            });
                    }
                }
                else if (!realTimeTracking)
                {
                    // Non-polygon dimensions get a Polyline only when not tracking in real time.
                    // Otherwise SetCentrePoint finds no shape for them and skips them.
                    shapesOfThisCursor.Add(new Polyline()
                    {
                        StrokeThickness = dimension.Thickness,
                        Stroke = dimension.Brush,
                        Tag = dimension.Id
                    });
                }
            }
        }

        /// <summary>
        /// Resolves a map point into a local tangent-plane position relative to mapReference, a
        /// canvas point and a heading, then hands them to the overload below. A null point leaves
        /// the shapes untouched.
        /// </summary>
        public void SetCentrePoint(DrawingBoardPoint cursorPointOnMap, Geodetic mapReference, Ecef mapReferenceEcef, bool linkedPoint = false)
        {
            if (cursorPointOnMap != null)
            {
                // NED offset of the point's own reference from the map reference. It is only used
                // in the last fallback below.
                var distanceFromMapReference = cursorPointOnMap.Reference.ToEcefEGM96().ToNed(mapReference, mapReferenceEcef);
                LocalTangentPlane? mapPointReferenceInLocalTP = null;
                var referenceOnMap = cursorPointOnMap.Reference;
                // Same reference: the point's Location is already relative to the map reference.
                // Otherwise a known lat/long is converted directly.
                if (referenceOnMap.Equals(mapReference))
                {
                    mapPointReferenceInLocalTP = cursorPointOnMap.Location;
                }
                else if (cursorPointOnMap.LatLongLocation != null)
                {
                    mapPointReferenceInLocalTP = cursorPointOnMap.LatLongLocation.Value.ToEcefEGM96().ToNed(mapReference, mapReferenceEcef);
                }
                else
                {
                    // Without lat/long, the reference offset is added to Location only when its 2D
                    // distance from the origin is under 100000. A larger offset is replaced by a
                    // zero plane, so Location is used as is.
                    mapPointReferenceInLocalTP = cursorPointOnMap.Location + (distanceFromMapReference.Distance2DFrom(new LocalTangentPlane()) < 100000 ? distanceFromMapReference : new LocalTangentPlane());
                }
                DrawingBoard.RotationParams rotation = parent.GetMapRotation(mapReference, mapReferenceEcef, parent.CentreOnCursor);
                var ctrPt = parent.ConvertMapPointToCanvasPoint(mapReference, mapReferenceEcef, mapPointReferenceInLocalTP,
                parent.ShowMap, cursorPointOnMap.LatLongLocation, false, rotation);
                double? deltaFromNorthBearingWhileRotation = null;
                if (parent.OrientNorth && parent.ShowMap)
                {
                    // With north-up and the map shown, the heading is corrected by the map
                    // rotation. If rotation is null, the raw heading is used.
                    deltaFromNorthBearingWhileRotation = rotation?.GetDelta(cursorPointOnMap.HeadingInDegree ?? 0) ?? cursorPointOnMap.HeadingInDegree;
                }
                // The delta is negated. When it is null, the negation is also null, so the raw
                // heading or 0 is used instead.
                SetCentrePoint(mapReference, mapReferenceEcef, mapPointReferenceInLocalTP,
                ctrPt, -deltaFromNorthBearingWhileRotation ?? cursorPointOnMap.HeadingInDegree ?? 0);
            }
        }

        /// <summary>
        /// For each dimension, rebuilds its point collection around centrePointInCanvas and applies
        /// a rotation. It also positions the vertex markers, vertex labels and area label. With a
        /// null canvas centre, the points are cleared and nothing is drawn.
        /// </summary>
        public void SetCentrePoint(Geodetic? localReference, Ecef? localEcef, LocalTangentPlane? centrePointXYFromMapReference, Point? centrePointInCanvas, double? headingInDegree)
        {
            foreach (var dimension in dimensions)
            {
                Shape shapeToDraw;
                TextBlock labelToDraw = null;
                PointCollection points;
                if (dimension.IsPolygon)
                {
                    Polygon polyShape;
                    if (realTimeTracking)
                    {
                        // Real-time mode takes the first shape and label without checking the Id.
                        polyShape = shapesOfThisCursor.Count > 0 ? shapesOfThisCursor[0] as Polygon : null;
                        if (!string.IsNullOrEmpty(dimension.Label))
                        {
                            labelToDraw = LabelsOfThisCursor.Count > 0 ? LabelsOfThisCursor[0] : null;
                        }
                    }
                    else
                    {
                        polyShape = shapesOfThisCursor.Find(d => (string)d.Tag == dimension.Id) as Polygon;
                        if (!string.IsNullOrEmpty(dimension.Label))
                        {
                            labelToDraw = labelsOfThisCursor.Find(d => (string)d.Tag == dimension.Id);
                        }
                    }
                    if (polyShape == null)
                    {
                        // A missing polygon ends the whole call, so later dimensions in the list
                        // are not updated either. A missing polyline only skips that one
                        // dimension.
                        return;
                    }
                    points = polyShape.Points;
                    shapeToDraw = polyShape;
                }
                else
                {
                    Polyline shape = shapesOfThisCursor.Find(d => (string)d.Tag == dimension.Id) as Polyline;
                    if (shape == null) { continue; }
                    points = shape.Points;
                    shapeToDraw = shape;
                }
                // Points are cleared first so repeated calls replace the outline rather than
                // append to it.
                points.Clear();
                if (centrePointInCanvas != null)
                {
                    double? deltaFromNorthBearingWhileRotation = null;
                    if (headingInDegree.HasValue)
                    {
                        // Example: heading 90 and OrientationInDegree 30 give a delta of 60. The
                        // shape is then rotated by -60 degrees about the canvas centre point.
                        deltaFromNorthBearingWhileRotation = headingInDegree - dimension.OrientationInDegree;
                        if (shapeToDraw != null)
                        {
                            shapeToDraw.RenderTransform = new RotateTransform(-deltaFromNorthBearingWhileRotation.Value, centrePointInCanvas.Value.X, centrePointInCanvas.Value.Y);
                        }
                    }
                    if (parent.ShowMap)
                    {
                        // Distance points are in metres and are divided by metres per pixel. The
                        // resolution is 0 for other types but is not used for them.
                        double pixelResolution = dimension.UnitType == MovableThumbComponent.VariableType.Distance
                            ? parent.GroundResolutionInMetres() : 0;
                        foreach ((string vertexlabel, Point point) dimensionShape in dimension.PointsShape)
                        {
                            Point pointInCanvas;
                            if (dimension.UnitType == MovableThumbComponent.VariableType.Distance)
                            {
                                // Canvas Y grows downward, so Y is subtracted. Example: centre
                                // (100,100), resolution 2 and point (10,4) give (105,98). Other
                                // types are added as canvas offsets unchanged.
                                pointInCanvas = new Point(centrePointInCanvas.Value.X + dimensionShape.point.X / pixelResolution,
                                centrePointInCanvas.Value.Y - dimensionShape.point.Y / pixelResolution);
                            }
                            else
                            {
                                pointInCanvas = new Point(centrePointInCanvas.Value.X + dimensionShape.point.X,
                                centrePointInCanvas.Value.Y + dimensionShape.point.Y);
                            }
                            points.Add(pointInCanvas);
                            ShowVertices(dimension.Id, dimensionShape.vertexlabel,pointInCanvas, deltaFromNorthBearingWhileRotation);
                         }
                    }
                    else
                    {
                        foreach ((string vertexlabel, Point point) dimensionShape in dimension.PointsShape)
                        {
                            Point? pointInCanvas;
                            if (dimension.UnitType == MovableThumbComponent.VariableType.Distance)
                            {
                                // Without the map, Distance points are placed in the tangent
                                // plane: X is added to East and Y is subtracted from North, then
                                // the plane point is converted to canvas. A null conversion drops
                                // that point.
                                LocalTangentPlane ptInlocalTP =
                                    new LocalTangentPlane(centrePointXYFromMapReference.Value.North - dimensionShape.point.Y,
                                    centrePointXYFromMapReference.Value.East + dimensionShape.point.X,
                                    centrePointXYFromMapReference.Value.Down);
                                pointInCanvas = parent.ConvertMapPointToCanvasPoint(localReference, localEcef, ptInlocalTP,
                                parent.ShowMap);
                            }
                            else
                            {
                                pointInCanvas = new Point(centrePointInCanvas.Value.X + dimensionShape.point.X,
                                    centrePointInCanvas.Value.Y + dimensionShape.point.Y);
                            }
                            if (pointInCanvas != null)
                            {
                                points.Add(pointInCanvas.Value);
                                ShowVertices(dimension.Id, dimensionShape.vertexlabel,pointInCanvas.Value, deltaFromNorthBearingWhileRotation);
                            }
                        }
                    }
                }
                // Places one vertex's marker and label. The markers are separate canvas items that
                // the shape's RenderTransform does not move, so the same rotation is applied to
                // their position by hand.
                void ShowVertices(string dimensionId, string label, Point ptToDraw, double? angleOfRotation)
                {
                    var expectedTag = dimensionId + ":" + label;
                    var vertexToShow = verticesOfPolygon.Find(c => (string)c.Tag == expectedTag);
                    var vertexLabelToDraw = LabelsOfVertices.Find(c => (string)c.Tag == expectedTag);
                    if (vertexToShow != null)
                    {
                        // Markers are shown only when the board asks for dimension points and
                        // MapWidth is below 100. Otherwise the marker and its label are collapsed.
                        if (parent.ShowCursorDimensionPoints && parent.MapWidth < 100)
                        {
                            if(angleOfRotation != null)
                            {
                                var pt = ptToDraw.ToMelmevoPoint();
                                // Rotates the vertex about the canvas centre by the negated delta,
                                // the same angle the shape's RotateTransform uses.
                                Melmevo.Maths.Geometry.RotatePoint(ref pt, centrePointInCanvas.Value.ToMelmevoPoint(), -angleOfRotation.Value);
                                ptToDraw = pt.ToWindowsPoint();
                            }
                            // Subtracting half the 5-pixel size centres the ellipse on the vertex.
                            Canvas.SetLeft(vertexToShow, ptToDraw.X - (vertexToShow.Width / 2));
                            Canvas.SetTop(vertexToShow, ptToDraw.Y - (vertexToShow.Height / 2));
                            vertexToShow.Visibility = Visibility.Visible;
                            vertexLabelToDraw.Visibility = Visibility.Visible;
                            var (Xoffset, YOffset) = GetLabelOffsetForVertices(ptToDraw, centrePointInCanvas.Value, false);
                            Canvas.SetLeft(vertexLabelToDraw, Xoffset + ptToDraw.X);
                            Canvas.SetTop(vertexLabelToDraw, YOffset + ptToDraw.Y);
                        }
                        else
                        {
                            vertexToShow.Visibility = Visibility.Collapsed;
                            vertexLabelToDraw.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                // The label is centred on the mean of the outline points, measured with
                // FormattedText, and shifted 15 units down.
                if (labelToDraw != null && points.Count > 0)
                {
                    //https://social.msdn.microsoft.com/Forums/vstudio/en-US/3fc47e5c-ff22-4b3a-b177-e8f32514e5fd/how-to-center-a-wpf-textblock-inside-a-canvas?forum=wpf
                    double averageX = points.Average(c => c.X);
                    double averageY = points.Average(c => c.Y);
                    var formattedText = new FormattedText(labelToDraw.Text, System.Globalization.CultureInfo.CurrentUICulture, labelToDraw.FlowDirection,
                        new Typeface(labelToDraw.FontFamily, labelToDraw.FontStyle, labelToDraw.FontWeight, labelToDraw.FontStretch), labelToDraw.FontSize, labelToDraw.Foreground, DpiHelper.PixelsPerDip);
                    // Example: points (0,0), (20,0) and (10,30) average to (10,10). A 40-wide,
                    // 16-high text then goes at left -10 and top 17.
                    Canvas.SetLeft(labelToDraw, averageX - (formattedText.Width / 2));
                    Canvas.SetTop(labelToDraw, averageY - (formattedText.Height / 2) + 15);
                }
            }
        }

        /// <summary>
        /// Picks a label offset that pushes a vertex label away from the shape centre. online
        /// chooses a second, wider set of offsets.
        /// </summary>
        internal (double xOffset, double yOffset) GetLabelOffsetForVertices(Point vertex, Point centrePt, bool online)
        {
            //https://dba.stackexchange.com/questions/39152/maximizing-meandis-lanjal-and-fidgetyness-for-multi-line-string-labels-with-post
            //https://stackoverflow.com/questions/35842890/how-to-get-dpi-aware-window-width-in-wpf?rq=1
            bool isCentreRightOrLeftOfVertex = centrePt.X > vertex.X;
            // Example: vertex (50,50), centre (100,100) and online false give a centre to the
            // right and below, so the offset is (-10,-15), up and left of the vertex. With online
            // true and the centre up-left, the offset is (5,15).
            bool isCentreBelowOrAboveVertex = centrePt.Y > vertex.Y;
            (int xOffset, int yOffset) offsets = online ? 
                ((isCentreRightOrLeftOfVertex ? -15 : 5), (isCentreBelowOrAboveVertex ? -5 : 15)) : ((isCentreRightOrLeftOfVertex ? -10 : 2), (isCentreBelowOrAboveVertex ? -15 : 2));
            return (offsets.xOffset, offsets.yOffset);
        }

        /// <summary>
        /// Returns the live list, so any change a caller makes is seen by SetCentrePoint's lookups.
        /// </summary>
        public List<Shape> ShapesOfThisCursor
        {
            get
            {
                return shapesOfThisCursor;
            }
        }

        public List<Ellipse> VerticesOfPolygon
        {
            get
            {
                return verticesOfPolygon;
            }
        }

        public List<TextBlock> LabelsOfVertices
        {
            get
            {
                return labelsOfVertices;
            }
        }

        /// <summary>
        /// Null when no labelled polygon was built.
        /// </summary>
        public List<TextBlock> LabelsOfThisCursor
        {
            get
            {
                return labelsOfThisCursor;
            }
        }

        /// <summary>
        /// The description passed to the constructor, unchanged.
        /// </summary>
        public string Decription
        {
            get
            {
                return decription;
            }
        }
    }
}
