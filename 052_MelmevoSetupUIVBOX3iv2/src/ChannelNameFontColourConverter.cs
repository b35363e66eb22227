/*
 * Picks the channel name's background: pink when the channel is configured and logged and another
 * logged channel in the same module has a different index and exactly the same name (invariant
 * culture, case-sensitive). Otherwise it uses the system control colour, and inputs of the wrong
 * type give black.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ChannelNameFontColourConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is VBoxApiModuleBase module && values[1] is VBoxApiChannelBase channel)
            {
                return channel.IsConfiguredOk && channel.IsBeingLogged && module.Channels.Any(c => c.IsBeingLogged && c.Index != channel.Index && string.Equals(c.Name, channel.Name, StringComparison.InvariantCulture)) ? Brushes.Pink : SystemColors.ControlBrush;
            }

            return Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
