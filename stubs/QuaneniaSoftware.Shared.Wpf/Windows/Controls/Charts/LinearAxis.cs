// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls.Charts):
// an axis of values (the Y axis of a bar chart).
using QuaneniaSoftware.Windows.Controls.Charts.Primitives;

namespace QuaneniaSoftware.Windows.Controls.Charts
{
    public class LinearAxis : XYAxisBase
    {
    }
}
