// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls.Charts):
// a series drawn as bars, each bar styled by BarStyle.
using System.Windows;
using QuaneniaSoftware.Windows.Controls.Charts.Primitives;

namespace QuaneniaSoftware.Windows.Controls.Charts
{
    public class BarSeries : XYSeriesBase
    {
        public Style BarStyle { get; set; }
    }
}
