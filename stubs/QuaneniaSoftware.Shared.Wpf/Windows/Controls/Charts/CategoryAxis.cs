// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls.Charts):
// an axis of categories (the X axis of a bar chart).
using QuaneniaSoftware.Windows.Controls.Charts.Primitives;

namespace QuaneniaSoftware.Windows.Controls.Charts
{
    public class CategoryAxis : XYAxisBase
    {
    }
}
