/*
 * Moves a double onto the middle of a whole pixel and back for WPF bindings. Convert rounds to the
 * nearest whole number and adds 0.5. ConvertBack floors the value. Both return
 * DependencyProperty.UnsetValue for a value that is not a double or is NaN, so the binding uses
 * its fallback or default.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter to calculate the lines position. Used with Rectangle.Stroke to produce even looking 1px lines according to http://msdn.microsoft.com/en-us/library/system.windows.media.matrix.offsetx.aspx
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class HalfPixelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is double returnValue))
            {
                return DependencyProperty.UnsetValue;
            }

            if (double.IsNaN(returnValue))
            {
                return DependencyProperty.UnsetValue;
            }

            // Example: 3.4 rounds to 3 and returns 3.5. Math.Round rounds midpoints to the even
            // number, so 2.5 returns 2.5 and 3.5 returns 4.5.
            return Math.Round(returnValue) + 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is double returnValue))
            {
                return DependencyProperty.UnsetValue;
            }

            if (double.IsNaN(returnValue))
            {
                return DependencyProperty.UnsetValue;
            }

            // Example: 3.5 floors to 3, which is the whole number that Convert started from.
            return Math.Floor(returnValue);
        }
    }
}
