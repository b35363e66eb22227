// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls.ToggleSwitch): an
// on/off switch; the stand-in is WPF's toggle button, with its Checked and Unchecked events and IsChecked.
using System.Windows.Controls.Primitives;

namespace QuaneniaSoftware.Windows.Controls
{
    public class ToggleSwitch : ToggleButton
    {
    }
}
