using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Shows a marker over the drawing board at the place a point is being dragged to.
    /// Animate moves it; FinishAnimation removes it from view when the drag ends.
    /// </summary>
    public class DraggingPointAdorner : Adorner
    {
        private const double Radius = 5;
        private static readonly Pen Outline = CreateOutline();
        private Point? position;

        public DraggingPointAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        /// <summary>Moves the marker to <paramref name="topLeft"/> (in the adorned element's coordinates).</summary>
        public void Animate(Point topLeft)
        {
            position = topLeft;
            InvalidateVisual();
        }

        public void FinishAnimation()
        {
            position = null;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (position.HasValue)
            {
                drawingContext.DrawEllipse(Brushes.Transparent, Outline, position.Value, Radius, Radius);
            }
        }

        private static Pen CreateOutline()
        {
            var pen = new Pen(Brushes.OrangeRed, 2) { DashStyle = DashStyles.Dash };
            pen.Freeze();
            return pen;
        }
    }
}
