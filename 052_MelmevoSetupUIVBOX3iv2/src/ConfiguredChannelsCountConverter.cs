/*
 * Shows, as localized text, how many channels in a collection are configured correctly out of the
 * total, such as for a binding on a channel list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.VBox.Setup;
using Melmevo.SetupUI.VBOX3iv2.Properties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ConfiguredChannelsCountConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var value2 = value as System.Collections.Generic.IEnumerable<IVBoxApiChannel>;
            // Inputs that are not a channel sequence give a fixed fallback string. Otherwise, with
            // three channels of which two report IsConfiguredOk, the text "2/3" is placed into the
            // resource format.
            return value2 != null ? string.Format(Resources.CanChannelsAdded, $"{value2.Sum(c => c.IsConfiguredOk ? 1 : 0)}/{value2.Count()}") : "doh";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
