/*
 * Checks whether the selected NMEA output fits the serial link and feeds that check to WPF
 * bindings. AreNmeaSettingsValid holds the single bandwidth rule. The multi-value converters read
 * bound values by fixed position and call it, then either filter candidate baud or update rates or
 * return flags. The MultiBinding order in XAML must match those positions, and every ConvertBack
 * throws, so these bindings are one-way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.DataSource.Nmea;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for SerialControl.xaml
    /// </summary>
    public partial class SerialControl : UserControl
    {
        public SerialControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns whether the current NMEA settings are valid.
        /// </summary>
        internal static bool AreNmeaSettingsValid(NmeaMessages nmea, LogRate updateRateHz, KnownBaudRate baudRate, SerialMode serialMode, bool rl1, bool Att)
        {
            // Extra length on top of the selected NMEA messages: 60 for each of rl1 and Att that
            // is set, giving 0, 60 or 120.
            int nmeaMessageLength()
            {
                return (rl1 ? 60 : 0) + (Att ? 60 : 0);
            }

            // The multiplier equals 10000 divided by the rate in hertz, so Hz200 gives 50 and
            // Hz20000 gives 0.5; a LogRate not listed keeps the default 100.
            double GetUpdateRate(LogRate logRate)
            {
                double dur = 100;
                switch (logRate)
                {
                    case LogRate.Hz100:
                        dur = 100.0;
                        break;
                    case LogRate.Hz200:
                        dur = 50.0;
                        break;
                    case LogRate.Hz500:
                        dur = 20.0;
                        break;
                    case LogRate.Hz1000:
                        dur = 10.0;
                        break;
                    case LogRate.Hz2000:
                        dur = 5.0;
                        break;
                    case LogRate.Hz5000:
                        dur = 2.0;
                        break;
                    case LogRate.Hz10000:
                        dur = 1.0;
                        break;
                    case LogRate.Hz20000:
                        dur = 0.5;
                        break;
                }
                return dur;
            }

            // The product is truncated to int and must not exceed the baud enum's integer value
            // divided by 11. Example: if GetMessageLength returned 40 and rl1 is set, the length
            // is 100. At Hz200 that is 100 × 50 = 5000, which passes at 57600 (57600 / 11 = 5236)
            // but fails at 38400 (3490).
            return (int)((NmeaData.GetMessageLength(nmea) + nmeaMessageLength()) * GetUpdateRate(updateRateHz)) <= ((int)baudRate / 11);
        }
    }

    /// <summary>
    /// True only when both bound values are set and the NmeaMessages flags in values[1] are
    /// non-zero; values[0] is only tested for being unset.
    /// </summary>
    public class NmeaUpdateRateEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                return ((int)(NmeaMessages)values[1]) != 0;
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Keeps the baud rates from values[0] that pass AreNmeaSettingsValid with the message set,
    /// update rate, serial mode and two flags in values[1] to values[5].
    /// </summary>
    public class AvailableNmeaBaudRatesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any missing or mistyped input yields null rather than an empty list.
            if (!(values[0] is IEnumerable<KnownBaudRate> listOfBaudRates))
            {
                return null;
            }

            if (!(values[1] is NmeaMessages nmea)) 
            {
                return null;
            }
             
            if (!(values[2] is LogRate updateRateHz)) 
            {
                return null;
            }

            if (!(values[3] is SerialMode serialMode)) 
            {
                return null;
            }

            if (!(values[4] is bool rl1)) 
            {
                return null;
            }

            if (!(values[5] is bool att)) 
            {
                return null;
            }

            // Where is deferred, so the check runs when the target enumerates the result, using
            // the values captured in this call.
            return listOfBaudRates.Where(br => SerialControl.AreNmeaSettingsValid(nmea, updateRateHz, br, serialMode, rl1, att));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same pattern with the roles swapped: values[0] holds the candidate update rates and
    /// values[2] the fixed baud rate.
    /// </summary>
    public class AvailableNmeaUpdateRatesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is IEnumerable<LogRate> updateRatesHz))
            {
                return null;
            }

            if (!(values[1] is NmeaMessages nmea))
            {
                return null;
            }

            if (!(values[2] is KnownBaudRate baudRate))
            {
                return null;
            }

            if (!(values[3] is SerialMode serialMode))
            {
                return null;
            }

            if (!(values[4] is bool rl1))
            {
                return null;
            }

            if (!(values[5] is bool att))
            {
                return null;
            }

            return updateRatesHz.Where(ur => SerialControl.AreNmeaSettingsValid(nmea, ur, baudRate, serialMode, rl1, att));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Decides whether an output option may be enabled: true when legacy is set, otherwise when the
    /// settings would still pass AreNmeaSettingsValid with the option named by parameter added. Any
    /// missing or mistyped input among the seven values gives false.
    /// </summary>
    public class NmeaOutputEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is bool legacy))
            {
                return false;
            }

            if (!(values[1] is NmeaMessages nmea)) 
            {
                return false;
            }
             
            if (!(values[2] is LogRate updateRateHz)) 
            {
                return false;
            }

            if (!(values[3] is KnownBaudRate baudRate)) 
            {
                return false;
            }

            if (!(values[4] is SerialMode serialMode)) 
            {
                return false;
            }

            if (!(values[5] is bool rl1))
            {
                return false;
            }

            if (!(values[6] is bool att)) 
            {
                return false;
            }

            // A NmeaMessages parameter is OR-ed into the selection, so the check asks whether the
            // link could also carry that message; a flag that is already selected changes nothing.
            if (parameter is NmeaMessages)
            {
                NmeaMessages parameterMessage = (NmeaMessages)parameter;
                nmea |= parameterMessage;
            }
            else if (parameter is String)
            {
                String stringParameter = parameter as String;
                // RLS and ATT switch on rl1 or att, each adding 60 to the length; any other string
                // leaves the settings as they are.
                switch (stringParameter)
                {
                    case "RLS":
                        rl1 = true;
                        break;
                    case "ATT":
                        att = true;
                        break;
                }
            }
            return legacy || SerialControl.AreNmeaSettingsValid(nmea, updateRateHz, baudRate, serialMode, rl1, att);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
