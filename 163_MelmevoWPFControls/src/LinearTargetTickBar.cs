using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Tickbar for LinearTargetGauge
    /// </summary>
    public class LinearTargetTickBar : TickBar
    {
        /// <summary>
        /// Overrides parent onrender method.
        /// </summary>
        /// <param name="dc">The DrawingContext</param>
        protected override void OnRender(DrawingContext dc)
        {
            // Pixels map linearly to values across the target range centred on TargetValue. For
            // example, 300 pixels, range 4 and tolerance 1 give 75 pixels per tolerance unit.
            double startOfRange = TargetValue - TargetRange / 2;
            double widthOfRange = TargetValue + TargetRange / 2 - startOfRange;
            double widthOfTolerance = Tolerance * ActualWidth / widthOfRange;
            List<(double X, double width)> textDrawnOn = new List<(double X, double width)>();

            //Function returns true if the point and width provided do not overlap with any already drawn text.
            //If no overlap then adds the text to text already drawn on and returns true
            bool DrawTextWhenNotOverlapping(FormattedText text, Point pt)
            {
                // A label counts as overlapping if its left or right edge falls inside an already
                // drawn label widened by 1.5×. Labels are tried from the centre outwards, so ones
                // near the target take priority.
                bool overlappingText = textDrawnOn.Any(o => { return (pt.X > o.X && pt.X < o.X + o.width * 1.5) || (pt.X + text.Width * 1.5 > o.X && pt.X + text.Width * 1.5 < o.X + o.width * 1.5); });
                if (!overlappingText)
                {
                    //text.Width accessor isn't accurate, so include some spacing to between text
                    textDrawnOn.Add((pt.X, text.Width));
                    dc.DrawText(text, pt);
                    return true;
                }
                return false;
            }

            //Draw red line for values lower than safe range
            dc.DrawLine(new Pen(Brushes.Red, 4), new Point(0, ActualHeight / 2), new Point(ActualWidth / 2 - widthOfTolerance, ActualHeight / 2));

            //Draw green line for safe range
            if (widthOfTolerance != 0)
            {
                dc.DrawLine(new Pen(Brushes.Green, 4), new Point(ActualWidth / 2 - widthOfTolerance, ActualHeight / 2), new Point(ActualWidth / 2 + widthOfTolerance, ActualHeight / 2));
            }

            //Draw red line for values higher than safe range
            dc.DrawLine(new Pen(Brushes.Red, 4), new Point(ActualWidth / 2 + widthOfTolerance, ActualHeight / 2), new Point(ActualWidth, ActualHeight / 2));

            //Create FormattedText for target value and draw it if able
            FormattedText targetValueText = GetFormattedText(TargetValue, ActualWidth / 2, out Point textPoint);
            if (DrawTextWhenNotOverlapping(targetValueText, textPoint))
            {
                //Draw vertical line for target value and text if able
                dc.DrawLine(new Pen(Brushes.Gray, 2), new Point(ActualWidth / 2, 3 * ActualHeight / 8), new Point(ActualWidth / 2, 5 * ActualHeight / 8));
            }

            //Draw dotted lines to mark range, drawn at intervals of half the tolerance
            //If tolerance is 0, then draw at intervals of half the range
            double stepChange;
            // With a zero tolerance the tick spacing falls back to half the range. Here
            // widthOfTolerance becomes the pixel width of the whole range, so ticks sit a quarter
            // of the control apart.
            if (Tolerance == 0)
            {
                //Store range into tolerance so can use tolerance for width as the named parameters are misnomers
                double tempToleranceStorage = TargetRange;
                //Set lines to be drawn every half of the range
                stepChange = TargetRange / 2;
                widthOfTolerance = tempToleranceStorage * ActualWidth / widthOfRange;
            }
            else
            {
                //Set lines to be drawn every half of the tolerance
                stepChange = Tolerance / 2;
            }

            //Nothing to step through when the ticks have no width
            if (widthOfTolerance == 0)
            {
                return;
            }

            //Set first line value as one step below TargetValue
            double currentValue = TargetValue - stepChange;
            //Set first line position as middle of range - width of tolerance / 2 as the second value in the range (- widthOfTolerance / 2)
            double currentPosition = ActualWidth / 2 - widthOfTolerance / 2;

            //Draw lines from one step below TargetValue to start of range drawing dotted lines every interval
            while (currentPosition >= 0)
            {
                FormattedText formattedText = GetFormattedText(currentValue, currentPosition, out Point point);
                if (DrawTextWhenNotOverlapping(formattedText, point))
                {
                    // Ticks strictly inside the tolerance band are drawn 2 wide and the rest 1
                    // wide. The band edges themselves count as outside.
                    if (currentValue > TargetValue - Tolerance)
                    {
                        //Draw a thicker line for a value within tolerance
                        dc.DrawLine(new Pen(Brushes.Gray, 2), new Point(currentPosition, 3 * ActualHeight / 8), new Point(currentPosition, 5 * ActualHeight / 8));
                    }
                    else
                    {
                        //Draw a regular line for a value outside tolerance
                        dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(currentPosition, 3 * ActualHeight / 8), new Point(currentPosition, 5 * ActualHeight / 8));
                    }
                }
                //Decrement the value and the x position
                currentPosition -= widthOfTolerance / 2;
                currentValue -= stepChange;
            }

            //Set first line value as one step above TargetValue
            currentValue = TargetValue + stepChange;
            //Set first line position as middle of range + width of tolerance / 2 as the second value in the range (+ widthOfTolerance / 2)
            currentPosition = ActualWidth / 2 + widthOfTolerance / 2;

            //Draw lines from one step above TargetValue to end of range drawing dotted lines every interval
            while (currentPosition <= ActualWidth)
            {
                FormattedText formattedText = GetFormattedText(currentValue, currentPosition, out Point point);
                if (DrawTextWhenNotOverlapping(formattedText, point))
                {
                    if (currentValue < TargetValue + Tolerance)
                    {
                        //Draw a thicker line for a value within tolerance
                        dc.DrawLine(new Pen(Brushes.Gray, 2), new Point(currentPosition, 3 * ActualHeight / 8), new Point(currentPosition, 5 * ActualHeight / 8));
                    }
                    else
                    {
                        //Draw a regular line for a value outside tolerance
                        dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(currentPosition, 3 * ActualHeight / 8), new Point(currentPosition, 5 * ActualHeight / 8));
                    }
                }
                //Increment the value and the x position
                currentPosition += widthOfTolerance / 2;
                currentValue += stepChange;
            }
        }

        /// <summary>
        /// Gets formatted text used for tick labels
        /// </summary>
        /// <param name="currentValue">Value to be displayed</param>
        /// <param name="currentXPosition">Position in pixels along the parent object</param>
        /// <param name="textPoint">X and Y coordinates of where the text should be placed</param>
        private FormattedText GetFormattedText(double currentValue, double currentXPosition, out Point textPoint)
        {
            string targetValueString;

            //Check if value is an integer and display as an integer if so
            if ((currentValue - (int)currentValue) == 0)
            {
                targetValueString = currentValue.ToString("0");
            }
            //Check if value is greater than 1dp
            else if (Math.Abs(currentValue - (int)currentValue) >= 0.1)
            {
                //Show value to at least 1dp and up to 3dp
                targetValueString = currentValue.ToString("0.0##");
            }
            //Check if value is greater than 2dp
            else if (Math.Abs(currentValue - (int)currentValue) >= 0.01)
            {
                //Show value to 2dp
                targetValueString = currentValue.ToString("0.00");
            }
            //Value is 3dp
            else
            {
                //Show value to 3dp
                targetValueString = currentValue.ToString("0.000");
            }
            // Formatting of the text
            FormattedText text = new FormattedText(targetValueString, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Sans-Serif"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 8 * (ActualWidth / 300), Brushes.Blue, DpiHelper.PixelsPerDip);
            //Adjust X position so that label is aligned with cursor
            double xPos = currentXPosition - (2 * targetValueString.Length) * (ActualWidth / 300);

            if (xPos < -10)
            {
                xPos = -10;
            }

            //Caculate Y value for the tick labels and constrain if necessary
            double yPos = 7 * ActualHeight / 8 + 2;
            // The label baseline sits just below seven eighths of the height, but is pulled up so
            // that one font height still fits inside the control.
            if (yPos > ActualHeight - (8 * (ActualWidth / 300)))
            {
                yPos = ActualHeight - (8 * (ActualWidth / 300));
            }
            textPoint = new Point(xPos, yPos);
            return text;
        }


        /// <summary>
        /// TargetValue Dependency Property.
        /// </summary>
        public static readonly DependencyProperty TargetValueProperty =
            DependencyProperty.Register("TargetValue", typeof(double), typeof(LinearTargetTickBar), new PropertyMetadata(0.0, TargetOrToleranceOrRangeChanged));

        /// <summary>
        /// Tolerance Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ToleranceProperty =
            DependencyProperty.Register("Tolerance", typeof(double), typeof(LinearTargetTickBar), new PropertyMetadata(1.0, TargetOrToleranceOrRangeChanged));

        /// <summary>
        /// TargetRange Dependency Property.
        /// </summary>
        public static readonly DependencyProperty TargetRangeProperty =
            DependencyProperty.Register("TargetRange", typeof(double), typeof(LinearTargetTickBar), new PropertyMetadata(4.0, TargetOrToleranceOrRangeChanged));

        /// <summary>
        /// Invalidates visual so that OnRender is called again
        /// </summary>
        private static void TargetOrToleranceOrRangeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            LinearTargetTickBar linearTargetTickBar = (LinearTargetTickBar)dependencyObject;
            linearTargetTickBar.InvalidateVisual();
        }

        #region Accessors
        /// <summary>
        /// Target value.
        /// </summary>
        public double TargetValue
        {
            get { return (double)GetValue(TargetValueProperty); }
            set { SetValue(TargetValueProperty, value); }
        }

        /// <summary>
        /// Tolerance value.
        /// </summary>
        public double Tolerance
        {
            get { return (double)GetValue(ToleranceProperty); }
            set { SetValue(ToleranceProperty, value); }
        }

        /// <summary>
        /// Target range value.
        /// </summary>
        public double TargetRange
        {
            get { return (double)GetValue(TargetRangeProperty); }
            set { SetValue(TargetRangeProperty, value); }
        }
        #endregion
    }
}
