/*
 * Two multi-binding converters place chart elements along an Axis. Both turn bound values to
 * doubles with BindingHelper.ConvertToDouble and map them through Axis.ValueToPhysicalPoint. They
 * read Y for axes docked Left or Right and X otherwise. The position converter answers -1000000
 * for any unusable input, while the width converter answers 0; neither supports ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.WPF.Utilities;

namespace Melmevo.Charts
{
    /// <summary>
    /// Converts a value and <see cref="Axis"/> to a position along the axis.
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(double))]
    public class ValueToAxisPositionConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <inheritdoc/>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //Check input array has required values
            if (values == null || values.Length < 2)
            {
                return -1000000d;
            }

            double? value = BindingHelper.ConvertToDouble(values[0]);
            // values[0] is the data value and values[1] the axis; a null from ConvertToDouble or a
            // non-Axis second item both end in the sentinel.
            if (values[1] is Axis axis == false || value == null)
            {
                return -1000000d;
            }

            Point point = axis.ValueToPhysicalPoint((double)value);
            double pos = axis.Dock == Dock.Left || axis.Dock == Dock.Right ? point.Y : point.X;
            // Infinite or NaN coordinates are turned into the sentinel so layout does not receive
            // them.
            if (double.IsInfinity(pos) || double.IsNaN(pos))
            {
                return -1000000d;
            }
            // Shifted one unit back: a point at X = 150 on a bottom-docked axis yields 149.
            return pos - 1;
        }

        /// <inheritdoc/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }

    /// <summary>
    /// Converts two values and an <see cref="Axis"/> to an axis range width (e.g. left to right on a horizontal axis)
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(double))]
    public class ValueRangeToAxisRangeWidthConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <inheritdoc/>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //Check input array has required values
            if (values == null || values.Length < 3)
            {
                return 0d;
            }

            double? minValue = BindingHelper.ConvertToDouble(values[0]);
            double? maxValue = BindingHelper.ConvertToDouble(values[1]);
            // values[0] and values[1] are the range ends and values[2] the axis; missing or
            // unconvertible input gives a zero width.
            if (values[2] is Axis axis == false || minValue == null || maxValue == null)
            {
                return 0d;
            }

            Point point1 = axis.ValueToPhysicalPoint((double)minValue);
            double pos1 = axis.Dock == Dock.Left || axis.Dock == Dock.Right ? point1.Y : point1.X;
            if (double.IsInfinity(pos1) || double.IsNaN(pos1))
            {
                return 0d;
            }

            Point point2 = axis.ValueToPhysicalPoint((double)maxValue);
            double pos2 = axis.Dock == Dock.Left || axis.Dock == Dock.Right ? point2.Y : point2.X;
            if (double.IsInfinity(pos2) || double.IsNaN(pos2))
            {
                return 0d;
            }
            // Ends at X = 40 and X = 100 give 61; starting from the position converter's 39 for
            // the first end, that span ends at 100. The result is signed and can be zero or
            // negative when maxValue maps to a smaller coordinate.
            return pos2 - pos1 + 1;
        }

        /// <inheritdoc/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
