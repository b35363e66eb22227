/*
 * Formats a float heading to three decimals with a degree sign, or shows the "not set" text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.DataSource;
using Melmevo.Geodetics;

namespace Melmevo.SetupUI.VBOX4
{
    public class HeadingToTextSurveyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 12.5f becomes "12.500°". A double or null fails the float test and gives NotSet.
            // ToString here uses the current thread culture, not the culture parameter.
            return value is float ? ((float)value).ToString("0.000") + "°" : Properties.Resources.NotSet;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
