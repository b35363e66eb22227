/*
 * WPF one-way value converter that turns a CAN hub into a single-line status label showing its
 * serial number and firmware version.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    public class CanHubDetailsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a CanHub, or a hub whose serial number has no value, gets the
            // not-found text.
            if (!(value is CanHub canHub) || !canHub.SerialNumber.HasValue)
                return "CAN hub not found";

            return $"CAN Hub #{canHub.SerialNumber.Value}   f/w: v{canHub.Version}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
