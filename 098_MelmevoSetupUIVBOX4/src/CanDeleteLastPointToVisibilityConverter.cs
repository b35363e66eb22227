using Melmevo.Geodetics;
using Melmevo.VBox.Setup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Converter to check the last SurveyModeDataEntryType and change the visibility
    /// </summary>
    internal class CanDeleteLastPointToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="SurveyModeDataEntryType"/> to a <see cref="System.Windows.Visibility"/>.
        /// </summary>
        /// <param name="value">The <see cref="IList{ValueTuple{SurveyModeDataEntryType, LocalTangentPlane}}"/> to convert.</param>
        /// <param name="targetType">Is not used.</param>
        /// <param name="parameter">The given parameter can be a type of string.</param>
        /// <param name="culture">Is not used.</param>
        /// <returns>A <see cref="System.Windows.Visibility.Visible"/> if the collection has items and the parameter matches the last item or is not a <see cref="SurveyModeDataEntryType"/>, otherwise <see cref="System.Windows.Visibility.Collapsed"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a non-empty list of entry/plane pairs collapses, so a null value
            // or an empty list never shows the control.
            if (value is IList<(SurveyModeDataEntryType, LocalTangentPlane)> valueList && valueList.Count > 0)
            {
                // A parameter that is not a SurveyModeDataEntryType, such as null or a string,
                // skips the match and shows the control for any non-empty list. Otherwise only the
                // entry type of the last item shows it.
                if (!(parameter is SurveyModeDataEntryType entryTypeParam)
                    || valueList.Last().Item1 == entryTypeParam)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            else
                return System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <returns>Throws a <see cref="System.NotImplementedException"/>.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
