/*
 * WPF binding converter between Geodetic values and GMap.NET PointLatLng, delegating each
 * direction to the TypeConversionHelper extension methods.
 */
using System;
using System.Globalization;
using System.Windows;
using Melmevo.Geodetics;
using System.Windows.Data;
using GMap.NET;

namespace Melmevo.MapsLibrary.Win
{
    public class GeodeticToGMapPointLatLng : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source yields DependencyProperty.UnsetValue rather than null, and a non-null
            // value that is not a Geodetic throws on the cast.
            return value is null
                ? DependencyProperty.UnsetValue
                : ((Geodetic)value).ToPointLatLng();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is null
                ? DependencyProperty.UnsetValue
                : ((PointLatLng)value).ToGeodetic();
        }
    }
}
