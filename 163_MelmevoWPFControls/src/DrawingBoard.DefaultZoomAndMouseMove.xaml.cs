/*
 * Resets the board to its default zoom, works out the visible map extent and zoom ratio, draws
 * dashed and dotted polylines into the writeable bitmap, and turns mouse drags into measuring,
 * panning and rubber-band box zoom or rectangle drawing. ZoomDefault chooses a zoom ratio and
 * centre, then relies on SetZoomAndOffset to rebuild the screen corners from the centre and
 * zoomRatio. SetZoomAndOffsetFromSatelliteMap works the other way round and derives zoomRatio from
 * the canvas corners. Both zoom paths clear the cached ground distances and resolution when the
 * map size, rounded to four decimals, changes. The mouse-move handler reads the drag start fields
 * and adorners, which it shares with the rest of the class.
 */
using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using Point = System.Windows.Point;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using Melmevo.Maths.KML;
using Melmevo.Utilities;
using Melmevo.WPF.Controls.CustomComponents;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Geometry = Melmevo.Maths.Geometry;

namespace Melmevo.WPF.Controls
{
	public partial class DrawingBoard : UserControl, INotifyPropertyChanged
	{
		#region Public Methods

		/// <summary>
		/// Resets zoom to 10 when centred on dynamically tracking points, otherwise to 1. It then
		/// restores either a cursor-based centre or the stored default-zoom corners, and redraws.
		/// </summary>
		private void ZoomDefault(object parameter)
		{
			// The lock is held only to read drawingInProgress. If it cannot be taken within 1000
			// ms, or a draw is running, the reset is abandoned rather than racing the drawing
			// code.
			if (Monitor.TryEnter(this.drawingLocker, 1000))
			{
				try
				{
					if (this.drawingInProgress)
					{
						return;
					}
				}
				finally
				{
					Monitor.Exit(this.drawingLocker);
				}
			}
			else
			{
				return;
			}

			if (this.IsCenteredOnDymanicallyTrackingPoints)
			{
				this.zoomRatio = 10;
			}
			else
			{
				this.zoomRatio = 1;
			}

			this.manualMapRotationValue = null;

			// When a cursor to centre on is set, the centre is derived from that cursor and the
			// new ratio, and the stored default corners are ignored.
			if (!string.IsNullOrEmpty(this.CentreOnCursorNonUI))
			{
				this.SetCentrePointBasedOnZoomRatioAndCursor(this.reference, this.referenceEcef, this.CentreOnCursorNonUI);
				this.ApplyZoomAndRedraw(false, false);
			}
			else
			{
				// The key joins the first and last ids of the polygons, polylines, points and
				// marker lines, and an empty or null collection adds nothing. A change to the
				// first or last item of any collection changes the key and clears the stored
				// default centre points. Changes to middle items do not.
				string key = (this.Polygons != null && this.Polygons.Count > 0 ? this.Polygons[0].GetExternalOrInstanceId() + this.Polygons[this.Polygons.Count - 1].GetExternalOrInstanceId() : string.Empty) +
							(this.PolyLines != null && this.PolyLines.Count > 0 ? this.PolyLines[0].GetExternalOrInstanceId() + this.PolyLines[this.PolyLines.Count - 1].GetExternalOrInstanceId() : string.Empty) +
							(this.Points != null && this.Points.Count > 0 ? this.Points[0].GetExternalOrInstanceId() + this.Points[this.Points.Count - 1].GetExternalOrInstanceId() : string.Empty) +
							(this.MarkerLines != null && this.MarkerLines.Count > 0 ? this.MarkerLines[0].GetExternalOrInstanceId() + this.MarkerLines[this.MarkerLines.Count - 1].GetExternalOrInstanceId() : string.Empty);

				if (this.lastZoomDefaultKey != key)
				{
					this.ClearDefaultZoomCentrePoints();
					this.lastZoomDefaultKey = key;
				}

				// Copies the saved default-zoom centre and corners into the live screen fields.
				this.mapCentrePointOnScreen = this.mapCentrePointOnScreenDefaultZoom;
				this.mapCentreLatLongOnScreen = this.mapCentreLatLongOnScreenDefaultZoom;
				this.mapTopRightCornerOnScreen = this.mapTopRightCornerOnScreenDefaultZoom;
				this.mapLowerLeftCornerOnScreen = this.mapLowerLeftCornerOnScreenDefaultZoom;
				this.mapTopRightCornerLatLongOnScreen = this.mapTopRightCornerLatLongDefaultZoom;
				this.mapLowerLeftCornerLatLongOnScreen = this.mapLowerLeftCornerLatLongDefaultZoom;

				// The corners are recomputed from the centre and ratio only when a default centre
				// lat/long exists; otherwise the copied values are used as they are.
				if (this.mapCentreLatLongOnScreenDefaultZoom != null)
				{
					this.SetZoomAndOffset();
				}
			}

			if (this.ShowMap && this.map != null)
			{
				this.map.SetForZoomDefault();
			}

			this.Draw(false, false, false);
		}

		/// <summary>
		/// Reverses the usual direction: it reads the extent currently shown and derives zoomRatio
		/// from it instead of from a chosen ratio.
		/// </summary>
		private void SetZoomAndOffsetFromSatelliteMap()
		{
			// Get canvas north, east
			this.mapLowerLeftCornerOnScreen = this.ConvertCanvasPointToMapPoint(new Point(0, this.ActualHeight), this.reference, this.referenceEcef);
			// Canvas Y grows downward, so (0, ActualHeight) is the lower-left pixel and
			// (ActualWidth, 0) is the top-right. Value is read without a check, so both
			// conversions must return a point.
			this.mapTopRightCornerOnScreen = this.ConvertCanvasPointToMapPoint(new Point(this.ActualWidth, 0), this.reference, this.referenceEcef);
			this.mapWidth = this.mapTopRightCornerOnScreen.Value.East - this.mapLowerLeftCornerOnScreen.Value.East;
			this.mapHeight = this.mapTopRightCornerOnScreen.Value.North - this.mapLowerLeftCornerOnScreen.Value.North;
			// For example, an available width of 800 and a map width of 400 give a zoomRatio of 2.
			this.zoomRatio = this.availableWidthForWholeMapCorrectingForAspectRatio / this.mapWidth;

			// Rounding to four decimals keeps tiny floating-point jitter from discarding the
			// cached ground distances on every call.
			if (Math.Round(this.mapWidth, 4) != this.prevMapWidth || Math.Round(this.mapHeight, 4) != this.prevMapHeight)
			{
				this.currentGroundLatDistancePerDegreeInMetre = null;
				this.currentGroundLongDistancePerDegreeInMetre = null;
				this.currentGroundResolution = null;
				this.prevMapWidth = Math.Round(this.mapWidth, 4);
				this.prevMapHeight = Math.Round(this.mapHeight, 4);
			}
		}

		/// <summary>
		/// If either whole-map corner or the screen centre is null, or either available size is
		/// zero, every field is left unchanged.
		/// </summary>
		private void SetZoomAndOffset()
		{
			if (this.topRightCornerOnWholeMap != null && this.lowerLeftCornerOnWholeMap != null && this.mapCentrePointOnScreen != null
					&& this.availableHeightForWholeMapCorrectingForAspectRatio != 0
					&& this.availableWidthForWholeMapCorrectingForAspectRatio != 0)
			{
				//When we zoom in the map width, height will be reduced.
				double widthForCaculatingLowerLeftCornerAndTopRightCorner = this.availableWidthForWholeMapCorrectingForAspectRatio / this.zoomRatio;
				// The visible extent is the available size divided by zoomRatio, centred on the
				// screen centre. For example, width 1000, height 600, ratio 2 and centre N=50,
				// E=100 give lower-left N=-100, E=-150 and top-right N=200, E=350.
				double heightForCaculatingLowerLeftCornerAndTopRightCorner = this.availableHeightForWholeMapCorrectingForAspectRatio / this.zoomRatio;

				// Set lower left and top right values caused by zoom level.
				this.mapLowerLeftCornerOnScreen = new LocalTangentPlane(this.mapCentrePointOnScreen.Value.North - (heightForCaculatingLowerLeftCornerAndTopRightCorner / 2), this.mapCentrePointOnScreen.Value.East - (widthForCaculatingLowerLeftCornerAndTopRightCorner / 2), 0);
				this.mapTopRightCornerOnScreen = new LocalTangentPlane(this.mapCentrePointOnScreen.Value.North + (heightForCaculatingLowerLeftCornerAndTopRightCorner / 2), this.mapCentrePointOnScreen.Value.East + (widthForCaculatingLowerLeftCornerAndTopRightCorner / 2), 0);

				// Set Map width and height
				this.mapWidth = this.mapTopRightCornerOnScreen.Value.East - this.mapLowerLeftCornerOnScreen.Value.East;
				// These equal the divided extents (500 by 300 in the example), up to
				// floating-point rounding.
				this.mapHeight = this.mapTopRightCornerOnScreen.Value.North - this.mapLowerLeftCornerOnScreen.Value.North;

				if (Math.Round(this.mapWidth, 4) != this.prevMapWidth || Math.Round(this.mapHeight, 4) != this.prevMapHeight)
				{
					this.currentGroundLatDistancePerDegreeInMetre = null;
					this.currentGroundLongDistancePerDegreeInMetre = null;
					this.currentGroundResolution = null;
					this.prevMapWidth = Math.Round(this.mapWidth, 4);
					this.prevMapHeight = Math.Round(this.mapHeight, 4);
				}
			}
		}
		#endregion Public Methods

		#region Event Handler
		/// <summary>
		/// Alternates drawn and skipped runs along the polyline, starting a new run once more than
		/// 10 units of cumulative length have passed since the last break.
		/// </summary>
		private void DrawDashedPolyline(CanvasPointOfPolylineCollection pts, Color color, double thickness)
		{
			bool drawNormally = true;
			double distTotal = 0;

			//Generate progressive route lengths (graph X value).
			List<(Point point, double dist)> percentageThroughList = pts.SelectPair((c, d) =>
			{
				// distTotal is captured by the lambda, so each recorded entry holds the running
				// length up to its point.
				distTotal += c.Item1.Point.DistanceFrom(d.Item1.Point);
				return (d.Item1.Point, distTotal);
			}).ToList();

			// Calculate dash distance
			double dashDist = distTotal / percentageThroughList.Count * 2;

			// Adds the first point at distance 0 so that the list covers every vertex.
			percentageThroughList.Insert(0, (pts[0].Item1.Point, 0));

			int i1 = 0;

			for (int i = 0; i < percentageThroughList.Count; i++)
			{
				double distBetween = percentageThroughList[i].dist - percentageThroughList[i1].dist;
				if (distBetween > (10))
				{
					// A single segment longer than dashDist is drawn with DrawBrokenLines whatever
					// the current phase. Any other run is drawn solid only on alternate runs.
					if (distBetween > dashDist && (i - i1) == 1)
					{
						DrawBrokenLines(this.writeableBmp, percentageThroughList[i1].point, percentageThroughList[i].point, color, LineDrawingMode.NoDots, thickness, false);
					}
					else
					{
						if (drawNormally)
						{
							// Draw a slice of the total points as a polyline.
							int[] pointsArray = new int[(i - i1 + 1) * 2];
							for (int j = i1; j <= i; j++)
							{
								int index = j - i1;
								pointsArray[index * 2] = (int)percentageThroughList[j].point.X;
								pointsArray[(index * 2) + 1] = (int)percentageThroughList[j].point.Y;
							}
							this.writeableBmp.DrawPolyline(pointsArray, color, LineDrawingMode.NoDots, thickness);
						}
					}

					i1 = i;
					// Flips after every break, whichever branch ran, which produces the on/off
					// pattern.
					drawNormally = !drawNormally;
				}
			}
		}

		private void DrawDottedPolyLine(CanvasPointOfPolylineCollection pts, Color color, double thickness)
		{
			// int.MinValue marks that no dot has been drawn yet, so the first point always gets
			// one.
			int lastX = int.MinValue;
			int lastY = int.MinValue;
			foreach ((CanvasPointOfPolyline, double) thisPoint in pts)
			{
				int x = (int)thisPoint.Item1.Point.X;
				int y = (int)thisPoint.Item1.Point.Y;
				// A point gets a dot only if it is more than 2 pixels from the last drawn dot on
				// either axis. For example, x = 10, 11, 13 on one row gives dots at 10 and 13.
				if (lastX == int.MinValue ||
					Math.Abs(x - lastX) > 2 || Math.Abs(y - lastY) > 2)
				{
					this.writeableBmp.DrawEllipse(x - 1, y - 1, x + 1, y + 1, color);
					lastX = x;
					lastY = y;
				}
			}
		}

		/// <summary>
		///     When the mouse enters or leaves, the mouse cursor style will be changed.
		/// </summary>
		private void tlb_MouseEnterOrLeave(object sender, MouseEventArgs e)
		{
			this.DecideCanvasCursor();
		}

		/// <summary>
		/// Takes two ordered points and modifies them to be within the canvas
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		private (Point Point1, Point Point2) TruncatePointsWithinCanvas((Point Point1, Point Point2) pt)
		{
			// Each endpoint is clamped first on X, then on Y. The out-of-range coordinate is set
			// to the canvas bound and the other coordinate is taken from Geometry's interpolation
			// between the two points.
			double minX = 0;
			double maxX = myCanvas.ActualWidth;
			double minY = 0;
			double maxY = myCanvas.ActualHeight;

			Point point1 = pt.Point1;
			Point point2 = pt.Point2;

			if (point1.X < minX)
			{
				double y = Geometry.GetInterPolatedY(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), minX);
				point1 = new Point(minX, y);
			}
			else if (point1.X > maxX)
			{
				double y = Geometry.GetInterPolatedY(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), maxX);
				point1 = new Point(maxX, y);
			}

			if (point1.Y < minY)
			{
				double x = Geometry.GetInterPolatedX(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), minY);
				point1 = new Point(x, minY);
			}
			else if (point1.Y > maxY)
			{
				double x = Geometry.GetInterPolatedX(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), maxY);
				point1 = new Point(x, maxY);
			}

			// point2 is interpolated against the already adjusted point1, so the order of clipping
			// matters.
			if (point2.X < minX)
			{
				double y = Geometry.GetInterPolatedY(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), minX);
				point2 = new Point(minX, y);
			}
			else if (point2.X > maxX)
			{
				double y = Geometry.GetInterPolatedY(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), maxX);
				point2 = new Point(maxX, y);
			}

			if (point2.Y < minY)
			{
				double x = Geometry.GetInterPolatedX(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), minY);
				point2 = new Point(x, minY);
			}
			else if (point2.Y > maxY)
			{
				double x = Geometry.GetInterPolatedX(point1.ToMelmevoPoint(), point2.ToMelmevoPoint(), maxY);
				point2 = new Point(x, maxY);
			}

			// If interpolation produced NaN anywhere, the unmodified input pair is returned
			// instead.
			if (double.IsNaN(point1.X) || double.IsNaN(point1.Y) || double.IsNaN(point2.X) || double.IsNaN(point2.Y))
			{
				return pt;
			}

			return (point1, point2);
		}

		/// <summary>
		/// When mouse moves in canvase system world, various zoom and pan action will be
		/// occurred.
		/// </summary>
		private void myCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			// Ignores mouse movement until the map is ready.
			if (!this.IsMapReady)
			{
				return;
			}

			// If the source of the mouse is the panel, then don't do anything.
			if (e?.OriginalSource is FrameworkElement element && element.FindVisualParent<DrawingBoardLabel>() != null)
			{
				return;
			}

			// Moves that start inside a DrawingBoardLabel or a Button are left to those elements.
			if (e.OriginalSource is DependencyObject element2 && element2.FindVisualParent<Button>() != null)
			{
				return;
			}

			e.Handled = true;

			// Drag behaviour applies only while a canvas drag start point is recorded. Otherwise
			// only the cursor style is updated.
			if (this.dragStartCanvasControlPoint.HasValue)
			{
				this.canvasToolTip.IsOpen = false;

				// Mouse cursor's point relative to canvas drawing box
				Point dragStopPoint = e.GetPosition((IInputElement)this.myCanvas);

				// A move that lands back on the start point does nothing.
				if (!dragStopPoint.Equals(this.dragStartCanvasControlPoint))
				{
					if (this.LeftMouseMode == eLeftMouseMode.Measure && e.LeftButton == MouseButtonState.Pressed)
					{
						// The elastic line adorner is created once and reused, and it is added to
						// the layer only if it is not already there.
						if (this.measureAdorner == null)
						{
							this.measureAdorner = new ElasticLineAdorner(this);
						}

						if (this.rubberBandLayer != null && !this.rubberBandLayer.ContainsAdorner<ElasticLineAdorner>(this))
						{
							this.rubberBandLayer.Add(this.measureAdorner);
						}

						if (this.measurementLine != null)
						{
							if (this.measureModeDraggingStartPoint || this.measureModeDraggingEndPoint)
							{
								this.myCanvas.Cursor = CustomCursors.Grab;
								// When an endpoint is being dragged, the other, fixed endpoint is
								// projected to the canvas, clipped together with the cursor, then
								// moved into this control's coordinates. This matches the adorner,
								// which animates in the control's space, as e.GetPosition(this)
								// shows.
								DrawingBoard.RotationParams rotation = this.GetMapRotation(this.Reference, this.ReferenceEcef, null);
								if (this.measureModeDraggingStartPoint)
								{
									Point? dash1On = this.ConvertMapPointToCanvasPoint(this.Reference, this.ReferenceEcef, this.measurementLine.Points[1].Location, this.ShowAerialPhoto, this.measurementLine.Points[1].LatLongLocation, false, rotation);
									// If the fixed endpoint cannot be projected, the adorner keeps
									// its previous shape for this move.
									if (dash1On.HasValue)
									{
										Point pt = e.GetPosition(this.myCanvas);
										(Point Point1, Point Point2) dottedPts = this.TruncatePointsWithinCanvas((pt, dash1On.Value));
										Point transformedPt = this.myCanvas.TransformToAncestor(this).Transform(dottedPts.Point2);
										this.measureAdorner.Animate(e.GetPosition(this), transformedPt);
									}
								}
								else
								{
									Point? dash2On = this.ConvertMapPointToCanvasPoint(this.Reference, this.ReferenceEcef, this.measurementLine.Points[0].Location, this.ShowAerialPhoto, this.measurementLine.Points[0].LatLongLocation, false, rotation);

									if (dash2On.HasValue)
									{
										Point pt = e.GetPosition(this.myCanvas);
										(Point Point1, Point Point2) dottedPts = this.TruncatePointsWithinCanvas((dash2On.Value, pt));
										Point transformedPt = this.myCanvas.TransformToAncestor(this).Transform(dottedPts.Point1);
										this.measureAdorner.Animate(e.GetPosition(this), transformedPt);
									}
								}
							}
							else
							{
								this.myCanvas.Cursor = Cursors.Pen;
								// With no endpoint being dragged, a new line is stretched from the
								// drag start to the cursor.
								this.measureAdorner.Animate(e.GetPosition(this), this.dragStartControlPoint.Value);
							}
						}
						else
						{
							this.myCanvas.Cursor = Cursors.Pen;
							this.measureAdorner.Animate(e.GetPosition(this), this.dragStartControlPoint.Value);
						}
					}
					else
					{
						// Right-button drags pan in every mode. When centred on tracking points,
						// panning is skipped and control falls through to the rubber-band checks.
						if (this.LeftMouseMode == eLeftMouseMode.Pan || e.RightButton == MouseButtonState.Pressed)
						{
							// Drag to translate in CanvaseScreen World. So it should be moved to
							// the relative position where is the verse of canvase mouse moving.
							if (!this.IsCenteredOnDymanicallyTrackingPoints)
							{
								if (this.myCanvas.Cursor != CustomCursors.Grab)
								{
									this.myCanvas.Cursor = CustomCursors.Grab;
								}

								if (this.mapCentrePointOnScreen != null)
								{
									if (this.map != null && this.ShowMap && this.dragStartControlPoint.HasValue)
									{
										// Pans the map from the previous move point, or from the
										// drag start on the first move. It then records the
										// current point so that each call applies only the
										// increment.
										this.map.Pan(dragStopPoint, this.dragMoveCanvasControlPoint.HasValue ? this.dragMoveCanvasControlPoint.Value : this.dragStartCanvasControlPoint.Value, this.myCanvas);
										this.Draw(false, false, false);
										this.dragMoveCanvasControlPoint = dragStopPoint;
										return;
									}

									if (this.dragStartPoint.HasValue)
									{
										// Without a map, the cursor's map position minus the drag
										// start's map position is subtracted from the centre. For
										// example, a drag start at E=100 with the cursor now at
										// E=110 moves the centre by -10 E.
										var dragMoveLocation = this.ConvertCanvasPointToMapPoint(dragStopPoint, this.reference, this.referenceEcef);
										var dragDifference = dragMoveLocation - this.dragStartPoint;
										this.mapCentrePointOnScreen -= dragDifference;
										this.ApplyZoomAndRedraw(true);
									}
								}

								return;
							}
						}

						if (!string.IsNullOrEmpty(this.CentreOnCursorNonUI) || this.LeftMouseMode == eLeftMouseMode.BoxZoom || this.LeftMouseMode == eLeftMouseMode.DrawRectangle)
						{
							// Centring on tracking points blocks DrawRectangle and cursor
							// centring, but not BoxZoom.
							if (!this.IsCenteredOnDymanicallyTrackingPoints || this.LeftMouseMode == eLeftMouseMode.BoxZoom)
							{
								if (this.LeftMouseMode == eLeftMouseMode.BoxZoom && this.myCanvas.Cursor != CustomCursors.ZoomIn)
								{
									this.myCanvas.Cursor = CustomCursors.ZoomIn;
								}
								else if (this.LeftMouseMode == eLeftMouseMode.DrawRectangle && this.myCanvas.Cursor != Cursors.Arrow)
								{
									this.myCanvas.Cursor = Cursors.Arrow;
								}

								// The rubber band is built only while null, so its arguments
								// follow the mode in force when it was first created. BoxZoom
								// passes null cursors and false, and DrawRectangle passes arrow
								// cursors and true.
								if (this.rubberBandAdorner == null)
								{
									if (this.LeftMouseMode == eLeftMouseMode.BoxZoom)
									{
										this.rubberBandAdorner = new RubberBandAdorner(
										this,
										this.dragStartControlPoint.Value,
											ZoomOrientation.Both,
											Cursors.Arrow,
											null,
											null,
											false);
									}
									else
									{
										this.rubberBandAdorner = new RubberBandAdorner(
										this,
										this.dragStartControlPoint.Value,
										ZoomOrientation.Both,
										Cursors.Arrow,
										Cursors.Arrow,
										Cursors.Arrow,
										true);
									}
								}

								if (this.rubberBandLayer != null && !this.rubberBandLayer.ContainsAdorner<RubberBandAdorner>(this))
								{
									this.rubberBandLayer.Add(this.rubberBandAdorner);
								}

								// Stretches the band from the drag start, in control coordinates,
								// to the current cursor.
								this.rubberBandAdorner.Animate(e.GetPosition(this), this.dragStartControlPoint.Value);
							}
						}
					}
				}
			}
			else
			{
				this.DecideCanvasCursor();
			}
		}
		#endregion Event Handler
	}
}
