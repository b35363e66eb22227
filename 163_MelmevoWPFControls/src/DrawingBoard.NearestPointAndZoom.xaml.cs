/*
 * Finds the drawn shape nearest the cursor and handles zooming for the DrawingBoard control.
 * GetNearestPointOnShape scans polyline segments and then labels for the smallest distance, and
 * builds a point with an interpolated position, lat/long, heading and time. GetLinkedPoints takes
 * that cursor point and, for each polyline linked to the one under the cursor, interpolates a
 * point at the cursor's time. The zoom buttons route to ZoomIn and ZoomOut, which either let the
 * satellite map zoom or scale zoomRatio by 1.25 under drawasyncLocker, move the centre to the
 * tracked cursor or the mouse, and redraw. Centring on a named cursor runs under a separate lock,
 * drawingLocker.
 */
using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
   public partial class DrawingBoard : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
   {
      private List<DrawingBoardPoint> GetLinkedPoints(IMapPoint mainCursorPoint, DrawingBoardPolyline cursorPointOverPolyline)
      {
         // Stays null, not an empty list, when the polyline has no links or PolyLines is null, so
         // callers must handle both null and empty.
         List<DrawingBoardPoint> linkedPoints = null;
         if (cursorPointOverPolyline.LinkedWithPolyLines != null && cursorPointOverPolyline.LinkedWithPolyLines.Count != 0 && PolyLines != null)
         {
            linkedPoints = new List<DrawingBoardPoint>();
            // ToList takes a snapshot of the matching polylines before the loop walks them.
            foreach (DrawingBoardPolyline drawingBoardPolyline in PolyLines.Where(c => cursorPointOverPolyline.LinkedWithPolyLines.Contains(c.Id)).ToList())
            {
               if (drawingBoardPolyline.Points != null && drawingBoardPolyline.Points.Count > 0)
               {
                  double time = mainCursorPoint.OccuredAt.Time;
                  // The code treats index as a split point: Points[index - 1] is the last point
                  // before the cursor time and Points[index] is the first point at or after it.
                  int index = BinarySearchTimeIndex(drawingBoardPolyline.Points, time);
                  // If index falls at either end of the list, a placeholder stays on that side,
                  // and the HasValue checks below judge it by whether it carries a Location.
                  DrawingBoardPolylinePoint linkedPointInPreviousRefreshRateBeforeCursorTime = new DrawingBoardPolylinePoint();
                  DrawingBoardPolylinePoint linkedPointInPreviousRefreshRateAfterCursorTime = new DrawingBoardPolylinePoint();
                  if (index > 0)
                  {
                     linkedPointInPreviousRefreshRateBeforeCursorTime = drawingBoardPolyline.Points[index - 1];
                  }
                  if (index < drawingBoardPolyline.Points.Count)
                  {
                     linkedPointInPreviousRefreshRateAfterCursorTime = drawingBoardPolyline.Points[index];
                     // On an exact time match both sides become the same point, so the equal-time
                     // branch below uses it without interpolating.
                     if (linkedPointInPreviousRefreshRateAfterCursorTime.OccuredAt.Time == time)
                     {
                        linkedPointInPreviousRefreshRateBeforeCursorTime = linkedPointInPreviousRefreshRateAfterCursorTime;
                     }
                  }
                  // With no usable location on either side, this linked polyline adds no point.
                  if (!linkedPointInPreviousRefreshRateBeforeCursorTime.Location.HasValue && !linkedPointInPreviousRefreshRateAfterCursorTime.Location.HasValue)
                  {
                     continue;
                  }
                  // No point before the cursor time, so the first later point is used as it is,
                  // without interpolation.
                  if (!linkedPointInPreviousRefreshRateBeforeCursorTime.Location.HasValue)
                  {
                     linkedPoints.Add(new DrawingBoardPoint(drawingBoardPolyline.Description, linkedPointInPreviousRefreshRateAfterCursorTime.Location, drawingBoardPolyline.Reference, null, 0.0d, false, linkedPointInPreviousRefreshRateAfterCursorTime.LatLongLocation, null, null, linkedPointInPreviousRefreshRateAfterCursorTime.HeadingInDegree, false, false, null));
                     continue;
                  }
                  // The equal-time test also keeps the division in the factor below from dividing
                  // by zero.
                  if (!linkedPointInPreviousRefreshRateAfterCursorTime.Location.HasValue || linkedPointInPreviousRefreshRateAfterCursorTime.OccuredAt.Time == linkedPointInPreviousRefreshRateBeforeCursorTime.OccuredAt.Time)
                  {
                     linkedPoints.Add(new DrawingBoardPoint(drawingBoardPolyline.Description, linkedPointInPreviousRefreshRateBeforeCursorTime.Location, drawingBoardPolyline.Reference, null, 0.0d, false, linkedPointInPreviousRefreshRateBeforeCursorTime.LatLongLocation, null, null, linkedPointInPreviousRefreshRateBeforeCursorTime.HeadingInDegree, false, false, null));
                     continue;
                  }
                  // Fraction of the way from the before point to the after point, e.g. before at
                  // 10 s, after at 14 s and cursor at 11 s gives (11-10)/(14-10) = 0.25.
                  var factor = (mainCursorPoint.OccuredAt.Time - linkedPointInPreviousRefreshRateBeforeCursorTime.OccuredAt.Time) / (linkedPointInPreviousRefreshRateAfterCursorTime.OccuredAt.Time - linkedPointInPreviousRefreshRateBeforeCursorTime.OccuredAt.Time);
                  // North, East and Down are each interpolated linearly with the same factor.
                  LocalTangentPlane interpolatedPoint = new LocalTangentPlane(linkedPointInPreviousRefreshRateBeforeCursorTime.Location.Value.North + ((linkedPointInPreviousRefreshRateAfterCursorTime.Location.Value.North - linkedPointInPreviousRefreshRateBeforeCursorTime.Location.Value.North) * factor),
                                                                               linkedPointInPreviousRefreshRateBeforeCursorTime.Location.Value.East + ((linkedPointInPreviousRefreshRateAfterCursorTime.Location.Value.East - linkedPointInPreviousRefreshRateBeforeCursorTime.Location.Value.East) * factor),
                                                                               linkedPointInPreviousRefreshRateBeforeCursorTime.Location.Value.Down + ((linkedPointInPreviousRefreshRateAfterCursorTime.Location.Value.Down - linkedPointInPreviousRefreshRateBeforeCursorTime.Location.Value.Down) * factor));
                  // Both neighbours must carry a LatLongLocation here, because .Value is read
                  // without a check whenever their Locations exist.
                  Geodetic interpolatedLatLong = new Geodetic(linkedPointInPreviousRefreshRateBeforeCursorTime.LatLongLocation.Value.Latitude + ((linkedPointInPreviousRefreshRateAfterCursorTime.LatLongLocation.Value.Latitude - linkedPointInPreviousRefreshRateBeforeCursorTime.LatLongLocation.Value.Latitude) * factor),
                                                                              linkedPointInPreviousRefreshRateBeforeCursorTime.LatLongLocation.Value.Longitude + ((linkedPointInPreviousRefreshRateAfterCursorTime.LatLongLocation.Value.Longitude - linkedPointInPreviousRefreshRateBeforeCursorTime.LatLongLocation.Value.Longitude) * factor),
                                                                              linkedPointInPreviousRefreshRateBeforeCursorTime.LatLongLocation.Value.Altitude + ((linkedPointInPreviousRefreshRateAfterCursorTime.LatLongLocation.Value.Altitude - linkedPointInPreviousRefreshRateBeforeCursorTime.LatLongLocation.Value.Altitude) * factor));
                  // Stays null unless both neighbours have a heading. Despite the names,
                  // relativeHeadingBefore holds the after point's heading and nextRelativeHeading
                  // holds the before point's.
                  double? interpolatedHeading = null;
                  double? relativeHeadingBefore = linkedPointInPreviousRefreshRateAfterCursorTime.HeadingInDegree;
                  double? nextRelativeHeading = linkedPointInPreviousRefreshRateBeforeCursorTime.HeadingInDegree;
                  if (relativeHeadingBefore.HasValue && nextRelativeHeading.HasValue)
                  {
                     // Subtracts 360 only while the value is in [360, 1440), e.g. 725 becomes 365
                     // and then 5. Negative values and values of 1440 or more are left as they
                     // are.
                     while (relativeHeadingBefore.Value >= 360.0 && relativeHeadingBefore.Value < 1440.0)
                     {
                        relativeHeadingBefore -= 360.0;
                     }
                     while (nextRelativeHeading.Value >= 360.0 && nextRelativeHeading.Value < 1440.0)
                     {
                        nextRelativeHeading -= 360.0;
                     }
                     // Linear blend from the before heading toward the after heading, e.g. before
                     // 30, after 90 and factor 0.25 give 30 + 60 × 0.25 = 45.
                     double relativeHeadingDifference = (relativeHeadingBefore.Value - nextRelativeHeading.Value) * factor;
                     interpolatedHeading = nextRelativeHeading.Value + relativeHeadingDifference;
                     while (interpolatedHeading >= 360.0 && interpolatedHeading < 1440.0)
                     {
                        interpolatedHeading -= 360.0;
                     }
                  }
                  // The linked point takes the polyline's Description and Reference, so its
                  // Location is relative to that Reference.
                  linkedPoints.Add(new DrawingBoardPoint(drawingBoardPolyline.Description, interpolatedPoint, drawingBoardPolyline.Reference, null, 0.0d, false, interpolatedLatLong, null, null, interpolatedHeading, false, false, null));
               }
            }
         }
         return linkedPoints;
      }

      /// <summary>
      /// Returns null with proximity left at double.MaxValue when no segment or label is found.
      /// localReference, localEcef and point are read with .Value in the label pass, so they must
      /// have values whenever Points is not null.
      /// </summary>
      private IMapPoint GetNearestPointOnShape(Geodetic? localReference, Ecef? localEcef, LocalTangentPlane? point, out double proximity, out Geodetic? interpolatedLatLong)
      {
         interpolatedLatLong = null;
         LocalTangentPlane? returnValue = null;
         double interpolationFactor = 0;
         InterpolatableTime lowerInterpolatedTime = new InterpolatableTime();
         InterpolatableTime higherInterpolatedTime = new InterpolatableTime();
         // Holds a squared distance during the polyline pass and a plain distance after the square
         // root, which the label pass then compares against.
         double min = double.MaxValue;
         string shapeName = string.Empty;
         double? interpolatedHeading = null;

         #region Poly Lines

         if (PolyLines != null)
         {
            foreach (DrawingBoardPolyline drawingBoardPolyline in PolyLines)
            {
               // Unselectable polylines and those without points take no part in the search.
               if (drawingBoardPolyline.CantBeSelectedByCursor || drawingBoardPolyline.Points == null)
               {
                  continue;
               }
               // The previous-point state starts over for each polyline, so no segment joins the
               // last point of one polyline to the first of the next.
               LocalTangentPlane? previousLocalTangentPlanePoint = null;
               Geodetic? previousLatLongPoint = null;
               double? previousHeadingValue = null;
               InterpolatableTime? previousOccuredAt = null;
               foreach (DrawingBoardPolylinePoint drawingBoardPolylinePoint in drawingBoardPolyline.Points)
               {
                  LocalTangentPlane? currentLocalTangentPlanePoint = drawingBoardPolylinePoint.Location;
                  InterpolatableTime currentOccuredAt = drawingBoardPolylinePoint.OccuredAt;
                  // The first point of a polyline only seeds the previous values. Each later point
                  // closes a segment from the previous point to this one.
                  if (previousLocalTangentPlanePoint.HasValue)
                  {
                     // The returned interpolatedFactor is used as the fraction along the segment
                     // from the previous point to the current one, for lat/long, heading and time
                     // alike.
                     double distance = GetDistanceSquare(previousLocalTangentPlanePoint, currentLocalTangentPlanePoint, point, out LocalTangentPlane? interceptPoint, out double interpolatedFactor);
                     // A strict comparison, so among equally near segments the first one found
                     // wins.
                     if (distance < min)
                     {
                        // Needs LatLongLocation on both segment ends, since .Value is read without
                        // a check.
                        interpolatedLatLong = new Geodetic(previousLatLongPoint.Value.Latitude + ((drawingBoardPolylinePoint.LatLongLocation.Value.Latitude - previousLatLongPoint.Value.Latitude) * interpolatedFactor),
                                                           previousLatLongPoint.Value.Longitude + ((drawingBoardPolylinePoint.LatLongLocation.Value.Longitude - previousLatLongPoint.Value.Longitude) * interpolatedFactor),
                                                           previousLatLongPoint.Value.Altitude + ((drawingBoardPolylinePoint.LatLongLocation.Value.Altitude - previousLatLongPoint.Value.Altitude) * interpolatedFactor));
                        returnValue = interceptPoint;
                        shapeName = drawingBoardPolyline.Description;
                        interpolationFactor = interpolatedFactor;
                        min = distance;
                        higherInterpolatedTime = currentOccuredAt;
                        // The segment's two end times are kept so that the result's time can be
                        // interpolated after the search.
                        lowerInterpolatedTime = previousOccuredAt.Value;

                        // Same naming swap as in GetLinkedPoints: the current point's heading is
                        // the far end, and the blend starts from the previous point's heading.
                        double? relativeHeadingBefore = drawingBoardPolylinePoint.HeadingInDegree;
                        double? nextRelativeHeading = previousHeadingValue;
                        if (relativeHeadingBefore.HasValue && nextRelativeHeading.HasValue)
                        {
                           // The same 360-degree reduction as in GetLinkedPoints, used only for
                           // values in [360, 1440).
                           while (relativeHeadingBefore.Value >= 360.0 && relativeHeadingBefore.Value < 1440.0)
                           {
                              relativeHeadingBefore -= 360.0;
                           }
                           while (nextRelativeHeading.Value >= 360.0 && nextRelativeHeading.Value < 1440.0)
                           {
                              nextRelativeHeading -= 360.0;
                           }
                           var relativeHeadingDifference = (relativeHeadingBefore.Value - nextRelativeHeading.Value) * interpolatedFactor;
                           interpolatedHeading = nextRelativeHeading.Value + relativeHeadingDifference;
                           while (interpolatedHeading >= 360.0 && interpolatedHeading < 1440.0)
                           {
                              interpolatedHeading -= 360.0;
                           }
                        }
                     }
                  }
                  previousLocalTangentPlanePoint = currentLocalTangentPlanePoint;
                  previousLatLongPoint = drawingBoardPolylinePoint.LatLongLocation;
                  previousHeadingValue = drawingBoardPolylinePoint.HeadingInDegree;
                  previousOccuredAt = currentOccuredAt;
               }
            }
            // The square root is taken once, after all segments are checked, and only if a segment
            // was found, e.g. a squared distance of 25 becomes 5 before labels compare against it.
            if (min != double.MaxValue)
            {
               min = Math.Sqrt(min);//after complete for loop take the root of min
            }
         }

         #endregion PolyLines.

         #region Labels

         if (Points != null)
         {
            foreach (DrawingBoardPoint drawingBoardPoint in Points)
            {
               // A label's drawn position is its Location offset plus its Reference converted to
               // NED relative to localReference.
               Ecef drawingBoardPointEcef = drawingBoardPoint.Reference.ToEcefEGM96();
               Geodetic localReferenceValue = localReference.Value;
               Ecef localEcefValue = localEcef.Value;
               LocalTangentPlane tmpPoint = drawingBoardPointEcef.ToNed(ref localReferenceValue, ref localEcefValue);
               LocalTangentPlane pointValue = point.Value;
               LocalTangentPlane tmpLocaltinalPlane = drawingBoardPoint.Location.Value + tmpPoint;
               // Labels are compared by horizontal distance only.
               double currentDistance = pointValue.Distance2DFrom(ref tmpLocaltinalPlane);
               if (currentDistance < min)
               {
                  min = currentDistance;
                  // Recomputes the same reference offset as above to build the winning label's
                  // position.
                  Ecef tempEcef = drawingBoardPoint.Reference.ToEcefEGM96();
                  Geodetic referenceLocal = localReference.Value;
                  Ecef localEcefLocal = localEcef.Value;
                  LocalTangentPlane temp = tempEcef.ToNed(ref referenceLocal, ref localEcefLocal);
                  returnValue = drawingBoardPoint.Location + temp;
                  shapeName = drawingBoardPoint.Description;
                  interpolatedLatLong = drawingBoardPoint.LatLongLocation;
                  higherInterpolatedTime = drawingBoardPoint.OccuredAt;
                  // A label winner carries no segment: the lower time is replaced by a fresh
                  // instance and the heading is cleared.
                  lowerInterpolatedTime = new InterpolatableTime();
                  interpolatedHeading = null;
               }
            }
         }

         #endregion Labels.
         // Either the square-rooted segment distance, a label distance, or double.MaxValue when
         // nothing was found.
         proximity = min;
         if (returnValue.HasValue)
         {
            // The result is built relative to localReference, because returnValue was expressed in
            // that frame in both passes.
            DrawingBoardPoint drawingBoardPoint = new DrawingBoardPoint(shapeName, returnValue, localReference.Value, null, 0, false, interpolatedLatLong, null, null, interpolatedHeading, false, false, null);
            // A nonzero lower time marks a segment winner. Its time is interpolated with the same
            // factor, e.g. lower 100, higher 110 and factor 0.3 give 103, and the exact segment
            // end times are kept on the result.
            if (lowerInterpolatedTime.Time != 0)
            {
               double t = lowerInterpolatedTime.Time + ((higherInterpolatedTime.Time - lowerInterpolatedTime.Time) * interpolationFactor);
               InterpolatableTime intpTime = new InterpolatableTime();
               intpTime.Time = t;
               intpTime.ExactLowerEndTime = (TimeSeconds)lowerInterpolatedTime.Time;
               intpTime.ExactHigherEndTime = (TimeSeconds)higherInterpolatedTime.Time;
               drawingBoardPoint.OccuredAt = intpTime;
            }
            else
            {
               // A label winner keeps its own OccuredAt without interpolation.
               drawingBoardPoint.OccuredAt = higherInterpolatedTime;
            }
            return drawingBoardPoint;
         }
         return null;
      }
      /// <summary>
      /// Checks if the mouse is over the Zoom buttons
      /// </summary>
      /// <returns>True if the mouse position is over a button, false otherwise</returns>
      public bool GetIsMouseOverZoomButtons()
      {
         return tlb.IsMouseOver;
      }

      /// <summary>
      /// When the cursor is not being captured over shapes, a refresh goes back to the default
      /// zoom. Otherwise it redraws at the current zoom.
      /// </summary>
      private void Refresh(object parameter)
      {
         if (!CaptureCursorOverShape)
         {
            ZoomDefault(parameter);
            return;
         }
         Draw(false, false, false);
      }

      private void btnZoomin_Click(object sender, RoutedEventArgs e)
      {
         // When a cursor has been clicked manually, the zoom is anchored at its canvas position.
         // Otherwise a null parameter leaves the centre where it is.
         Nullable<Point> cursorPointInCanvas = null;
         if (manuallyClickedCursorGeodetic != null)
         {
            cursorPointInCanvas = ConvertMapPointToCanvasPoint(reference, referenceEcef, manuallyClickedCursorLocation, ShowMap, manuallyClickedCursorGeodetic);
         }
         ZoomIn(cursorPointInCanvas);
      }

      private void btnZoomOut_Click(object sender, RoutedEventArgs e)
      {
         Nullable<Point> cursorPointInCanvas = null;
         if (manuallyClickedCursorGeodetic != null)
         {
            cursorPointInCanvas = ConvertMapPointToCanvasPoint(reference, referenceEcef, manuallyClickedCursorLocation, ShowMap, manuallyClickedCursorGeodetic);
         }
         ZoomOut(cursorPointInCanvas);
      }

      /// <summary>
      /// Convenience overload that never ignores the draw when busy.
      /// </summary>
      private void ZoomOut(object parameter)
      {
         ZoomOut(parameter, false);
      }

      private void ZoomOut(object parameter, bool canIGnoreWhenBusy)
      {
         // Needs a reference point, because the recentring below converts through reference and
         // referenceEcef.
         if (!AllowZoomAndPan || !reference.HasValue)
         {
            return;
         }
         // In map mode the map does the zooming itself. SetZoomAndOffsetFromSatelliteMap then
         // copies its zoom back into the board before the redraw.
         if (ShowMap && map != null)
         {
            if (IsCenteredOnDymanicallyTrackingPoints)
            {
               // While tracking dynamic points, no mouse position is passed to the map.
               parameter = null;
            }
            map.ZoomOut((Point?)parameter, myCanvas);
            SetZoomAndOffsetFromSatelliteMap();
            Draw(false, canIGnoreWhenBusy, false);
            return;
         }
         // Zooming out stops once the larger viewport side exceeds 2,000,000 m.
         if (Math.Max(viewPortWidthInMetre, viewPortHeightInMetre) > 2000000)//if View port is greater than 2000 km then we dont allow to zoom out.
         {
            return;
         }
         // A zero timeout means that a click coming while drawasyncLocker is held is dropped, not
         // queued.
         if (!Monitor.TryEnter(drawasyncLocker, 0))
         {
            return;
         }
         try
         {
            // Dividing by 1.25 exactly undoes a zoom-in step, e.g. 2.0 becomes 1.6 and a zoom-in
            // returns it to 2.0.
            zoomRatio /= 1.25;
            // Tracking the cursor takes precedence over the mouse position, and with neither, the
            // centre stays put.
            if (IsCenteredOnDymanicallyTrackingPoints)
            {
               SetCentrePointBasedOnZoomRatioAndCursor(reference, referenceEcef, CentreOnCursorNonUI);
            }
            else if (parameter != null)
            {
               SetCentrePointBasedOnZoomRatioAndMousePosition(reference, referenceEcef, (Point)parameter);
            }
            // Runs inside the lock, so recentring and applying the new zoom happen together.
            ApplyZoomAndRedraw(false, canIGnoreWhenBusy);
         }
         finally
         {
            Monitor.Exit(drawasyncLocker);
         }
      }

      private void ZoomIn(object parameter)
      {
         ZoomIn(parameter, false);
      }

      /// <summary>
      /// Unlike ZoomOut, the map branch here does not require a reference point.
      /// </summary>
      private void ZoomIn(object parameter, bool canIgnoreWhenBusy)
      {
         if (!AllowZoomAndPan)
         {
            return;
         }
         if (ShowMap && map != null)
         {
            if (IsCenteredOnDymanicallyTrackingPoints)
            {
               parameter = null;
            }
            map.ZoomIn((Point?)parameter, myCanvas);
            SetZoomAndOffsetFromSatelliteMap();
            Draw(false, canIgnoreWhenBusy, false);
            return;
         }
         // Zooming in stops once either grid unit, converted to the default distance unit, is at
         // or below 0.01. A NaN unit does not block zooming.
         if (!AllowZoomAndPan || !reference.HasValue || (!double.IsNaN(lastHorizontalUnit) && DistanceConstants.ConvertToDefaultDistanceUnit(lastHorizontalUnit, UnitsCache.DistanceUnits) <= 0.01)
            || (!double.IsNaN(lastVerticalUnit) && DistanceConstants.ConvertToDefaultDistanceUnit(lastVerticalUnit, UnitsCache.DistanceUnits) <= 0.01))
         {
            return;
         }
         if (!Monitor.TryEnter(drawasyncLocker, 0))
         {
            return;
         }
         try
         {
            // Multiplying by 1.25 narrows the visible extent, e.g. zoomRatio 1.6 becomes 2.0.
            zoomRatio *= 1.25;
            if (IsCenteredOnDymanicallyTrackingPoints)
            {
               SetCentrePointBasedOnZoomRatioAndCursor(reference, referenceEcef, CentreOnCursorNonUI);
            }
            else if (parameter != null)
            {
               SetCentrePointBasedOnZoomRatioAndMousePosition(reference, referenceEcef, (Point)parameter);
            }
            ApplyZoomAndRedraw(false, canIgnoreWhenBusy);
         }
         finally
         {
            Monitor.Exit(drawasyncLocker);
         }
      }

      /// <summary>
      /// SetZoomAndOffset must run before Draw so the redraw uses the new zoomRatio and centre.
      /// </summary>
      private void ApplyZoomAndRedraw(bool drawSynchronously = false, bool canIgnoreWhenBusy = false)
      {
         SetZoomAndOffset();
         Draw(drawSynchronously, canIgnoreWhenBusy);
      }
      private void SetCentrePointBasedOnZoomRatioAndCursor(Geodetic? localReference, Ecef? localEcef, string cursorDescription)
      {
         // Waits up to one second for drawingLocker. If it is not acquired, the centre is left
         // unchanged with no error.
         if (Monitor.TryEnter(drawingLocker, 1000))
         {
            try
            {
               var hasShapeForThisDescriptionInDynamicPoints = false;
               #region Tracking Points
               // Tracking points are matched by Id and take precedence over static cursor points
               // with the same description.
               if (!string.IsNullOrEmpty(cursorDescription) && TrackingPointsNonUI != null && TrackingPointsNonUI.Count != 0 && localEcef.HasValue && localReference.HasValue)
               {
                  var realtimeShape = TrackingPointsNonUI.Find(c => c.Id == cursorDescription);
                  if (realtimeShape != null)
                  {
                     var rawEcef = realtimeShape.EcefCoOrd;
                     var ecef = rawEcef;
                     var localReferenceValue = localReference.Value;
                     var localEcefValue = localEcef.Value;
                     var nedLocation = ecef.ToNed(ref localReferenceValue, ref localEcefValue);

                     mapCentrePointOnScreen = nedLocation;
                     mapCentreLatLongOnScreen = realtimeShape.LatLong;
                     hasShapeForThisDescriptionInDynamicPoints = true;
                  }
               }
               #endregion

               #region Static Points
               // Static cursor points are matched by Description instead of Id.
               if (!hasShapeForThisDescriptionInDynamicPoints && cursorPoints != null)
               {
                  var shape = cursorPoints.Find(c => (c.Description == cursorDescription));
                  if (shape != null)
                  {
                     // With a lat/long available, the NED centre is recomputed against the given
                     // reference rather than taken from the stored Location.
                     if (shape.LatLongLocation.HasValue && localReference.HasValue && localEcef.HasValue)
                     {
                        var shapeLatLong = shape.LatLongLocation.Value;
                        var localReferenceValue = localReference.Value;
                        var localEcefValue = localEcef.Value;
                        mapCentrePointOnScreen = shapeLatLong.ToNed(ref localReferenceValue, ref localEcefValue);
                     }
                     else
                     {
                        mapCentrePointOnScreen = shape.Location;
                     }
                     mapCentreLatLongOnScreen = shape.LatLongLocation;
                  }
               }
               #endregion
               // If no shape matched, the map is re-centred on whatever lat/long centre was
               // already stored.
               if (ShowMap && map != null && mapCentreLatLongOnScreen.HasValue)
               {
                  map.SetCentre(mapCentreLatLongOnScreen.Value);
               }
            }
            finally
            {
               Monitor.Exit(drawingLocker);
            }
         }
      }

      /// <summary>
      /// Shifts the centre so that the map point under zoomCentrePointInCanvas stays under it at
      /// the new zoomRatio. The map point is read before ApplyZoomAndRedraw calls SetZoomAndOffset.
      /// </summary>
      private void SetCentrePointBasedOnZoomRatioAndMousePosition(Geodetic? localreference, Ecef? loaclecef, Point zoomCentrePointInCanvas, bool makeThisPointAsCentre = false)
      {
         // Only points strictly inside the canvas are used. Points on the edge or outside leave
         // the centre unchanged.
         if (zoomCentrePointInCanvas.X > 0 && zoomCentrePointInCanvas.Y > 0 && zoomCentrePointInCanvas.X < myCanvas.ActualWidth && zoomCentrePointInCanvas.Y < myCanvas.ActualHeight)
         {
            var initialNEDPointFromCanvasPoint = ConvertCanvasPointToMapPoint(zoomCentrePointInCanvas, localreference, loaclecef);

            //nedPoint translated to cursor
            double yLength = availableWidthForWholeMapCorrectingForAspectRatio / zoomRatio;
            // East extent comes from the available width and north extent from the available
            // height, both shrinking as zoomRatio grows, e.g. a 1000 m width at zoomRatio 2 gives
            // a 500 m east span.
            double xLength = availableHeightForWholeMapCorrectingForAspectRatio / zoomRatio;

            //Get the bounds one the point is position on the canvas
            var boundedTopRightPoint = new LocalTangentPlane(mapCentrePointOnScreen.Value.North - (xLength / 2), mapCentrePointOnScreen.Value.East - (yLength / 2), 0);
            // The two corners are centre minus and centre plus half the extents, so the first has
            // the smaller north and east.
            var boundedBottomLeftPoint = new LocalTangentPlane(mapCentrePointOnScreen.Value.North + (xLength / 2), mapCentrePointOnScreen.Value.East + (yLength / 2), 0);
            var cPt = zoomCentrePointInCanvas.ToMelmevoPoint();
            var rotationParams = GetMapRotation(localreference, loaclecef);
            #region Consider Rotation
            // On a rotated map the canvas point is rotated back by the map angle around the
            // rotation centre, then shifted by how far the canvas centre moves under the same
            // rotation, giving an unrotated position.
            if (rotationParams != null)
            {
               var mapPointInCanvasPoint = ConvertMapPointToCanvasPoint(localreference, loaclecef, rotationParams.RotationCentrePointXY, false, null, true);
               if (mapPointInCanvasPoint.HasValue)
               {
                  Melmevo.Maths.Geometry.RotatePoint(ref cPt, mapPointInCanvasPoint.Value.ToMelmevoPoint(), -rotationParams.MapRotationAngle);
                  var rPointInCanvasPoint = new System.Windows.Point(myCanvas.ActualWidth / 2, myCanvas.ActualHeight / 2).ToMelmevoPoint();
                  Melmevo.Maths.Geometry.RotatePoint(ref rPointInCanvasPoint, mapPointInCanvasPoint.Value.ToMelmevoPoint(), -rotationParams.MapRotationAngle);
                  var diffHor = myCanvas.ActualWidth / 2 - rPointInCanvasPoint.X;
                  var diffVer = myCanvas.ActualHeight / 2 - rPointInCanvasPoint.Y;
                  cPt.X = cPt.X + diffHor;
                  cPt.Y = cPt.Y + diffVer;
                  zoomCentrePointInCanvas = cPt.ToWindowsPoint();
               }
            }
            #endregion
            // Canvas fractions map linearly onto the new extents, e.g. X = 250 on a 1000-pixel
            // canvas lies 25% of the way from the smaller east to the larger.
            var currentEast = boundedTopRightPoint.East + ((boundedBottomLeftPoint.East - boundedTopRightPoint.East) * (zoomCentrePointInCanvas.X / myCanvas.ActualWidth));
            var currentNorth = boundedTopRightPoint.North + ((boundedBottomLeftPoint.North - boundedTopRightPoint.North) * (zoomCentrePointInCanvas.Y / myCanvas.ActualHeight));
            var currentMapPoint = new LocalTangentPlane(currentNorth, currentEast, 0);
            // The centre moves by the gap between the point first read under the cursor and where
            // that canvas position falls after zooming. When makeThisPointAsCentre is true, no
            // offset is added and the centre stays.
            var e = mapCentrePointOnScreen.Value.East + (makeThisPointAsCentre ? 0 : (initialNEDPointFromCanvasPoint.Value.East - currentMapPoint.East));
            var n = mapCentrePointOnScreen.Value.North + (makeThisPointAsCentre ? 0 : (initialNEDPointFromCanvasPoint.Value.North - currentMapPoint.North));
            mapCentrePointOnScreen = new LocalTangentPlane(n, e, 0);
            // The lat/long centre is recomputed from the new NED centre so both stay consistent.
            mapCentreLatLongOnScreen = ConvertMapPointToLatLong(mapCentrePointOnScreen, localreference);
         }
      }
      private void ClearDefaultZoomCentrePoints()
      {
         // Resets the cached default-zoom centre and corners in both NED and lat/long forms
         // together, so neither form is left over from before.
         mapCentrePointOnScreenDefaultZoom = null;
         mapTopRightCornerOnScreenDefaultZoom = null;
         mapLowerLeftCornerOnScreenDefaultZoom = null;
         mapCentreLatLongOnScreenDefaultZoom = null;
         mapTopRightCornerLatLongDefaultZoom = null;
         mapLowerLeftCornerLatLongDefaultZoom = null;
      }
   }
}
