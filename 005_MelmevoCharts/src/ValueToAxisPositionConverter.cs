/*
 * Converts a bound value and an Axis into a single coordinate along that axis, one unit before the
 * mapped point, for use in a multi-binding.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Melmevo.WPF.Utilities;

    [ValueConversion(typeof(object[]), typeof(double))]
    public class ValueToAxisPositionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check returned array is not null and has several bindings
            if (values == null || values.Length < 2)
            {
                return -1000000.0;
            }

            double? valueToConvert = BindingHelper.ConvertToDouble(values[0]);
            // The as-cast gives null for anything that is not an Axis, and that case shares the
            // -1000000 sentinel with missing or unconvertible values.
            Axis axis = values[1] as Axis;

            if (!valueToConvert.HasValue || axis == null)
            {
                return -1000000.0;
            }

            var axisPoint = axis.ValueToPhysicalPoint(valueToConvert.Value);

            // Axes docked Left or Right are treated as vertical here, so Y is used; any other dock
            // reads X.
            var position = axis.Dock == Dock.Left || axis.Dock == Dock.Right ? axisPoint.Y : axisPoint.X;

            if (double.IsInfinity(position) || double.IsNaN(position))
            {
                return -1000000.0;
            }

            return position - 1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
