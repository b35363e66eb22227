/*
 * Builds the label for the vehicle CAN baud-rate option. A double value is shown with two decimals
 * between the label and the kbit/s abbreviation, so 500 becomes label, " - 500.00 " and the
 * abbreviation. Any other value, including null, yields only the plain label.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Melmevo.MVVM;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Converter for converting the Vehicle CAN baud rate.
    /// </summary>
    public class VehicleBaudRateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is double)
            {
                return string.Format("{0} - {1:0.00} {2}",
                    Resources.VehicleBaudRate,
                    (double)value,
                    Resources.KiloBitsPerSecondAbrv);
            }

            // Used when no rate is available yet, so the option still shows its name.
            return Resources.VehicleBaudRate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported; a write-back throws.
            throw new NotImplementedException();
        }
    }
}
