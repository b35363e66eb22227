/*
 * Adorner that shows a single content presenter as its only visual child, measured to the
 * content's desired size and placed from the horizontal centre of the adorned element's bottom
 * edge.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.SetupUI.VBOX3i
{
    class HelpAdorner : Adorner
    {
        public HelpAdorner(UIElement adornedElement) : base(adornedElement)
        {
            Container = new ContentPresenter();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Container.Measure(constraint);
            return Container.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // For a 200 by 40 element the content's top-left corner lands at (100, 40), so the
            // content hangs below the element, starting at its middle.
            Container.Arrange(new Rect(new Point(AdornedElement.RenderSize.Width / 2, AdornedElement.RenderSize.Height), finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return Container;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        internal ContentPresenter Container { get; set; }
    }
}
