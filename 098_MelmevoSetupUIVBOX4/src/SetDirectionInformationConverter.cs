/*
 * Picks the information text for setting a direction. SurveyTargetOrigin gets the local coordinate
 * text, and every other survey type gets the ABD pedestrian-target text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.DataSource;
using Melmevo.Geodetics;

namespace Melmevo.SetupUI.VBOX4
{
    internal class SetDirectionInformationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is VBox.Setup.LocalDatumSurveyType)
            {
                var type = (VBox.Setup.LocalDatumSurveyType)value;
                return type ==VBox.Setup.LocalDatumSurveyType.SurveyTargetOrigin ? Properties.Resources.LocalCoOrdinateSetTrackDirectionInformation : Properties.Resources.AbdPedestrianTargetSetTrackDirectionInformation;
            }
            // Null or any value that is not a survey type produces an empty string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
