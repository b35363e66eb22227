using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Provides standard <see cref="GridSplitter"/> behavior, plus the ability to double click to
    /// reset the grid to its original sizing.
    /// </summary>
    public class MelmevoGridSplitter : GridSplitter
    {
        /// <summary>
        /// The parent Grid whose SizeChanged this splitter listens to. It is kept so the handler
        /// can be detached if Loaded fires again.
        /// </summary>
        private Grid grid;

        private ColumnDefinition prevColumnDefinition;
        private ColumnDefinition nextColumnDefinition;

        private RowDefinition prevRowDefinition;
        private RowDefinition nextRowDefinition;

        /// <summary>
        /// The last sizes recorded after a load, drag or key press. Each is the definition's Value
        /// in its own unit (pixels or star weight), not its actual rendered size.
        /// </summary>
        private double lastPrevSize;
        private double lastNextSize;

        /// <summary>
        /// NegativeInfinity marks "not yet captured". StoreSizes fills each original size only
        /// once, on its first run, so double-clicking always returns to the sizes seen at load.
        /// </summary>
        private double originalPrevSize = double.NegativeInfinity;
        private double originalNextSize = double.NegativeInfinity;

        public MelmevoGridSplitter()
            : base()
        {
            Loaded += GridSplitter_Loaded;
            DragCompleted += OnDragCompleted;
            KeyDown += OnKeyDown;
            MouseDoubleClick += OnMouseDoubleClick;
        }

        private void GridSplitter_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example after re-parenting. Detaching from the
            // old grid first stops the handler from being attached twice or staying on a grid this
            // splitter has left.
            if (grid != null)
                grid.SizeChanged -= Grid_SizeChanged;

            grid = Parent as Grid;
            if (grid != null)
            {
                // This runs before SizeChanged is attached, so the definitions and last sizes
                // exist before any resize handling reads them.
                StoreSizes();

                grid.SizeChanged += Grid_SizeChanged;
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The original values are reapplied with each definition's current unit type. A star
            // column goes back to its original weight, and a pixel column goes back to its
            // original pixel width.
            var resizeDirection = GetEffectiveResizeDirection();

            if (resizeDirection == GridResizeDirection.Columns)
            {
                prevColumnDefinition.Width = new GridLength(originalPrevSize, prevColumnDefinition.Width.GridUnitType);
                nextColumnDefinition.Width = new GridLength(originalNextSize, nextColumnDefinition.Width.GridUnitType);
            }
            else
            {
                prevRowDefinition.Height = new GridLength(originalPrevSize, prevRowDefinition.Height.GridUnitType);
                nextRowDefinition.Height = new GridLength(originalNextSize, nextRowDefinition.Height.GridUnitType);
            }
        }

        /// <summary>
        /// Keyboard resizing changes the definitions just as a drag does, so the remembered sizes
        /// are refreshed after a key press.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    StoreSizes();
                    break;
            }

            StoreSizes();
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            StoreSizes();
        }

        /// <summary>
        /// This records which two definitions the splitter resizes and their current values. The
        /// indices follow the effective behavior. Example: a splitter in column 2 with
        /// PreviousAndNext uses columns 1 and 3, and with CurrentAndNext it uses columns 2 and 3.
        /// </summary>
        private void StoreSizes()
        {
            int prevIndex;
            int nextIndex;
            var resizeDirection = GetEffectiveResizeDirection();
            var resizeBehavior = GetEffectiveResizeBehavior(resizeDirection);

            var index = (int)GetValue(resizeDirection == GridResizeDirection.Columns
                ? Grid.ColumnProperty
                : Grid.RowProperty);
            switch (resizeBehavior)
            {
                case GridResizeBehavior.CurrentAndNext:
                    prevIndex = index;
                    nextIndex = index + 1;
                    break;
                case GridResizeBehavior.PreviousAndCurrent:
                    prevIndex = index - 1;
                    nextIndex = index;
                    break;
                default:
                    prevIndex = index - 1;
                    nextIndex = index + 1;
                    break;
            }

            if (resizeDirection == GridResizeDirection.Columns)
            {
                // A splitter in row or column 0 whose behavior uses the previous slot gets index
                // -1. That side is then left unset.
                if (prevIndex != -1)
                {
                    prevColumnDefinition = grid.ColumnDefinitions[prevIndex];
                    lastPrevSize = prevColumnDefinition.Width.Value;
                    if (double.IsNegativeInfinity(originalPrevSize))
                        originalPrevSize = lastPrevSize;
                }

                // The next slot may not exist when the splitter sits in the last column, so the
                // count is checked.
                if (nextIndex != -1 &&
                    grid.ColumnDefinitions.Count > nextIndex)
                {
                    nextColumnDefinition = grid.ColumnDefinitions[nextIndex];
                    lastNextSize = nextColumnDefinition.Width.Value;
                    if (double.IsNegativeInfinity(originalNextSize))
                        originalNextSize = lastNextSize;
                }
            }
            else
            {
                if (prevIndex != -1)
                {
                    prevRowDefinition = grid.RowDefinitions[prevIndex];
                    lastPrevSize = prevRowDefinition.Height.Value;
                    if (double.IsNegativeInfinity(originalPrevSize))
                        originalPrevSize = lastPrevSize;
                }

                if (nextIndex != -1 &&
                    grid.RowDefinitions.Count > nextIndex)
                {
                    nextRowDefinition = grid.RowDefinitions[nextIndex];
                    lastNextSize = nextRowDefinition.Height.Value;
                    if (double.IsNegativeInfinity(originalNextSize))
                        originalNextSize = lastNextSize;
                }
            }
        }

        /// <summary>
        /// This handler assumes StoreSizes has already set the definitions and last sizes on
        /// Loaded. It only acts when one side has reached its minimum.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (GetEffectiveResizeDirection() == GridResizeDirection.Columns)
            {
                // When both sides are at their minimum, only the previous branch runs, because the
                // checks are an if/else chain.
                if (prevColumnDefinition.ActualWidth <= prevColumnDefinition.MinWidth)
                {
                    // previous column has disappeared, expand to occupy new space
                    if (e.NewSize.Width < e.PreviousSize.Width)
                    {
                        // A zero size releases the collapsed column's stored size while it sits at
                        // its minimum. A pixel column keeps its unit; any other becomes star.
                        prevColumnDefinition.Width = new GridLength(0, prevColumnDefinition.Width.IsAbsolute ? GridUnitType.Pixel : GridUnitType.Star);
                    }
                    // previous column has re-appeared, restore size
                    else if (e.NewSize.Width > e.PreviousSize.Width)
                    {
                        // only restore the size if the ratios match the same as they were before the
                        // column hit its minimum
                        // note: this resolves the case when the previous column hadn't disappeared
                        // but the next column had disappeared, and both were being stretched out.
                        if (prevColumnDefinition.ActualWidth / nextColumnDefinition.ActualWidth <= lastPrevSize / lastNextSize)
                        {
                            // Both sides are restored with the last stored values, keeping each
                            // side's unit type.
                            nextColumnDefinition.Width = new GridLength(lastNextSize, nextColumnDefinition.Width.GridUnitType);
                            prevColumnDefinition.Width = new GridLength(lastPrevSize, prevColumnDefinition.Width.GridUnitType);
                        }
                    }
                }
                else if (nextColumnDefinition?.ActualWidth <= nextColumnDefinition?.MinWidth)
                {
                    // next column has disappeared, expand to occupy new space
                    if (e.NewSize.Width < e.PreviousSize.Width)
                    {
                        nextColumnDefinition.Width = new GridLength(0, nextColumnDefinition.Width.IsAbsolute ? GridUnitType.Pixel : GridUnitType.Star);
                    }
                    // next column has re-appeared, restore size
                    else if (e.NewSize.Width > e.PreviousSize.Width)
                    {
                        // only restore the size if the ratios match the same as they were before the
                        // column hit its minimum
                        // note: this resolves the case when the next column hadn't disappeared
                        // but the previous column had disappeared, and both were being stretched out.
                        if (nextColumnDefinition.ActualWidth / prevColumnDefinition.ActualWidth <= lastNextSize / lastPrevSize)
                        {
                            prevColumnDefinition.Width = new GridLength(lastPrevSize, prevColumnDefinition.Width.GridUnitType);
                            nextColumnDefinition.Width = new GridLength(lastNextSize, nextColumnDefinition.Width.GridUnitType);
                        }
                    }
                }
            }
            else
            {
                // The rows follow the same rules as the columns above, using heights in place of
                // widths.
                if (prevRowDefinition.ActualHeight <= prevRowDefinition.MinHeight)
                {
                    // previous row has disappeared, expand to occupy new space
                    if (e.NewSize.Height < e.PreviousSize.Height)
                    {
                        prevRowDefinition.Height = new GridLength(0, prevRowDefinition.Height.IsAbsolute ? GridUnitType.Pixel : GridUnitType.Star);
                    }
                    // previous row has re-appeared, restore size
                    else if (e.NewSize.Height > e.PreviousSize.Height)
                    {
                        // only restore the size if the ratios match the same as they were before the
                        // row hit its minimum
                        // note: this resolves the case when the previous row hadn't disappeared
                        // but the next row had disappeared, and both were being stretched out.
                        if (prevRowDefinition.ActualHeight / nextRowDefinition.ActualHeight <= lastPrevSize / lastNextSize)
                        {
                            nextRowDefinition.Height = new GridLength(lastNextSize, nextRowDefinition.Height.GridUnitType);
                            prevRowDefinition.Height = new GridLength(lastPrevSize, prevRowDefinition.Height.GridUnitType);
                        }
                    }
                }
                else if (nextRowDefinition.ActualHeight <= nextRowDefinition.MinHeight)
                {
                    // next row has disappeared, expand to occupy new space
                    if (e.NewSize.Height < e.PreviousSize.Height)
                    {
                        nextRowDefinition.Height = new GridLength(0, nextRowDefinition.Height.IsAbsolute ? GridUnitType.Pixel : GridUnitType.Star);
                    }
                    // next row has re-appeared, restore size
                    else if (e.NewSize.Height > e.PreviousSize.Height)
                    {
                        // only restore the size if the ratios match the same as they were before the
                        // row hit its minimum
                        // note: this resolves the case when the next row hadn't disappeared
                        // but the previous row had disappeared, and both were being stretched out.
                        if (nextRowDefinition.ActualHeight / prevRowDefinition.ActualHeight <= lastNextSize / lastPrevSize)
                        {
                            prevRowDefinition.Height = new GridLength(lastPrevSize, prevRowDefinition.Height.GridUnitType);
                            nextRowDefinition.Height = new GridLength(lastNextSize, nextRowDefinition.Height.GridUnitType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This resolves Auto the same way GridSplitter does. A non-stretched horizontal alignment
        /// means columns, and a non-stretched vertical alignment means rows. Otherwise, the thinner
        /// dimension decides. Example: a stretched splitter 5 wide and 300 tall resizes columns.
        /// </summary>
        private GridResizeDirection GetEffectiveResizeDirection()
        {
            var result = ResizeDirection;

            if (result == GridResizeDirection.Auto)
                if (HorizontalAlignment != HorizontalAlignment.Stretch)
                    result = GridResizeDirection.Columns;
                else if (VerticalAlignment != VerticalAlignment.Stretch)
                    result = GridResizeDirection.Rows;
                else if (ActualWidth <= ActualHeight)
                    result = GridResizeDirection.Columns;
                else
                    result = GridResizeDirection.Rows;

            return result;
        }

        /// <summary>
        /// This resolves BasedOnAlignment. Left or Top gives PreviousAndCurrent, Right or Bottom
        /// gives CurrentAndNext, and anything else, including Stretch and Center, gives
        /// PreviousAndNext.
        /// </summary>
        private GridResizeBehavior GetEffectiveResizeBehavior(GridResizeDirection direction)
        {
            var result = ResizeBehavior;

            if (result == GridResizeBehavior.BasedOnAlignment)
                if (direction == GridResizeDirection.Columns)
                    switch (HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            result = GridResizeBehavior.PreviousAndCurrent;
                            break;
                        case HorizontalAlignment.Right:
                            result = GridResizeBehavior.CurrentAndNext;
                            break;
                        default:
                            result = GridResizeBehavior.PreviousAndNext;
                            break;
                    }
                else
                    switch (VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            result = GridResizeBehavior.PreviousAndCurrent;
                            break;
                        case VerticalAlignment.Bottom:
                            result = GridResizeBehavior.CurrentAndNext;
                            break;
                        default:
                            result = GridResizeBehavior.PreviousAndNext;
                            break;
                    }

            return result;
        }
    }
}
