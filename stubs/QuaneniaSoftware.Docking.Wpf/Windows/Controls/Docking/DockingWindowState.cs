// Stand-in for the QuaneniaSoftware.Docking.Wpf library (QuaneniaSoftware.Windows.Controls.Docking): where a docking
// window is.
namespace QuaneniaSoftware.Windows.Controls.Docking
{
    public enum DockingWindowState
    {
        Docked,
        Floating,
        AutoHide,
        Closed
    }
}
