/*
 * Holds two text converters. The first maps a survey type to the "don't set track direction" note.
 * The second formats a geodetic datum as latitude and longitude minutes, and can append the
 * altitude in metres.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.DataSource;
using Melmevo.Geodetics;

namespace Melmevo.SetupUI.VBOX4
{
    internal class DontSetDirectionTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is VBox.Setup.LocalDatumSurveyType)
            {
                var type = (VBox.Setup.LocalDatumSurveyType)value;
                // A null result for SurveyTargetOrigin leaves the bound text empty. Every other
                // type gets the note.
                return type == VBox.Setup.LocalDatumSurveyType.SurveyTargetOrigin ? null : Properties.Resources.DontSetTrackDirectionText;
            }
            // Values that are not a survey type, including null, produce an empty string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class DatumToTextSurveyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is Geodetic datum && values[1] is bool showHeight)
            {
                // Degrees are multiplied by 60 before formatting. For example, a latitude of 52.5
                // degrees is passed as 3150 minutes. The altitude part, with its " m" suffix, is
                // added only when the second value is true.
                return new LatitudeMinutes(datum.Latitude.ToDegrees() * 60).ToString() + ", "
                    + new LongitudeMinutes(datum.Longitude.ToDegrees() * 60).ToString()
                    + (showHeight ? ", " + new DistanceMetres(datum.Altitude).ToString() + " m" : "");
            }
            // Shown when the datum is missing or when the height flag is not a bool.
            return Properties.Resources.NotSet;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
