/*
 * Turns a bound ComPort into the NameAndDescription of the entry in its own ComPorts list whose
 * Name exactly matches the port's Name.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using Melmevo.Comms.Serial;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ComPortLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ComPort comport;

            if ((comport = value as ComPort) != null)
            {
                // Returns on the first match; with no match, or a value that is not a ComPort, the
                // result is null.
                foreach (AvailablePort port in comport.ComPorts.Where(p => String.Equals(p.Name, comport.Name)))
                {
                    return port.NameAndDescription;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
