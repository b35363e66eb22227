// Stand-in for GMap.NET.WindowsPresentation (not served): the map control. It downloads and draws
// no tiles.
using System.Windows.Controls;

namespace GMap.NET.WindowsPresentation
{
    public class GMapControl : ItemsControl
    {
    }
}
