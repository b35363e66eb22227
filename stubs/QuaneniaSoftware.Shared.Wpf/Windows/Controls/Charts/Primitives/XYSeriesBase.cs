// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls.Charts.Primitives):
// a series of an XY chart, read from its ItemsSource through the XPath and YPath property paths.
// The chart is a renderer: the stand-in keeps the series and draws nothing.
using System.Collections;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Charts.Primitives
{
    public abstract class XYSeriesBase : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(XYSeriesBase), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XPath { get; set; }

        public string YPath { get; set; }
    }
}
