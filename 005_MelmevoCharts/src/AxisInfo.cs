/*
 * Holds one chart axis's state for an owner element: the displayed and actual value ranges, the
 * value of one pixel, grid spacing and direction, and each setter raises PropertyChanged after
 * storing its value. Setting PixelValue or a grid value recomputes the matching grid widths in
 * pixels, so the pair stays consistent whichever is set first. The conversion methods map values
 * to pixel offsets from DisplayedRange.Min and back. ValueToPhysicalPositionCentered then mirrors
 * the offset when the axis runs the other way, and Length and LengthAcross read the owner's size
 * along and across the axis.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataTypes;
using Melmevo.Utilities;

namespace Melmevo.Charts
{
    internal class AxisInfo : INotifyPropertyChanged
    {
        private readonly FrameworkElement owner;
        private readonly Orientation orientation;
        private Range<double> actualRange;
        private Range<double> displayedRange;
        private double pixelValue;
        private bool isRightToLeft;
        /// <summary>
        /// Pixel widths of one grid division, derived as grid value divided by pixelValue; a major
        /// grid value of 10 at 0.5 per pixel gives 20 pixels.
        /// </summary>
        private double minorGridWidth;
        private double majorGridWidth;
        private double minorGridValue;
        private double majorGridValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public AxisInfo(FrameworkElement owner, Orientation orientation)
        {
            this.owner = owner;
            this.orientation = orientation;
        }
        
        public Orientation Orientation
        {
            [DebuggerStepThrough]
            get { return orientation; }
        }

        internal double PixelValue
        {
            [DebuggerStepThrough]
            get { return pixelValue; }
            set
            {
                // Both widths are recomputed from the stored grid values; a pixelValue of zero
                // yields infinity or NaN here rather than an exception, since these are doubles.
                pixelValue = value;
                minorGridWidth = minorGridValue / pixelValue;
                majorGridWidth = majorGridValue / pixelValue;
                PropertyChanged.Raise(this, "PixelValue", false);
            }
        }

        public Range<double> DisplayedRange
        {
            [DebuggerStepThrough]
            get { return displayedRange; }
            [DebuggerStepThrough]
            set
            {
                // Assigning the same range again still raises the event.
                displayedRange = value;
                PropertyChanged.Raise(this, "DisplayedRange", false);
            }
        }


        public Range<double> ActualRange
        {
            [DebuggerStepThrough]
            get { return actualRange; }
            [DebuggerStepThrough]
            set
            {
                actualRange = value;
                PropertyChanged.Raise(this, "ActualRange", false);
            }
        }

        public double MinorGridValue
        {
            [DebuggerStepThrough]
            get { return minorGridValue; }
            set
            {
                minorGridValue = value;
                // Uses the current pixelValue; if PixelValue is set later, its setter refreshes
                // this width.
                minorGridWidth = value / pixelValue;
                PropertyChanged.Raise(this, "MinorGridValue", false);
            }
        }

        public double MajorGridValue
        {
            [DebuggerStepThrough]
            get { return majorGridValue; }

            set
            {
                majorGridValue = value;
                majorGridWidth = value / pixelValue;
                PropertyChanged.Raise(this, "MajorGridValue", false);
            }
        }

        public bool IsRightToLeft
        {
            [DebuggerStepThrough]
            get { return isRightToLeft; }
            [DebuggerStepThrough]
            set
            {
                isRightToLeft = value;
                PropertyChanged.Raise(this, "IsRightToLeft", false);
            }
        }

        internal double Length
        {
            get
            {
                // An explicit Width (not NaN, the WPF default for auto sizing) takes priority over
                // the laid-out ActualWidth; one is subtracted, so a 200-wide owner gives 199.
                if (orientation == Orientation.Horizontal)
                    return !double.IsNaN(owner.Width) ? owner.Width - 1 : owner.ActualWidth - 1;
                return !double.IsNaN(owner.Height) ? owner.Height - 1 : owner.ActualHeight - 1;
            }
        }

        internal double LengthAcross
        {
            get
            {
                // The perpendicular dimension, with the same fallback and minus one.
                if (orientation == Orientation.Horizontal)
                    return !double.IsNaN(owner.Height) ? owner.Height - 1 : owner.ActualHeight - 1;
                return !double.IsNaN(owner.Width) ? owner.Width - 1 : owner.ActualWidth - 1;
            }
        }

        /// <summary>
        /// Converts a local position value to the charting value.
        /// </summary>
        /// <param name="localPosition">The local position.</param>
        /// <returns>The corresponding charting value.</returns>
        public double LocalPositionToValue(double localPosition)
        {
            // Inverse of ValueToLocalPosition apart from its rounding: with Min 10 and pixelValue
            // 0.5, position 40 gives 10 + 20 = 30.
            return displayedRange.Min + (localPosition * pixelValue);
        }

        /// <summary>
        /// Converts a charting value to the physical pixel position in the chart.
        /// </summary>
        /// <param name="value">The charting value.</param>
        /// <returns>The corresponding physical pixel position on the horizontal or vertical axis.</returns>
        public double ValueToLocalPosition(double value)
        {
            // With Min 10 and pixelValue 0.5, value 30 gives (30 - 10) / 0.5 = 40; Math.Round
            // rounds halves to the even integer.
            return Math.Round((value - displayedRange.Min) / pixelValue);
        }

        /// <summary>
        /// Converts a value to the physical pixel position within the chart, measured from the opposite end
        /// when the axis direction requires it.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="length">The length used to mirror the position.</param>
        public double ValueToPhysicalPositionCentered(double value, double length)
        {
            var x = ValueToLocalPosition(value);
            // WPF y grows downward, so vertical axes are mirrored unless right-to-left, and
            // horizontal ones only when right-to-left; with length 199 and offset 40 a mirrored
            // result is 159.
            if (orientation == Orientation.Horizontal && isRightToLeft ||
                (orientation == Orientation.Vertical && !isRightToLeft))
                return length - x;
            return x;
        }
    }
}
