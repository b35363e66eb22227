/*
 * Draws zoom-selection feedback over an adorned element on a private canvas that is the adorner's
 * only visual child. Horizontal and Vertical orientations show a fixed start line and a moving
 * drag line; any other orientation shows a dashed rectangle. The caller creates it when a drag
 * starts, calls Animate with the current and start positions on each move, and calls
 * FinishAnimation at the end. Animate also switches Mouse.OverrideCursor between the zoom-in,
 * zoom-out and default cursors based on drag direction and the system minimum drag distances.
 * Offsets of +0.5 put one-pixel strokes on pixel centres so they render sharp.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Create Rubber Band for the Chart.
    /// </summary>
    public class RubberBandAdorner : Adorner
    {
        /// <summary>
        /// Dash pattern of 4 units on and 4 off, shared by every instance.
        /// </summary>
        private static readonly DoubleCollection dashArray = new DoubleCollection(new[] { 4.0, 4.0 });
        private readonly Canvas canvas = new Canvas();
        private readonly FrameworkElement adornedElement;
        private readonly VisualCollection visuals;
        /// <summary>
        /// startLine and dragLine are created only for Horizontal and Vertical, and rubberRectangle
        /// only for other orientations; the unused ones stay null.
        /// </summary>
        private readonly Line startLine;
        private readonly Line dragLine;
        private readonly Rectangle rubberRectangle;
        private readonly ZoomOrientation orientation;
        private readonly Cursor defaultCursor;
        private readonly Cursor boxInCursor;
        private readonly Cursor boxOutCursor;
        /// <summary>
        /// Dark marks an active zoom-in selection; light marks the start line before the drag
        /// passes the threshold.
        /// </summary>
        private readonly Brush darkBrush = Brushes.Gray;
        private readonly Brush lightBrush = Brushes.Silver;
        /// <summary>
        /// When true, the drag line (Vertical) or rectangle (other orientations) stays visible
        /// below the zoom-in threshold; Horizontal ignores it.
        /// </summary>
        private bool visibleOnBothSideStretching;

        /// <summary>
        /// Initializes a new instance of the <see cref="RubberBandAdorner"/> class.
        /// </summary>
        public RubberBandAdorner(FrameworkElement adornedElement, Point position, ZoomOrientation orientation) : this(adornedElement, position, orientation, Cursors.Arrow)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="RubberBandAdorner"/> class.
        /// </summary>
        public RubberBandAdorner(FrameworkElement adornedElement, Point position, ZoomOrientation orientation, Cursor defaultCursor, Cursor boxInCursor = null, Cursor boxOutCursor = null, bool visibleOnBothSideStretching = false)
            : base(adornedElement)
        {
            // A null cursor argument falls back to the CustomCursors zoom cursors.
            this.boxInCursor = boxInCursor == null ? CustomCursors.ZoomIn : boxInCursor;
            this.boxOutCursor = boxOutCursor == null ? CustomCursors.ZoomOut : boxOutCursor;
            this.visibleOnBothSideStretching = visibleOnBothSideStretching;
            this.adornedElement = adornedElement;
            this.orientation = orientation;
            this.defaultCursor = defaultCursor;

            visuals = new VisualCollection(this) { canvas };
            // The start point is taken from the current mouse position relative to the adorned
            // element.
            position = Mouse.GetPosition(adornedElement);
            position = new Point(position.X, position.Y);

            if (orientation == ZoomOrientation.Horizontal || orientation == ZoomOrientation.Vertical)
            {
                startLine = new Line { StrokeThickness = 1.0, StrokeDashArray = dashArray, Stroke = lightBrush };
                canvas.Children.Add(startLine);

                dragLine = new Line { StrokeThickness = 1.0, StrokeDashArray = dashArray, Stroke = darkBrush, Visibility = Visibility.Hidden };
                canvas.Children.Add(dragLine);
            }

            switch (orientation)
            {
                case ZoomOrientation.Horizontal:
                    // Example: X = 37.6 gives 37.5, the centre of pixel column 37; the line spans
                    // the element's full height.
                    startLine.X1 = Math.Floor(position.X) + 0.5;
                    startLine.X2 = Math.Floor(position.X) + 0.5;
                    startLine.Y1 = 0.0;
                    startLine.Y2 = adornedElement.ActualHeight;

                    // The drag line starts on top of the start line and stays hidden until Animate
                    // shows it.
                    dragLine.X1 = startLine.X1;
                    dragLine.X2 = startLine.X2;
                    dragLine.Y1 = startLine.Y1;
                    dragLine.Y2 = startLine.Y2;

                    break;

                case ZoomOrientation.Vertical:
                    startLine.Y1 = Math.Floor(position.Y) + 0.5;
                    startLine.Y2 = Math.Floor(position.Y) + 0.5;
                    startLine.X1 = 0.5;
                    startLine.X2 = adornedElement.ActualWidth;

                    dragLine.Y1 = startLine.Y1;
                    dragLine.Y2 = startLine.Y2;
                    dragLine.X1 = startLine.X1;
                    dragLine.X2 = startLine.X2;

                    break;

                default:
                    // The rectangle stays hidden until Animate sees a large enough drag.
                    rubberRectangle = new Rectangle
                    {
                        Stroke = darkBrush,
                        StrokeThickness = 1.0,
                        StrokeDashArray = dashArray,
                        Visibility = Visibility.Hidden
                    };

                    canvas.Children.Add(rubberRectangle);
                    break;
            }
        }

        public ZoomOrientation Orientation { [DebuggerStepThrough] get { return orientation; } }

        /// <summary>
        /// Both points are rounded to whole pixels before any threshold test, and every branch ends
        /// by selecting the cursor.
        /// </summary>
        public void Animate(Point position, Point startPosition)
        {
            Point pixelAlignedPosition = new Point(Math.Round(position.X), Math.Round(position.Y));
            Point pixelAlignedStartPosition = new Point(Math.Round(startPosition.X), Math.Round(startPosition.Y));

            Cursor newCursor;
            switch (orientation)
            {
                case ZoomOrientation.Horizontal:
                    // Only a rightward drag zooms in. Example: start 100 with a minimum distance
                    // of 4 gives a threshold of 104; at 103 the drag line is hidden, at 104 it
                    // shows and the start line turns dark. At 95 the zoom-out cursor appears;
                    // within 4 pixels either side the default cursor is used.
                    double horizontalDragPosition = pixelAlignedStartPosition.X + SystemParameters.MinimumHorizontalDragDistance;
                    startLine.Stroke = pixelAlignedPosition.X >= horizontalDragPosition ? darkBrush : lightBrush;
                    if (pixelAlignedPosition.X < horizontalDragPosition)
                    {
                        newCursor = Math.Abs(pixelAlignedPosition.X - pixelAlignedStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance ? boxOutCursor : defaultCursor;
                        if (Mouse.OverrideCursor != newCursor)
                        {
                            Mouse.OverrideCursor = newCursor;
                        }

                        dragLine.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // The drag line is clamped to the element's right edge.
                        dragLine.X1 = dragLine.X2 = (pixelAlignedPosition.X >= adornedElement.ActualWidth) ? adornedElement.ActualWidth : Math.Floor(pixelAlignedPosition.X) + 0.5;
                        newCursor = boxInCursor;
                        dragLine.Visibility = Visibility.Visible;
                    }

                    break;

                case ZoomOrientation.Vertical:
                    // Mirrors Horizontal on the Y axis, so only an upward drag zooms in. Example:
                    // start 200 with a minimum of 4 gives a threshold of 196; Y at or above 196 on
                    // screen, meaning Y ≤ 196, zooms in.
                    double verticalDragPosition = pixelAlignedStartPosition.Y - SystemParameters.MinimumVerticalDragDistance;
                    startLine.Stroke = pixelAlignedPosition.Y <= verticalDragPosition ? darkBrush : lightBrush;
                    if (pixelAlignedPosition.Y > verticalDragPosition)
                    {
                        newCursor = Math.Abs(pixelAlignedPosition.Y - pixelAlignedStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance ? boxOutCursor : defaultCursor;
                        dragLine.Visibility = this.visibleOnBothSideStretching ? Visibility.Visible : Visibility.Hidden;
                    }
                    else
                    {
                        // Positions above the element clamp to the top pixel row at 0.5.
                        dragLine.Y2 = dragLine.Y1 = (pixelAlignedPosition.Y < 0) ? 0.5 : Math.Floor(pixelAlignedPosition.Y) + 0.5;
                        newCursor = boxInCursor;
                        dragLine.Visibility = Visibility.Visible;
                    }

                    break;

                default:
                    // Zoom-in needs a rightward drag of at least the horizontal minimum and a
                    // vertical spread, up or down, of at least the vertical minimum; otherwise the
                    // cursor is zoom-out when left of the start, else default.
                    double verticalDiff = Math.Abs(pixelAlignedPosition.Y - pixelAlignedStartPosition.Y);
                    if (pixelAlignedPosition.X < pixelAlignedStartPosition.X + SystemParameters.MinimumHorizontalDragDistance || verticalDiff < SystemParameters.MinimumVerticalDragDistance)
                    {
                        newCursor = pixelAlignedPosition.X < pixelAlignedStartPosition.X ? boxOutCursor : defaultCursor;
                        rubberRectangle.Visibility = this.visibleOnBothSideStretching ? Visibility.Visible : Visibility.Hidden;
                    }
                    else
                    {
                        newCursor = boxInCursor;
                        rubberRectangle.Visibility = Visibility.Visible;
                    }

                    // Geometry is updated on every call, even while hidden, and normalised to the
                    // top-left corner. Example: start (10,50) and position (40,20) give width 30,
                    // height 30, left 10.5 and top 20.5.
                    rubberRectangle.Width = Math.Abs(pixelAlignedPosition.X - pixelAlignedStartPosition.X);
                    rubberRectangle.Height = verticalDiff;
                    Canvas.SetLeft(rubberRectangle, Math.Floor(Math.Min(pixelAlignedStartPosition.X, pixelAlignedPosition.X)) + 0.5);
                    Canvas.SetTop(rubberRectangle, Math.Floor(Math.Min(pixelAlignedStartPosition.Y, pixelAlignedPosition.Y)) + 0.5);

                    break;
            }

            // Assigns only on change, avoiding redundant cursor updates during rapid mouse moves.
            if (Mouse.OverrideCursor != newCursor)
            {
                Mouse.OverrideCursor = newCursor;
            }
        }


        /// <summary>
        /// Setting the override to null restores the normal cursor logic.
        /// </summary>
        public void FinishAnimation()
        {
            if (Mouse.OverrideCursor != null)
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Override the arrange method of the adorner.
        /// </summary>
        /// <param name="arrangeBounds">The area within the parent that the adorner layer should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The canvas fills the full arrange bounds, so child coordinates match the adorned
            // element's space.
            canvas.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>
        /// Gets the number of child elements in the adorner.
        /// </summary>
        protected override int VisualChildrenCount { get { return visuals.Count; } }

        /// <summary>
        /// visuals holds only the canvas, so index 0 is the only valid index.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= visuals.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return visuals[index];
        }
    }
}
