/*
 * Picks the stationary-instruction text shown for a speed-related flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class SpeedInformationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True, null or a non-bool value give the "remain stationary for five seconds" text.
            // Only an actual false gives the "should be performed whilst stationary" text.
            return !(value is bool enabled) || enabled ? Properties.Resources.RemainStationaryForFiveSeconds : Properties.Resources.ShouldBePerformedWhilstStationary;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
