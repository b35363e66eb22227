/*
 * Holds the property layer of the DrawingBoard control. It has CLR wrappers over its dependency
 * properties, and some of them have private NonUI copies that the change callbacks refresh.
 * TrackingPointsChanged keeps a time-limited history for each tracking point id. It fixes the
 * geodetic reference and a default 1000 by 1000 map from the first non-zero fix, then recentres on
 * CentreOnCursor if set and redraws. DecideCanvasCursor asks
 * GetNearestControlDistanceToMapFeatures for the closest cached canvas polyline or marker line to
 * the mouse. From that it picks the canvas cursor, the marker tooltip and a timed popup for the
 * polyline region under the cursor.
 */
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
#region Using Directives

using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Melmevo.Maths;

#endregion

#region Custom Using statements

using Point = System.Windows.Point;

#endregion

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for DrawingBoard.xaml
    /// </summary>
    public partial class DrawingBoard : INotifyPropertyChanged
    {
        #region Public Properties

        #region Computed Dependancy Properties

        public List<CursorDimension> CursorInternalDimensions
        {
            get => (List<CursorDimension>)GetValue(CursorInternalDimensionsProperty);
            set => SetValue(CursorInternalDimensionsProperty, value);
        }

        /// <summary>
        /// Private copy of CentreOnCursor; IsCenteredOnDymanicallyTrackingPoints reads this copy
        /// rather than the dependency property.
        /// </summary>
        private string CentreOnCursorNonUI { get; set; }
        public string CentreOnCursor
        {
            get => (string)GetValue(CentreOnCursorProperty);
            set => SetValue(CentreOnCursorProperty, value);
        }

        private bool ShowScaleNonUI { get; set; }
        public bool ShowScale
        {
            get => (bool)GetValue(ShowScaleProperty);
            set => SetValue(ShowScaleProperty, value);
        }

        public bool ShowRuler
        {
            get => (bool)GetValue(ShowRulerProperty);
            set => SetValue(ShowRulerProperty, value);
        }

        /// <summary>
        /// Gives the ruler column a fixed 50 only when both the ruler and the scale are shown;
        /// otherwise Auto lets the column size to its content. The value is recomputed on every
        /// get.
        /// </summary>
        public GridLength RulerColWidth
        {
            get
            {
                if (ShowRuler && ShowScale)
                {
                    return new GridLength(50);
                }

                return GridLength.Auto;
            }
        }

        /// <summary>
        /// Same rule as RulerColWidth, with a fixed height of 25 when both ShowRuler and ShowScale
        /// are true.
        /// </summary>
        public GridLength RulerRowHeight
        {
            get
            {
                if (ShowRuler && ShowScale)
                {
                    return new GridLength(25);
                }

                return GridLength.Auto;
            }
        }

        private bool ShowVerticesNonUI { get; set; }
        public bool ShowVertices
        {
            get => (bool)GetValue(ShowVerticesProperty);
            set => SetValue(ShowVerticesProperty, value);
        }

        /// <summary>
        /// Copies the new ShowVertices value into ShowVerticesNonUI before calling Draw, so the
        /// private copy matches the dependency property when the redraw runs.
        /// </summary>
        private static void ShowVerticesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (DrawingBoard)d;
            ctl.ShowVerticesNonUI = ctl.ShowVertices;
            ctl.Draw();
        }

        /// <summary>
        /// Makes the road map and the aerial photo exclusive: switching the road map on clears
        /// ShowAerialPhoto. The flag marks that clear as made by the control, and the finally block
        /// resets it even if the cascaded change throws. ShowMapsChanged runs whether the road map
        /// was turned on or off.
        /// </summary>
        private static void ShowRoadMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = ((DrawingBoard)d);
            if (ctl.ShowRoadMap)
            {
                ctl.showbingmappropertychangedByControl = true;
                try
                {
                    ctl.ShowAerialPhoto = false;
                }
                finally
                {
                    ctl.showbingmappropertychangedByControl = false;
                }
            }

            ShowMapsChanged(d, e);
        }

        public bool ShowRoadMap
        {
            get => (bool)GetValue(ShowRoadMapProperty);
            set => SetValue(ShowRoadMapProperty, value);
        }

        public bool ShowMap { get; private set; }

        /// <summary>
        /// Raises PropertyChanged only when the stored value actually changes, so setting the same
        /// value again is silent.
        /// </summary>
        public bool MapReady
        {
            get => mapReady;
            set
            {
                if (mapReady != value)
                {
                    mapReady = value;
                    PropertyChanged.Raise(this);
                }
            }
        }

        public bool ShowAerialPhoto
        {
            get => (bool)GetValue(ShowAerialPhotoProperty);
            set => SetValue(ShowAerialPhotoProperty, value);
        }

        public bool ShowAerialPhotoLoadError
        {
            get => (bool)GetValue(ShowAerialPhotoLoadErrorProperty);
            set => SetValue(ShowAerialPhotoLoadErrorProperty, value);
        }

        public bool AllowZoomAndPan
        {
            get => (bool)GetValue(AllowZoomAndPanProperty);
            set => SetValue(AllowZoomAndPanProperty, value);
        }

        public bool CapturePoint
        {
            get => (bool)GetValue(CapturePointProperty);
            set => SetValue(CapturePointProperty, value);
        }

        /// <summary>
        /// True only when a centre cursor name is set and the NonUI tracking list holds at least
        /// one point; both checks use the private copies.
        /// </summary>
        private bool IsCenteredOnDymanicallyTrackingPoints
        {
            get
            {
                return !string.IsNullOrEmpty(CentreOnCursorNonUI) && TrackingPointsNonUI != null && TrackingPointsNonUI.Count > 0;
            }
        }

        #endregion

        /// <summary>
        /// Geodetic origin of the local tangent plane; it stays null until TrackingPointsChanged
        /// sees its first non-zero fix, and the code here never replaces it afterwards.
        /// </summary>
        public Geodetic? Reference => reference;

        internal Ecef? ReferenceEcef => referenceEcef;

        /// <summary>
        /// True only when Polylines, Polygons, Points, MarkerLines and the NonUI tracking points
        /// are each null or empty; any non-empty collection makes it false.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (PolyLines == null || PolyLines.Count == 0)
                {
                    if (Polygons == null || Polygons.Count == 0)
                    {
                        if (Points == null || Points.Count == 0)
                        {
                            if (MarkerLines == null || MarkerLines.Count == 0)
                            {
                                return TrackingPointsNonUI == null || TrackingPointsNonUI.Count == 0;
                            }
                        }
                    }
                }

                return false;
            }
        }

        public bool CaptureCursorOverShape
        {
            get => (bool)GetValue(CaptureCursorOverShapeProperty);
            set => SetValue(CaptureCursorOverShapeProperty, value);
        }

        public IMapPoint SelectedCursorPoint
        {
            get => (IMapPoint)GetValue(SelectedCursorPointProperty);
        }
        
        internal DrawingBoardLabel MovingLabel { get; set; }

        public List<DrawingBoardPoint> NewCursorLocations
        {
            get => (List<DrawingBoardPoint>)GetValue(NewCursorLocationsProperty);
            set => SetValue(NewCursorLocationsProperty, value);
        }

        public DrawingBoardPoint CapturedPoint
        {
            get => (DrawingBoardPoint)GetValue(CapturedPointProperty);
            set => SetValue(CapturedPointProperty, value);
        }

        public bool UsedInShell
        {
            get => (bool)GetValue(UsedInShellProperty);
            set => SetValue(UsedInShellProperty, value);
        }

        /// <summary>
        /// Unlike MapReady, this is computed from the screen positions: it needs the map centre and
        /// both map corners to have values.
        /// </summary>
        public bool IsMapReady => mapCentrePointOnScreen.HasValue && mapLowerLeftCornerOnScreen.HasValue && mapTopRightCornerOnScreen.HasValue;

        public bool OrientByTrackingPointHeading
        {
            get => (bool)GetValue(OrientByTrackingPointHeadingProperty);
            set => SetValue(OrientByTrackingPointHeadingProperty, value);
        }

        public List<DrawingBoardPoint> Points
        {
            get => (List<DrawingBoardPoint>)GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }

        public List<DrawingBoardPolyline> PolyLines
        {
            get => (List<DrawingBoardPolyline>)GetValue(PolyLinesProperty);
            set => SetValue(PolyLinesProperty, value);
        }

        public List<DrawingBoardPolygon> Polygons
        {
            get => (List<DrawingBoardPolygon>)GetValue(PolygonsProperty);
            set => SetValue(PolygonsProperty, value);
        }

        public DrawingBoardPolygon SelectedPolygon
        {
            get => (DrawingBoardPolygon)GetValue(SelectedPolygonProperty);
            set => SetValue(SelectedPolygonProperty, value);
        }

        public double DefaultZoomExtentBufferFactor
        {
            get => (double)GetValue(DefaultZoomExtentBufferFactorProperty);
            set => SetValue(DefaultZoomExtentBufferFactorProperty, value);
        }

        public IMapObject SelectedShape
        {
            get => (IMapObject)GetValue(SelectedShapeProperty);
            set => SetValue(SelectedShapeProperty, value);
        }

        public DataTemplate PolygonEditContentTemplate
        {
            get => (DataTemplate)GetValue(PolygonEditContentTemplateProperty);
            set => SetValue(PolygonEditContentTemplateProperty, value);
        }

        internal double MapWidth => mapWidth;

        public List<DrawingBoardPolyline> MarkerLines
        {
            get => (List<DrawingBoardPolyline>)GetValue(MarkerLinesProperty);
            set => SetValue(MarkerLinesProperty, value);
        }

        public List<DrawingBoardPolylineRegion> PolyLineRegions
        {
            get => (List<DrawingBoardPolylineRegion>)GetValue(PolyLineRegionsProperty);
            set => SetValue(PolyLineRegionsProperty, value);
        }

        public MelmevoCommand ClearTrackingPointsCommand
        {
            get => (MelmevoCommand)GetValue(ClearTrackingPointsCommandProperty);
            set => SetValue(ClearTrackingPointsCommandProperty, value);
        }

        public MelmevoCommand RefreshCommand
        {
            get => (MelmevoCommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public MelmevoCommand ClearMeasurementCommand
        {
            get => (MelmevoCommand)GetValue(ClearMeasurementCommandProperty);
            set => SetValue(ClearMeasurementCommandProperty, value);
        }

        public MelmevoCommand MeasureResultsCommand
        {
            get => (MelmevoCommand)GetValue(MeasureResultsCommandProperty);
            set => SetValue(MeasureResultsCommandProperty, value);
        }

        public MelmevoCommand RefreshHeatMapOnlyCommand
        {
            get => (MelmevoCommand)GetValue(RefreshHeatMapOnlyCommandProperty);
            set => SetValue(RefreshHeatMapOnlyCommandProperty, value);
        }

        public MelmevoCommand RotateSelectedPolygonClockwiseCommand
        {
            get => (MelmevoCommand)GetValue(RotateSelectedPolygonClockwiseCommandProperty);
            set => SetValue(RotateSelectedPolygonClockwiseCommandProperty, value);
        }

        public MelmevoCommand RotateSelectedPolygonAntiClockwiseCommand
        {
            get => (MelmevoCommand)GetValue(RotateSelectedPolygonAntiClockwiseCommandProperty);
            set => SetValue(RotateSelectedPolygonAntiClockwiseCommandProperty, value);
        }

        public MelmevoCommand ZoomDefaultCommand
        {
            get => (MelmevoCommand)GetValue(ZoomDefaultCommandProperty);
            set => SetValue(ZoomDefaultCommandProperty, value);
        }

        public MelmevoCommand ZoomInCommand
        {
            get => (MelmevoCommand)GetValue(ZoomInCommandProperty);
            set => SetValue(ZoomInCommandProperty, value);
        }

        public MelmevoCommand PolygonPointsTransformedCommand
        {
            get => (MelmevoCommand)GetValue(PolygonPointsTransformedCommandProperty);
            set => SetValue(PolygonPointsTransformedCommandProperty, value);
        }

        public MelmevoCommand ShapeMovedCommand
        {
            get => (MelmevoCommand)GetValue(ShapeMovedCommandProperty);
            set => SetValue(ShapeMovedCommandProperty, value);
        }

        public MelmevoCommand ClearMapToolTipCommand
        {
            get => (MelmevoCommand)GetValue(ClearMapToolTipCommandProperty);
            set => SetValue(ClearMapToolTipCommandProperty, value);
        }

        public MelmevoCommand ZoomOutCommand
        {
            get => (MelmevoCommand)GetValue(ZoomOutCommandProperty);
            set => SetValue(ZoomOutCommandProperty, value);
        }

        public string WarningMessage
        {
            get => (string)GetValue(WarningMessageProperty);
            set => SetValue(WarningMessageProperty, value);
        }

        public bool ZoomToolBarVisible
        {
            get => (bool)GetValue(ZoomToolBarVisibleProperty);
            set => SetValue(ZoomToolBarVisibleProperty, value);
        }

        public double CursorLocalPositionX
        {
            get => (double)GetValue(CursorLocalPositionXProperty);
            set => SetValue(CursorLocalPositionXProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double ScaleY
        {
            get => (double)GetValue(ScaleYProperty);
            set => SetValue(ScaleYProperty, value);
        }

        private LocalTangentPlane? FixedCentrePointNonUI { get; set; }
        public LocalTangentPlane? FixedCentrePoint
        {
            get => (LocalTangentPlane?)GetValue(FixedCentrePointProperty);
            set => SetValue(FixedCentrePointProperty, value);
        }

        public string MapSupportType
        {
            get => (string)GetValue(MapSupportTypeProperty);
            set => SetValue(MapSupportTypeProperty, value);
        }

        public double CursorLocalPositionY
        {
            get => (double)GetValue(CursorLocalPositionYProperty);
            set => SetValue(CursorLocalPositionYProperty, value);
        }

        #region Events

        /// <summary>
        /// Happens when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        #region Protected Methods

        /// <summary>
        /// Raises event when properties are set.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="beginInvoke"></param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.InvokeLater)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Nulls the event field, which detaches every subscriber at once.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Skips the update when both lists are empty, or when each holds one point at the same
        /// LatLong. Other changes, such as different counts or lists of two or more points, always
        /// go on to the history update.
        /// </summary>
        private static void TrackingPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (DrawingBoard)d;
            if (e.OldValue != null && e.NewValue != null)
            {
                var oldValue = e.OldValue as List<RealTimePoint>;
                var newValue = e.NewValue as List<RealTimePoint>;
                if (oldValue.Count == 0 && newValue.Count == 0)
                {
                    return; // nothing changed
                }

                if (oldValue.Count == 1 && newValue.Count == 1)
                {
                    if (oldValue[0].LatLong.Equals(newValue[0].LatLong))
                    {
                        return; //nothing changed
                    }
                }
            }

            // On the first non-null list while the NonUI copy is still null, starts a one-shot
            // timer; the period of -1 stops it repeating. It calls RefreshMapAfterDelay after
            // PopupClosingTimeInMilliSeconds, and any earlier timer is disposed first so only one
            // is pending.
            if (ctl.TrackingPointsNonUI == null && ctl.TrackingPoints != null)
            {
                // trigger map refresh after a delay when gps fix is done.
                ctl.mapRefreshAfterDelay?.Dispose();
                ctl.mapRefreshAfterDelay = null;
                ctl.mapRefreshAfterDelay = new Timer(ctl.RefreshMapAfterDelay, null, PopupClosingTimeInMilliSeconds, -1);
             }
            
            ctl.TrackingPointsNonUI = ctl.TrackingPoints;
            // History updates and the previous-id bookkeeping happen under trackingLocker; a
            // return inside the using block still releases the lock.
            using (ctl.trackingLocker.Lock())
            {
                // Finds ids drawn last time that are absent now, for example previous {A, B} and
                // new {B, C} gives {A}. When the new list is null, every previous id is removed.
                var toRemove = ctl.TrackingPoints == null ?
                                ctl.previousTrackingIds : 
                                ctl.previousTrackingIds?.Where(c => !ctl.TrackingPoints.Any(f => f.Id == c)).ToList();
                if (toRemove != null)
                {
                    foreach (var item in toRemove)
                    {
                        ctl.RemoveTrackingPoint(item);
                    }
                }


                // Records the current ids for the next diff. This happens before the zero-position
                // skip, so a point with no fix still counts as present and keeps its drawn track.
                ctl.previousTrackingIds = ctl.TrackingPoints?.Select(c => c.Id).ToList();

                if (ctl.TrackingPoints != null)
                {
                    for (var i = 0; i < ctl.TrackingPoints.Count; i++)
                    {
                        var rtp = ctl.TrackingPoints[i];
                        var latLong = rtp.LatLong;
                        // A position of exactly zero latitude, longitude and altitude is treated
                        // as no fix. It is not added to the history and cannot become the
                        // reference.
                        if (latLong.Latitude == 0 && latLong.Longitude == 0 && latLong.Altitude == 0)
                        {
                            continue;
                        }

                        var id = rtp.Id;
                        // The first valid fix becomes the reference and the local plane origin
                        // (0,0,0). The map gets a default 1000 by 1000 extent from -500 to 500
                        // around it before SetZoomAndOffset runs.
                        if (!ctl.reference.HasValue)
                        {
                            ctl.reference = rtp.LatLong;
                            ctl.referenceEcef = rtp.EcefCoOrd;
                            ctl.mapCentrePointOnScreen = new LocalTangentPlane(0, 0, 0);
                            ctl.mapCentreLatLongOnScreen = rtp.LatLong;

                            ctl.mapWidth = 1000;
                            ctl.mapHeight = 1000;
                            ctl.availableWidthForWholeMapCorrectingForAspectRatio = ctl.mapWidth;
                            ctl.availableHeightForWholeMapCorrectingForAspectRatio = ctl.mapHeight;
                            ctl.lowerLeftCornerOnWholeMap = new LocalTangentPlane(-500, -500, 0);
                            ctl.topRightCornerOnWholeMap = new LocalTangentPlane(500, 500, 0);

                            ctl.SetZoomAndOffset();
                        }

                        // Each id has its own history list, created on first sight and appended to
                        // on every later update.
                        if (ctl.trackingPointsHistory.ContainsKey(id))
                        {
                            ctl.trackingPointsHistory[id].Add(rtp);
                        }
                        else
                        {
                            ctl.trackingPointsHistory.Add(id, new List<RealTimePoint>() { rtp });
                        }

                        //Cut the history of the tracking points if required

                        if (rtp.TrackForSeconds.HasValue && ctl.trackingPointsHistory.Count > 0)
                        {
                            // A TrackForSeconds of zero trims the list so that only the newest
                            // point remains.
                            if (rtp.TrackForSeconds.Value == 0)
                            {
                                // keep only the last point only
                                while (ctl.trackingPointsHistory[id].Count > 1)
                                {
                                    ctl.trackingPointsHistory[id].RemoveAt(0);
                                }
                            }
                            else
                            {
                                // Otherwise drops the oldest points while their age exceeds
                                // TrackForSeconds. Example: limit 10, history at 100, 105 and 112,
                                // current 112: the first difference is 12, so 100 is removed; the
                                // next is 7, so the loop stops.
                                var currentTime = rtp.TimeInSeconds;
                                var timeDiff = currentTime - ctl.trackingPointsHistory[id][0].TimeInSeconds;
                                //if timeDiff < -100 secs assume that you have got the time sync from two different
                                // days passing midnight, i.e. one before midnight, and one afterwards so correct
                                // by the number of seconds in a day.
                                if (timeDiff < -100)
                                {
                                    // Example: oldest point at 86390, current point at 10 gives
                                    // -86380, which becomes 10 + 86400 - 86390 = 20 seconds.
                                    timeDiff = currentTime + 86400 - ctl.trackingPointsHistory[id][0].TimeInSeconds;
                                }

                                while (timeDiff > rtp.TrackForSeconds.Value)
                                {
                                    ctl.trackingPointsHistory[id].RemoveAt(0);
                                    if (ctl.trackingPointsHistory[id].Count > 0)
                                    {
                                        timeDiff = currentTime - ctl.trackingPointsHistory[id][0].TimeInSeconds;
                                    }
                                    else
                                    {
                                        // If the list empties, the difference is set to zero to
                                        // end the loop.
                                        timeDiff = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With a null list the tracks are removed, but the method returns without
                    // recentring or redrawing.
                    return;
                }
            } // lock

            // While a measurement drag is in progress, the history is still updated but the view
            // is neither recentred nor redrawn.
            if (ctl.measureModeDraggingStartPoint ||
                (ctl.dragStartPoint.HasValue && ctl.LeftMouseMode == eLeftMouseMode.Measure))
            {
                return; // Measure process here - do not apply zoom.
            }

            // Uses the dependency property CentreOnCursor, not its NonUI copy, to decide whether
            // to recentre on the named cursor before redrawing.
            if (!string.IsNullOrEmpty(ctl.CentreOnCursor))
            {
                ctl.SetCentrePointBasedOnZoomRatioAndCursor(ctl.reference, ctl.referenceEcef, ctl.CentreOnCursor);
            }

            ctl.ApplyZoomAndRedraw();
        }

        /// <summary>
        /// Calls SetCursorPoint when exactly one side is null, when the counts differ, or when any
        /// old item is not found in the new list by Contains. The same items in another order do
        /// not trigger it.
        /// </summary>
        private static void NewCursorLocationChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var oldGeodetics = (List<DrawingBoardPoint>)dependencyPropertyChangedEventArgs.OldValue;
            var newGeodetics = (List<DrawingBoardPoint>)dependencyPropertyChangedEventArgs.NewValue;
            var ctl = (DrawingBoard)dependencyObject;
            if (oldGeodetics == null && newGeodetics != null || 
                oldGeodetics != null && newGeodetics == null || 
                (oldGeodetics.Count != newGeodetics.Count || oldGeodetics.Any(c => !newGeodetics.Contains(c))))
            {
                ctl.SetCursorPoint(ctl.reference, ctl.referenceEcef);
            }
        }

        private bool CanClearMapToolTip(object prm)
        {
            return true;
        }

        /// <summary>
        /// Closes the map tooltip popup and drops its DataContext, so the region it showed is no
        /// longer held.
        /// </summary>
        private void ClearMapToolTip(object prm)
        {
            MapTooltipPopupWindow.IsOpen = false;
            MapTooltipPopupWindow.DataContext = null;
        }

        /// <summary>
        /// Both capture flags feed DecideCanvasCursor, which reads them together to choose the
        /// cursor.
        /// </summary>
        private static void CapurePointChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((DrawingBoard)dependencyObject).DecideCanvasCursor();
        }

        private static void CaptureCursorOverShapeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((DrawingBoard)dependencyObject).DecideCanvasCursor();
        }

        /// <summary>
        /// Returns early within 500 ms of the last map draw, while a draw is running, and on touch
        /// devices. In capture mode the order is: over tlb gives Arrow, then near a measurement end
        /// gives Hand, then within 5 units of a feature gives Cross, otherwise Arrow.
        /// </summary>
        private void DecideCanvasCursor()
        {
            if ((DateTime.UtcNow - this.mapDrawDateTime).TotalMilliseconds < 500 || this.drawingInProgress)
            {
                return;
            }

            // we donot have to anything in case of touch device.
            if (isTouchDevice)
            {
                return;
            }

            if (CaptureCursorOverShape || CapturePoint)
            {
                if (tlb.IsMouseOver)
                {
                    canvasToolTip.IsOpen = false;
                    this.myCanvas.Cursor = Cursors.Arrow;
                    return;
                }

                // Mouse position relative to myCanvas, the same coordinate space as the cached
                // canvas points searched below.
                var canvasMousePosition = Mouse.GetPosition(this.myCanvas);
                var distance = GetNearestControlDistanceToMapFeatures(canvasMousePosition, true, out Guid id, out double? time, out string nearestMarkerLineToolTip);
                DrawingBoardPolylineRegion nearestRegion = null;

                if (PolyLineRegions != null)
                {
                    // A region is only searched when the nearest feature was a polyline with an
                    // interpolated time, because marker lines reset the id to Empty. The first
                    // region on that polyline whose StartTime to EndTime range includes the time
                    // is used, both ends inclusive.
                    if (id != Guid.Empty && time.HasValue)
                    {
                        nearestRegion = PolyLineRegions.Find(c => c.PolyLineID == id && c.StartTime <= time.Value && c.EndTime >= time.Value);
                    }
                }

                // Mouse around the start
                measureModeMouseOverEndPoint = false;
                // Both measurement flags are cleared on every pass, so only the endpoint found
                // below stays marked.
                measureModeMouseOverStartPoint = false;

                double? distanceInPoints = this.measurmentLineCanvasPoint?.Item1.DistanceFrom(canvasMousePosition);
                // Compares the squared distance with 15, a radius of about 3.87 units. Example: 3
                // units gives 9, which shows the hand; 4 units gives 16, which does not. The start
                // point is checked before the end point.
                if (distanceInPoints != null && distanceInPoints * distanceInPoints < 15)
                {
                    measureModeMouseOverStartPoint = true;
                    this.myCanvas.Cursor = Cursors.Hand;
                    return;
                }

                distanceInPoints = this.measurmentLineCanvasPoint?.Item2.DistanceFrom(canvasMousePosition);
                if (distanceInPoints != null && distanceInPoints * distanceInPoints < 15)
                {
                    measureModeMouseOverEndPoint = true;
                    this.myCanvas.Cursor = Cursors.Hand;
                    return;
                }


                // This distance is already square-rooted, so the threshold is 5 canvas units; a
                // marker line tooltip appears only when the nearest feature supplied text.
                if (distance < 5)
                {
                    this.myCanvas.Cursor = System.Windows.Input.Cursors.Cross;
                    if (!string.IsNullOrEmpty(nearestMarkerLineToolTip))
                    {
                        canvasToolTip.Content = nearestMarkerLineToolTip;
                        canvasToolTip.IsOpen = true;
                    }
                    else
                    {
                        canvasToolTip.IsOpen = false;
                    }
                }
                else
                {
                    this.myCanvas.Cursor = Cursors.Arrow;
                    canvasToolTip.IsOpen = false;
                }

                // Opens the region popup only for a Cross cursor with a region found, and only
                // when the popup is closed or bound to a different region. Any running close timer
                // is disposed and a new one-shot timer restarts the countdown.
                if (myCanvas.Cursor == Cursors.Cross && nearestRegion != null &&
                    (!MapTooltipPopupWindow.IsOpen || popupBorder.DataContext != nearestRegion))
                {
                    MapTooltipPopupWindow.DataContext = nearestRegion;
                    MapTooltipPopupWindow.IsOpen = true;
                    MapTooltipPopupWindow.StaysOpen = true;

                    popupClosingTimer?.Dispose();
                    popupClosingTimer = new Timer(this.PopupClosingTimeCallBack, null, PopupClosingTimeInMilliSeconds, -1);
                }
            }
            else
            {
                this.myCanvas.Cursor = Cursors.Arrow;
                canvasToolTip.IsOpen = false;
            }
        }

        /// <summary>
        /// The System.Threading.Timer callback runs on a thread-pool thread. It disposes the timer
        /// there, then hands the IsOpen change to the owning dispatcher, because the popup is a UI
        /// element.
        /// </summary>
        private void PopupClosingTimeCallBack(object state)
        {
            popupClosingTimer?.Dispose();
            popupClosingTimer = null;
            this.TryInvokeOnOwningDispatcher(() =>
            {
                MapTooltipPopupWindow.IsOpen = false;
            });
        }

        /// <summary>
        /// Compares squared distances throughout and takes the square root once at the end. With no
        /// segments at all it returns the square root of double.MaxValue, which is larger than any
        /// threshold used above. Polylines are scanned before marker lines, and a marker line win
        /// clears the id and time but sets the tooltip.
        /// </summary>
        private double GetNearestControlDistanceToMapFeatures(Point pointOnCanvas,bool includeMarkerLines,out Guid polyLineId,out double? occuredAt,out string toolTip)
        {
            double shortesDistace = double.MaxValue;
            polyLineId = Guid.Empty;
            occuredAt = null;
            toolTip = null;

            var linePointesInCanvas = linePointsInCanvas;
            var markerLinesInCanvas = markerLinesCanvasPoints;

            // Store it localy as the memeber collection gets reset as it is a task

            foreach (var polyline in linePointesInCanvas)
            {
                // Segments are formed from each pair of consecutive points, so a polyline with one
                // point adds no distance.
                Point? previousPoint = null;
                InterpolatableTime previousTime = default;
                foreach (var point in polyline)
                {
                    if (previousPoint != null)
                    {
                        double ratioOfcanPointOnSegument;
                        double newDistanceSquared = GetDistanceSquare(previousPoint.Value, point.Item1.Point, pointOnCanvas, out ratioOfcanPointOnSegument);
                        if (newDistanceSquared < shortesDistace)
                        {
                            shortesDistace = newDistanceSquared;
                            polyLineId = polyline.Polyline.Id;
                            // Interpolates the time linearly along the segment. Example: previous
                            // time 10, next time 20, ratio 0.25 gives 12.5.
                            occuredAt = previousTime.Time + (point.Item1.Time.Time - previousTime.Time) * ratioOfcanPointOnSegument;
                        }
                    }

                    previousPoint = point.Item1.Point;
                    previousTime = point.Item1.Time;
                }
            }

            if (includeMarkerLines && markerLinesInCanvas != null && markerLinesInCanvas.Count > 0)
            {
                for (int i = 0; i < markerLinesInCanvas.Count; i++)
                {
                    var markerLineInCanvas = markerLinesInCanvas[i];

                    // Stops at Count - 1 so that j + 1 stays in range; a marker line with fewer
                    // than two points is skipped.
                    for (int j = 0; j < markerLineInCanvas.Item3.Count - 1; j++)
                    {
                        var p1 = new Point(markerLineInCanvas.Item3[j].X, markerLineInCanvas.Item3[j].Y);
                        var p2 = new Point(markerLineInCanvas.Item3[j + 1].X, markerLineInCanvas.Item3[j + 1].Y);
                        Melmevo.Maths.Point p;
                        var newShortestDistance = Geometry.GetDistanceSquareBetweenPointAndLineSegment(pointOnCanvas.ToMelmevoPoint(), p1.ToMelmevoPoint(), p2.ToMelmevoPoint(), false, out p);
                        if (newShortestDistance < shortesDistace)
                        {
                            shortesDistace = newShortestDistance;
                            polyLineId = Guid.Empty;
                            occuredAt = null;
                            toolTip = markerLineInCanvas.Item2;
                        }

                    }
                }
            }

            return Math.Sqrt(shortesDistace);
        }

        #endregion

        #endregion

        #endregion

    }
}
