/*
 * Computes the pixel extent along an axis between two data values. Both values are mapped through
 * the axis to physical points. The Y coordinate is used for left or right docked axes and X
 * otherwise. Any missing input or non-finite position gives 0.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Melmevo.WPF.Utilities;

    [ValueConversion(typeof(object[]), typeof(double))]
    public class ValueRangeToAxisRangeWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check returned array is not null and has several bindings
            if (values == null || values.Length < 3)
            {
                return 0.0;
            }

            double? minValueToConvert = BindingHelper.ConvertToDouble(values[0]);
            double? maxValueToConvert = BindingHelper.ConvertToDouble(values[1]);
            // The third binding must be the Axis itself; the as-cast turns anything else into
            // null, which the next check catches.
            Axis axis = values[2] as Axis;

            if (!minValueToConvert.HasValue || !maxValueToConvert.HasValue || axis == null)
            {
                return 0.0;
            }

            var minAxisPoint = axis.ValueToPhysicalPoint(minValueToConvert.Value);

            var minPosition = axis.Dock == Dock.Left || axis.Dock == Dock.Right ? minAxisPoint.Y : minAxisPoint.X;

            if (double.IsInfinity(minPosition) || double.IsNaN(minPosition))
            {
                return 0.0;
            }

            // Don't take the max - 1 (as used in ValueToAxisPositionConverter) because we are already one pixel into the axis
            var maxAxisPoint = axis.ValueToPhysicalPoint(maxValueToConvert.Value);

            var maxPosition = axis.Dock == Dock.Left || axis.Dock == Dock.Right ? maxAxisPoint.Y : maxAxisPoint.X;

            if (double.IsInfinity(maxPosition) || double.IsNaN(maxPosition))
            {
                return 0.0;
            }

            // The +1 counts both end pixels: min at 10 and max at 49 gives 40.
            return maxPosition - minPosition + 1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
