/*
 * Builds the NTRIP hint for this unit type as two lines.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class VBox3iAdasNtripInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is ignored: the result is always the general NTRIP hint, a newline,
            // then the ADAS-specific NTRIP text.
            return Properties.Resources.DgpsNtripHint + Environment.NewLine + Properties.Resources.VBox3iAdasNtripInfo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
