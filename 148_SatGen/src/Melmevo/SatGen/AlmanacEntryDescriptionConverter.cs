/*
 * Builds the status line for an almanac entry from the first bound value. It gives a loading
 * notice, an error text when the path or the raw almanac is empty, the local last auto-update time
 * in Auto mode, or the file path in File mode. Every other combination returns UnsetValue, so the
 * binding shows its fallback.
 */
using Melmevo;
using Melmevo.MapsLibrary;
using System;
using System.Windows;
using System.Windows.Data;
using static Melmevo.Utilities.Extensions;
using Melmevo.Geodetics;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Gnss;

namespace Melmevo.SatGen
{
    class AlmanacEntryDescriptionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only values[0] is read, and a missing value or one that is not an AlmanacViewModel
            // yields UnsetValue.
            AlmanacViewModel almanacEntry = values[0] as AlmanacViewModel;
            if (almanacEntry == null)
                return DependencyProperty.UnsetValue;

            if (almanacEntry.IsLoadingAlmanac)
                return Resources.Almanac_IsLoading;

            // An error where both the path and the raw text are present matches neither check and
            // falls through to UnsetValue.
            if (almanacEntry.HasError)
            {
                if (string.IsNullOrEmpty(almanacEntry.AlmanacPath))
                {
                    return Resources.Almanac_PathNotValid;
                }

                if (string.IsNullOrEmpty(almanacEntry.RawAlmanac))
                {
                    return Resources.Almanac_EmptyFile;
                }
            }
            else
            {
                if (almanacEntry.AlmanacMode == AlmanacMode.Auto)
                {
                    // The stored time is shifted to the machine's local zone, then date and time
                    // are formatted separately with the current culture's short patterns.
                    DateTime updateTime = almanacEntry.AutoUpdateTime.ToLocalTime();
                    return string.Format(Resources.Almanac_AutoLastUpdateTime, updateTime.ToShortDateString(), updateTime.ToShortTimeString());
                }
                else if (almanacEntry.AlmanacMode == AlmanacMode.File)
                {
                    return almanacEntry?.AlmanacPath ?? string.Empty;
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
