/*
 * User control with no logic of its own; the constructor only loads its XAML-defined visual.
 */
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for TimelineEventMarkerShape.xaml
    /// </summary>
    public partial class TimelineEventMarkerShape : UserControl
    {
        public TimelineEventMarkerShape()
        {
            this.InitializeComponent();
        }
    }
}
