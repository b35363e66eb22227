/*
 * Lays out the visible children as equal-sized cells in a grid. The column and row counts are
 * chosen so the shape of the whole block comes closest to the shape of the panel, and each cell
 * can optionally keep a fixed width-to-height ratio. MeasureOverride and ArrangeOverride both call
 * ComputeElementSize to get the counts and the cell size. ArrangeElements then places the cells
 * row by row, shifting the whole block and a partial last row according to the alignment
 * properties. Both overrides share a cache in the last* fields, and reuse the stored results when
 * the size and the visible children match.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Melmevo.WPF.Controls
{
    public class AspectGrid : Panel
    {
        #region Constructor

        /// <summary>
        /// default constructor
        /// </summary>
        public AspectGrid()
        {
        }

        #endregion

        #region Public members

        /// <summary>
        /// AspectRatio dependency property
        /// </summary>
        public static readonly DependencyProperty AspectRatioProperty =
            DependencyProperty.Register("AspectRatio", typeof(double), typeof(AspectGrid),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// HorizontalContentAlignment dependency property
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(AspectGrid),
            new FrameworkPropertyMetadata(HorizontalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// VerticalContentAlignment dependency property
        /// </summary>
        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(AspectGrid),
            new FrameworkPropertyMetadata(VerticalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// LastRowAlignment dependency property
        /// </summary>
        public static readonly DependencyProperty LastRowAlignmentProperty =
            DependencyProperty.Register("LastRowAlignment", typeof(HorizontalAlignment), typeof(AspectGrid),
            new FrameworkPropertyMetadata(HorizontalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// The aspect ratio of displayed child elements.
        /// Value lower than or equal to 0.0 will make the elements take up
        /// entire available space without observing the aspect ratio.
        /// </summary>
        [Description("The aspect ratio of displayed child elements.  Value lower than or equal to 0.0 will make the elements take up entire available space without observing the aspect ratio.")]
        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double AspectRatio
        {
            get
            {
                return (double)GetValue(AspectRatioProperty);
            }
            set
            {
                // AspectRatio is registered with AffectsMeasure, so setting it starts a new
                // measure pass, and MeasureOverride compares it with lastAspectRatio so the cached
                // grid is not reused after a change.
                SetValue(AspectRatioProperty, value);
            }
        }

        /// <summary>
        /// Horizontal alignment of the entire block of child elements.
        /// Value of Stretch will be treated as Center
        /// </summary>
        [Description("Horizontal alignment of the entire block of child elements. Value of Stretch will be treated as Center")]
        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HorizontalAlignment HorizontalContentAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
            }
            set
            {
                // The three alignment properties only invalidate arrange; the offset helpers read
                // them fresh on every ArrangeElements call, so the cached cell size and counts
                // stay valid when they change.
                SetValue(HorizontalContentAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Vertical alignment of the entire block of child elements.
        /// Value of Stretch will be treated as Center
        /// </summary>
        [Description("Vertical alignment of the entire block of child elements. Value of Stretch will be treated as Center")]
        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public VerticalAlignment VerticalContentAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty);
            }
            set
            {
                SetValue(VerticalContentAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Horizontal alignment of the child elements which are in the last row
        /// and there are not enough of them to fill the entire row.
        /// Value of Stretch will be treated as Center
        /// </summary>
        [Description("Horizontal alignment of the child elements which are in the last row and there are not enough of them to fill the entire row. Value of Stretch will be treated as Center")]
        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HorizontalAlignment LastRowAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(LastRowAlignmentProperty);
            }
            set
            {
                SetValue(LastRowAlignmentProperty, value);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gives every visible child the same cell size and reports the whole available space as
        /// its own size rather than the block size, leaving room for the alignment offsets applied
        /// in arrange.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Collapsed children are dropped, so they take no cell; Hidden children still occupy
            // one.
            var actualElements = InternalChildren.Cast<UIElement>().Where(e => e.Visibility != Visibility.Collapsed).ToArray();

            // check whether we have already measured elements based on the same size and number of elements (should save some time)
            if (availableSize == this.lastGridSize && actualElements.SequenceEqual(this.lastElements) && this.AspectRatio == this.lastAspectRatio)
            {
                // yes we have - just measure the elements now and return
                foreach(var element in actualElements)
                {
                    // On a cache hit only the grid search is skipped; each child is still measured
                    // with the stored cell size.
                    element.Measure(this.lastElementSize);
                }
                // WPF rejects an infinite desired size, so if either side is unbounded both
                // dimensions are reported as double.MaxValue.
                return (double.IsPositiveInfinity(availableSize.Width) || double.IsPositiveInfinity(availableSize.Height)) ? new Size(double.MaxValue, double.MaxValue) : availableSize;
            }

            // compute element size
            int colCount;
            int rowCount;
            var elementSize = ComputeElementSize(availableSize, actualElements.Count(), out colCount, out rowCount);

            // deal with infinities
            if (Double.IsNaN(elementSize.Width) || Double.IsNaN(elementSize.Height))
            {
                // An infinite available side can turn the ratios in ComputeElementSize into NaN,
                // and the cell then falls back to the whole available size.
                elementSize = availableSize;
            }

            foreach (var element in actualElements)
            {
                element.Measure(elementSize);
            }

            // save argumens
            this.lastGridSize = availableSize;
            // Later passes compare this array item by item, so adding, removing, reordering or
            // collapsing a child misses the cache.
            this.lastElements = actualElements;
            // save computed values
            this.lastAspectRatio = this.AspectRatio;
            this.lastElementSize = elementSize;
            this.lastColCount = colCount;
            this.lastRowCount = rowCount;

            // deal with infinities
            if (double.IsPositiveInfinity(availableSize.Width) || double.IsPositiveInfinity(availableSize.Height))
            {
                return new Size(double.MaxValue, double.MaxValue);
            }
            return availableSize;
        }

        /// <summary>
        /// Reuses the stored grid when the final size and visible children match the last pass. The
        /// check omits AspectRatio because changing it invalidates measure first, which refreshes
        /// the stored values. A final size different from the measured one, such as after an
        /// infinite measure, forces a recompute.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var actualElements = InternalChildren.Cast<UIElement>().Where(e => e.Visibility != Visibility.Collapsed).ToArray();

            // check whether we have already measured/arranged elements based on the same size and number of elements (should save some time)
            if (finalSize == this.lastGridSize && actualElements.SequenceEqual(this.lastElements))
            {
                // yes we have - just arrange the elements using saved values
                ArrangeElements(this.lastGridSize, this.lastElements, this.lastElementSize, this.lastColCount, this.lastRowCount);
                // The panel always takes the full final size; space the block leaves unused stays
                // inside the panel.
                return finalSize;
            }

            // compute element size
            int colCount;
            int rowCount;
            var elementSize = ComputeElementSize(finalSize, actualElements.Count(), out colCount, out rowCount);
            ArrangeElements(finalSize, actualElements, elementSize, colCount, rowCount);

            // keep all computed values
            this.lastAspectRatio = this.AspectRatio;
            this.lastGridSize = finalSize;
            this.lastElements = actualElements;
            this.lastElementSize = elementSize;
            this.lastColCount = colCount;
            this.lastRowCount = rowCount;
            return finalSize;
        }
        #endregion

        #region Private members

        /// <summary>
        /// Compute element size
        /// </summary>
        /// <param name="gridSize">total available size</param>
        /// <param name="elementCount">number of child elements</param>
        /// <param name="colCount">number of columns (output)</param>
        /// <param name="rowCount">number of rows (output)</param>
        private Size ComputeElementSize(Size gridSize, int elementCount, out int colCount, out int rowCount)
        {
            // compute grid aspect ratio
            double gridAspectRatio = gridSize.Width / gridSize.Height;

            // compute element aspect ratio
            double elementAspectRatio = (this.AspectRatio > 0.0) ? this.AspectRatio : gridAspectRatio;

            // compute derivative aspect ratio
            double derivativeAspectRatio = gridAspectRatio / elementAspectRatio;

            // initialise output arguments
            rowCount = 1;
            // Defaults to one row holding every element. These values survive when the loop below
            // does not run (zero or one element) or when every fit is NaN, because a NaN
            // comparison is always false; with zero elements colCount is 0.
            colCount = elementCount;

            // initialise out control variables
            double blockAspectRatio = (double)colCount / rowCount * elementAspectRatio;
            double bestFit = Double.MaxValue;

            // Only candidate counts from 1 to half the element count are tried; the swap below
            // lets the same number serve as a column count when the grid is narrow.
            int maxColCount = elementCount / 2;
            // Example: 6 elements, grid 300x200 (ratio 1.5), AspectRatio 1. Row 1 gives 6 columns,
            // block ratio 6 and fit 4; row 2 gives 3 columns, block ratio 1.5 and fit 1; row 3
            // gives 2 columns, block ratio 0.67 and fit 2.25. Two rows of three win, and each cell
            // becomes 100x100.
            for (int row = 1; row <= maxColCount; row++)
            {
                int cols = elementCount / row;
                // Rounds the column count up, so the last row may be partly filled.
                if (elementCount % row > 0)
                {
                    cols++;
                }

                int rows, columns;

                // A derivative ratio of at least 1 means the grid is relatively wider than one
                // cell, so the candidate goes to rows and the rounded-up count goes to columns;
                // otherwise the two are swapped.
                if (derivativeAspectRatio >= 1.0)
                {
                    rows = row;
                    columns = cols;
                }
                else
                {
                    rows = cols;
                    columns = row;
                }

                // compute derivative aspect ratio of the block of elements
                double derivativeBlockAspectRatio = (double)columns / (double)rows * elementAspectRatio;

                // compute projected fit index
                double projectedFit = (derivativeBlockAspectRatio > gridAspectRatio) ? (derivativeBlockAspectRatio / gridAspectRatio) : (gridAspectRatio / derivativeBlockAspectRatio);

                // The fit divides the larger of the block and grid ratios by the smaller, so it is
                // at least 1 and 1 is a perfect match; the strict comparison keeps the earliest
                // candidate on ties.
                if (projectedFit < bestFit)
                {
                    bestFit = projectedFit;
                    rowCount = rows;
                    colCount = columns;
                    blockAspectRatio = derivativeBlockAspectRatio;
                }
            }

            Size elementSize;

            // If the grid is relatively at least as wide as the block, height is the limit: the
            // rows fill the full height and spare width is left over. Otherwise the columns fill
            // the width and spare height is left over, so the block fits inside the grid in either
            // case.
            if (gridAspectRatio >= blockAspectRatio)
            {
                double height = gridSize.Height / rowCount;
                double width = elementAspectRatio * height;

                elementSize = new Size(width, height);
            }
            else
            {
                double width = gridSize.Width / colCount;
                double height = width / elementAspectRatio;

                elementSize = new Size(width, height);
            }

            return elementSize;
        }

        private void ArrangeElements(Size gridSize, IEnumerable<UIElement> elements,
            Size elementSize, int colCount, int rowCount)
        {
            // size of the entire block of elements
            var blockSize = new Size(colCount * elementSize.Width, rowCount * elementSize.Height);

            // Both offsets place the block inside the spare space according to the alignment
            // properties.
            double xOffset = GetHorizontalBlockOffset(gridSize, blockSize);
            double yOffset = GetVerticalBlockOffset(gridSize, blockSize);

            // Example: 7 elements in 4 columns and 2 rows leaves 3 in the last row; a full last
            // row gives colCount and therefore a zero extra offset.
            int lastRowColCount = elements.Count() - colCount * (rowCount - 1);
            double lastRowOffset = GetLastRowOffset(elementSize, colCount, lastRowColCount);

            int lastRow = rowCount - 1;

            // Elements are consumed in order, filling each row left to right before moving down.
            var elementEnumerator = elements.GetEnumerator();

            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < colCount; col++)
                {
                    // Once the enumerator runs out, the remaining cells of the last row stay
                    // empty.
                    if (elementEnumerator.MoveNext())
                    {
                        UIElement element = elementEnumerator.Current;

                        // Only the last row gets the extra LastRowAlignment shift; all earlier
                        // rows start at the block offset.
                        double horizontalLastRowOffset = (row < lastRow) ? xOffset : (xOffset + lastRowOffset);

                        double xLoc = horizontalLastRowOffset + col * elementSize.Width;
                        double yLoc = yOffset + row * elementSize.Height;

                        var rect = new Rect(new Point(xLoc, yLoc), elementSize);
                        element.Arrange(rect);
                    }
                }
            }
        }

        private double GetHorizontalBlockOffset(Size gridSize, Size blockSize)
        {
            double xOffset;

            switch (HorizontalContentAlignment)
            {
                case HorizontalAlignment.Left:
                    xOffset = 0.0;
                    break;
                case HorizontalAlignment.Right:
                    xOffset = gridSize.Width - blockSize.Width;
                    break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                default:
                    // Stretch and any other value fall through to centering, which splits the
                    // spare width equally on both sides.
                    xOffset = 0.5 * (gridSize.Width - blockSize.Width);
                    break;
            }
            return xOffset;
        }

        private double GetVerticalBlockOffset(Size gridSize, Size blockSize)
        {
            double yOffset;

            switch (VerticalContentAlignment)
            {
                case VerticalAlignment.Top:
                    yOffset = 0.0;
                    break;
                case VerticalAlignment.Bottom:
                    yOffset = gridSize.Height - blockSize.Height;
                    break;
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch:
                default:
                    // Stretch and any other value center the block vertically.
                    yOffset = 0.5 * (gridSize.Height - blockSize.Height);
                    break;
            }
            return yOffset;
        }

        private double GetLastRowOffset(Size elementSize, int colCount, int lastRowColCount)
        {
            switch (LastRowAlignment)
            {
                case HorizontalAlignment.Left:
                    return 0.0;
                case HorizontalAlignment.Right:
                    // Example: 4 columns, 3 elements in the last row, cells 100 wide gives an
                    // offset of 100 for Right and 50 for Center.
                    return (colCount - lastRowColCount) * elementSize.Width;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                default:
                    return 0.5 * (colCount - lastRowColCount) * elementSize.Width;
            }
        }

        /// <summary>
        /// Starts as an empty array, so the first SequenceEqual has a non-null sequence to compare.
        /// </summary>
        private IEnumerable<UIElement> lastElements = new UIElement[] { };
        /// <summary>
        /// Together with the fields below, holds the inputs and results of the last measure or
        /// arrange pass for the cache checks in both overrides.
        /// </summary>
        private Size lastGridSize;
        private Size lastElementSize;
        private int lastColCount;
        private int lastRowCount;
        private double lastAspectRatio;

        #endregion
    }
}
