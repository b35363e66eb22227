/*
 * Returns Collapsed, which frees the layout space, when neither bound channel is configured, and
 * Visible when either one is. A null or non-channel value counts as not configured, and converting
 * back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ShowChannel2Converter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var channel = values[0] as IVBoxApiChannel;
            var channel2 = values[1] as IVBoxApiChannel;
            return (channel == null || !channel.IsConfiguredOk) && (channel2 == null || !channel2.IsConfiguredOk) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
