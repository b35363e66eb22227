/*
 * User control with no logic of its own; its constructor only loads the visual defined in its
 * XAML.
 */
using System.Windows.Controls;
using Melmevo.Gnss;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for RouteBreakdownMarkerShape.xaml
    /// </summary>
    public partial class RouteBreakdownMarkerShape : UserControl
    {
        public RouteBreakdownMarkerShape()
        {
            this.InitializeComponent();
        }
    }
}
