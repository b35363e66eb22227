/*
 * Ignores the bound value and converts the binding parameter, a distance in metres, to the current
 * user units. The bound value only makes the binding run again when it changes; conversion back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using static Melmevo.DataSource.FormatOptions;

namespace Melmevo.SetupUI.VBOX4
{
    internal class DistanceUnitsChangedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a boxed double, or this cast throws.
            return DataSource.GpsUnitsConverter.DistanceMetresToUserUnits((double)parameter, Instance.Distance.Units);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
