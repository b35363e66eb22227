/*
 * Gives a row span of 3 when both bound channels are configured and 1 otherwise; a null or
 * non-channel value in either slot counts as not configured. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class SendToMfdRowSpanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var channel = values[0] as IVBoxApiChannel;
            return channel != null && values[1] is IVBoxApiChannel channel2 && channel.IsConfiguredOk && channel2.IsConfiguredOk ? 3 : 1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
