/*
 * Converts distances both ways between metres on the bound source and the user's distance units.
 * The units come from the shared FormatOptions instance and are read again on every call, so a
 * change of units applies at the next binding update.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    internal class DistanceInUserUnitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double distance = 0;

            // An unset value is never passed to the unit converter, and the result stays 0.
            if (value != DependencyProperty.UnsetValue)
            {
                // Float and double sources are both handled; any other boxed type fails the double
                // unboxing cast below.
                if (value is float)
                {
                    distance = DataSource.GpsUnitsConverter.DistanceMetresToUserUnits((float)value, DataSource.FormatOptions.Instance.Distance.Units);
                }
                else
                {
                    distance = DataSource.GpsUnitsConverter.DistanceMetresToUserUnits((double)value, DataSource.FormatOptions.Instance.Distance.Units);
                }
            }

            return distance;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                // A float source property gets a float back, so it keeps its type on the way back.
                if (targetType == typeof(float) || value is float)
                {
                    return System.Convert.ToSingle(DataSource.GpsUnitsConverter.DistanceUserUnitsToMetres(System.Convert.ToDouble(value), DataSource.FormatOptions.Instance.Distance.Units));
                }
                else
                {
                    return DataSource.GpsUnitsConverter.DistanceUserUnitsToMetres((double)value, DataSource.FormatOptions.Instance.Distance.Units);
                }
            }
            return 0;
        }
    }
}
