using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The ruler down the left of the drawing board.
    /// </summary>
    public class VerticalMapTickBar : TickBar
    {
        public VerticalMapTickBar()
        {
            Placement = TickBarPlacement.Left;
            HorizontalAlignment = HorizontalAlignment.Left;
            Width = 6;
            Fill = Brushes.Gray;
        }
    }
}
