/*
 * Combines a margin and two sizes into a Thickness that moves the margin left by half the first
 * size and up by half the second, which centres an element on the margin's point.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    internal class SensorPositionMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var resultThickness = new Thickness(0);
            // Any other count or type of values yields a zero Thickness. Example: margin (100,50)
            // with sizes 20 and 30 gives (90,35).
            if (values.Length == 3 && values[0] is Thickness sensorMargin && values[1] is double antennaSize && values[2] is double actualWidth)
            {
                resultThickness = new Thickness(sensorMargin.Left - (antennaSize / 2), sensorMargin.Top - (actualWidth / 2), 0, 0);
            }

            return resultThickness;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
