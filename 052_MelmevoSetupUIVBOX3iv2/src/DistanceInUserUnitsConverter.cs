/*
 * Converts between values stored in metres and the distance units chosen in the global format
 * options, in both directions. Units are read from FormatOptions.Instance on every call, so a
 * change of units shows only once the binding re-evaluates.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.DataSource;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class DistanceInUserUnitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double newValue = 0;

            // An unset value converts to 0 and never reaches the cast below.
            if(value != DependencyProperty.UnsetValue)
            {
                if(value is float convertFloat)
                {
                    newValue = GpsUnitsConverter.DistanceMetresToUserUnits(convertFloat, FormatOptions.Instance.Distance.Units);
                }
                else
                {
                    newValue = GpsUnitsConverter.DistanceMetresToUserUnits((double)value, FormatOptions.Instance.Distance.Units);
                }
            }

            return newValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                // A float source or target gets a float back, so the binding can write it to a
                // float property.
                if (targetType == typeof(float) || value is float)
                {
                    return System.Convert.ToSingle(GpsUnitsConverter.DistanceUserUnitsToMetres(System.Convert.ToDouble(value), FormatOptions.Instance.Distance.Units));
                }
                else
                {
                    return GpsUnitsConverter.DistanceUserUnitsToMetres((double)value, FormatOptions.Instance.Distance.Units);
                }
            }
            return 0;
        }
    }
    class DistanceUnitsChangedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is ignored. The metres come from the parameter, which must be a
            // boxed double, and the binding only decides when this runs again.
            return GpsUnitsConverter.DistanceMetresToUserUnits((double)parameter, FormatOptions.Instance.Distance.Units);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
