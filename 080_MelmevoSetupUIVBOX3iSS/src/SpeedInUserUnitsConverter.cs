/*
 * Converts speeds between km/h, which is what ConvertBack writes to bound sources, and the user's
 * chosen speed unit from FormatOptions.Instance, for display and editing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.DataSource;

namespace Melmevo.SetupUI.VBOX3iSS
{
    class SpeedInUserUnitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset binding shows 0; otherwise the source must be a boxed float, which is
            // converted into the globally selected unit.
            double rtnVal = 0;
            if (value != DependencyProperty.UnsetValue)
            {
                rtnVal = GpsUnitsConverter.SpeedKmhToUserUnits((float)value, FormatOptions.Instance.Speed.Units);
            }
            return rtnVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double kmh = 0;
            if (value != DependencyProperty.UnsetValue)
            {
                kmh = GpsUnitsConverter.SpeedUserUnitsToKmh((double)value, FormatOptions.Instance.Speed.Units);
            }
            // Hands the source a float again, matching the type that Convert unboxes.
            return System.Convert.ToSingle(kmh);
        }
    }

    /// <summary>
    /// Takes the km/h speed and a SpeedUnit as two bindings, so the display recomputes when the
    /// unit changes. ConvertBack uses the global unit rather than the bound one and returns it as
    /// the second value.
    /// </summary>
    class SpeedUnitsChangedConverter : IMultiValueConverter
    {
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            float speed = System.Convert.ToSingle(GpsUnitsConverter.SpeedUserUnitsToKmh((float)value, FormatOptions.Instance.Speed.Units));
            return new object[] { speed, FormatOptions.Instance.Speed.Units };
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            float speed = 0;
            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                speed = (float)GpsUnitsConverter.SpeedKmhToUserUnits((float)values[0], (SpeedUnit)values[1]);
            }
            return speed;
        }
    }
}
