/*
 * Turns a boolean binding value into the localized "Enabled" or "Disabled" text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class EnabledDisabledToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives Enabled. False, null or any non-bool value gives Disabled.
            return object.Equals(true, value) ? Properties.Resources.Enabled : Properties.Resources.Disabled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
