using System.Windows;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    public partial class DashboardPanel
    {
        /// <summary>
        /// Whether the mouse is on or inside the panel's canvas.
        /// </summary>
        private bool HitTest(MouseEventArgs e)
        {
            Point point = e.GetPosition(myCanvas);
            return point.X >= 0 && point.Y >= 0 && point.X <= myCanvas.ActualWidth && point.Y <= myCanvas.ActualHeight;
        }
    }
}
