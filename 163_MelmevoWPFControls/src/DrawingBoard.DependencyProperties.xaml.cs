namespace Melmevo.WPF.Controls
{
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
    using Core;
    using Core.ExtensionMethods;
    using Core.Win;
    using Microsoft.Win32;
    using Melmevo.Geodetics;
    using Melmevo.WPF.Controls.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for DrawingBoard.xaml.
    /// </summary>
    public partial class DrawingBoard : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Indicates the operation the left mouse key has in context to the board.
        /// </summary>
        public static readonly DependencyProperty LeftMouseModeProperty = DependencyProperty.Register(
            "LeftMouseMode",
            typeof(eLeftMouseMode),
            typeof(DrawingBoard),
            new PropertyMetadata(eLeftMouseMode.None));

        /// <summary>
        /// Used to capture the point for points and polyline objects.
        /// </summary>
        public static readonly DependencyProperty CapturePointProperty = DependencyProperty.Register(
            "CapturePoint",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false, CapurePointChanged));

        /// <summary>
        /// This property is used to Get or set the selection on the canvas and to insert a MapObject into the DrawingCanvas.
        /// </summary>
        public static readonly DependencyProperty SelectedCursorPointProperty =
            DependencyProperty.Register("SelectedCursorPoint", typeof(IMapPoint), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// The buffer determines how far the map should be zoomed out when the user hits
        /// the Max Zoom button.
        /// </summary>
        public static readonly DependencyProperty DefaultZoomExtentBufferFactorProperty = DependencyProperty.Register(
            "DefaultZoomExtentBufferFactor",
            typeof(double),
            typeof(DrawingBoard),
            new PropertyMetadata(1D, DefaultZoomExtentBufferFactorChanged));

        /// <summary>
        /// Property used to pass the cursor locations to this mapping module.
        /// </summary>
        public static readonly DependencyProperty NewCursorLocationsProperty = DependencyProperty.Register(
            "NewCursorLocations",
            typeof(List<DrawingBoardPoint>),
            typeof(DrawingBoard),
            new PropertyMetadata(NewCursorLocationChanged));

        /// <summary>
        /// Allows a point to snap to whatever it is hovering over.
        /// </summary>
        public static readonly DependencyProperty CaptureCursorOverShapeProperty = DependencyProperty.Register(
            "CaptureCursorOverShape",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false, CaptureCursorOverShapeChanged));

        /// <summary>
        /// Contains the DrawingBoardPoint that was captured when a point is to be captured.
        /// </summary>
        public static readonly DependencyProperty CapturedPointProperty = DependencyProperty.Register(
            "CapturedPoint",
            typeof(DrawingBoardPoint),
            typeof(DrawingBoard),
            new PropertyMetadata(null));

        /// <summary>
        /// A double that defines the radius of the circles.
        /// </summary>
        public static readonly DependencyProperty HeatMapRadiusProperty = DependencyProperty.Register(
            "HeatMapRadius",
            typeof(double),
            typeof(DrawingBoard),
            new PropertyMetadata(0.0, HeatMapRadiusChanged));

        /// <summary>
        /// Used to set a maximum value which if breeched resolts in the min system colour being displayed.
        /// </summary>
        public static readonly DependencyProperty HeatMapMaxValProperty = DependencyProperty.Register(
            "HeatMapMaxVal",
            typeof(double?),
            typeof(DrawingBoard),
            new PropertyMetadata(null));

        /// <summary>
        /// Used to set a minimum value which if breeched resolts in the max system colour being displayed.
        /// </summary>
        public static readonly DependencyProperty HeatMapMinValProperty = DependencyProperty.Register(
            "HeatMapMinVal",
            typeof(double?),
            typeof(DrawingBoard),
            new PropertyMetadata(null));

        /// <summary>
        /// Used to identify which colour is the starting point for our heat map scale.
        /// The tuple is designed around Hue,Saturation,Lumination.
        /// </summary>
        public static readonly DependencyProperty HeatMapStartColourProperty = DependencyProperty.Register(
            "HeatMapStartColour",
            typeof((double hue, double sat, double lum)),
            typeof(DrawingBoard),
            new PropertyMetadata((240D, 1D, 0.5), HeatMapStartColourChanged));

        /// <summary>
        /// Used to identify which colour is the end point for our heat map scale.
        /// The tuple is designed around Hue,Saturation,Lumination.
        /// </summary>
        public static readonly DependencyProperty HeatMapEndColourProperty = DependencyProperty.Register(
            "HeatMapEndColour",
            typeof((double hue, double sat, double lum)),
            typeof(DrawingBoard),
            new PropertyMetadata((0D, 1D, 0.5), HeatMapEndColourChanged));

        /// <summary>
        /// This property determines whether the direction arrow is shown next to the cursor.
        /// </summary>
        public static readonly DependencyProperty ShowDirectionArrowProperty = DependencyProperty.Register(
            "ShowDirectionArrow",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false));

        /// <summary>
        /// This property determines whether the ruler is shown.
        /// </summary>
        public static readonly DependencyProperty ShowRulerProperty = DependencyProperty.Register(
            "ShowRuler",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(true, ShowRulerChanged));

        /// <summary>
        /// This property identifies whether to show a scale or not.
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(
            "ShowScale",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false, ShowScaleChanged));

        /// <summary>
        /// This property determines whether a Bing Arial Photo is displayed or not.
        /// </summary>
        public static readonly DependencyProperty ShowAerialPhotoProperty = DependencyProperty.Register(
            "ShowAerialPhoto",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false, ShowArialPhotoChanged));

        /// <summary>
        /// This property determines whether a red error image is shown when problems
        /// with downloading the aerial image are encountered.
        /// </summary>
        public static readonly DependencyProperty ShowAerialPhotoLoadErrorProperty = DependencyProperty.Register(
            "ShowAerialPhotoLoadError",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(true));

        /// <summary>
        /// Used to pass and set a fixed center point (used mainly for motorsport races where the center point is fixed at the circuits center).
        /// </summary>
        public static readonly DependencyProperty FixedCentrePointProperty = DependencyProperty.Register(
            "FixedCentrePoint",
            typeof(LocalTangentPlane?),
            typeof(DrawingBoard),
            new PropertyMetadata(null, FixedCentrePointChanged));

        /// <summary>
        /// This property takes the first tracking point plotted as the reference position and orients the map by its heading.
        /// </summary>
        public static readonly DependencyProperty OrientByTrackingPointHeadingProperty = DependencyProperty.Register(
            "OrientByTrackingPointHeading",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false, OrientNorthChanged));

        /// <summary>
        /// This property will be used to hide the map region objects when used on the VBox.
        /// </summary>
        public static readonly DependencyProperty HideMapRegionsProperty = DependencyProperty.Register(
            "HideMapRegions",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false));

        /// <summary>
        /// This property is to be used to determine which DrawingBoard is being used in the VBox.
        /// It will impact this control because of the way it lookslinks with the <see cref="ChangePolylineControl"/>.
        /// </summary>
        public static readonly DependencyProperty UsedInShellProperty = DependencyProperty.Register(
            "UsedInShell",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false, OnUsedInShellChanged));

        /// <summary>
        /// Used to pass & get the external dimensions.
        /// </summary>
        public static readonly DependencyProperty CursorExternalDimensionsProperty = DependencyProperty.Register(
            "CursorExternalDimensions",
            typeof(List<CursorDimension>),
            typeof(DrawingBoard),
            new PropertyMetadata(null, DimensionsChanged));

        /// <summary>
        /// This property is used to show the CursorDimension points in the Map area which are set by the SelectedPoint.
        /// </summary>
        public static readonly DependencyProperty ShowCursorDimensionPointsProperty = DependencyProperty.Register(
            "ShowCursorDimensionPoints",
            typeof(bool),
            typeof(DrawingBoard),
            new PropertyMetadata(false, null));

        /// <summary>
        /// Used to pass and get the internal dimensions.
        /// </summary>
        public static readonly DependencyProperty CursorInternalDimensionsProperty = DependencyProperty.Register(
            "CursorInternalDimensions",
            typeof(List<CursorDimension>),
            typeof(DrawingBoard),
            new PropertyMetadata(null, DimensionsChanged));

        /// <summary>
        /// This holds the marker line currently picked on the board. A change runs
        /// SelectedMarkerLineChanged, and the line is shown in SelectedMarkerLineColor. The comment
        /// on PolyLineRegions refers to this line as the base for generated regions.
        /// </summary>
        public static readonly DependencyProperty SelectedMarkerLineProperty = DependencyProperty.Register(
            "SelectedMarkerLine",
            typeof(DrawingBoardPolyline),
            typeof(DrawingBoard),
            new PropertyMetadata(null, SelectedMarkerLineChanged));

        /// <summary>
        /// This dependency property is used for the parent to deal with the canvas points in the Y axis and then
        /// they can be used as would be normally by the binding in the <see cref="DrawingBoard"/> thus giving us even
        /// more functionality and customisation when inheriting this control.
        /// </summary>
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register(
            "ScaleY",
            typeof(double),
            typeof(DrawingBoard),
            new PropertyMetadata(-1.0, ScaleYChanged));

        /// <summary>
        /// This dependency property is to be called when a polygon is drawn. Note that this dependency property will become obsolete in
        /// future versions of this control. It is to be used to overcome threading issues that cause an exception to be thrown (which
        /// cannot be caught).
        /// </summary>
        public static readonly DependencyProperty PolygonDrawnActionProperty = DependencyProperty.Register(
            "PolygonDrawnAction",
            typeof(PolygonDrawn),
            typeof(DrawingBoard),
            new PropertyMetadata(null));

        /// <summary>
        /// This dependency property is used to Points object.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
           "Points", typeof(List<DrawingBoardPoint>), typeof(DrawingBoard), new PropertyMetadata(default(object), PointsChanged));

        /// <summary>
        /// This dependency property is used to PolyLines object. A PolyLine should be drawn when there are 2 or more points in a line.
        /// </summary>
        public static readonly DependencyProperty PolyLinesProperty = DependencyProperty.Register(
            "PolyLines", typeof(List<DrawingBoardPolyline>), typeof(DrawingBoard), new PropertyMetadata(default(object), PolylinesChanged));

        /// <summary>
        /// This dependency property is used to Polygons object.
        /// </summary>
        public static readonly DependencyProperty PolygonsProperty = DependencyProperty.Register(
            "Polygons", typeof(List<DrawingBoardPolygon>), typeof(DrawingBoard), new PropertyMetadata(default(object), PolygonsChanged));

        /// <summary>
        /// This dependency property is used to get or set Selected Polygon.
        /// </summary>
        public static readonly DependencyProperty SelectedPolygonProperty =
            DependencyProperty.Register("SelectedPolygon", typeof(DrawingBoardPolygon), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// This dependency property is used to get or set Selected Shape.
        /// </summary>
        public static readonly DependencyProperty SelectedShapeProperty =
            DependencyProperty.Register("SelectedShape", typeof(IMapObject), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// This dependency property will be used by the <see cref="ChangePolylineControl"/> to indicate that the Polygon has
        /// changed and allow us to zoom out the map accordingly.
        /// </summary>
        public static readonly DependencyProperty PolygonPointsTransformedCommandProperty =
            DependencyProperty.Register("PolygonPointsTransformedCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// To be used to Indicate if a Line or Point has been moved so that the whole map area can be drawn if necessary.
        /// </summary>
        public static readonly DependencyProperty ShapeMovedCommandProperty =
            DependencyProperty.Register("ShapeMovedCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// This is a workaround for the fact that using the windows.resources doesn't work for UserControls. This dependency
        /// property will allow users of the control to set the content of the UserControl externally.
        /// </summary>
        public static readonly DependencyProperty PolygonEditContentTemplateProperty =
            DependencyProperty.Register(
            "PolygonEditContentTemplate",
            typeof(DataTemplate),
            typeof(DrawingBoard),
            new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used for the marker lines (which are one directional vectors).
        /// </summary>
        public static readonly DependencyProperty MarkerLinesProperty = DependencyProperty.Register(
            "MarkerLines",
            typeof(List<DrawingBoardPolyline>),
            typeof(DrawingBoard),
            new PropertyMetadata(default(object)));

        /// <summary>
        /// A poly line region is to be generated between the <see cref="SelectedMarkerLine"/> and the closest point on each polyline that
        /// has NOT bepolyline until the next polyline section (the other polylines join this polyline once it has travelled a distance
        /// of its length and joins the first session once it has travelled the second distance).
        /// it will go back to the previous polyline.
        /// </summary>
        public static readonly DependencyProperty PolyLineRegionsProperty = DependencyProperty.Register(
            "PolyLineRegions",
            typeof(List<DrawingBoardPolylineRegion>),
            typeof(DrawingBoard),
            new PropertyMetadata(default(List<DrawingBoardPolylineRegion>)));

        /// <summary>
        /// Dependency property used to pass the command associated with clearing the Tracking Points.
        /// </summary>
        public static readonly DependencyProperty ClearTrackingPointsCommandProperty =
            DependencyProperty.Register("ClearTrackingPointsCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used to pass the refresh command to this user control.
        /// </summary>
        public static readonly DependencyProperty RefreshCommandProperty =
            DependencyProperty.Register("RefreshCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used to pass the command associated with clearing the measurement lines.
        /// </summary>
        public static readonly DependencyProperty ClearMeasurementCommandProperty =
            DependencyProperty.Register("ClearMeasurementCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used to pass the command associated with updating the measurement results.
        /// </summary>
        public static readonly DependencyProperty MeasureResultsCommandProperty =
            DependencyProperty.Register("MeasureResultsCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used to pass the command with refreshing the heat map and not the standard refresh
        /// command.
        /// </summary>
        public static readonly DependencyProperty RefreshHeatMapOnlyCommandProperty =
            DependencyProperty.Register("RefreshHeatMapOnlyCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used to pass the command associated with zooming in.
        /// </summary>
        public static readonly DependencyProperty ZoomInCommandProperty =
            DependencyProperty.Register("ZoomInCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Added to the DrawingBoard to for the VBox so that the View Model can say when to centre on cursor and where to centre on.
        /// </summary>
        public static readonly DependencyProperty CentreOnCursorProperty = DependencyProperty.Register(
            "CentreOnCursor",
            typeof(string),
            typeof(DrawingBoard),
            new PropertyMetadata(null, CentreOnCursorChanged));

        /// <summary>
        /// Dependency property used to pass the command associated with clearing the Map Tool Tip.
        /// </summary>
        public static readonly DependencyProperty ClearMapToolTipCommandProperty =
            DependencyProperty.Register("ClearMapToolTipCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used to pass the command associated with zooming out.
        /// </summary>
        public static readonly DependencyProperty ZoomOutCommandProperty =
            DependencyProperty.Register("ZoomOutCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property used to pass the command associated with the default zoom level.
        /// </summary>
        public static readonly DependencyProperty ZoomDefaultCommandProperty =
            DependencyProperty.Register("ZoomDefaultCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property that will be used to notify the user of the control on any wanrings, used for example when the user tries to create a marker that will overlap another when they are not allowed to.
        /// </summary>
        public static readonly DependencyProperty WarningMessageProperty =
            DependencyProperty.Register("WarningMessage", typeof(string), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// A binding property used in the .xaml code to determine if the zoom tool bar is visible, depending of a property in the user of the Drawing Board.
        /// </summary>
        public static readonly DependencyProperty ZoomToolBarVisibleProperty = DependencyProperty.Register(
            "ZoomToolBarVisible", typeof(bool), typeof(DrawingBoard), new PropertyMetadata(false));

        /// <summary>
        /// Dependency property that will be used as a X co-ordinate reference when a marker or polyline or polygon is selected on the grid.
        /// </summary>
        public static readonly DependencyProperty CursorLocalPositionXProperty = DependencyProperty.Register(
            "CursorLocalPositionX", typeof(double), typeof(DrawingBoard), new PropertyMetadata(0.0));

        /// <summary>
        /// Dependency property that will be used as a Y co-ordinate reference when a marker or polyline or polygon is selected on the grid.
        /// </summary>
        public static readonly DependencyProperty CursorLocalPositionYProperty = DependencyProperty.Register(
            "CursorLocalPositionY", typeof(double), typeof(DrawingBoard), new PropertyMetadata(0.0));

        /// <summary>
        /// The map support type for the map-viewer.
        /// </summary>
        public static readonly DependencyProperty MapSupportTypeProperty = DependencyProperty.Register(
            "MapSupportType", typeof(string), typeof(DrawingBoard), new PropertyMetadata("Bing", MapSupportTypeChanged));

        /// <summary>
        /// DependencyProperty for the CornerRadius of the control.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius", typeof(CornerRadius), typeof(DrawingBoard), new PropertyMetadata(new CornerRadius()));

        /// <summary>
        /// This dependency property will be used as a command to request the <see cref="ChangePolylineControl"/> to rotate
        /// the selected polygon clockwise.
        /// </summary>
        public static readonly DependencyProperty RotateSelectedPolygonClockwiseCommandProperty = DependencyProperty.Register(
            "RotateSelectedPolygonClockwiseCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// This dependency property will be used as a command to request the <see cref="ChangePolylineControl"/> to rotate
        /// the selected polygon anti clockwise.
        /// </summary>
        public static readonly DependencyProperty RotateSelectedPolygonAntiClockwiseCommandProperty = DependencyProperty.Register(
            "RotateSelectedPolygonAntiClockwiseCommand", typeof(MelmevoCommand), typeof(DrawingBoard), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property that allows tracking points to be added to the map.
        /// </summary>
        public static readonly DependencyProperty TrackingPointsProperty = DependencyProperty.Register(
            "TrackingPoints", typeof(List<RealTimePoint>), typeof(DrawingBoard), new PropertyMetadata(null, TrackingPointsChanged));

        /// <summary>
        /// Gets or sets the selected marker line color.
        /// </summary>
        public static readonly DependencyProperty SelectedMarkerLineColorProperty = DependencyProperty.Register(
            "SelectedMarkerLineColor", typeof(Color), typeof(DrawingBoard), new PropertyMetadata(Colors.Cyan, SelectedMarkerLineColorChanged));

        /// <summary>
        /// Gets or sets a value indicating whether vertices markers should be displayed for points, polylines and polygons.
        /// </summary>
        public static readonly DependencyProperty ShowVerticesProperty = DependencyProperty.Register(
            "ShowVertices", typeof(bool), typeof(DrawingBoard), new PropertyMetadata(false, ShowVerticesChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the road map (Bing/Open Street Map) layer is shown.  If false, then
        /// we use a custom XAML coordinate system with the origin at the top left.
        /// </summary>
        public static readonly DependencyProperty ShowRoadMapProperty = DependencyProperty.Register(
            "ShowRoadMap", typeof(bool), typeof(DrawingBoard), new PropertyMetadata(false, ShowRoadMapChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the control should allow zoom and pan operations.
        /// </summary>
        public static readonly DependencyProperty AllowZoomAndPanProperty = DependencyProperty.Register(
            "AllowZoomAndPan", typeof(bool), typeof(DrawingBoard), new PropertyMetadata(false));

        /// <summary>
        /// This always refers to this control. It is set at the start of InitializeComponent,
        /// before the DataContextChanged and Loaded handlers are hooked to it.
        /// </summary>
        internal DrawingBoard mainControl;

        /// <summary>
        /// This is the outer border that becomes the control's Content and holds the layout grid.
        /// It stays null until InitializeComponent has run, so no member may use it from a field
        /// initialiser.
        /// </summary>
        internal Border myBorder;

        /// <summary>
        /// This is the vertical ruler. It is added to the layout grid first, so it sits beneath
        /// everything added after it in the same cells.
        /// </summary>
        internal VerticalMapTickBar verticalTickBar;

        /// <summary>
        /// This is the horizontal ruler. It is added straight after the vertical one and before the
        /// map image and canvas.
        /// </summary>
        internal HorizontalMapTickBar horizontalTickBar;

        /// <summary>
        /// This is the drawing surface for shapes. Its preview mouse handlers see clicks before
        /// child shapes do, and its SizeChanged event drives MapArea_SizeChanged. It is added after
        /// the rulers and the map image so that it draws above them.
        /// </summary>
        internal Canvas myCanvas;

        /// <summary>
        /// This is the zoom toolbar. Entering or leaving it runs the same handler, so that handler
        /// must work out the direction itself.
        /// </summary>
        internal StackPanel tlb;

        /// <summary>
        /// This button zooms in. It is wired to btnZoomin_Click.
        /// </summary>
        internal Button btnZoomin;

        /// <summary>
        /// This button zooms out. It is wired to btnZoomOut_Click.
        /// </summary>
        internal Button btnZoomOut;

        /// <summary>
        /// This button shows the full extent. No Click handler is attached in InitializeComponent,
        /// so anything it does has to come from elsewhere, for example a command binding.
        /// </summary>
        internal Button btnZoomFull;

        /// <summary>
        /// This is the popup that shows tooltips on the map. Its only child is popupBorder.
        /// </summary>
        internal Popup MapTooltipPopupWindow;

        /// <summary>
        /// This is the border inside the tooltip popup. Its enter and leave handlers track the
        /// pointer over the popup itself, kept apart from the pointer over the canvas.
        /// </summary>
        internal Border popupBorder;

        /// <summary>
        /// Builds the visual tree of the board and wires up its event handlers.
        /// </summary>
        private void InitializeComponent()
        {
            mainControl = this;
            mainControl.DataContextChanged += DrawingBoard_OnDataContextChanged;
            mainControl.Loaded += mainControl_Loaded;

            var layoutRoot = new Grid();
            myBorder = new Border { Child = layoutRoot };

            verticalTickBar = new VerticalMapTickBar();
            layoutRoot.Children.Add(verticalTickBar);

            horizontalTickBar = new HorizontalMapTickBar();
            layoutRoot.Children.Add(horizontalTickBar);

            var satelliteImage = new ContentControl();
            satelliteImage.Loaded += satelliteImage_Loaded;
            layoutRoot.Children.Add(satelliteImage);

            myCanvas = new Canvas();
            myCanvas.SizeChanged += MapArea_SizeChanged;
            myCanvas.PreviewMouseDown += MyCanvas_OnMouseDown;
            myCanvas.PreviewMouseMove += myCanvas_MouseMove;
            myCanvas.PreviewMouseUp += myCanvas_MouseUp;
            myCanvas.MouseWheel += myCanvas_MouseWheel;
            layoutRoot.Children.Add(myCanvas);

            tlb = new StackPanel();
            tlb.MouseEnter += tlb_MouseEnterOrLeave;
            tlb.MouseLeave += tlb_MouseEnterOrLeave;

            btnZoomin = new Button();
            btnZoomin.Click += btnZoomin_Click;
            tlb.Children.Add(btnZoomin);

            btnZoomOut = new Button();
            btnZoomOut.Click += btnZoomOut_Click;
            tlb.Children.Add(btnZoomOut);

            btnZoomFull = new Button();
            tlb.Children.Add(btnZoomFull);

            layoutRoot.Children.Add(tlb);

            popupBorder = new Border();
            popupBorder.MouseEnter += popupBorder_MouseEnter;
            popupBorder.MouseLeave += popupBorder_MouseLeave;

            MapTooltipPopupWindow = new Popup { Child = popupBorder };
            layoutRoot.Children.Add(MapTooltipPopupWindow);

            var rotateGrid = new Grid();
            rotateGrid.MouseDown += Rotate_PreviewMouseDown;
            rotateGrid.MouseMove += Rotate_PreviewMouseMove;
            rotateGrid.MouseUp += Rotate_PreviewMouseUp;
            layoutRoot.Children.Add(rotateGrid);

            Content = myBorder;
        }

        /// <summary>
        /// Redraws the board after a short delay.
        /// </summary>
        private async Task DrawAfterDelayAsync()
        {
            // Delay the loading of the screen sufficiently to allow the rendering to occur to ensure that the canvas size is correct
            await Task.Delay(200);
            // Draw works on the canvas and its children, so it must run on the dispatcher that
            // owns this control. The delay above is what lets layout give the canvas its real size
            // first. Without it, a draw made straight after loading would work from a canvas size
            // that is not yet correct.
            Helper.TryInvokeOnOwningDispatcher(this, () => Draw(false, false, true));
        }

        /// <summary>
        /// This class is used to set the map rotation angle so that the heading displayed appears to be straight up.
        /// This is done so that a racecar is always displayed pointing up.
        /// If either the rotation centre point coordinates (decimal degrees) or XY (metres) are set, the map display will rotate around this point (e.g. to always display the racecar in the centre of the display).
        /// </summary>
        public class RotationParams
        {
            /// <summary>
            /// This is the rotation centre given in decimal degrees. When it is set, the map turns
            /// about this geodetic point rather than about the middle of the view.
            /// </summary>
            public Geodetic RotationCentrePointLatLong { get; set; }

            /// <summary>
            /// This is the rotation centre given in metres on the local tangent plane. It is the
            /// alternative to RotationCentrePointLatLong for callers that work in XY rather than
            /// latitude and longitude.
            /// </summary>
            public LocalTangentPlane RotationCentrePointXY { get; set; }

            /// <summary>
            /// This is the target angle in degrees that GetDelta compares the vehicle heading
            /// against. It is stored as given and is not normalised here.
            /// </summary>
            public double MapRotationAngle { get; set; }

            /// <summary>
            /// Calculates the difference between the value of <see cref="MapRotationAngle"/> to the passed parameter - <paramref name="vehicleHeading"/>.
            /// </summary>
            /// <param name="vehicleHeading">The vehicle heading in degrees.</param>
            /// <returns>The difference between the angle.</returns>
            internal double GetDelta(double vehicleHeading)
            {
                // The result is the angle the map must turn by to bring the vehicle heading back
                // to MapRotationAngle, signed so that its sign gives the direction of the turn.
                // With both angles in 0 to 360 the raw difference lies between -360 and 360, and
                // the two checks below fold it into -180 to 180.
                double handle = MapRotationAngle - vehicleHeading;
                // Differences above 180 degrees are folded to the equivalent shorter turn the
                // other way, so the map never spins the long way round. For example,
                // MapRotationAngle 350 and heading 10 give 340, which becomes -20.
                if (handle > 180)
                {
                    // Only one turn is removed, so a raw difference above 540 would still be above
                    // 180 afterwards. This relies on both angles staying within one turn of each
                    // other.
                    handle -= 360;
                }

                // A difference of exactly -180 or exactly 180 is left unchanged, so both ends of
                // the range can be returned.
                if (handle < -180)
                {
                    // This is the mirror of the case above. For example, MapRotationAngle 10 and
                    // heading 350 give -340, which becomes 20.
                    handle = 360 + handle;
                }

                // The value is in degrees, in the range -180 to 180 whenever the raw difference
                // was within -540 to 540.
                return handle;
            }
        }
    }
}
