/*
 * Chooses the localised heading for configuring a CAN input, from either a bare port type or a
 * port settings object; conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class ConfigureInputTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bare port type always gets the generic heading, then " - ", then that port type's
            // localised name.
            if (value is CanPortType portType)
                return Resources.ConfigureCanInput + " - " + portType.LocalisedString();

            if (value is ICanPortSettings port)
            {
                switch (port.PortType)
                {
                    case CanPortType.CanFD1: return Resources.ConfigureCanFd1Input;
                    case CanPortType.CanFD2: return Resources.ConfigureCanFd2Input;

                        default:
                    case CanPortType.Can1:
                    case CanPortType.Can2:
                    case CanPortType.Rs232:
                    case CanPortType.Internal:
                    case CanPortType.External:
                    break;
                }
            }

            // Reached by null, by unrecognised values, and by every port type other than the two
            // FD ports, so they all share the generic heading.
            return Resources.ConfigureCanInput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
