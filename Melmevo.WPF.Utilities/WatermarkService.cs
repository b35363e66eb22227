using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// The attached Watermark: a text or element shown over an empty text box (greyed) until the
    /// user types into it. Clearing the property removes the watermark.
    /// </summary>
    public static class WatermarkService
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(object), typeof(WatermarkService), new FrameworkPropertyMetadata(null, OnWatermarkChanged));

        public static object GetWatermark(DependencyObject d) => d.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject d, object value) => d.SetValue(WatermarkProperty, value);

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox textBox))
            {
                return;
            }
            textBox.TextChanged -= Refresh;
            textBox.Loaded -= Refresh;
            if (e.NewValue != null)
            {
                textBox.TextChanged += Refresh;
                textBox.Loaded += Refresh;
            }
            Update(textBox);
        }

        private static void Refresh(object sender, RoutedEventArgs e) => Update((TextBox)sender);

        private static void Update(TextBox textBox)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(textBox);
            if (layer == null)
            {
                return;
            }
            foreach (Adorner adorner in layer.GetAdorners(textBox) ?? new Adorner[0])
            {
                if (adorner is WatermarkAdorner)
                {
                    layer.Remove(adorner);
                }
            }
            object watermark = GetWatermark(textBox);
            if (watermark != null && string.IsNullOrEmpty(textBox.Text))
            {
                layer.Add(new WatermarkAdorner(textBox, watermark));
            }
        }

        private sealed class WatermarkAdorner : Adorner
        {
            private readonly ContentPresenter presenter;

            public WatermarkAdorner(UIElement adornedElement, object watermark) : base(adornedElement)
            {
                IsHitTestVisible = false;
                presenter = new ContentPresenter { Content = watermark, Opacity = 0.5, Margin = new Thickness(4, 2, 4, 2) };
                AddVisualChild(presenter);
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
        }
    }
}
