/*
 * Formats satellite azimuth and elevation numbers as degree strings for display. Both converters
 * are one-way and format numbers with the binding's culture.
 */
using Melmevo.Gnss;
using Melmevo.MapsLibrary;
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen
{
    class SatelliteAzimuthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var convertedValue = Melmevo.WPF.Utilities.BindingHelper.ConvertToDouble(value);
            // Azimuth keeps one decimal, so 123.456 becomes "123.5°" under a culture with a period
            // separator. A value that converts to no number shows as "0.0°".
            return convertedValue.GetValueOrDefault().ToString("F1", culture) + "°";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class SatelliteElevationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var convertedValue = Melmevo.WPF.Utilities.BindingHelper.ConvertToDouble(value);
            // Elevation is rounded to whole degrees, so 44.6 becomes "45°".
            return convertedValue.GetValueOrDefault().ToString("F0", culture) + "°";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
