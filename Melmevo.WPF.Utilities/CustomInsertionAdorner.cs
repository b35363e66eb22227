using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Shows a template's content over the whole of an element while something is dragged over it,
    /// to mark it as the drop target, with a frame in the given brush. It is added to the adorner
    /// layer when created and removed by Detach.
    /// </summary>
    public class CustomInsertionAdorner : Adorner
    {
        private readonly AdornerLayer adornerLayer;
        private readonly ContentPresenter presenter;
        private readonly Pen pen;

        public CustomInsertionAdorner(DataTemplate template, UIElement adornedElement, AdornerLayer adornerLayer, Brush brush)
            : base(adornedElement)
        {
            this.adornerLayer = adornerLayer;
            pen = new Pen(brush, 1);
            presenter = new ContentPresenter { ContentTemplate = template };
            AddVisualChild(presenter);
            IsHitTestVisible = false;
            this.adornerLayer?.Add(this);
        }

        /// <summary>Removes the adorner from the adorner layer.</summary>
        public void Detach()
        {
            adornerLayer?.Remove(this);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => presenter;

        protected override Size MeasureOverride(Size constraint)
        {
            presenter.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            presenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, pen, new Rect(AdornedElement.RenderSize));
        }
    }
}
