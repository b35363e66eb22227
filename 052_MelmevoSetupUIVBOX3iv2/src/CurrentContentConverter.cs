/*
 * Maps a converter parameter that names a panel to one shared control instance and ignores the
 * bound value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class CurrentContentConverter : IValueConverter
    {
        private static DualAntennaSettingsControl dualAntenna;

        private static GpsControl gps;

        private static ImuControl imu;

        /// <summary>
        /// Each control is created on first request and kept in a static field, so every use of the
        /// converter with the same name gets the same instance.
        /// </summary>
        private static DualAntennaSettingsControl DualAntenna => dualAntenna ?? (dualAntenna = new DualAntennaSettingsControl());

        private static GpsControl Gps => gps ?? (gps = new GpsControl());

        private static ImuControl Imu => imu ?? (imu = new ImuControl());

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string name)
            {
                switch (name)
                {
                    case "DualAntenna":
                        return DualAntenna;
                    case "Gps":
                        return Gps;
                    case "Imu":
                        return Imu;
                }
            }

            // A name not listed above, or a parameter that is not a string, gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
