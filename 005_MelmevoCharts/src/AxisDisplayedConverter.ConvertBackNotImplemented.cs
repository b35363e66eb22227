namespace Melmevo.Charts
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Shows the tick labels of a docked axis; expects the dock, then the horizontal visibility
    /// flag, then the vertical one.
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(Visibility))]
    public class AxisDisplayedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var val = values;

            // Check returned array is not null and has several bindings
            if (val == null || val.Count() < 3)
            {
                return DependencyProperty.UnsetValue;
            }

            // Check that correct binding objects are passed
            if (!(val.ElementAt(0) is Dock) || !(val.ElementAt(1) is bool) || !(val.ElementAt(2) is bool))
            {
                return DependencyProperty.UnsetValue;
            }

            Dock dock = (Dock)val.First();

            // Top and Bottom axes use the second value and Left and Right axes the third, so the
            // binding order must be kept.
            if (dock == Dock.Bottom || dock == Dock.Top)
            {
                // Return whether the tick labels is visible or not
                return (bool)val.ElementAt(1) ? Visibility.Visible : Visibility.Collapsed;
            }

            // Return whether the tick labels is visible or not
            return (bool)val.ElementAt(2) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
