/*
 * Filters a bound list of information lines for display, choosing which to keep by the string
 * passed as converter parameter. Lines are matched by prefix against localised resource labels.
 * Items that are not strings are skipped, and a value that is not an IList yields an empty list
 * rather than null. ConvertBack is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Melmevo.VBox.Setup;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.DeviceProperties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    [ValueConversion(typeof(IEnumerable<string>), typeof(IEnumerable<string>))]
    internal class ExtractRequiredVboxInformationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> informationItems = new List<string>();
            // Holds the software-version line so it can be appended after all others; if several
            // match, only the last one seen survives.
            string softwareInformation = String.Empty;

            string informationType = parameter as string;

            IList items = value as IList;
            if (items != null)
            {
                foreach (object item in items)
                {
                    string text = item as string;

                    if (text != null)
                    {
                        // Any parameter other than "general" or "engineeringdiagnostics",
                        // including null, keeps every string line in order.
                        switch (informationType)
                        {
                            case "general":
                                // For "general", only lines starting with the unit type, firmware
                                // version, serial number, hardware code or software version labels
                                // are kept; everything else is dropped.
                                if (text.StartsWith(Melmevo.VBox.Setup.Properties.BaseModulesResources.UnitType)
                                    || text.StartsWith(Melmevo.VBox.Setup.Properties.BaseModulesResources.FirmwareVersion)
                                    || text.StartsWith(Melmevo.VBox.Setup.Properties.BaseModulesResources.SerialNumber)
                                    || text.StartsWith(Melmevo.Comms.Serial.Properties.Resources.HardwareCode)
                                    || text.StartsWith(Melmevo.VBox.Setup.Properties.BaseModulesResources.SoftwareVersion))
                                {
                                    if (text.StartsWith(Melmevo.VBox.Setup.Properties.BaseModulesResources.SoftwareVersion)) 
                                        softwareInformation = text;
                                    else
                                        informationItems.Add(text);
                                }
                                break;
                            case "engineeringdiagnostics":
                                // Filter out software - it's always a VBOX3i
                                if (!text.StartsWith(Melmevo.VBox.Setup.Properties.BaseModulesResources.SoftwareVersion)) informationItems.Add(text);
                                break;
                            default:
                                informationItems.Add(text);
                                break;
                        }
                    }
                }
            }

            // Only the general case sets this, so for lines software, serial, unit type the result
            // is serial, unit type, software.
            if(!string.IsNullOrWhiteSpace(softwareInformation)) informationItems.Add(softwareInformation);
            return informationItems;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
