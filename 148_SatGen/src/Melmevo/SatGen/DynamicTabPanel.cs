using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// A panel that dynamically arranges its children into rows based on a count rather than a fixed grid.
    /// It attempts to balance the items as evenly as possible to prevent "orphan" tabs on a new line.
    /// </summary>
    public class DynamicTabPanel : Panel
    {
        // 1. Define the Dependency Property so it can be set in XAML
        public static readonly DependencyProperty MaxItemsPerRowProperty =
            DependencyProperty.Register(StringLookup.LookupString(31678), typeof(int), typeof(DynamicTabPanel),
                new FrameworkPropertyMetadata(12, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));

        // 2. CLR Property wrapper
        public int MaxItemsPerRow
        {
            get { return (int)GetValue(MaxItemsPerRowProperty); }
            set { SetValue(MaxItemsPerRowProperty, value); }
        }

        // 3. Measure the size required by children
        protected override Size MeasureOverride(Size availableSize)
        {
            // Filter for visible children (TabItems)
            var children = new List<UIElement>();
            foreach (UIElement child in Children)
            {
                if (child.IsVisible) children.Add(child);
            }

            // With no visible children the panel reports zero size and takes no space.
            if (children.Count == 0) return new Size(0, 0);

            // Calculate balanced rows
            int[] rowLayout = CalculateBalancedRows(children.Count, MaxItemsPerRow);

            // The panel claims the full available width; if that width is unbounded, every
            // cell width is unbounded too and the widest row sets the reported width.
            double totalWidth = availableSize.Width;
            double totalHeight = 0;
            double widestRow = 0;

            int currentItemIndex = 0;

            // Measure each row
            foreach (int itemsInRow in rowLayout)
            {
                // Determine width for each item in this specific row
                double cellWidth = totalWidth / itemsInRow;

                double rowHeight = 0;
                double rowCellWidth = 0;

                // Measure each item to determine the tallest one in the row
                for (int i = 0; i < itemsInRow; i++)
                {
                    UIElement child = children[currentItemIndex + i];
                    // Each child gets an equal share of the row width and the full available
                    // height, so the tallest child sets the row height.
                    child.Measure(new Size(cellWidth, availableSize.Height));

                    rowHeight = System.Math.Max(rowHeight, child.DesiredSize.Height);
                    rowCellWidth = System.Math.Max(rowCellWidth, child.DesiredSize.Width);
                }

                totalHeight += rowHeight;
                widestRow = System.Math.Max(widestRow, rowCellWidth * itemsInRow);
                currentItemIndex += itemsInRow;
            }

            // Return the available width (or the widest row when unbounded) and the calculated height of all rows.
            return new Size(double.IsInfinity(totalWidth) ? widestRow : totalWidth, totalHeight);
        }

        // 4. Position (Arrange) the children
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Filter for visible children
            var children = new List<UIElement>();
            foreach (UIElement child in Children)
            {
                if (child.IsVisible) children.Add(child);
            }

            // Arrange must split the items into rows exactly as MeasureOverride did, so the same
            // items share a row in both passes.
            if (children.Count == 0) return finalSize;

            // Calculate balance again (MUST match MeasureOverride logic exactly)
            int[] rowLayout = CalculateBalancedRows(children.Count, MaxItemsPerRow);

            double currentTop = 0;
            int currentItemIndex = 0;

            foreach (int itemsInRow in rowLayout)
            {
                // We must recalculate row height to know where the next row starts
                // (In a simpler version, we might hardcode row height, but this handles variable tab heights)
                double cellWidth = finalSize.Width / itemsInRow;
                double rowHeight = 0;

                // First pass: find height needed for this row
                for (int i = 0; i < itemsInRow; i++)
                {
                    UIElement child = children[currentItemIndex + i];
                    // This reads DesiredSize from the last Measure instead of measuring again, so
                    // row heights match the height reported by MeasureOverride.
                    rowHeight = System.Math.Max(rowHeight, child.DesiredSize.Height);
                }

                // Second pass: Actually position them
                for (int i = 0; i < itemsInRow; i++)
                {
                    UIElement child = children[currentItemIndex + i];

                    double left = i * cellWidth;

                    // ARRANGE: place the child in the correct position with the calculated size
                    child.Arrange(new Rect(left, currentTop, cellWidth, rowHeight));
                }

                currentTop += rowHeight;
                currentItemIndex += itemsInRow;
            }

            return finalSize;
        }

        // --- The Logic ---

        /// <summary>
        /// Calculates how many items belong in each row to create a balanced layout.
        /// e.g., 13 items with limit 12 -> returns {7, 6} instead of {12, 1}.
        /// </summary>
        private int[] CalculateBalancedRows(int totalItems, int maxPerRow)
        {
            // If all items fit in one row, they all go in a single row.
            if (totalItems <= maxPerRow)
            {
                return new[] { totalItems };
            }

            // This is the fewest rows that can hold every item, e.g. 25 items with limit 12 gives
            // 3.
            int minRows = (int)System.Math.Ceiling((double)totalItems / maxPerRow);
            // The search stops at the row count where rows still average two items, e.g. 25 items
            // gives at most 13 rows.
            int maxPossibleRows = System.Math.Min(totalItems, (totalItems + 1) / 2);

            int bestRowCount = minRows;
            double bestScore = double.MaxValue;

            for (int rows = minRows; rows <= maxPossibleRows; rows++)
            {
                int baseItems = totalItems / rows;
                int remainder = totalItems % rows;

                int maxItemInRow = baseItems + (remainder > 0 ? 1 : 0);

                if (maxItemInRow <= maxPerRow)
                {
                    // Penalize imbalance (remainder) and height
                    double remainderPenalty = remainder > 0 ? remainder * 0.5 : 0;
                    // Each row costs 1 and each leftover item costs 0.5, and the lowest score
                    // wins. Because the test is strict, a tie keeps the smaller row count. For
                    // example, 15 items with limit 4 score 5.5 for rows {4,4,4,3} and 5.0 for five
                    // rows of 3, so five rows are chosen.
                    double currentScore = (rows * 1.0) + remainderPenalty;

                    if (currentScore < bestScore)
                    {
                        bestScore = currentScore;
                        bestRowCount = rows;
                    }
                }
            }

            int final_baseItems = totalItems / bestRowCount;
            int finalRemainder = totalItems % bestRowCount;

            int[] layout = new int[bestRowCount];
            for (int i = 0; i < bestRowCount; i++)
            {
                // Distribute the remainder evenly among the top rows instead of just the first row
                layout[i] = final_baseItems + (i < finalRemainder ? 1 : 0);
            }

            return layout;
        }
    }
}
