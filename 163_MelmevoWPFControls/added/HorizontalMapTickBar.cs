using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The ruler along the top of the drawing board.
    /// </summary>
    public class HorizontalMapTickBar : TickBar
    {
        public HorizontalMapTickBar()
        {
            Placement = TickBarPlacement.Top;
            VerticalAlignment = VerticalAlignment.Top;
            Height = 6;
            Fill = Brushes.Gray;
        }
    }
}
