using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Melmevo.Core.Win;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using Point = System.Windows.Point;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The drawing board's background map extent, its cursors and the state it shows to its
    /// host.
    /// </summary>
    public partial class DrawingBoard
    {
        private string errorMessage;

        /// <summary>The canvas size, kept for the drawing threads.</summary>
        private double CanvasWidthNonUI { get; set; }

        private double CanvasHeightNonUI { get; set; }

        private double VerticalTickbarHeightNonUI { get; set; }

        private double HorizontalTickbarWidthNonUI { get; set; }

        /// <summary>
        /// Set by a map window that hosts the board: called with false while the shapes are being
        /// worked out and with true when they are drawn.
        /// </summary>
        public Action<bool> MapWindowCloseButtonEnabled { get; set; }

        /// <summary>Names the shapes that could not be drawn in place; null when all were.</summary>
        public string ErrorMessage
        {
            get => errorMessage;
            private set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    PropertyChanged.Raise(this);
                }
            }
        }

        /// <summary>Fits the background map to the box dragged out (degrees) and takes the view from it.</summary>
        private void BoxZoom(double west, double east, double south, double north)
        {
            map.SetExtent(west, north, east, south);
            SetZoomAndOffsetFromSatelliteMap();
        }

        /// <summary>
        /// Fits a map that has no extent yet to the view's corners (degrees); true when it was
        /// fitted, which moves the map's transform.
        /// </summary>
        private bool SetMapBoundaryFromScreen(double leftLongitude, double rightLongitude, double topLatitude, double bottomLatitude)
        {
            if (map.InitialExtentSet)
            {
                return false;
            }
            map.SetExtent(leftLongitude, topLatitude, rightLongitude, bottomLatitude);
            return true;
        }

        /// <summary>After the map moved: the view is taken from the map again and drawn before any other draw.</summary>
        private void ResetMap()
        {
            Helper.TryInvokeOnOwningDispatcher(this, () =>
            {
                if (ShowMap && map != null)
                {
                    SetZoomAndOffsetFromSatelliteMap();
                }
                Draw(false, false, true, true);
            });
        }

        /// <summary>The map's cached transforms to and from the canvas are worked out again.</summary>
        private void MapControlTransformChanged()
        {
            map?.PopulateCoOrdinates(transformChange: true);
        }

        private bool CanRefresh(object parameter) => true;

        private bool CanZoomDefault(object parameter) => reference.HasValue;

        private bool CanZoomIn(object parameter) => AllowZoomAndPan && reference.HasValue;

        private bool CanZoomOut(object parameter) => AllowZoomAndPan && reference.HasValue;

        private void ZoomDefault() => ZoomDefault(null);

        /// <summary>Takes the measurement line off without drawing again (a new one follows).</summary>
        private void ClearMeasurement() => ClearMeasurement(false);

        /// <summary>The cursors move to the new cursor locations.</summary>
        private void SetCursorPoint(Geodetic? localReference, Ecef? localEcef)
        {
            ClearAllCursors();
            cursorCrosses ??= new List<CursorShape>();
            cursorPoints = NewCursorLocations == null ? new List<DrawingBoardPoint>() : new List<DrawingBoardPoint>(NewCursorLocations);
            if (!string.IsNullOrEmpty(CentreOnCursorNonUI))
            {
                SetCentrePointBasedOnZoomRatioAndCursor(localReference, localEcef, CentreOnCursorNonUI);
                ApplyZoomAndRedraw();
            }
            else
            {
                RefreshCursor(localReference, localEcef);
            }
        }

        /// <summary>
        /// Places the cursor of the point on the canvas, making it first if it has none: the cursor
        /// dimensions named after the point (or without a name), else a small cross.
        /// </summary>
        private void ChangeCursorLocation(DrawingBoardPoint cursorPoint)
        {
            if (!reference.HasValue || !referenceEcef.HasValue)
            {
                return;
            }

            var cursor = cursorCrosses.Find(c => cursorPoint.CheckEquivalentShape(c));
            if (cursor == null)
            {
                var dimensions = (CursorInternalDimensions ?? new List<CursorDimension>()).Concat(CursorExternalDimensions ?? new List<CursorDimension>())
                    .Where(c => string.IsNullOrEmpty(c.Description) || c.Description == cursorPoint.Description).ToList();
                if (dimensions.Count == 0)
                {
                    var brush = cursorPoint.Colour as SolidColorBrush ?? Brushes.Black;
                    dimensions.Add(new CursorDimension(cursorPoint.Description, new List<Point> { new Point(-6, 0), new Point(6, 0) }, 0, brush, 2, false, CursorDimension.CoOrdinateUnit.Pixels, null));
                    dimensions.Add(new CursorDimension(cursorPoint.Description, new List<Point> { new Point(0, -6), new Point(0, 6) }, 0, brush, 2, false, CursorDimension.CoOrdinateUnit.Pixels, null));
                }

                cursor = new CursorShape(cursorPoint.Description, dimensions, this);
                cursorCrosses.Add(cursor);
                foreach (UIElement element in cursor.ShapesOfThisCursor.Cast<UIElement>().Concat(cursor.VerticesOfPolygon).Concat(cursor.LabelsOfVertices)
                    .Concat(cursor.LabelsOfThisCursor ?? Enumerable.Empty<UIElement>()))
                {
                    myCanvas.Children.Add(element);
                }
            }

            cursor.SetCentrePoint(cursorPoint, reference.Value, referenceEcef.Value);
        }
    }
}
