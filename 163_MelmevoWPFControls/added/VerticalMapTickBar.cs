using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The ruler down the left of the drawing board (or beside a chart): map values from
    /// BottomYPositionInMap at the bottom to TopYPositionInMap at the top, a labelled tick at every
    /// multiple of UnitHeight and a short one at every multiple of SmallUnitHeight (none when NaN).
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

        public double BottomYPositionInMap { get; set; }

        public double TopYPositionInMap { get; set; }

        public double UnitHeight { get; set; } = double.NaN;

        public double SmallUnitHeight { get; set; } = double.NaN;

        /// <summary>Appended to each label; no unit shown when null.</summary>
        public string UnitText { get; set; }

        public bool DrawTicks { get; set; }

        public void Refresh() => InvalidateVisual();

        protected override void OnRender(DrawingContext dc)
        {
            double span = TopYPositionInMap - BottomYPositionInMap;
            if (!DrawTicks || !(span > 0) || ActualHeight <= 0)
            {
                return;
            }

            var pen = new Pen(Fill, 1);
            foreach (double value in HorizontalMapTickBar.TickValues(BottomYPositionInMap, TopYPositionInMap, SmallUnitHeight))
            {
                double y = ActualHeight - ((value - BottomYPositionInMap) / span * ActualHeight);
                dc.DrawLine(pen, new Point(ActualWidth, y), new Point(ActualWidth * 3 / 4, y));
            }

            foreach (double value in HorizontalMapTickBar.TickValues(BottomYPositionInMap, TopYPositionInMap, UnitHeight))
            {
                double y = ActualHeight - ((value - BottomYPositionInMap) / span * ActualHeight);
                dc.DrawLine(pen, new Point(ActualWidth, y), new Point(ActualWidth / 2, y));
                FormattedText label = HorizontalMapTickBar.Label(value, false, UnitText, this);
                dc.DrawText(label, new Point(0, y - label.Height / 2));
            }
        }
    }
}
