/*
 * Wraps a GMap.NET map control in a WPF user control so a host canvas can overlay geodetic data on
 * the map. It converts between canvas points and latitude/longitude through cached visual
 * transforms, and it handles panning, zooming about a point, recentring and rotating the map to a
 * heading. Pan, ZoomIn, ZoomOut, SetCentre and SetExtent all end in PopulateCoOrdinates. That call
 * refreshes the visible extent in metres and the map centre, and clears the cached corner points,
 * so BottomLeftLatLong and TopRightLatLong rebuild them in a local north-east frame about a
 * caller's reference point. The transforms are cached until a size change, a visibility change or
 * a transform-changing call sets them to null. MapSupport groups the satellite, road and hybrid
 * providers with a checked flag that raises change notification.
 */
using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = System.Windows.Point;
using GeoPoint = Melmevo.Core.Point;
using GMap.NET.WindowsPresentation;
using Melmevo.WPF.Utilities;
using System.Threading;
using Melmevo.Utilities.Win;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls
{
    public partial class MapLayer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raised from MapControl_IsVisibleChanged with null event args, after the extent has been
        /// re-measured and the transforms dropped.
        /// </summary>
        public event EventHandler MapLoadedAndVisible;
        /// <summary>
        /// When rotated, the map control is 8 times the layer's size in each dimension and is
        /// shifted left and up so it stays centred on the layer. For a 400-wide layer it is 3200
        /// wide, with left = -(400 * 7 / 2) = -1400, which is exactly (3200 - 400) / 2.
        /// </summary>
        private const int MapControlRotationScalefactor = 8;
        /// <summary>
        /// Serialises the lazy rebuild of the corner points in PopulateCornerPoints.
        /// </summary>
        private readonly SemaphoreSlim cornerPointsLocker = new SemaphoreSlim(1);
        private readonly SemaphoreSlim transFormSyncLock = new SemaphoreSlim(1); 
        /// <summary>
        /// These keys serve as both Key and Caption in AvailableMapSupports, which uses only the
        /// Bing, Google and Amap ones.
        /// </summary>
        public const string GoogleMapKey = "Google";
        public const string BingMapKey = "Bing";
        public const string AmapMapKey = "Amap";
        public const string OpenCycleKey = "OpenCycle";
        public const string OpenSeaKey = "OpenSea";
        public const string ArcGISKey = "ArcGIS";
        public const string WikiMapiaKey = "WikiMapia";
        public const string YahooMapKey = "Yahoo";
        public const string YandexMapKey = "Tandex";
        public const string OpenStreetQuestMapKey = "OpenStreetQuest";
        public const string OpenStreetMapKey = "OpenStreet";

        public const string DefaultMapKey = BingMapKey;

        /// <summary>
        /// Pan, ZoomIn and ZoomOut set this flag. SetCentre clears it and skips exactly one
        /// recentre, so a view the user just moved is not snapped back. SetExtent also clears it.
        /// </summary>
        bool zoomedOrPannedBefore;
        /// <summary>
        /// Built lazily together with mapToCanvasTransform by PopulateTransFormsIfRequired, and set
        /// to null whenever the layout changes so the next conversion rebuilds both.
        /// </summary>
        private GeneralTransform canvasToMapTransform;

        private GeneralTransform mapToCanvasTransform;
        private MapSupport currentMapSupport;
        private eMapMode currentMapMode;
        /// <summary>
        /// Ground width and height of the visible area, written by IdentifyExtent when the map is
        /// visible and by PopulateCoOrdinates from supplied degrees otherwise.
        /// </summary>
        private double extentWidthInMetre;
        private double extentHeightInMetre;
        /// <summary>
        /// Map position captured by IdentifyExtent; PopulateCornerPoints uses it as the centre of
        /// the extent.
        /// </summary>
        private PointLatLng mapCentre;
        /// <summary>
        /// angleWhenTransformIsSet is the map rotation at the moment the transforms were cached.
        /// latestAngle is the last non-zero heading given to SetHeading. Their difference drives
        /// the rotation correction in ConvertLatLongToCanvasPoint.
        /// </summary>
        private double? angleWhenTransformIsSet, latestAngle;
        private Point? centreWhenTransformIsSet;
        /// <summary>
        /// The originals are set to null on every extent change to force a rebuild. The copies keep
        /// the last computed values and are what the public accessors return.
        /// </summary>
        private Melmevo.Geodetics.Geodetic? bottomLeftLatLong, topRightLatLong, bottomLeftLatLongCopy, topRightLatLongCopy;
        /// <summary>
        /// The support and mode are stored before InitializeMap runs, because InitializeMap calls
        /// SetMapByTypeAndMode, which reads both.
        /// </summary>
        public MapLayer(MapSupport mapsupport, eMapMode currentMapMode)
        {
            this.currentMapSupport = mapsupport;
            this.currentMapMode = currentMapMode;
            InitializeComponent();
            InitializeMap();
            ((AzureMapProviderBase)GMapProviders.AzureMap).SubscriptionKey = "YOUR_AZURE_MAPS_SUBSCRIPTION_KEY";    
            // Hiding the layer clears InitialExtentSet, so the host can tell the extent must be
            // applied again.
            this.IsVisibleChanged += MapLayer_IsVisibleChanged;
        }
        
        

        /// <summary>
        /// Measures the surface distance down the left edge of the map control and divides it by
        /// the latitude span. For example, 55.6 km over 0.5° gives 111,200 m per degree. A
        /// zero-height control gives a zero span, so the double division yields NaN or infinity.
        /// </summary>
        internal double GroundLatResolutionInMetresPerDegree()
        {
            var topLeft = mapControl.FromLocalToLatLng(0,0);
            var bottomLeft = mapControl.FromLocalToLatLng(0, (int)mapControl.ActualHeight);
            Melmevo.Geodetics.Geodetic x = Melmevo.Geodetics.Geodetic.FromDegrees(topLeft.Lat, topLeft.Lng, 0);
            Melmevo.Geodetics.Geodetic y = Melmevo.Geodetics.Geodetic.FromDegrees(bottomLeft.Lat, bottomLeft.Lng, 0);
            return x.SurfaceDistance(ref y, null)/ Math.Abs(bottomLeft.Lat- topLeft.Lat);
        }

        /// <summary>
        /// Same approach along the top edge: surface distance divided by the longitude span. Unlike
        /// the latitude figure, this one shrinks as the latitude moves away from the equator.
        /// </summary>
        internal double GroundLngResolutionInMetersPerDegree()
        {
            var topLeft = mapControl.FromLocalToLatLng(0, 0);
            var bottomRight = mapControl.FromLocalToLatLng((int)mapControl.ActualWidth, 0);
            Melmevo.Geodetics.Geodetic x = Melmevo.Geodetics.Geodetic.FromDegrees(topLeft.Lat, topLeft.Lng, 0);
            Melmevo.Geodetics.Geodetic y = Melmevo.Geodetics.Geodetic.FromDegrees(bottomRight.Lat, bottomRight.Lng, 0);
            return x.SurfaceDistance(ref y, null) / Math.Abs(bottomRight.Lng - topLeft.Lng);
        }

        private void MapLayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the transition to hidden matters here; becoming visible is handled by
            // MapControl_IsVisibleChanged.
            if (!(bool)e.NewValue)
            {
                InitialExtentSet = false;
            }
        }

        /// <summary>
        /// Assigning a different mode swaps the provider straight away; assigning the same value
        /// does nothing.
        /// </summary>
        internal eMapMode MapMode
        {
            get 
            { 
                return this.currentMapMode; 
            }

            set 
            { 
                if (this.currentMapMode != value)
                {
                    this.currentMapMode = value;
                    SetMapByTypeAndMode();
                }
            }
        }

        /// <summary>
        /// The change check compares references, so a MapSupport with equal fields but a different
        /// instance still swaps the provider.
        /// </summary>
        internal MapSupport CurrentMapSupport
        {
            get
            {
                return this.currentMapSupport;
            }

            set
            {
                if (this.currentMapSupport != value)
                {
                    this.currentMapSupport = value;
                    SetMapByTypeAndMode();
                }
            }
        }

        /// <summary>
        /// Satellite mode picks the satellite provider and Road picks the road provider; every
        /// other mode value falls through to the hybrid provider.
        /// </summary>
        private void SetMapByTypeAndMode()
        {
            mapControl.MapProvider = currentMapMode == eMapMode.Satellite ? currentMapSupport.SatelliteMapProvider : (currentMapMode == eMapMode.Road ? currentMapSupport.RoadMapProvider : currentMapSupport.HybridMapProvider); 
        }

        /// <summary>
        /// True after SetExtent; false again after the layer is hidden or SetForZoomDefault is
        /// called.
        /// </summary>
        internal bool InitialExtentSet { get; private set; }

        internal double CentreLatitude
        {
            get
            {
                return mapControl.Position.Lat;
            }
        }

        /// <summary>
        /// Holds the last angle passed to SetHeading, including 0. UserControl_SizeChanged uses it
        /// to choose between normal and enlarged sizing.
        /// </summary>
        internal double AngleRotated { get; private set; }

        internal double ZoomLevel
        {
            get
            {
                return mapControl.Zoom;
            }
        }

        /// <summary>
        /// Uses the Google provider's projection at the current zoom, truncated to an integer, and
        /// at the centre latitude.
        /// </summary>
        internal double GetGroundResolution()
        {
            return GoogleMapProvider.Instance.Projection.GetGroundResolution((int)mapControl.Zoom, mapControl.CenterPosition.Lat);
        }

        /// <summary>
        /// The dispatcher call blocks the caller until both transforms exist, so other threads can
        /// use this method too. Nothing is rebuilt while mapToCanvasTransform is non-null.
        /// </summary>
        internal void PopulateTransFormsIfRequired(UIElement canvas)
        {            
            if (mapToCanvasTransform == null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Saves the rotation in effect when the transforms are captured. Later heading
                    // changes can then be corrected arithmetically instead of rebuilding the
                    // transforms.
                    if (this.mapControl.RenderTransform is RotateTransform rotateTransform)
                    {
                        this.angleWhenTransformIsSet = rotateTransform.Angle;
                        this.centreWhenTransformIsSet = new Point(rotateTransform.CenterX, rotateTransform.CenterY);
                    }
                    else
                    {
                        this.angleWhenTransformIsSet = null;
                        this.centreWhenTransformIsSet = null;
                    }
                    // Both directions are captured together and later cleared together, so they
                    // always describe the same layout.
                    this.mapToCanvasTransform = this.mapControl.TransformToVisual(canvas);

                    this.canvasToMapTransform = canvas.TransformToVisual(this.mapControl);
                }));
            }
        }

        /// <summary>
        /// Maps the canvas point into map-control pixels, truncates it to whole pixels and converts
        /// it with GMap to degrees at altitude 0. Returns null when canvasToMapTransform is null.
        /// </summary>
        internal Melmevo.Geodetics.Geodetic? ConvertCanvasPointToLatLong(Point canvasPoint, UIElement canvas)
        {
            PopulateTransFormsIfRequired(canvas);
            var pointInMap = this.canvasToMapTransform?.Transform(canvasPoint);
            if (pointInMap.HasValue)
            {
                PointLatLng x = mapControl.FromLocalToLatLng((int)pointInMap.Value.X, (int)pointInMap.Value.Y);
                return Melmevo.Geodetics.Geodetic.FromDegrees(x.Lat, x.Lng, 0d); 
            }
            return null;
        }
        
        /// <summary>
        /// PopulateCornerPoints always fills the copy when the cache is empty, so .Value has a
        /// value here.
        /// </summary>
        public Melmevo.Geodetics.Geodetic BottomLeftLatLong(Melmevo.Geodetics.Geodetic reference)
        {
            PopulateCornerPoints(reference);
            return this.bottomLeftLatLongCopy.Value;
        }

        public Melmevo.Geodetics.Geodetic TopRightLatLong(Melmevo.Geodetics.Geodetic reference)
        {
            PopulateCornerPoints(reference);
            return this.topRightLatLongCopy.Value;
        }

        /// <summary>
        /// Uses double-checked locking: the cheap test skips the lock when the cache is filled, and
        /// the second test inside the lock stops a waiting thread from recomputing. The reference
        /// point only affects the first call after each invalidation; later calls return the cached
        /// corners whatever reference they pass.
        /// </summary>
        private void PopulateCornerPoints(Melmevo.Geodetics.Geodetic reference)
        {
            if (!topRightLatLong.HasValue)
            {
                this.cornerPointsLocker.Wait();
                try
                {
                    if (!topRightLatLong.HasValue)
                    {
                        // Uses mapCentre from the last IdentifyExtent. The hidden path of
                        // PopulateCoOrdinates does not update it.
                        Melmevo.Geodetics.Geodetic geodeticOfMapCentre = Melmevo.Geodetics.Geodetic.FromDegrees(mapCentre.Lat, mapCentre.Lng, 0);
                        Melmevo.Geodetics.LocalTangentPlane centreNED = geodeticOfMapCentre.ToNed(ref reference, null, null);
                        // Offsets the centre by half the extent in the reference's north-east
                        // frame. For a 2000 m by 1000 m extent centred at N=0, E=0, top-right is
                        // N=+500, E=+1000 and bottom-left is N=-500, E=-1000.
                        var topRightNED = new LocalTangentPlane(centreNED.North + extentHeightInMetre / 2, centreNED.East + extentWidthInMetre / 2, 0);
                        this.topRightLatLong = topRightNED.ToEcefEGM96(reference).ToGeodeticEGM96();
                        var bottomLeftNED = new LocalTangentPlane(centreNED.North - extentHeightInMetre / 2, centreNED.East - extentWidthInMetre / 2, 0);
                        this.bottomLeftLatLong = bottomLeftNED.ToEcefEGM96(reference).ToGeodeticEGM96();
                        // The copies are refreshed only here, so they survive the invalidations in
                        // IdentifyExtent and PopulateCoOrdinates.
                        this.bottomLeftLatLongCopy = this.bottomLeftLatLong;
                        this.topRightLatLongCopy = this.topRightLatLong;
                    }
                }
                finally
                {
                    this.cornerPointsLocker.Release();
                }
            }
        }

        internal Point? ConvertLatLongToCanvasPoint(Melmevo.Geodetics.Geodetic latLong,UIElement canvas)
        {
            // The Geodetic stores radians, so dividing by the degree-to-radian constants gives the
            // degrees GMap expects.
            var pointInMap = mapControl.FromLatLngToLocal(new PointLatLng(latLong.Latitude / AngleConstants.DegreeToRadians, latLong.Longitude / AngleConstants.DefaultDegreeToRadians));
            PopulateTransFormsIfRequired(canvas);
            var pointInCanvas = this.mapToCanvasTransform?.Transform(new Point(pointInMap.X, pointInMap.Y));

            // The rotation correction applies only when a heading, the cached rotation angle and
            // its centre are all known and the heading has changed since caching.
            if (this.centreWhenTransformIsSet.HasValue && this.latestAngle.HasValue && this.angleWhenTransformIsSet.HasValue &&
                this.centreWhenTransformIsSet != null && this.latestAngle != null && this.angleWhenTransformIsSet != null && 
                this.latestAngle.Value != this.angleWhenTransformIsSet.Value)
            {
                // Maps the cached rotation centre into canvas space so the point can be turned
                // about it.
                var centreX = this.mapToCanvasTransform?.Transform(new Point(this.centreWhenTransformIsSet.Value.X, this.centreWhenTransformIsSet.Value.Y));
                Melmevo.Maths.Point p = new Melmevo.Maths.Point(pointInCanvas.Value.X, pointInCanvas.Value.Y);
                // Turns the canvas point by the negated angle difference between the current
                // heading and the cached rotation, standing in for a rebuilt transform.
                Melmevo.Maths.Geometry.RotatePoint(ref p, new Melmevo.Maths.Point(centreX.Value.X,centreX.Value.Y), - Melmevo.Maths.Geometry.GetAngleDifference(this.latestAngle.Value, this.angleWhenTransformIsSet.Value));
                
                pointInCanvas = p.ToWindowsPoint();
            }
            return pointInCanvas;
        }

        /// <summary>
        /// Returns true only when a RotateTransform is created or removed. Updating an existing one
        /// returns false. A zero angle does not change latestAngle.
        /// </summary>
        internal bool SetHeading(double angle)
        {
            bool hasChangedTransformValues = false;
            if(angle != 0)
            {
                // The enlargement happens only while the map is less than twice the layer's
                // height, so repeated headings do not keep growing it.
                if (this.mapControl.Height < this.ActualHeight * 2)
                {
                    this.mapControl.Height = this.ActualHeight * MapControlRotationScalefactor;
                    this.mapControl.Width = this.ActualWidth * MapControlRotationScalefactor;
                    Canvas.SetLeft(this.mapControl, -(this.ActualWidth * (MapControlRotationScalefactor - 1) / 2));
                    Canvas.SetTop(this.mapControl, -(this.ActualHeight * (MapControlRotationScalefactor - 1) / 2));
                }

                // The pivot is the map Position in the control's own pixels, so the map turns
                // about its geographic centre.
                var arg = this.mapControl.FromLatLngToLocal(this.mapControl.Position);
                this.latestAngle = angle;
                if(!(this.mapControl.RenderTransform is RotateTransform rotateTransform))
                {
                    this.mapControl.RenderTransform = new RotateTransform(angle, arg.X, arg.Y);
                    hasChangedTransformValues = true;
                }
                else
                {
                    rotateTransform.Angle = angle;
                    rotateTransform.CenterX = arg.X;
                    rotateTransform.CenterY = arg.Y;
                }
            }
            else if(this.mapControl.RenderTransform != null)
            {
                this.mapControl.RenderTransform = null;
                this.mapControl.Width = this.ActualWidth;
                this.mapControl.Height = this.ActualHeight;
                Canvas.SetLeft(this.mapControl, 0);
                Canvas.SetTop(this.mapControl, 0);
                hasChangedTransformValues = true;
            }
            this.AngleRotated = angle;
            return hasChangedTransformValues;
        }

        internal void Pan(Point toPoint, Point fromPoint,UIElement parentControl)
        {
            //Because of the rotation, the offset provided is not the same as offset provided by the mouse.
            //So two points have to be converted to be the same plane, and then provided the appropriate
            //offset
            Point newPoint = parentControl.TranslatePoint(toPoint, this.mapControl);
            // Both points are taken into the rotated map's space, so their difference is the
            // offset along the map's own axes. For example, moving from (100,100) to (130,90)
            // without rotation gives Offset(30,-10), truncated to whole pixels.
            Point oldPoint = parentControl.TranslatePoint(fromPoint, this.mapControl);
            var x = newPoint.X - oldPoint.X ;
            var y = (newPoint.Y - oldPoint.Y) ;
            mapControl.Offset((int)x, (int)y);
            // Re-measures the extent and clears the corner cache; the flag then makes the next
            // SetCentre a no-op.
            PopulateCoOrdinates();
            zoomedOrPannedBefore = true;
        }

        /// <summary>
        /// Performs the zoom in function. On receiving the canvas point, calculates the corresponding mappoint
        /// by translating to the map control. The the same point in the map is sent to the map control so the map 
        /// is centered around that point and the zoom level is increased by 1.The map control after zooming
        /// centers around a point different than what was provided. So the map control is offset by difference between
        /// what was provided and what was received after the zoom command.
        /// </summary>
        internal void ZoomIn(Point? canvasPoint, UIElement parentControlOfPoint)
        {
            PointLatLng? pointInMap = null;
            Point? canvasPointInMap = null;
            if (canvasPoint.HasValue)
            {
                //points are w.r.to graph, hence they have to be translated to be w.r.to mapcontrol
                canvasPointInMap = parentControlOfPoint.TranslatePoint(canvasPoint.Value, mapControl);
                //before zooming, we need to get the new center to which map control will be moved
                pointInMap = this.mapControl.FromLocalToLatLng((int)canvasPointInMap.Value.X, (int)canvasPointInMap.Value.Y);
                mapControl.Position = pointInMap.Value;
            }
            // The zoom changes after Position is set to the clicked location, so the zoom happens
            // about that location.
            this.mapControl.Zoom++;

            if (pointInMap.HasValue)
            {
                //To move the map control to the point where user wanted us to zoom
                var receivedPoint = this.mapControl.FromLatLngToLocal(pointInMap.Value);
                // If the clicked pixel was (200,150) and the location lands at (260,170) after
                // zooming, the differences are 60 and 20, and the map is offset by (-60,-20).
                var xDiff = receivedPoint.X - (int)canvasPointInMap.Value.X;
                var yDiff = receivedPoint.Y - (int)canvasPointInMap.Value.Y;
                mapControl.Offset(-(int)xDiff, -(int)yDiff);
            }
            PopulateCoOrdinates();
            zoomedOrPannedBefore = true;
        }

        /// <summary>
        /// Performs the Zoomout function. On receiving the canvas point, calculates the corresponding mappoint
        /// by translating to the map control. The the same point in the map is sent to the map control so the map 
        /// is centered around that point and the zoom level is decreased by 1.The map control after zooming
        /// centers around a point different than what was provided. So the map control is offset by difference between
        /// what was provided and what was received after the zoom command.
        /// </summary>
        internal void ZoomOut(Point? canvasPoint, UIElement parentControlOfPoint)
        {
            PointLatLng? pointInMap = null;
            Point? canvasPointInMap = null;
            if (canvasPoint.HasValue)
            {
                //points are w.r.to graph, hence they have to be translated to be w.r.to mapcontrol
                canvasPointInMap = parentControlOfPoint.TranslatePoint(canvasPoint.Value, mapControl);
                //before zooming, we need to get the new center to which map control will be moved
                pointInMap = this.mapControl.FromLocalToLatLng((int)canvasPointInMap.Value.X, (int)canvasPointInMap.Value.Y);
                mapControl.Position = pointInMap.Value;
            }
            // Mirrors ZoomIn with the zoom level decreased; the same pixel correction follows.
            this.mapControl.Zoom--;

            if (pointInMap.HasValue)
            {
                //To move the map control to the point where user wanted us to zoom
                var receivedPoint = this.mapControl.FromLatLngToLocal(pointInMap.Value);
                var xDiff = receivedPoint.X - (int)canvasPointInMap.Value.X;
                var yDiff = receivedPoint.Y - (int)canvasPointInMap.Value.Y;
                mapControl.Offset(-(int)xDiff, -(int)yDiff);
            }
            PopulateCoOrdinates();
            zoomedOrPannedBefore = true;
        }

        /// <summary>
        /// Moves the map by the pixel difference between its current and requested centres rather
        /// than setting Position. For example, a new centre 40 px right and 10 px below the current
        /// one gives Offset(-40,-10). The call is skipped once after a user pan or zoom.
        /// </summary>
        internal void SetCentre(Melmevo.Geodetics.Geodetic centrePoint)
        {
            if(zoomedOrPannedBefore)
            {
                zoomedOrPannedBefore = false;
                return;
            }
            // Converts the radian Geodetic to degrees for GMap.
            var newCenter = new PointLatLng(centrePoint.Latitude / AngleConstants.DegreeToRadians, centrePoint.Longitude / AngleConstants.DegreeToRadians);
            var currentCenter = mapControl.Position;
            var currentCenterInCoordinates = this.mapControl.FromLatLngToLocal(currentCenter);
            var newCenterInCoordinates = this.mapControl.FromLatLngToLocal(newCenter);
            var xDiff = newCenterInCoordinates.X - currentCenterInCoordinates.X;
            var yDiff = newCenterInCoordinates.Y - currentCenterInCoordinates.Y;
            mapControl.Offset(-(int)xDiff, -(int)yDiff);
            PopulateCoOrdinates();
        }

        /// <summary>
        /// Only clears the flag; the host decides what to do when it sees it false.
        /// </summary>
        internal void SetForZoomDefault()
        {
            InitialExtentSet = false;
        }

        /// <summary>
        /// FromLTRB takes longitude and latitude in left, top, right, bottom order. The degrees are
        /// passed on so the extent can still be computed while the map is hidden.
        /// </summary>
        internal void SetExtent(double leftLongitude, double topLatitude, double rightLongitude, double bottomlatitude)
        {
            zoomedOrPannedBefore = false;
            RectLatLng rect = RectLatLng.FromLTRB(leftLongitude, topLatitude, rightLongitude, bottomlatitude);
            this.mapControl.SetZoomToFitRect(rect);
            this.mapControl.Position = rect.LocationMiddle;
            this.InitialExtentSet = true;
            PopulateCoOrdinates(leftLongitude, topLatitude, rightLongitude, bottomlatitude);
        }

        /// <summary>
        /// A visible map measures its own corners. A hidden map uses the supplied degrees, and when
        /// leftLongitude is 0, as with the defaults used by Pan, ZoomIn, ZoomOut and SetCentre,
        /// nothing changes. transformChange additionally drops the cached transforms.
        /// </summary>
        internal void PopulateCoOrdinates(double leftLongitude = 0, double topLatitude = 0, double rightLongitude = 0, 
            double bottomlatitude = 0, bool transformChange = false)
        {
            if (mapControl.IsVisible)
            {
                IdentifyExtent(transformChange);
            }
            else
            {
                if (leftLongitude != 0)
                {
                    var bottomLeft = Melmevo.Geodetics.Geodetic.FromDegrees(bottomlatitude, leftLongitude, 0);
                    var bottomRight = Melmevo.Geodetics.Geodetic.FromDegrees(bottomlatitude, rightLongitude, 0);
                    // Width is measured along the bottom edge and height along the left edge, both
                    // as surface distances.
                    this.extentWidthInMetre = bottomLeft.SurfaceDistance(ref bottomRight, null);
                    var topLeft = Melmevo.Geodetics.Geodetic.FromDegrees(topLatitude, leftLongitude, 0);
                    this.extentHeightInMetre = bottomLeft.SurfaceDistance(ref topLeft, null);

                    this.topRightLatLong = null;
                    this.bottomLeftLatLong = null;

                    if (transformChange)
                    {
                        this.mapToCanvasTransform = null;
                        this.canvasToMapTransform = null;
                    }
                }
            }
        }

        /// <summary>
        /// Samples three corners at the layer's pixel size in map-control coordinates. Unlike the
        /// hidden path, it measures straight-line ECEF distances between the corners.
        /// </summary>
        private void IdentifyExtent(Boolean transformChange = false)
        {
            Point bottomRightPoint = new Point(this.ActualWidth, this.ActualHeight);
            Point bottomLeftPoint = new Point(0, this.ActualHeight);
            Point topLeftPoint = new Point(0, 0);
            var bottomRightLatLong = this.mapControl.FromLocalToLatLng((int)bottomRightPoint.X,(int)bottomRightPoint.Y);
            var topLeftLatLong = this.mapControl.FromLocalToLatLng((int)topLeftPoint.X, (int)topLeftPoint.Y);
            var bottomLeftLatLong = this.mapControl.FromLocalToLatLng((int)bottomLeftPoint.X, (int)bottomLeftPoint.Y);

            var bottomLeftEcef = Melmevo.Geodetics.Geodetic.FromDegrees(bottomLeftLatLong.Lat, bottomLeftLatLong.Lng, 0).ToEcefEGM96();
            var bottomRightEcef = Melmevo.Geodetics.Geodetic.FromDegrees(bottomRightLatLong.Lat, bottomRightLatLong.Lng, 0).ToEcefEGM96();
            this.extentWidthInMetre = bottomLeftEcef.DistanceFrom(ref bottomRightEcef);
            var topLeftEcef = Melmevo.Geodetics.Geodetic.FromDegrees(topLeftLatLong.Lat, topLeftLatLong.Lng, 0).ToEcefEGM96();
            this.extentHeightInMetre = bottomLeftEcef.DistanceFrom(ref topLeftEcef);

            // Records the centre and empties the corner cache, so the next corner query rebuilds
            // from this extent.
            this.mapCentre = this.mapControl.Position;
            this.bottomLeftLatLong = null;
            this.topRightLatLong = null;
            if (transformChange)
            {
                this.mapToCanvasTransform = null;
                this.canvasToMapTransform = null;
            }
        }
        
        #region SuppportingMethods
        /// <summary>
        /// Tiles come from the server and the cache. Zoom is limited to 2–25 and starts at 10, with
        /// no centre marker.
        /// </summary>
        private void InitializeMap()
        {
            GMaps.Instance.Mode = AccessMode.ServerAndCache;
            SetMapByTypeAndMode();
            this.mapControl.ShowCenter = false;
            this.mapControl.MinZoom = 2;
            this.mapControl.MaxZoom = 25;
            this.mapControl.Zoom = 10;
            this.mapControl.ScaleMode = ScaleModes.Dynamic;
            mapControl.IsVisibleChanged += MapControl_IsVisibleChanged;
        }

        /// <summary>
        /// On becoming visible, the extent is re-measured and the transforms are dropped before
        /// listeners are told, so they can convert points straight away.
        /// </summary>
        private void MapControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(mapControl.IsVisible)
            {
                IdentifyExtent(true);
                this.MapLoadedAndVisible?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Size follows the layer when the rotation is 0, or the 8x enlarged layout otherwise. The
        /// transforms are dropped because the geometry changed, but the corner cache is left as is.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(this.AngleRotated == 0)
            {
                this.mapControl.Height = this.ActualHeight;
                this.mapControl.Width = this.ActualWidth;
                Canvas.SetLeft(this.mapControl, 0);
                Canvas.SetTop(this.mapControl, 0);
            }
            else
            {
                this.mapControl.Height = this.ActualHeight * MapControlRotationScalefactor;
                this.mapControl.Width = this.ActualWidth * MapControlRotationScalefactor;
                Canvas.SetLeft(this.mapControl, -this.ActualWidth * (MapControlRotationScalefactor - 1 )/ 2);
                Canvas.SetTop(this.mapControl, -this.ActualHeight * (MapControlRotationScalefactor - 1) / 2);
            }
            this.canvasToMapTransform = null;
            this.mapToCanvasTransform = null;
        }

        /// <summary>
        /// Each get builds a new array and new MapSupport instances, so supports from different
        /// calls never compare equal in CurrentMapSupport. The Bing entry uses the Azure providers,
        /// and the Google road slot uses the terrain map.
        /// </summary>
        public static MapSupport[] AvailableMapSupports
        {
            get
            {
                return new MapSupport[] { new MapSupport() { Key = BingMapKey, Caption = BingMapKey,
                                                        SatelliteMapProvider = GMapProviders.AzureSatelliteMap, 
                                                        HybridMapProvider = GMapProviders.AzureHybridMap, 
                                                        RoadMapProvider = GMapProviders.AzureMap },
                                          new MapSupport() {Key = GoogleMapKey, Caption=GoogleMapKey,
                                                        SatelliteMapProvider = GMapProviders.GoogleSatelliteMap, 
                                                        HybridMapProvider = GMapProviders.GoogleHybridMap, 
                                                        RoadMapProvider = GMapProviders.GoogleTerrainMap},
                                          new MapSupport() {Key = AmapMapKey, Caption=AmapMapKey,
                                                        SatelliteMapProvider = GMapProviders.AMapSatelliteMap,
                                                        HybridMapProvider = GMapProviders.AMapHybridMap,
                                                        RoadMapProvider = GMapProviders.AMap}
                };
            }
        }
        #endregion
    }

    /// <summary>
    /// Groups one provider per map mode with a display caption and a selection flag for binding.
    /// </summary>
    public class MapSupport : System.ComponentModel.INotifyPropertyChanged
    {
        private bool isChecked;
        public GMapProvider SatelliteMapProvider { get; set; }
        public GMapProvider RoadMapProvider { get; set; }
        public GMapProvider HybridMapProvider { get; set; }
        public string Key { get; set; }
        public string Caption { get; internal set; }
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                // Notification fires only on a real change, so setting the same value twice raises
                // nothing.
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    PropertyChanged.Raise(this, nameof(IsChecked));
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
