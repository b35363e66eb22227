using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// A bar drawn along one edge of an element while something is dragged over it, to show where
    /// the dragged item will be inserted: along the top edge, or the left edge when not horizontal.
    /// It is added to the adorner layer when created and removed by Detach.
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        private readonly AdornerLayer adornerLayer;
        private readonly Pen pen;
        private readonly bool horizontal;

        public InsertionAdorner(UIElement adornedElement, AdornerLayer adornerLayer, Brush brush, bool horizontal, double thickness)
            : base(adornedElement)
        {
            this.adornerLayer = adornerLayer;
            this.horizontal = horizontal;
            pen = new Pen(brush, thickness);
            IsHitTestVisible = false;
            this.adornerLayer?.Add(this);
        }

        /// <summary>Removes the bar from the adorner layer.</summary>
        public void Detach()
        {
            adornerLayer?.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            if (horizontal)
            {
                drawingContext.DrawLine(pen, new Point(0, 0), new Point(size.Width, 0));
            }
            else
            {
                drawingContext.DrawLine(pen, new Point(0, 0), new Point(0, size.Height));
            }
        }
    }
}
