/*
 * Mouse, wheel, popup and rotation-handle handlers for the drawing board, working on state shared
 * across the partial class. Mouse-up on the canvas treats a release at exactly the press position
 * as a click: it picks the nearest shape or marker line, shows the region tooltip, sets the cursor
 * point or captures a point. Any other release finishes a drag as a measurement, a box zoom or a
 * drawn rectangle, depending on LeftMouseMode. The popup closing timer is shared by the click
 * handler and the popup enter and leave handlers. The rotation handlers form a press, move and
 * release sequence that keeps its state in rotationstartedAt and the side flags.
 */
namespace Melmevo.WPF.Controls
{
    using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Threading.Tasks;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Collections.Concurrent;
    using System.Windows.Documents;
    using System.Windows.Media.Effects;
    using Xceed.Wpf.Toolkit.Core.Utilities;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using Melmevo.Core;
    using Melmevo.Utilities;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using Melmevo.DataTypes;
    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using GMap.NET;
    using GMap.NET.WindowsPresentation;
    using GalaSoft.MvvmLight.Messaging;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using Melmevo.DataSource.Win;
    using Melmevo.Compression;

    /// <summary>
    /// Interaction logic for DrawingBoard.xaml
    /// </summary>
    public partial class DrawingBoard : UserControl, INotifyPropertyChanged
    {
        #region Event Handler

        /// <summary>
        /// Whichever branch runs, this always resets the measure-drag flags and clears the override
        /// cursor at the end. When dragStartPoint was set, it also clears all drag fields and
        /// releases mouse capture.
        /// </summary>
        private void myCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsMapReady) { return; }
            // Releases over a DrawingBoardLabel or inside a Button return before e.Handled is set,
            // so those elements still get the event and no map action happens.
            if ((e?.OriginalSource as FrameworkElement)?.FindVisualParent<DrawingBoardLabel>() != null)
            {
                return;
            }

            if ((e.OriginalSource as DependencyObject)?.FindVisualParent<Button>() != null)
            {
                return;
            }

            e.Handled = true;
            mapDrawDateTime = DateTime.UtcNow;
            Point clickPoint = e.GetPosition(myCanvas);
            // Each adorner (rubber band, measuring line, dragging point) is finished, detached
            // from the layer and its field nulled, so the next drag starts with a fresh one. The
            // dragging point is looked up on myCanvas, the other two on this control.
            if (rubberBandAdorner != null && rubberBandLayer != null && rubberBandLayer.ContainsAdorner<RubberBandAdorner>(this))
            {
                rubberBandAdorner.FinishAnimation();
                rubberBandLayer.Remove(rubberBandAdorner);
                rubberBandAdorner = null;
            }
            if (measureAdorner != null && rubberBandLayer != null && rubberBandLayer.ContainsAdorner<ElasticLineAdorner>(this))
            {
                measureAdorner.FinishAnimation();
                rubberBandLayer.Remove(measureAdorner);
                measureAdorner = null;
            }
            if (draggingPointAdorner != null && rubberBandLayer != null && rubberBandLayer.ContainsAdorner<DraggingPointAdorner>(myCanvas))
            {
                draggingPointAdorner.FinishAnimation();
                rubberBandLayer.Remove(draggingPointAdorner);
                draggingPointAdorner = null;
            }

            // Point.Equals compares X and Y exactly, so even one pixel of movement between press
            // and release sends the event down the drag path below. Clicks are also routed there
            // while the view is centred on dynamically tracking points.
            if (dragStartCanvasControlPoint != null && dragStartCanvasControlPoint.Equals(clickPoint) && !IsCenteredOnDymanicallyTrackingPoints)
            {
                // User clicked on a screen point
                if (reference != null && (CaptureCursorOverShape || CapturePoint) && e.ChangedButton == MouseButton.Left)
                {
                    LocalTangentPlane? pointOnScreen = ConvertCanvasPointToMapPoint(clickPoint, reference, referenceEcef);
                    if (CaptureCursorOverShape)
                    {
                        Guid polyLineId;
                        double? occuredAt;
                        // Returns the pixel distance to the nearest map feature, plus the id of
                        // the nearest polyline and the time along it where that nearest point
                        // lies.
                        var distance = GetNearestControlDistanceToMapFeatures(clickPoint, false, out polyLineId, out occuredAt, out string markerLineType);
                        DrawingBoardPolylineRegion outputRegion = null;
                        if (PolyLineRegions != null)
                        {
                            //check if Mouse click is inside the polyline region
                            
                            if (!Guid.Empty.Equals(polyLineId) && occuredAt != null)
                            {
                                // Takes the first region on that polyline whose StartTime to
                                // EndTime range contains the time, ends included. For example, a
                                // time of 12.5 matches a region from 10 to 15.
                                outputRegion = PolyLineRegions.Find(c => c.PolyLineID == polyLineId && c.StartTime <= occuredAt && c.EndTime >= occuredAt);
                            }
                        }
                        // check the nearest point on shape
                        if (distance < DistanceToleranceForMouseClickSelectionInPixels && outputRegion != null)
                        {
                            // The popup is only reopened when it is closed or showing another
                            // region, so clicking the same region again does not restart its
                            // closing timer.
                            if (!MapTooltipPopupWindow.IsOpen || this.popupBorder.DataContext != outputRegion)
                            {
                                MapTooltipPopupWindow.DataContext = outputRegion;
                                MapTooltipPopupWindow.IsOpen = true;
                                MapTooltipPopupWindow.StaysOpen = true;
                                // The old timer is disposed before a new one is made. On touch
                                // devices no timer is started, so the timer never closes the popup
                                // there.
                                popupClosingTimer?.Dispose();
                                popupClosingTimer = null;
                                if (!isTouchDevice)
                                    popupClosingTimer = new Timer(new TimerCallback(PopupClosingTimeCallBack), null, DrawingBoard.PopupClosingTimeInMilliSeconds, Timeout.Infinite);
                            }
                        }
                        else // distance is more than 5 hence clear the popup selection tooltip
                        {
                            // check if popup window is open
                            if (MapTooltipPopupWindow.IsOpen)
                            {
                                // The position is relative to popupBorder. The popup stays open
                                // while the pointer is inside a box that reaches half a width past
                                // each side, one height above and one height below. For example,
                                // with W=200 and H=50 it stays for X in -100..300 and Y in
                                // -50..100.
                                var selectionPoint = Mouse.GetPosition(popupBorder);
                                // check the location of mouse with respect to popup window.
                                if (selectionPoint.X < (-popupBorder.ActualWidth / 2) || selectionPoint.Y < -popupBorder.ActualHeight || selectionPoint.X > (popupBorder.ActualWidth + popupBorder.ActualWidth / 2) || selectionPoint.Y > 2 * popupBorder.ActualHeight)
                                {
                                    popupClosingTimer?.Dispose();
                                    popupClosingTimer = null;
                                    MapTooltipPopupWindow.DataContext = null;
                                    MapTooltipPopupWindow.IsOpen = false;
                                }
                            }
                        }

                        // Marker lines compete with the shape hit. Squared distance from the click
                        // to every segment is compared, and MaxValue marks that no segment was
                        // found. The field is read once into a local, so the loop works on one
                        // list even if the field is reassigned meanwhile.
                        var minDist = double.MaxValue;
                        DrawingBoardPolyline polyLineSuggestedByMarkerLines = null;
                        {
                            var markerLinesCanvasPointsNonReaferenced = markerLinesCanvasPoints;
                            if (markerLinesCanvasPointsNonReaferenced != null)
                            {
                                if (markerLinesCanvasPointsNonReaferenced.Count != 0)
                                {
                                    foreach (var markerLineCanvasPoints in markerLinesCanvasPointsNonReaferenced)
                                    {
                                        var canvasPointsOfAnnotationLineNonRef = markerLineCanvasPoints.Item3;
                                        // Item3 holds the line's canvas points and Item1 its id. A
                                        // line with fewer than two points has no segment and adds
                                        // nothing.
                                        for (var i = 0; i < canvasPointsOfAnnotationLineNonRef.Count - 1; i++)
                                        {
                                            var firstPoint = canvasPointsOfAnnotationLineNonRef[i];
                                            var secondPoint = canvasPointsOfAnnotationLineNonRef[i + 1];
                                            var firstReferencedPoint = new Point(firstPoint.X, firstPoint.Y);
                                            var secondReferencedPoint = new Point(secondPoint.X, secondPoint.Y);
                                            var newDist = Melmevo.Maths.Geometry.GetDistanceSquareBetweenPointAndLineSegment(clickPoint.ToMelmevoPoint(), firstReferencedPoint.ToMelmevoPoint(), secondReferencedPoint.ToMelmevoPoint(), false, out Melmevo.Maths.Point pointOfIntersection);
                                            if (newDist < minDist)
                                            {
                                                minDist = newDist;
                                                polyLineSuggestedByMarkerLines = MarkerLines.Find(c => c.Id.Equals(markerLineCanvasPoints.Item1));
                                                occuredAt = null;
                                            }
                                        }
                                    }

                                }
                            }

                        }
                        // The square root is taken only for a real hit, so the MaxValue sentinel
                        // stays and fails the tolerance test. For example, a squared distance of
                        // 16 becomes 4 pixels.
                        if (minDist != double.MaxValue)
                        {
                            minDist = Math.Sqrt(minDist);
                        }
                        // A marker line wins only when it is inside the tolerance and strictly
                        // nearer than the shape. Otherwise a shape within 5 pixels gets the
                        // cursor, and any other click clears the selected marker line.
                        if (minDist < DistanceToleranceForMouseClickSelectionInPixels && minDist < distance)
                        {
                            SelectedMarkerLine = polyLineSuggestedByMarkerLines;

                        }
                        
                        else if (distance < 5d)
                        {
                            SelectedMarkerLine = null;
                            IMapPoint mapPoint = GetNearestPointOnShape(reference, referenceEcef, pointOnScreen, out double nearestTime, out Geodetic? nearestPoint);
                            if (mapPoint != null)
                            {
                                // Setting this flag makes the RefreshCursor call below run once
                                // the cursor fields are set.
                                cursorToRefreshForMouseDown = true;
                                manuallyClickedCursorLocation = mapPoint.Location;
                                manuallyClickedCursorGeodetic = nearestPoint.Value;
                                SetValue(SelectedCursorPointProperty, mapPoint);
                                // Replaces any previous cursor points with a one-element list
                                // built from the picked map point.
                                cursorPoints = new List<DrawingBoardPoint> { new DrawingBoardPoint(mapPoint.Description, manuallyClickedCursorLocation, reference.Value, mapPoint.Colour, 2f, false, nearestPoint, null, null, mapPoint.HeadingInDegree, false, false, null) { OccuredAt = mapPoint.OccuredAt} };
                                // The 108 by 36 cursor box sits 10 pixels right of and below the
                                // click, and flips left or up when it would cross the canvas edge.
                                // For example, a canvas 800 wide with a click at X=700 gives 818 >
                                // 800, so X becomes 582.
                                var popupWdt = 108;
                                var popupHt = 36;
                                // Do not draw the window outside the height of canvas.
                                if (clickPoint.X + popupWdt + 10 > this.myCanvas.ActualWidth)
                                {
                                    CursorLocalPositionX = clickPoint.X - popupWdt - 10;
                                }
                                else
                                {
                                    CursorLocalPositionX = clickPoint.X + 10;
                                }
                                if (clickPoint.Y + popupHt + 10 > this.myCanvas.ActualHeight)
                                {
                                    CursorLocalPositionY = clickPoint.Y - popupHt - 10;
                                }
                                else
                                {
                                    CursorLocalPositionY = clickPoint.Y + 10;
                                }

                                // Setting false and then true means the property passes through
                                // false before ending as true, whatever its value was before.
                                ZoomToolBarVisible = false;
                                ZoomToolBarVisible = true;
                                if (cursorToRefreshForMouseDown)
                                {
                                    RefreshCursor(reference, referenceEcef);
                                }

                            }
                        }
                        else
                        {
                            SelectedMarkerLine = null;
                        }


                    }
                    // CapturePoint is one-shot: it is cleared once CapturedPoint is set, so only
                    // one click is captured per request.
                    if (CapturePoint)
                    {
                        CapturedPoint = new DrawingBoardPoint(string.Empty, pointOnScreen, reference.Value, null, 0.0, false, null, null, null, null, false, false, null);
                        CapturePoint = false;
                    }
                }
            }
            else // this is a mouse button up after a drag so the drag should be finished off.
            {
                // In measure mode, the dragged start handle replaces the first point and the
                // dragged end handle replaces the second. Otherwise a new line runs from the drag
                // start to the release point.
                if (LeftMouseMode == eLeftMouseMode.Measure && e.ChangedButton == MouseButton.Left &&
                    (dragStartPoint != null || measureModeDraggingStartPoint || measureModeDraggingEndPoint))
                {
                    LocalTangentPlane? pointOne, pointTwo;
                    Geodetic? geodeticOne, geodeticTwo;
                    if (measureModeDraggingStartPoint)
                    {
                        pointOne = ConvertCanvasPointToMapPoint(clickPoint, reference, referenceEcef);
                        pointTwo = measurementLine.Points.ElementAt(1).Location;
                        geodeticOne = ConvertMapPointToLatLong(pointOne, reference);
                        geodeticTwo = measurementLine.Points.ElementAt(1).LatLongLocation;
                    }
                    else if (measureModeDraggingEndPoint)
                    {
                        pointOne = measurementLine.Points.ElementAt(0).Location;
                        pointTwo = ConvertCanvasPointToMapPoint(clickPoint, reference, referenceEcef);
                        geodeticOne = measurementLine.Points.ElementAt(0).LatLongLocation;
                        geodeticTwo = ConvertMapPointToLatLong(pointTwo, reference);
                    }
                    else
                    {
                        pointOne = dragStartPoint;
                        pointTwo = ConvertCanvasPointToMapPoint(clickPoint, reference, referenceEcef);
                        geodeticOne = ConvertMapPointToLatLong(dragStartPoint, reference);
                        geodeticTwo = ConvertMapPointToLatLong(pointTwo, reference);
                    }

                    // The line is only built when both map conversions and both geodetic values
                    // are present.
                    if (pointOne.HasValue && pointTwo.HasValue && geodeticOne != null && geodeticTwo != null)
                    {
                        if (MarkerLines == null)
                        {
                            MarkerLines = new List<DrawingBoardPolyline>();
                        }
                        ClearMeasurement();
                        // The caption is the 2D distance with two decimals and a literal " m"
                        // suffix. For example, 12.345 becomes "12.35 m".
                        measurementLine = new DrawingBoardPolyline("Measurement", Brushes.Black, 1, true,
                            new DrawingBoardPolylinePoint(new LatLongAndXY(geodeticOne, pointOne), new InterpolatableTime()),
                            new DrawingBoardPolylinePoint(new LatLongAndXY(geodeticTwo, pointTwo), new InterpolatableTime()),
                            reference.Value)
                        { Caption = pointOne.Value.Distance2DFrom(pointTwo.Value).ToString("0.00 m"), ShowArrow = true };

                        MarkerLines.Add(measurementLine);
                        Draw(false, false, false);
                        MeasureResultParams params1 = new MeasureResultParams { FromPoint = pointOne.Value, ToPoint = pointTwo.Value, FromLatLong = geodeticOne.Value, ToLatLong = geodeticTwo.Value };
                        // BeginInvoke queues the results command on the application dispatcher, so
                        // it runs after this handler and the Draw call have returned.
                        Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            MeasureResultsCommand?.Execute(params1);
                        }));

                    }
                }
                else if (LeftMouseMode == eLeftMouseMode.BoxZoom && e.ChangedButton == MouseButton.Left && dragStartPoint != null)
                {
                    // In box zoom, dragging more than 24 pixels to the left resets to the default
                    // zoom. Dragging more than 6 pixels right and more than 6 pixels up or down
                    // zooms to the box. Any other drag does nothing.
                    LocalTangentPlane? point1 = dragStartPoint, point2 = ConvertCanvasPointToMapPoint(clickPoint, reference, referenceEcef);
                    double? dx = dragStartCanvasControlPoint == null ? (double?)null : clickPoint.X - dragStartCanvasControlPoint.Value.X;
                    double? dy = dragStartCanvasControlPoint == null ? (double?)null : clickPoint.Y - dragStartCanvasControlPoint.Value.Y;
                    if (dx != null && dx < -24.0)
                    {
                        ZoomDefault();
                    }
                    else if (dx != null && dy != null && dx > 6.0 && Math.Abs(dy.Value) > 6.0) // Drag at least 6 pixels
                    {
                        // The zoom targets the box's canvas midpoint, and the map centre is the
                        // average of the two corner map points.
                        Point targetPoint = new Point((dragStartCanvasControlPoint.Value.X + clickPoint.X) / 2, (dragStartCanvasControlPoint.Value.Y + clickPoint.Y) / 2);
                        double dNorth = Math.Abs(point2.Value.North - point1.Value.North);
                        double dEast = Math.Abs(point2.Value.East - point1.Value.East);
                        LocalTangentPlane mapCentrePoint = (point1.Value + point2.Value);
                        mapCentrePoint = new LocalTangentPlane(mapCentrePoint.North / 2, mapCentrePoint.East / 2, mapCentrePoint.Down / 2);
                        mapCentrePointOnScreen = mapCentrePoint;
                        if (ShowMap)
                        {
                            // approximation of map centre.
                            Point midPoint = clickPoint + (dragStartCanvasControlPoint.Value - clickPoint) / 2;
                            boxZoomStartLatLong = ConvertCanvasPointToLatLong(dragStartCanvasControlPoint.Value);
                            boxZoomEndLatLong = ConvertCanvasPointToLatLong(clickPoint);
                            mapCentreLatLongOnScreen = ConvertCanvasPointToLatLong(midPoint);
                        }
                        // Each ratio is the available size divided by the box extent on that axis,
                        // and the smaller one is kept so the whole box fits. A zero extent gives
                        // 1. For example, width 800 over dEast 200 gives 4 and height 600 over
                        // dNorth 100 gives 6, so zoomRatio is 4.
                        double southSideZoom = dEast == 0 ? 1 : availableWidthForWholeMapCorrectingForAspectRatio / dEast;
                        double eastSideZoom = dNorth == 0 ? 1 : availableHeightForWholeMapCorrectingForAspectRatio / dNorth;
                        zoomRatio = (eastSideZoom < southSideZoom) ? eastSideZoom : southSideZoom;

                        SetCentrePointBasedOnZoomRatioAndMousePosition(reference, referenceEcef, targetPoint,true);
                        ApplyZoomAndRedraw();
                    }
                }
                else if (LeftMouseMode == DrawingBoard.eLeftMouseMode.DrawRectangle && e.ChangedButton == MouseButton.Left && dragStartPoint != null && !IsCenteredOnDymanicallyTrackingPoints)
                {
                    // A rectangle is reported only when a handler is set and the drag exceeds the
                    // threshold on both axes, in canvas pixels.
                    if (PolygonDrawnAction != null)
                    {
                        double dx = Math.Abs(clickPoint.X - dragStartCanvasControlPoint.Value.X);
                        double dy = Math.Abs(clickPoint.Y - dragStartCanvasControlPoint.Value.Y);

                        if (dx > this.myCanvas.ActualWidth * 2/ DrawingBoard.HighZoomMinimumMapWidthInMetres && dy > this.myCanvas.ActualHeight * 2 / DrawingBoard.HighZoomMinimumMapWidthInMetres)
                        {
                            LocalTangentPlane? point1 = dragStartPoint, point2 = ConvertCanvasPointToMapPoint(clickPoint, reference, referenceEcef);
                            // The corners go round the box in order: start corner,
                            // start-north/end-east, end corner, end-north/start-east. All have
                            // Down set to 0, and the list is passed with the reference to the
                            // callback.
                            LocalTangentPlane p1 = new LocalTangentPlane(point1.Value.North, point1.Value.East, 0);
                            LocalTangentPlane p2 = new LocalTangentPlane(point1.Value.North, point2.Value.East, 0);
                            LocalTangentPlane p3 = new LocalTangentPlane(point2.Value.North, point2.Value.East, 0);
                            LocalTangentPlane p4 = new LocalTangentPlane(point2.Value.North, point1.Value.East, 0);
                            PolygonDrawnAction(new List<LocalTangentPlane>() { p1, p2, p3, p4 }, reference.Value);
                        }

                    }
                }
            }
            // Handle-drag flags are cleared on every release, whether it was a click or a drag.
            measureModeDraggingStartPoint = false;
            measureModeDraggingEndPoint = false;
            if (dragStartPoint != null)
            {
                dragStartCanvasControlPoint = null;
                dragMoveCanvasControlPoint = null;
                dragStartControlPoint = null;
                dragStartPoint = null;
                Mouse.Capture(null);

                if (LeftMouseMode == eLeftMouseMode.Pan || e.ChangedButton == MouseButton.Right)
                {
                    // For pan or right-button drags, a full redraw runs 200 ms later on a pool
                    // task and is marshalled back through TryInvokeOnOwningDispatcher. The task is
                    // discarded, so nothing waits on it.
                    _ = Task.Run(async () =>
                      {
                          await Task.Delay(200);
                          Helper.TryInvokeOnOwningDispatcher(this, () => { Draw(); });
                      });

                }
                // A cross cursor is kept; any other cursor returns to the arrow.
                if (myCanvas.Cursor != Cursors.Cross)
                {
                    myCanvas.Cursor = Cursors.Arrow;
                }
            }
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// The wheel is ignored during a drag unless the mode is Pan. It zooms about the pointer
        /// only once both map corners on screen are known, and a zero Delta does not zoom.
        /// </summary>
        private void myCanvas_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (dragStartPoint != null && LeftMouseMode != eLeftMouseMode.Pan)
            {
                return;
            }
            ZoomToolBarVisible = false;

            if (mapTopRightCornerOnScreen != null && mapLowerLeftCornerOnScreen != null)
            {
                if (e.Delta > 0)
                {
                    ZoomIn(Mouse.GetPosition(myCanvas), true);
                }
                else if (e.Delta < 0)
                {
                    ZoomOut(Mouse.GetPosition(myCanvas), true);
                }
            }

            // Each wheel event disposes the pending timer and starts a new 500 ms one. A burst of
            // ticks therefore gives a single Draw 500 ms after the last tick, marshalled to the UI
            // thread from the timer thread.
            mousewheelDelayTimer?.Dispose();

            mousewheelDelayTimer = new Timer(o =>
            {
                Helper.TryInvokeOnOwningDispatcher(this, () =>
                {
                    Draw();
                });
            }, null, 500, Timeout.Infinite);

        }

        #endregion
        #region Constructor and methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The adorner layer taken here is the one the mouse-up handler removes adorners from.
            // It may be null, which the mouse-up checks allow for.
            rubberBandLayer = AdornerLayer.GetAdornerLayer(this);
        }
        #endregion
        private void satelliteImage_Loaded(object sender, RoutedEventArgs e)
        {
            // If map already exists it becomes the content of this control at load time.
            satelliteImageControl = (ContentControl)sender;
            if (map != null)
            {
                satelliteImageControl.Content = map;
            }
        }

        #region DrawingBoard Event Handler

        /// <summary>
        /// Cancelling the timer keeps the popup open while the pointer is over it.
        /// </summary>
        private void popupBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            popupClosingTimer?.Dispose();

            popupClosingTimer = null;
        }

        /// <summary>
        /// Leaving the popup restarts the closing countdown from the start, except on touch
        /// devices.
        /// </summary>
        private void popupBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            popupClosingTimer?.Dispose();

            popupClosingTimer = null;
            if (!isTouchDevice)
                popupClosingTimer = new Timer(new TimerCallback(PopupClosingTimeCallBack), null, DrawingBoard.PopupClosingTimeInMilliSeconds, Timeout.Infinite);
        }

        #endregion

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Moving the host window clears the map tooltip through Wn_LocationChanged. Without a
            // host window nothing is subscribed.
            Window myWindow = Window.GetWindow(this);
            if (myWindow != null)
            {
                myWindow.LocationChanged += Wn_LocationChanged;
            }
            
        }

        private void verticalTickBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a change from a zero width or height, as on first layout, triggers a full
            // map-area resize, passed null arguments.
            if (e.PreviousSize.Height == 0d || e.PreviousSize.Width == 0d)
            {
                MapArea_SizeChanged(null, null);
            }
        }

        private void horizontalTickBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.Height == 0d || e.PreviousSize.Width == 0d)
            {
                MapArea_SizeChanged(null, null);
            }
        }

        /// <summary>
        /// Rotation by dragging starts only when the map is ready, not locked to north and showing
        /// no tracking points. It records the press point and captures the mouse so moves keep
        /// arriving.
        /// </summary>
        private void Rotate_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMapReady && !OrientNorth)
            {
                if ((TrackingPointsNonUI?.Count ?? 0) == 0)
                {
                    rotationstartedAt = e.GetPosition(sender as IInputElement);
                    Mouse.Capture(sender as IInputElement);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Each move with any displacement triggers at most one rotate step. The start point then
        /// becomes the current point, so every move is measured from the previous one.
        /// </summary>
        private void Rotate_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            if (rotationstartedAt != null)
            {
                var point = e.GetPosition(sender as IInputElement);
                var distancemovedinx = point.X - rotationstartedAt.Value.X;
                var distancemovedIny = point.Y - rotationstartedAt.Value.Y;
                if (distancemovedinx != 0 || distancemovedIny != 0)
                {
                    // Left side means X <= 30 and top side means Y <= 40. These flags are set only
                    // on the first move, so the handle's side stays fixed for the rest of the
                    // gesture.
                    if (!rotationInitialised)
                    {
                        firstpointleftSide = rotationstartedAt.Value.X <= 30;
                        secondpointleftSide = point.X <= 30;
                        firstpointtopSide = rotationstartedAt.Value.Y <= 40;
                        secondpointtopSide = point.Y <= 40;
                    }
                    bool? distancemovedinxnegative = null;
                    bool? distancemovedInynegative = null;
                    // Only the dominant axis counts, and a tie goes to the vertical axis.
                    if (Math.Abs(distancemovedinx) > Math.Abs(distancemovedIny))
                    {
                        distancemovedinxnegative = distancemovedinx < 0;
                    }
                    else
                    {
                        distancemovedInynegative = distancemovedIny < 0;
                    }
                    bool? rotateClockWise=null;
                    //If both are left corners taking only y movement
                    if (firstpointleftSide && secondpointleftSide && distancemovedInynegative.HasValue)
                    {
                        rotateClockWise = distancemovedInynegative.Value;
                    }
                    //If both are top corners taking xmovement
                    else if (firstpointtopSide && secondpointtopSide && distancemovedinxnegative.HasValue)
                    {
                        rotateClockWise = !distancemovedinxnegative.Value;
                    }
                    else if(!firstpointleftSide && !secondpointleftSide && distancemovedInynegative.HasValue)
                    {
                        rotateClockWise = !distancemovedInynegative.Value;
                    }
                    else if (!firstpointtopSide && !secondpointtopSide && distancemovedinxnegative.HasValue)
                    {
                        rotateClockWise = distancemovedinxnegative.Value;
                    }
                    if (rotateClockWise.HasValue)
                    {
                        if(rotateClockWise.Value)
                        {
                            RotateClockWise();
                        }
                        else
                        {
                            RotateAntiClockWise();
                        }
                    }
                    rotationInitialised = true;
                    rotationstartedAt = point;
                }
                e.Handled = true;
            }

        }

        private void Rotate_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the start point and the initialised flag ends the gesture, so the next
            // press recomputes the side flags.
            rotationstartedAt = null;
            Mouse.Capture(null);
            rotationInitialised = false;
            
            e.Handled = true;
        }

        private void Wn_LocationChanged(object sender, EventArgs e)
        {
            ClearMapToolTip(null);
        }
    }
}
