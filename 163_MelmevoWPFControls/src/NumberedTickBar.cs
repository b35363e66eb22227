using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A TickBar that draws the numeric value of each tick.
    /// </summary>
    public class NumberedTickBar : TickBar
    {
        private const double leftOffset = 3;
        private const double rightOffset = 8;
        private const double textSize = 11;
        
        private static readonly Brush enabledTextBrush = SystemColors.WindowTextBrush;
        private static readonly Brush disabledTextBrush = SystemColors.GrayTextBrush;

        private Brush textBrush;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberedTickBar"/> class.
        /// </summary>
        public NumberedTickBar()
        {
            // The brush is picked once here and then kept in step by OnIsEnabledChanged.
            textBrush = IsEnabled ? enabledTextBrush : disabledTextBrush;

            this.IsEnabledChanged += OnIsEnabledChanged;
        }

        /// <summary>
        /// Called when this instance IsEnabled has changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool enabled = (bool)e.NewValue;
            textBrush = IsEnabled ? enabledTextBrush : disabledTextBrush;

            // OnRender only runs again after invalidation; without this the text keeps its old
            // colour.
            this.InvalidateVisual();
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering
        /// operations that are directed by the layout system. The rendering
        /// instructions for this element are not used directly when this method
        /// is invoked, and are instead preserved for later asynchronous use by
        /// layout and drawing.
        /// </summary>
        /// <param name="dc">The drawing instructions for a specific element.
        /// This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext dc)
        {
            // TickFrequency and range are both used as divisors, so this assumes TickFrequency > 0
            // and Maximum > Minimum. Example: 0..10 with frequency 2 gives 10/2 = 5, and the loop
            // draws 6 labels: 0, 2, 4, 6, 8, 10.
            double range = this.Maximum - this.Minimum;
            int numValues = (int)(range / this.TickFrequency);
            // Labels are spread over the width minus 3 on the left and 8 on the right. Example:
            // width 200 gives 189, so with frequency 2 over range 10 the labels are 37.8 apart.
            double availableWidth = this.ActualWidth - leftOffset - rightOffset;
            double fOffset = (availableWidth) * this.TickFrequency / range;

            for (int iPass = 0; iPass <= numValues; iPass++)
            {
                // Labels are whole numbers; Convert.ToInt32 rounds halves to even, so a tick at
                // 2.5 is labelled 2.
                string ptText = Convert.ToString(Convert.ToInt32(this.Minimum + (iPass * this.TickFrequency)), 10);

                FormattedText ft = new FormattedText(ptText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), textSize, textBrush);

                // Text is drawn at the top edge, with its left side at the tick position.
                dc.DrawText(ft, new Point(leftOffset + (iPass * fOffset), 0));
            }
        }
    }
}
