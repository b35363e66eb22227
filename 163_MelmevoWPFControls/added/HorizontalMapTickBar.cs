using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The ruler along the top of the drawing board (or under a chart): map values from
    /// LeftXPositionInMap at the left edge to RightXPositionInMap at the right, a labelled tick at
    /// every multiple of UnitWidth and a short one at every multiple of SmallUnitWidth (none when NaN).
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

        public double LeftXPositionInMap { get; set; }

        public double RightXPositionInMap { get; set; }

        public double UnitWidth { get; set; } = double.NaN;

        public double SmallUnitWidth { get; set; } = double.NaN;

        /// <summary>Appended to each label; no unit shown when null.</summary>
        public string UnitText { get; set; }

        /// <summary>Labels read the values as UTC seconds and show the time of day.</summary>
        public bool IsUtcTime { get; set; }

        public bool DrawTicks { get; set; }

        public void Refresh() => InvalidateVisual();

        protected override void OnRender(DrawingContext dc)
        {
            double span = RightXPositionInMap - LeftXPositionInMap;
            if (!DrawTicks || !(span > 0) || ActualWidth <= 0)
            {
                return;
            }

            var pen = new Pen(Fill, 1);
            foreach (double value in TickValues(LeftXPositionInMap, RightXPositionInMap, SmallUnitWidth))
            {
                double x = (value - LeftXPositionInMap) / span * ActualWidth;
                dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight / 4));
            }

            foreach (double value in TickValues(LeftXPositionInMap, RightXPositionInMap, UnitWidth))
            {
                double x = (value - LeftXPositionInMap) / span * ActualWidth;
                dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight / 2));
                dc.DrawText(Label(value, IsUtcTime, UnitText, this), new Point(x + 2, ActualHeight / 2));
            }
        }

        /// <summary>The multiples of the unit from the first at or above <paramref name="from"/> up to <paramref name="to"/>.</summary>
        internal static IEnumerable<double> TickValues(double from, double to, double unit)
        {
            if (!(unit > 0) || double.IsInfinity(unit) || (to - from) / unit > 1000)
            {
                yield break;
            }

            for (double value = Math.Ceiling(from / unit) * unit; value <= to; value += unit)
            {
                yield return value;
            }
        }

        internal static FormattedText Label(double value, bool isUtcTime, string unitText, Visual visual)
        {
            string text = isUtcTime
                ? TimeSpan.FromSeconds(((value % 86400) + 86400) % 86400).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture)
                : value.ToString("G4", CultureInfo.CurrentCulture);
            if (unitText != null)
            {
                text += " " + unitText;
            }

            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.Black, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        }
    }
}
