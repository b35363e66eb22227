// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls.Charts):
// a chart of series on an X and a Y axis. It starts with one category X axis and one linear Y
// axis. The chart is a renderer: the stand-in keeps its series and axes and draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.Charts.Primitives;

namespace QuaneniaSoftware.Windows.Controls.Charts
{
    public class XYChart : Control
    {
        public XYChart()
        {
            XAxes.Add(new CategoryAxis());
            YAxes.Add(new LinearAxis());
        }

        public ObservableCollection<XYSeriesBase> Series { get; } = new ObservableCollection<XYSeriesBase>();

        public ObservableCollection<XYAxisBase> XAxes { get; } = new ObservableCollection<XYAxisBase>();

        public ObservableCollection<XYAxisBase> YAxes { get; } = new ObservableCollection<XYAxisBase>();
    }
}
