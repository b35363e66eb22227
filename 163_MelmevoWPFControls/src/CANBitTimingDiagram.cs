/*
 * Draws a fixed CAN bit-timing figure in the constructor: two crossed level traces, the segment
 * boundaries inside one bit, a sample-point marker, a dimensioned bit-time span and text labels
 * taken from resource strings. Every shape uses absolute coordinates built from the constants, and
 * every label is added to one single-cell grid. Most labels are centered and then shifted by a
 * render offset, so their positions assume the grid's horizontal centre sits at x 84, the middle
 * of the 168-wide traces. The Viewbox base scales the whole drawing to whatever space it is given.
 */
namespace Melmevo.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Melmevo.WPF.Controls.Properties;
    using System.Windows.Media;
    using System.Windows.Documents;
    using System.Windows.Shapes;
    using Line = System.Windows.Shapes.Line;

    /// <summary>
    /// Nothing is configurable after construction, and the figure is built once per instance.
    /// </summary>
    public class CANBitTimingDiagram : Viewbox
    {
        /// <summary>
        /// A single cell, so each child is positioned only by its own coordinates, alignment or
        /// render offset, not by rows or columns.
        /// </summary>
        private readonly Grid grid = new Grid();
        /// <summary>
        /// Width of the previous and next bit areas and the unit for the x layout: the current bit
        /// runs from 24 to 24*6 = 144, and the traces end at 24*7 = 168.
        /// </summary>
        private const double nextBitWidth = 24.0;
        /// <summary>
        /// Half the horizontal run of each level change, so a transition at x 24 slopes from 21.5
        /// to 26.5.
        /// </summary>
        private const double crossfadeWidth = 2.5;
        /// <summary>
        /// One time quantum: the 120-wide current bit holds 10 of them, split 1 for sync, 3 for
        /// prop, 3 for phase 1 and 3 for phase 2.
        /// </summary>
        private const double tickWidth = 12.0;
        private const double bitTop = 12.0;
        private const double bitHeight = 12.0;
        private const double bitBottom = bitTop + bitHeight;
        /// <summary>
        /// Only used to place the sample point label below the bit band.
        /// </summary>
        private const double samplePointArrowLength = 12.0;
        /// <summary>
        /// 12 − 6.5 = 5.5, so the bit-time dimension arrow sits above the traces, inside the
        /// extension lines that run from 0 to 18.
        /// </summary>
        private const double dimensionLineTop = bitTop - 6.5;
        private const double bitLineThickness = 1;
        private const double sectionLineThickness = 0.5;
        private const double dimensionLineThickness = 0.2;
        private const double fontSize = 4.5;

        public CANBitTimingDiagram()
        {
            // Setting the grid as the Viewbox child first lets the shapes added below take part in
            // its scaling.
            Child = grid;

            // This trace and the next one are mirror images that swap levels at x 24 and x 144, so
            // together they show both possible levels crossing at each bit edge.
            var bitLine1 = new Polyline
            {
                Points = new PointCollection(new[]
                {
                    new Point(0, bitTop),
                    new Point(nextBitWidth - crossfadeWidth, bitTop),
                    new Point(nextBitWidth + crossfadeWidth, bitBottom),
                    new Point((nextBitWidth * 6) - crossfadeWidth, bitBottom),
                    new Point((nextBitWidth * 6) + crossfadeWidth, bitTop),
                    new Point(nextBitWidth * 7, bitTop),
                }),
                Stroke = Brushes.Black,       
                StrokeThickness = bitLineThickness,
        };
            grid.Children.Add(bitLine1);
            
            var bitLine2 = new Polyline
            {
                Points = new PointCollection(new[]
                {
                    new Point(0, bitBottom),
                    new Point(nextBitWidth - crossfadeWidth, bitBottom),
                    new Point(nextBitWidth + crossfadeWidth, bitTop),
                    new Point((nextBitWidth * 6) - crossfadeWidth, bitTop),
                    new Point((nextBitWidth * 6) + crossfadeWidth, bitBottom),
                    new Point(nextBitWidth * 7, bitBottom),
                }),
                Stroke = Brushes.Black,       
                StrokeThickness = bitLineThickness,
            };
            grid.Children.Add(bitLine2);

            // Boundary between sync and prop: 24 + 12 = 36.
            var vertical1 = new Line
            {
                X1 = nextBitWidth + tickWidth,
                X2 = nextBitWidth + tickWidth,
                Y1 = bitTop,
                Y2 = bitBottom,
                Stroke = Brushes.Black,       
                StrokeThickness = sectionLineThickness,
            };
            grid.Children.Add(vertical1);
            
            // Boundary between prop and phase 1: 24 + 4*12 = 72.
            var vertical2 = new Line
            {
                X1 = nextBitWidth + (4 * tickWidth),
                X2 = nextBitWidth + (4 * tickWidth),
                Y1 = bitTop,
                Y2 = bitBottom,
                Stroke = Brushes.Black,       
                StrokeThickness = sectionLineThickness,
            };
            grid.Children.Add(vertical2);

            // Boundary between phase 1 and phase 2 at 24 + 7*12 = 108, which is the sample point.
            var vertical3 = new Line
            {
                X1 = nextBitWidth + (7 * tickWidth),
                X2 = nextBitWidth + (7 * tickWidth),
                Y1 = bitTop,
                Y2 = bitBottom,
                Stroke = Brushes.Black,       
                StrokeThickness = sectionLineThickness,
            };
            grid.Children.Add(vertical3);
            
            // Runs at x 108 from y 36 up to 24.5, just under the bit band bottom at 24. Reaching y
            // 36 also makes it the tallest child, which sets the grid height used to center the
            // labels vertically.
            var downArrow = new ArrowLine
            {
                X1 = vertical3.X1,
                X2 = vertical3.X1,
                Y2 = 24.5,
                Y1 = 36,
                Stroke = Brushes.Black,       
                StrokeThickness = sectionLineThickness,
                ArrowLength = 4,
                ArrowAngle = 30,
            };
            grid.Children.Add(downArrow);

            // This line and the next are extension lines at the two edges of the current bit, from
            // the top of the figure to halfway down the band (12 + 6 = 18).
            var vertical4 = new Line
            {
                X1 = nextBitWidth,
                X2 = nextBitWidth,
                Y1 = 0,
                Y2 = bitTop + 6,
                Stroke = Brushes.Black,       
                StrokeThickness = dimensionLineThickness,
            };
            grid.Children.Add(vertical4);
            
            var vertical5 = new Line
            {
                X1 = nextBitWidth * 6,
                X2 = nextBitWidth * 6,
                Y1 = 0,
                Y2 = bitTop + 6,
                Stroke = Brushes.Black,       
                StrokeThickness = dimensionLineThickness,
            };
            grid.Children.Add(vertical5);

            // The same span is drawn a second time with its endpoints swapped, so whatever
            // ArrowLine draws at one end appears at both ends of the bit-time dimension.
            var bitTimeArrow = new ArrowLine
            {                
                X1 = (nextBitWidth),
                X2 = (nextBitWidth * 6),
                Y1 = dimensionLineTop,
                Y2 = dimensionLineTop,
                Stroke = Brushes.Black,       
                StrokeThickness = dimensionLineThickness,
                ArrowLength = 4,
                ArrowAngle = 30,
            };
            grid.Children.Add(bitTimeArrow);

            var reverseBitTimeArrow = new ArrowLine
            {                
                X2 = (nextBitWidth),
                X1 = (nextBitWidth * 6),
                Y2 = dimensionLineTop,
                Y1 = dimensionLineTop,
                Stroke = Brushes.Black,       
                StrokeThickness = dimensionLineThickness,
                ArrowLength = 4,
                ArrowAngle = 30,
            };
            grid.Children.Add(reverseBitTimeArrow);

            // Top-aligned and centered, so it lands above the dimension line at the midpoint of x
            // 24 and x 144.
            var oneBitTimeText = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.OneBitTime)
                },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top
            };
            grid.Children.Add(oneBitTimeText);
            
            // Left/top aligned, so the offset is an absolute position: x 108 + 1 = 109, just right
            // of the marker, and y 24 + 12 − 5 = 31.
            var samplePointText = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.SamplePoint)
                },
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                RenderTransform = new TranslateTransform(vertical3.X1 + 1, bitBottom + samplePointArrowLength - 5),
            };
            grid.Children.Add(samplePointText);

            // The offset from centre is −72 − 1.25 = −73.25, which puts the label near x 10.75
            // inside the 0–24 previous-bit area. The next label mirrors this to about x 157.25.
            var previousBitText = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.PreviousBit),
                },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = new TranslateTransform((-nextBitWidth * 3) - 1.25, 0)
            };
            grid.Children.Add(previousBitText);
            
            var currentBitText = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.NextBit),
                },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = new TranslateTransform((nextBitWidth * 3) + 1.25, 0)
            };
            grid.Children.Add(currentBitText);

            // The offset is −48 − 6 + 0.625 = −53.375, which puts the label at about 30.6, near
            // the middle of the 24–36 sync segment.
            var syncText = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.Sync),
                },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = new TranslateTransform(-(nextBitWidth * 2) - (tickWidth / 2) + 0.625, 0),
            };
            grid.Children.Add(syncText);

            // The offset is −24 − 6 = −30, which gives x 54, the middle of the 36–72 prop segment.
            var propText = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.Prop),
                },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = new TranslateTransform(-nextBitWidth - (tickWidth / 2), 0),
            };
            grid.Children.Add(propText);
            
            // The offset is +6, which gives x 90, the middle of the 72–108 segment.
            var phase1Text = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.Phase1),
                },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = new TranslateTransform(tickWidth / 2, 0),
            };
            grid.Children.Add(phase1Text);

            // The offset is 24 + 18 = 42, which gives x 126, the middle of the 108–144 segment
            // after the sample point.
            var phase2Text = new TextBlock
            {
                FontSize = fontSize,
                Inlines =
                {
                    new Run(Properties.Resources.Phase2),
                },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = new TranslateTransform(nextBitWidth + (tickWidth * 1.5), 0),
            };
            grid.Children.Add(phase2Text);
        }
    }
}
