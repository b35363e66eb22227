/*
 * An adorner with one visual child: a ContentPresenter that HelpInteractor fills with the help
 * text and template. It measures to the presenter's desired size and places the presenter starting
 * at the middle of the adorned element's bottom edge.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class HelpAdorner : Adorner
    {
        public HelpAdorner(UIElement adornedElement)
          : base(adornedElement)
        {
            this.Container = new ContentPresenter();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this.Container.Measure(constraint);
            return this.Container.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Example: an adorned element of 200 by 40 puts the presenter's top-left at (100, 40),
            // just below the element.
            this.Container.Arrange(new Rect(new Point(this.AdornedElement.RenderSize.Width / 2.0, this.AdornedElement.RenderSize.Height), finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because VisualChildrenCount is fixed at 1.
            return this.Container;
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
