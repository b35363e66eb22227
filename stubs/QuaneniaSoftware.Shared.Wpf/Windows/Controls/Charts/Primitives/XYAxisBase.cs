// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls.Charts.Primitives):
// an axis of an XY chart, with its title and the style of its labels.
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Charts.Primitives
{
    public abstract class XYAxisBase : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(XYAxisBase), new PropertyMetadata(null));

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Style LabelStyle { get; set; }
    }
}
