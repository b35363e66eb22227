/*
 * Holds the settings, shared state and property-change callbacks of a WPF user control that draws
 * data over an optional map layer on a canvas. Most callbacks copy a dependency property into a
 * plain "NonUI" property, so the value can be read without touching the DependencyObject. The
 * central path is ShowMapsChanged: it recomputes ShowMap and converts the on-screen map corners
 * between local tangent plane positions and latitude/longitude against the shared reference. It
 * then either builds a new MapLayer whose visibility is bound to ShowMap and MapReady, or clears
 * the old layer under drawasyncLocker and redraws. Aerial and road maps are kept mutually
 * exclusive through a suppression flag, and rotation, cursor clearing and popup placement helpers
 * adjust the same shared state before calling Draw.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Core.Win.Model;
using Melmevo.DataSource.Win;
using Melmevo.DataSource.Win.Model.BespokeFile.Class;
using Melmevo.DataSource.Win.View.Helpers;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls.ProgressIndicator;
using Melmevo.WPF.Controls.RulerControl;
using Melmevo.WPF.ManipulateBitmap;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Utilities.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Polygon = System.Windows.Shapes.Polygon;
using Polyline = System.Windows.Shapes.Polyline;

namespace Melmevo.WPF.Controls
{
    public partial class DrawingBoard : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Constants

        private const int MaxChunkSize = 10000;

        internal const double DistanceToleranceToDrawTwoPolylinesRelativelyInMetres = 100000; //intial line is drawn for 100 kms and that will be scaled whilst zooming in.

        /// <summary>
        /// When zooming to full extent, maps less than this extent will leave the map with an invisible bounding box.
        /// </summary>
        internal const double HighZoomMinimumMapWidthInMetres = 100;

        /// <summary>
        /// 5 * 1000 = 5000 milliseconds, so five seconds.
        /// </summary>
        const int PopupClosingTimeInMilliSeconds = 5 * 1000;

        /// <summary>
        /// Minimum distance (in pixels) that a cursor must be from an element (a point on a polyline
        /// or a point in a polygon polyline) for that element to be selected.
        /// </summary>
        private const double DistanceToleranceForMouseClickSelectionInPixels = 5;
        private const string BingMapLicenseKey = "YOUR_BING_MAPS_KEY";
        private const double MinPolygonSidePercent = 2; //The minimum percent of drawboard width or height which should be there along with the aspect ratio to be retained.

        #endregion

        #region private Member Variables.
        /// <summary>
        /// Set only around the ShowRoadMap = false assignment in ShowArialPhotoChanged. While it is
        /// true, ShowMapsChanged returns right after recomputing ShowMap, so that pass skips the
        /// notification and the map rebuild.
        /// </summary>
        bool showbingmappropertychangedByControl;
        private DrawingBoardPolyline measurementLine = null;

        /// <summary>
        /// Six display layers: each Image here shares its layer name with one of the six
        /// WriteableBitmap fields below (scale, main, regions, marker lines, tracking, labels).
        /// </summary>
        private System.Windows.Controls.Image imgForScale;
        private System.Windows.Controls.Image mainImage;
        private System.Windows.Controls.Image imgForRegions;
        private System.Windows.Controls.Image imgForMarkerLines;
        private System.Windows.Controls.Image imgForTracking;
        private System.Windows.Controls.Image imgForLabels;

        private WriteableBitmap writeableBmpForScale;
        private WriteableBitmap writeableBmp;
        private WriteableBitmap writeableBmpForRegions;
        private WriteableBitmap writeableBmpForMarkerLines;
        private WriteableBitmap writeableBmpForTracking;
        private WriteableBitmap writeableBmpForLabels;

        /// <summary>
        /// Unnamed tuple of a Guid, a string and a list of canvas points for each marker line.
        /// </summary>
        private List<(Guid, string, List<Point>)> markerLinesCanvasPoints;

        /// <summary>
        /// Created in the constructor, anchored to myCanvas at the mouse position, and closed at
        /// start.
        /// </summary>
        System.Windows.Controls.ToolTip canvasToolTip;
        private string orientationTrackPointId;
        /// <summary>
        /// Null until a pair of canvas points for the measurement line has been stored.
        /// </summary>
        private (Point, Point)? measurmentLineCanvasPoint = null;

        // Flags and objects created to get around problems received
        // when using the mouse capture functions for the measurement line.
        // Some are avoidable, others are not based on current control architecture.
        private bool measureModeMouseOverStartPoint = false;
        private bool measureModeMouseOverEndPoint = false;
        private bool measureModeDraggingStartPoint = false;
        private bool measureModeDraggingEndPoint = false;
        #endregion

        #region Public Members
        /// <summary>
        /// When non-null, ShowMapsChanged puts each newly built map layer into this control's
        /// Content. When it is null, the layer is created but not hosted.
        /// </summary>
        private System.Windows.Controls.ContentControl satelliteImageControl;

        /// <summary>
        /// Canvas width over height, for example 800 / 400 = 2. Before layout ActualHeight is 0, so
        /// the double division gives Infinity, or NaN when both sizes are 0, and no exception is
        /// thrown.
        /// </summary>
        public double AspectRatio
        {
            get { return myCanvas.ActualWidth / myCanvas.ActualHeight; }
        }

        private System.Windows.Documents.AdornerLayer rubberBandLayer; //For displaying measure line

        RubberBandAdorner rubberBandAdorner;
        ElasticLineAdorner measureAdorner;
        DraggingPointAdorner draggingPointAdorner;
        #endregion

        #region Dependency Variables
        /// <summary>
        /// GetValue on a DependencyObject must run on its dispatcher thread, so the value is copied
        /// into a plain property that can be read from any thread. The other "NonUI" callbacks
        /// follow the same pattern.
        /// </summary>
        private static void DefaultZoomExtentBufferFactorChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.DefaultZoomExtentBufferFactorNonUI = thisControl.DefaultZoomExtentBufferFactor;
        }

        /// <summary>
        /// Stays 1 until the dependency property first changes.
        /// </summary>
        double DefaultZoomExtentBufferFactorNonUI { get; set; } = 1;

        private static void HeatMapRadiusChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.HeatMapRadiusNonUI = thisControl.HeatMapRadius;
        }

        /// <summary>
        /// Stays 0 until the first HeatMapRadius change is mirrored here.
        /// </summary>
        private double HeatMapRadiusNonUI { get; set; }
        public double? HeatMapMaxVal
        {
            get { return (double?)this.GetValue(HeatMapMaxValProperty); }
            set { this.SetValue(HeatMapMaxValProperty, value); }
        }
        public double? HeatMapMinVal
        {
            get { return (double?)this.GetValue(HeatMapMinValProperty); }
            set { this.SetValue(HeatMapMinValProperty, value); }
        }
        public double HeatMapRadius
        {
            get { return (double)this.GetValue(HeatMapRadiusProperty); }
            set { this.SetValue(HeatMapRadiusProperty, value); }
        }
        private static void HeatMapStartColourChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = (DrawingBoard)d;
            thisControl.HeatMapStartColourNonUI = thisControl.HeatMapStartColour;
        }

        private (double r, double g, double b) HeatMapStartColourNonUI { get; set; }

        /// <summary>
        /// Stored boxed as a value tuple of three doubles. The getter's cast throws if a value of
        /// any other type was stored.
        /// </summary>
        public (double r, double g, double b) HeatMapStartColour
        {
            get { return ((double r, double g, double b))this.GetValue(HeatMapStartColourProperty); }
            set { this.SetValue(HeatMapStartColourProperty, value); }
        }
        private static void HeatMapEndColourChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.HeatMapEndColourNonUI = thisControl.HeatMapEndColour;
        }

        private (double r, double g, double b) HeatMapEndColourNonUI { get; set; }
        public (double r, double g, double b) HeatMapEndColour
        {
            get { return ((double r, double g, double b))this.GetValue(HeatMapEndColourProperty); }
            set { this.SetValue(HeatMapEndColourProperty, value); }
        }
        public bool ShowDirectionArrow
        {
            get { return (bool)GetValue(ShowDirectionArrowProperty); }
            set { SetValue(ShowDirectionArrowProperty, value); }
        }
        /// <summary>
        /// Keeps no copy. It raises notifications for RulerColWidth and RulerRowHeight so bindings
        /// read those properties again after the ruler toggles.
        /// </summary>
        private static void ShowRulerChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.PropertyChanged.Raise(thisControl, "RulerColWidth");
            thisControl.PropertyChanged.Raise(thisControl, "RulerRowHeight");
        }

        /// <summary>
        /// Mirrors ShowScale, then raises the same two ruler-size notifications as
        /// ShowRulerChanged.
        /// </summary>
        private static void ShowScaleChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.ShowScaleNonUI = thisControl.ShowScale;
            thisControl.PropertyChanged.Raise(thisControl, "RulerColWidth");
            thisControl.PropertyChanged.Raise(thisControl, "RulerRowHeight");
        }

        /// <summary>
        /// Turning the aerial photo on forces ShowRoadMap off, with the suppression flag raised so
        /// that nested change does no rebuild. The finally block resets the flag even if the setter
        /// throws. Turning it off leaves ShowRoadMap as it is. The rebuild then runs once, through
        /// ShowMapsChanged, with the final pair of flags.
        /// </summary>
        private static void ShowArialPhotoChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            if (thisControl.ShowAerialPhoto)
            {
                thisControl.showbingmappropertychangedByControl = true;
                try
                {
                    thisControl.ShowRoadMap = false;
                }
                finally { thisControl.showbingmappropertychangedByControl = false; }
            }
            ShowMapsChanged(d, e);
        }


        /// <summary>
        /// Rebuilds map state whenever a map toggle changes. Corner positions are synced in one of
        /// two directions, cached ground measures are reset, and then a map layer is either created
        /// or cleared.
        /// </summary>
        private static void ShowMapsChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard ctl = (DrawingBoard)d;
            // Marked not ready first; any layer bound to MapReady is hidden while the rebuild
            // runs.
            ctl.MapReady = false;
            ctl.ShowMap = ctl.ShowAerialPhoto || ctl.ShowRoadMap;
            // Reached when the aerial-photo handler itself clears ShowRoadMap; that handler calls
            // this method again afterwards.
            if (ctl.showbingmappropertychangedByControl)
                return;

            ctl.PropertyChanged.Raise(ctl, "ShowMap");

            // If mapCentrePointOnScreen is null, the null-conditional call leaves
            // mapCentreLatLongOnScreen null.
            if (ctl.ShowMap && ctl.reference.HasValue)
                ctl.mapCentreLatLongOnScreen = ctl.mapCentrePointOnScreen?.ToEcefEGM96(ctl.reference.Value).ToGeodeticEGM96();

            // The cached ground resolution, the per-degree distances and the heading-smoothing
            // state are reset on every map toggle, including a toggle to no map.
            ctl.currentGroundLatDistancePerDegreeInMetre = null;
            ctl.currentGroundLongDistancePerDegreeInMetre = null;
            ctl.currentGroundResolution = null;
            ctl.targetHeading = null;
            ctl.headingShiftStep = 0;
            // The lower-left corner is read with .Value inside, so it must be set whenever the
            // top-right corner is; otherwise an InvalidOperationException is thrown.
            if (ctl.reference.HasValue && ctl.mapTopRightCornerOnScreen.HasValue)
            {
                Ecef ecef;
                if (ctl.ShowMap)
                {
                    // With a map shown, the screen corners, held as local tangent plane offsets
                    // from the reference, are the source, and their latitude/longitude is derived
                    // from them through ECEF.
                    ctl.mapTopRightCornerLatLongOnScreen = (ecef = ctl.mapTopRightCornerOnScreen.Value.ToEcefEGM96(ctl.reference.Value)).ToGeodetic(); //Find the original lat longs of the corners of the Map.
                    ctl.mapLowerLeftCornerLatLongOnScreen = (ecef = ctl.mapLowerLeftCornerOnScreen.Value.ToEcefEGM96(ctl.reference.Value)).ToGeodetic();
                    // Width and height are east and north spans. For example, top-right east 600
                    // and lower-left east -400 give mapWidth 1000.
                    ctl.mapWidth = ctl.mapTopRightCornerOnScreen.Value.East - ctl.mapLowerLeftCornerOnScreen.Value.East;
                    ctl.mapHeight = ctl.mapTopRightCornerOnScreen.Value.North - ctl.mapLowerLeftCornerOnScreen.Value.North;
                }
                else if (ctl.map != null && ctl.reference != null && ctl.referenceEcef != null)
                {
                    ctl.mapTopRightCornerLatLongOnScreen = ctl.map.TopRightLatLong(ctl.reference.Value);
                    ctl.mapLowerLeftCornerLatLongOnScreen = ctl.map.BottomLeftLatLong(ctl.reference.Value);
                    // ToNed takes its reference arguments by ref, so the locals are reloaded from
                    // the fields before each call. Each conversion then starts from the stored
                    // reference and not from whatever the previous call left in them.
                    Geodetic referenceGeodetic = ctl.reference.Value;
                    ecef = ctl.referenceEcef.Value;
                    ctl.mapTopRightCornerOnScreen = ctl.mapTopRightCornerLatLongOnScreen.Value.ToNed(ref referenceGeodetic, ref ecef);
                    referenceGeodetic = ctl.reference.Value;
                    ecef = ctl.referenceEcef.Value;
                    ctl.mapLowerLeftCornerOnScreen = ctl.mapLowerLeftCornerLatLongOnScreen.Value.ToNed(ref referenceGeodetic, ref ecef);
                    ctl.mapWidth = ctl.mapTopRightCornerOnScreen.Value.East - ctl.mapLowerLeftCornerOnScreen.Value.East;
                    ctl.mapHeight = ctl.mapTopRightCornerOnScreen.Value.North - ctl.mapLowerLeftCornerOnScreen.Value.North;
                    // Zoom fits the whole map width into the available width. For example, 800 /
                    // 2000 = 0.4; a zero mapWidth gives Infinity.
                    ctl.zoomRatio = ctl.availableWidthForWholeMapCorrectingForAspectRatio / ctl.mapWidth;
                }
            }

            if (ctl.ShowMap)
            {
                // A new layer is built on every toggle, with its support chosen by matching
                // MapSupportType. The initializer runs after the constructor, so the final MapMode
                // follows ShowAerialPhoto even though the constructor is given Satellite.
                ctl.map = new MapLayer(MapLayer.AvailableMapSupports.FirstOrDefault(c => c.Key == ctl.MapSupportType), eMapMode.Satellite) { MapMode = ctl.ShowAerialPhoto ? eMapMode.Satellite : eMapMode.Road };
                ValueConverterGroup converter = new ValueConverterGroup();
                converter.Converters.Add(new LogicalAndConverter());
                converter.Converters.Add(new BoolToVisibilityConverter());

                // Visibility depends on both ShowMap and MapReady of this control, passed through
                // the AND converter and then the bool-to-visibility converter, with Hidden given
                // as the converter parameter.
                var multiBindings = new MultiBinding { Converter = converter, ConverterParameter = Visibility.Hidden };
                multiBindings.Bindings.Add(new Binding("ShowMap") { Source = ctl });
                multiBindings.Bindings.Add(new Binding("MapReady") { Source = ctl });
                ctl.map.SetBinding(VisibilityProperty, multiBindings);
                // Subscribed before MapReady becomes true, and MapReady is what lets the binding
                // show the layer, so a loaded-and-visible notification raised once it appears
                // still reaches map_Loaded.
                ctl.map.MapLoadedAndVisible += ctl.map_Loaded;
                ctl.MapReady = true;
                if (ctl.satelliteImageControl != null)
                {
                    ctl.satelliteImageControl.Content = ctl.map;
                }
            }
            else
            {
                // When hiding, the layer is dropped on the owning dispatcher while drawasyncLocker
                // is held. ShowMap is checked again there, so a layer recreated in the meantime by
                // a later toggle is not discarded. A redraw follows.
                Task.Run(async () =>
                {
                    lock (ctl.drawasyncLocker)
                        Core.Win.Helper.TryInvokeOnOwningDispatcher(ctl, () => { if (!ctl.ShowMap) ctl.map = null; });

                    Core.Win.Helper.TryInvokeOnOwningDispatcher(ctl, () => { ctl.Draw(false, false, false); });
                });
            }
        }

        /// <summary>
        /// Redraws once the map layer reports that it is loaded and visible.
        /// </summary>
        private void map_Loaded(object sender, EventArgs e)
        {
            Draw(false, false, false);
        }

        public bool HideMapRegions
        {
            get { return (bool)GetValue(HideMapRegionsProperty); }
            set { SetValue(HideMapRegionsProperty, value); }
        }
        /// <summary>
        /// Holds the value of OrientByTrackingPointHeading, which OrientNorthChanged copies in.
        /// </summary>
        internal bool OrientNorth { get; private set; }

        /// <summary>
        /// After the copy, the view is re-centred on the named cursor when one is set, and the
        /// board is redrawn either way.
        /// </summary>
        private static void OrientNorthChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.OrientNorth = thisControl.OrientByTrackingPointHeading;
            if (!string.IsNullOrEmpty(thisControl.CentreOnCursor))
            {
                thisControl.SetCentrePointBasedOnZoomRatioAndCursor(thisControl.reference, thisControl.referenceEcef, thisControl.CentreOnCursor);
            }
            thisControl.Draw(false, false, false);
        }

        /// <summary>
        /// Acts only when UsedInShell becomes true; setting it back to false does not restore the
        /// border or background.
        /// </summary>
        private static void OnUsedInShellChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            if (thisControl.UsedInShell)
            {
                thisControl.myBorder.Background = System.Windows.Media.Brushes.Transparent;
                thisControl.myBorder.BorderThickness = new Thickness(0);
                thisControl.BorderBrush = System.Windows.Media.Brushes.Transparent;
            }
        }

        public bool ShowCursorDimensionPoints
        {
            get { return (bool)GetValue(ShowCursorDimensionPointsProperty); }
            set { SetValue(ShowCursorDimensionPointsProperty, value); }
        }

        /// <summary>
        /// Removes the cursor shapes but keeps cursorPoints, so RefreshCursor can rebuild the
        /// cursors at the same points with the new dimensions.
        /// </summary>
        private static void DimensionsChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.ClearAllCursors(true);
            thisControl.RefreshCursor(thisControl.reference, thisControl.referenceEcef);
        }

        /// <summary>
        /// Walks cursorCrosses backwards because RemoveAt shifts later indices. Only cursors with
        /// non-null ShapesOfThisCursor are removed from the canvas and the list; others stay.
        /// VerticesOfPolygon and LabelsOfVertices are not null-checked, so they must be non-null
        /// whenever ShapesOfThisCursor is.
        /// </summary>
        private void ClearAllCursors(bool retainCursorPoint = false)
        {
            if (cursorCrosses != null)
            {
                for (int i = cursorCrosses.Count - 1; i >= 0; i--)
                {
                    if (cursorCrosses[i].ShapesOfThisCursor != null)
                    {
                        foreach (var shape in cursorCrosses[i].ShapesOfThisCursor)
                        {
                            myCanvas.Children.Remove(shape);
                        }
                        foreach (var shape in cursorCrosses[i].VerticesOfPolygon)
                        {
                            myCanvas.Children.Remove(shape);
                        }
                        foreach (var item in cursorCrosses[i].LabelsOfVertices)
                        {
                            myCanvas.Children.Remove(item);
                        }
                        if (cursorCrosses[i].LabelsOfThisCursor != null)
                            foreach (var item in cursorCrosses[i].LabelsOfThisCursor)
                            {
                                myCanvas.Children.Remove(item);
                            }
                        cursorCrosses.RemoveAt(i);
                    }
                }
            }
            // By default the cursor points are cleared too; cursorPoints may be null, hence the
            // null-conditional call.
            if (!retainCursorPoint)
                cursorPoints?.Clear();
        }

        private static void SelectedMarkerLineChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.SelectedMarkerLineNonUI = thisControl.SelectedMarkerLine;
        }

        private static void ScaleYChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.ScaleYNonUI = thisControl.ScaleY;
        }
        /// <summary>
        /// Stays -1 until the first ScaleY change is mirrored here.
        /// </summary>
        internal double ScaleYNonUI { get; private set; } = -1;

        /// <summary>
        /// Any change to the points, the polylines (next method) or the polygons (after that) drops
        /// the cached default-zoom centre points.
        /// </summary>
        private static void PointsChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.ClearDefaultZoomCentrePoints();
        }

        private static void PolylinesChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.ClearDefaultZoomCentrePoints();
        }

        private static void PolygonsChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.ClearDefaultZoomCentrePoints();
        }

        /// <summary>
        /// When CentreOnCursor goes from empty to a value, zoom is set so that 100 metres
        /// (HighZoomMinimumMapWidthInMetres) fill the available width. For example, 800 / 100 = 8,
        /// and a zero width gives 0, which is replaced by 1. A redraw runs only when the new value
        /// is non-empty, so clearing it does not redraw.
        /// </summary>
        private static void CentreOnCursorChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.CentreOnCursorNonUI = thisControl.CentreOnCursor;
            if (!string.IsNullOrEmpty(thisControl.CentreOnCursorNonUI))
            {
                if (string.IsNullOrEmpty((string)e.OldValue))
                {
                    thisControl.zoomRatio = thisControl.availableWidthForWholeMapCorrectingForAspectRatio / HighZoomMinimumMapWidthInMetres;
                    if (thisControl.zoomRatio == 0)
                        thisControl.zoomRatio = 1;
                }
                thisControl.SetCentrePointBasedOnZoomRatioAndCursor(thisControl.reference, thisControl.referenceEcef, thisControl.CentreOnCursor);
            }
            if (!string.IsNullOrEmpty((string)e.NewValue))
                thisControl.ApplyZoomAndRedraw(false, false);
        }

        /// <summary>
        /// Only changes the support of an existing layer. With no layer, the new type is picked up
        /// when ShowMapsChanged next builds one.
        /// </summary>
        private static void MapSupportTypeChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard ctl = (DrawingBoard)d;
            if (ctl?.map != null)
            {
                ctl.map.CurrentMapSupport = MapLayer.AvailableMapSupports.FirstOrDefault(c => c.Key == ctl.MapSupportType);
            }
        }

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DrawingBoard()
        {
            this.LoadViewFromUri("/Melmevo.WPF.Controls;component/drawingboard/drawingboard.xaml");
            isTouchDevice = Core.Win.Helper.IsTouchDevice;

            // The map tooltip popup gets its position from PlacePopup.
            MapTooltipPopupWindow.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlacePopup);
            SizeChanged += DrawingBoard_SizeChanged;
            canvasToolTip = new System.Windows.Controls.ToolTip();
            canvasToolTip.PlacementTarget = myCanvas;
            canvasToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            canvasToolTip.IsOpen = false;
        }

        /// <summary>
        /// Any resize closes the map tooltip.
        /// </summary>
        private void DrawingBoard_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ClearMapToolTip(null);
        }


        /// <summary>
        /// Returns one placement, offset from the target's top-left corner, that lines up the
        /// popup's right edge with the target's right edge. For example, a 300x200 target and a
        /// 100x50 popup give (200, -180). The vertical primary axis is the axis along which WPF
        /// moves the popup when a screen edge obstructs it.
        /// </summary>
        private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            // offset the popup based on the width and height
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, 20 - targetSize.Height), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }
        #endregion


        #region Properties

        public List<RealTimePoint> TrackingPoints
        {
            get { return (List<RealTimePoint>)GetValue(TrackingPointsProperty); }
            set { SetValue(TrackingPointsProperty, value); }
        }

        private List<RealTimePoint> TrackingPointsNonUI { get; set; }

        public DrawingBoardPolyline SelectedMarkerLine
        {
            get { return (DrawingBoardPolyline)GetValue(SelectedMarkerLineProperty); }
            set { SetValue(SelectedMarkerLineProperty, value); }
        }

        private DrawingBoardPolyline SelectedMarkerLineNonUI { get; set; }

        public Color SelectedMarkerLineColor
        {
            get { return (Color)GetValue(SelectedMarkerLineColorProperty); }
            set { SetValue(SelectedMarkerLineColorProperty, value); }
        }

        private static void SelectedMarkerLineColorChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DrawingBoard thisControl = (DrawingBoard)d;
            thisControl.SelectedMarkerLineColorNonUI = thisControl.SelectedMarkerLineColor;
        }

        /// <summary>
        /// Cyan until the first SelectedMarkerLineColor change is mirrored here.
        /// </summary>
        Color SelectedMarkerLineColorNonUI { get; set; } = Colors.Cyan;

        public PolygonDrawn PolygonDrawnAction
        {
            get { return (PolygonDrawn)GetValue(PolygonDrawnActionProperty); }
            set { SetValue(PolygonDrawnActionProperty, value); }
        }

        public eLeftMouseMode LeftMouseMode
        {
            get { return (eLeftMouseMode)GetValue(LeftMouseModeProperty); }
            set { SetValue(LeftMouseModeProperty, value); }
        }

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Canvas points abstracted from Points and Polygons
        /// </summary>
        private List<string> previousTrackingIds = new List<string>();
        private List<CanvasPointOfPolylineCollection> linePointsInCanvas = new List<CanvasPointOfPolylineCollection>();

        /// <summary>
        /// NaN until first set; any == comparison with NaN is false.
        /// </summary>
        private double lastVerticalUnit = double.NaN;
        private double lastHorizontalUnit = double.NaN;

        SyncLock trackingLocker = new SyncLock();

        /// <summary>
        /// Set by ShowMapsChanged when a map is hidden and by CentreOnCursorChanged; it is 1 before
        /// either runs.
        /// </summary>
        private double zoomRatio = 1;

        private Dictionary<string, List<RealTimePoint>> trackingPointsHistory = new Dictionary<string, List<RealTimePoint>>();
        private Dictionary<string, Geodetic> trackingPointsReference = new Dictionary<string, Geodetic>();
        #endregion

        #region Private Methods

        private bool cursorToRefreshForMouseDown;

        private double viewPortWidthInMetre;
        private double viewPortHeightInMetre;

        private System.DateTime mapDrawDateTime;

        /// <summary>
        /// OnMap positions in Ned terms
        /// </summary>
        private Point? dragStartCanvasControlPoint;

        private Point? dragMoveCanvasControlPoint;

        private Point? dragStartControlPoint;

        private LocalTangentPlane? dragStartPoint;

        /// <summary>
        /// This is the reference Geodetic that was either defaulted to the mean of the boundaries or set manually.
        /// </summary>
        private Geodetic? reference;

        /// <summary>
        /// This is the Ecef representation of the static reference property
        /// </summary>
        private Ecef? referenceEcef;

        #region Group these all together special manual property
        /// <summary>
        /// The screen centre and corners are kept both as local tangent plane offsets from the
        /// reference and as latitude/longitude. ShowMapsChanged derives one form from the other
        /// depending on whether a map is shown.
        /// </summary>
        private LocalTangentPlane? mapCentrePointOnScreen;
        private Geodetic? mapCentreLatLongOnScreen;

        /// <summary>
        /// East and north spans between the top-right and lower-left screen corners, set in
        /// ShowMapsChanged.
        /// </summary>
        private double mapWidth;
        private double mapHeight;

        private LocalTangentPlane? mapLowerLeftCornerOnScreen;
        private Geodetic? mapLowerLeftCornerLatLongOnScreen;
        private LocalTangentPlane? mapTopRightCornerOnScreen;
        private Geodetic? mapTopRightCornerLatLongOnScreen;

        private LocalTangentPlane? lowerLeftCornerOnWholeMap;
        private LocalTangentPlane? topRightCornerOnWholeMap;
        #endregion

        /// <summary>
        /// Defines the cursor as a point in the NED zeroed to the centre of the drawing board canvas. North is +Y.
        /// </summary>
        private LocalTangentPlane? manuallyClickedCursorLocation;

        private Geodetic manuallyClickedCursorGeodetic;

        /// <summary>
        /// Collection of points that horizontal and vertical cursor crosses on
        /// </summary>
        private List<DrawingBoardPoint> cursorPoints;

        /// <summary>
        /// The array index corresponds to a set of shapes representing a cursor. 
        /// The array includes horizontal line, vertical line, ellipses and internal labels if there are external labels.
        /// </summary>
        private List<CursorShape> cursorCrosses;

        /// <summary>
        /// Backing field for MapRotationAngle.
        /// </summary>
        double mapRotationAngle = 0;

        bool mapReady = false;

        #region Map Arrow Constants
        private const double ArrowHalfHeight = 5;
        private const double ArrowHalfWidth = 5;
        #endregion

        System.Threading.Timer popupClosingTimer;

        #endregion

        #region Welcome Message Fields

        /// <summary>
        /// Reset to null by ShowMapsChanged on every map toggle.
        /// </summary>
        private double? currentGroundResolution;
        private double? currentGroundLongDistancePerDegreeInMetre;
        private double? currentGroundLatDistancePerDegreeInMetre;

        private double currentMapZoomLevel;
        private double currentMapCentreLat;

        bool drawingInProgress;
        #endregion

        #region HeatMap
        const string HeatMapContentId = "RegionsHeatMap";
        #endregion

        #region UI Handling

        /// <summary>
        /// Numerator of zoomRatio in ShowMapsChanged and CentreOnCursorChanged.
        /// </summary>
        double availableWidthForWholeMapCorrectingForAspectRatio;
        double availableHeightForWholeMapCorrectingForAspectRatio;
        bool sizeChanged;
        bool isTouchDevice;
        /// <summary>
        /// Created by ShowMapsChanged when a map is shown and set to null on the dispatcher when
        /// maps are hidden. MapSupportTypeChanged updates it in place.
        /// </summary>
        MapLayer map;

        #endregion

        #region Event Handlers

        Object drawingLocker = new Object();

        List<CanvasPointOfPolylineCollection> reducedCanvasPointsForHeatMap = new List<CanvasPointOfPolylineCollection>();
        #endregion

        /// <summary>
        /// Held in ShowMapsChanged while the map layer is being cleared.
        /// </summary>
        Object drawasyncLocker = new Object();
        Object calculationThreadLock = new Object();

        #endregion

        #region HeatMap
        bool killOtherDrawPendings;
        #endregion
        #region Orientation Fields

        /// <summary>
        /// The last rotation angle we used whilst the map was drawing orientation
        /// </summary>
        double? previousRotationAngleWhileTracking;

        /// <summary>
        /// Reset to null, with headingShiftStep set to 0, whenever the map toggles.
        /// </summary>
        double? targetHeading;

        double headingShiftStep;

        /// <summary>
        /// When the target heading is within +-x degrees of the desired heading do not take smaller steps but jump the heading.
        /// </summary>
        const double ToleranceForSmoothShiftingInDegrees = 1;
        #endregion

        #region Manual Offline map Orientation methods.
        double? manualMapRotationValue;
        double? fixedMapRotationValue;
        RotationParams previousOfflineRotationParams;

        System.Threading.Timer mapRefreshAfterDelay;

        /// <summary>
        /// One degree per call, computed from the current MapRotationAngle; clockwise is a
        /// decrease, so 30 becomes 29. The board is then redrawn.
        /// </summary>
        private void RotateClockWise()
        {
            manualMapRotationValue = MapRotationAngle - 1;

            Draw(false, false, false);
        }

        /// <summary>
        /// The opposite step to RotateClockWise: 30 becomes 31, followed by a redraw.
        /// </summary>
        private void RotateAntiClockWise()
        {
            manualMapRotationValue = MapRotationAngle + 1;

            Draw(false, false, false);
        }

        /// <summary>
        /// Sets a fixed rotation angle
        /// </summary>
        /// <param name="angleToRotateClockWiseInDegrees"></param>
        internal void SetFixedRotation(double angleToRotateClockWiseInDegrees)
        {
            // Only stores the angle and does not redraw, unlike ClearFixedRotation, so the new
            // angle is only seen after the next Draw.
            fixedMapRotationValue = angleToRotateClockWiseInDegrees;
        }
        /// <summary>
        /// Redraws only if a fixed angle was actually set.
        /// </summary>
        internal void ClearFixedRotation()
        {
            if (fixedMapRotationValue.HasValue)
            {
                fixedMapRotationValue = null;
                Draw(false, false, false);
            }
        }

        /// <summary>
        /// Snapshot of the screen centre and corners at the default zoom, which the points,
        /// polylines and polygons change callbacks drop through ClearDefaultZoomCentrePoints.
        /// </summary>
        private LocalTangentPlane? mapCentrePointOnScreenDefaultZoom;
        private LocalTangentPlane? mapTopRightCornerOnScreenDefaultZoom;
        private LocalTangentPlane? mapLowerLeftCornerOnScreenDefaultZoom;
        private Geodetic? mapCentreLatLongOnScreenDefaultZoom;
        private Geodetic? mapTopRightCornerLatLongDefaultZoom;
        private Geodetic? mapLowerLeftCornerLatLongDefaultZoom;

        private string lastZoomDefaultKey;

        /// <summary>
        /// This is the last width of the map viewport. Can be used in comparing for sizechanges
        /// </summary>
        private double prevMapWidth;

        /// <summary>
        /// This is the last height of the map viewport. Can be used in comparing for sizechanges
        /// </summary>
        private double prevMapHeight;

        private Geodetic? boxZoomStartLatLong;

        private Geodetic? boxZoomEndLatLong;

        System.Threading.Timer mousewheelDelayTimer;
        #endregion

        #region Private Properties

        /// <summary>
        /// Public to read, set only inside the control. The notification is raised only when the
        /// new value differs exactly from the stored one, so setting 30 over 30 raises nothing.
        /// </summary>
        public double MapRotationAngle
        {
            get => mapRotationAngle; private set
            {
                if (mapRotationAngle != value)
                {
                    mapRotationAngle = value;
                    PropertyChanged.Raise(this, "MapRotationAngle");
                }
            }
        }

        Point? rotationstartedAt;

        bool rotationInitialised, firstpointleftSide, secondpointleftSide, firstpointtopSide, secondpointtopSide;

        #endregion

        #region Public Properties
        public List<CursorDimension> CursorExternalDimensions
        {
            get => (List<CursorDimension>)GetValue(CursorExternalDimensionsProperty);
            set => SetValue(CursorExternalDimensionsProperty, value);
        }
        #endregion
    }
}
