/*
 * Draws a one-pixel gray dashed line over an adorned element, and the line stays hidden until the
 * first Animate call. The adorner's only visual child is a Canvas, which it exposes through
 * VisualChildrenCount and GetVisualChild, and the line lives inside that canvas. ArrangeOverride
 * gives the canvas the full adorner bounds, so the line's coordinates are in the adorned element's
 * space.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A simple adorner that shows an elastic dashed line extending from a given element.
    /// </summary>
    public class ElasticLineAdorner : Adorner
    {
        private readonly VisualCollection visuals;
        private readonly Line elasticLine;
        private readonly Canvas canvas = new Canvas();

        private readonly Brush darkBrush = Brushes.Gray;

        /// <summary>
        /// Four units of dash are followed by four units of gap, and this one collection is shared
        /// by every instance.
        /// </summary>
        static readonly DoubleCollection dashArray = new DoubleCollection(new double[] { 4, 4 });
        
        public ElasticLineAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            // Passing this adorner as the parent makes the canvas one of its visual children.
            visuals = new VisualCollection(this)
            {
                canvas
            };

            elasticLine = new Line
            {
                Stroke = darkBrush,
                StrokeThickness = 1,
                StrokeDashArray = dashArray,
                Visibility = Visibility.Collapsed
            };

            canvas.Children.Add(elasticLine);
        }

        public void Animate(Point position, Point startPosition)
        {
            // Both ends are rounded to whole units, so a position of (10.4, 7.6) becomes (10, 8)
            // before the line is shown.
            Point endPoint = new Point(Math.Round(position.X), Math.Round(position.Y));
            Point startPoint = new Point(Math.Round(startPosition.X), Math.Round(startPosition.Y));

            elasticLine.Visibility = Visibility.Visible;
            elasticLine.X1 = startPoint.X;
            elasticLine.Y1 = startPoint.Y;
            elasticLine.X2 = endPoint.X;
            elasticLine.Y2 = endPoint.Y;
        }

        public void FinishAnimation()
        {
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            canvas.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override int VisualChildrenCount => visuals.Count;

        /// <summary>
        /// Only index 0 is valid, because the collection holds just the canvas; any other index
        /// throws.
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
