using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Used to draw a dotted grid template for the geared object to be shown within.
    /// </summary>
    internal class DottedGridAdorner : Adorner
    {
        /// <summary>
        /// Store for the visual collection.
        /// </summary>
        private readonly VisualCollection visuals;

        /// <summary>
        /// Canvas to draw the dotted grid on.
        /// </summary>
        private readonly Canvas myCanvas = new Canvas();

        /// <summary>
        /// Keep track of the previous width so when the width changes we know to redraw the dotted grid.        
        /// </summary>
        private double previousWidth;

        /// <summary>
        /// Keep track of the previous height so when the height changes we know to redraw the dotted grid.
        /// </summary>
        private double previousHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="DottedGridAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The associated element the adorner will be attached to.</param>
        internal DottedGridAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            this.visuals = new VisualCollection(this);
            // The canvas must be in the visual collection to be rendered and to take part in
            // layout through the overrides below.
            this.visuals.Add(this.myCanvas);
            this.RefreshGrid();
        }

        /// <summary>
        /// Add the grid dots to the canvas.
        /// </summary>
        private void RefreshGrid()
        {
            // Removing before adding keeps exactly one handler attached, since this method runs
            // again from the handler on every redraw.
            this.myCanvas.SizeChanged -= this.myCanvas_SizeChanged;
            this.myCanvas.SizeChanged += this.myCanvas_SizeChanged;

            // Every redraw rebuilds all dots from scratch instead of adding only the newly exposed
            // ones.
            this.myCanvas.Children.Clear();

            // Before the first layout pass the canvas has zero size, so the constructor call draws
            // nothing and the first SizeChanged performs the real drawing.
            if (this.myCanvas.ActualHeight != 0 && this.myCanvas.ActualWidth != 0)
            {
                // Dots are placed every 20 units starting at 0, so a 100 by 60 canvas gets 5
                // columns (0 to 80) and 3 rows (0 to 40), 15 dots in all.
                for (double x = 0; x < this.myCanvas.ActualWidth; x += 20)
                {
                    for (double y = 0; y < this.myCanvas.ActualHeight; y += 20)
                    {
                        var ellipse = new Ellipse();
                        ellipse.Width = 2;
                        ellipse.Height = 2;
                        ellipse.Stroke = SystemColors.HotTrackBrush;
                        Canvas.SetTop(ellipse, y);
                        Canvas.SetLeft(ellipse, x);
                        this.myCanvas.Children.Add(ellipse);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the canvas size changes.
        /// </summary>
        /// <param name="sender">The originator of the method.</param>
        /// <param name="e">The arguments.</param>
        private void myCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a change of more than 20 in either dimension redraws, so the dots are not
            // rebuilt on every small resize step. The stored size is updated only when a redraw
            // happens, so several small changes that add up past 20 also trigger one.
            if (Math.Abs(this.myCanvas.ActualWidth - this.previousWidth) > 20 || Math.Abs(this.myCanvas.ActualHeight - this.previousHeight) > 20)
            {
                this.previousWidth = this.myCanvas.ActualWidth;
                this.previousHeight = this.myCanvas.ActualHeight;
                this.RefreshGrid();
            }
        }

        /// <summary>
        /// Implements any custom measuring behavior for the adorner.
        /// </summary>
        /// <param name="arrangeBounds">A <see cref="Size" /> object representing the final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The canvas takes the whole adorner area, so its actual size follows the adorned
            // element's arranged size.
            this.myCanvas.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>
        /// Gets the number of child elements in the visual tree.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return this.visuals.Count; }
        }

        /// <summary>
        /// Overrides Visual.GetVisualChild, and returns a child at the specified index from a collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>The requested child element. This should not return null; if the provided index is out of range, an exception is thrown.</returns>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= this.visuals.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return this.visuals[index];
        }
    }
}
