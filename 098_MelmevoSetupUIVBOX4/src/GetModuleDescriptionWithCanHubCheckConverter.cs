/*
 * Multi-binding converter that builds description text from a module (values[0]) and its
 * ModuleSetup (values[1]). It returns an empty string if either input is missing or of the wrong
 * type. When the setup's module is a CAN hub view model whose serial is known, unknown modules and
 * matching external modules are relabelled as VCI entries.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class GetModuleDescriptionWithCanHubCheckConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string returnString = "";
            var moduleObject = values[0];
            var module = moduleObject as IVBoxApiModule;
            if (module != null && values[1] is ModuleSetup moduleSetup)
            {
                // The local functions below capture module, so its UnitType is used for every
                // description they produce.
                returnString = module is VBoxApiCanHubModule ? GetCanHubDescription(module.VbbId) : module.VbbId.GetDescription(module.UnitType);

                if (moduleSetup.Module is ViewModel && moduleSetup.Module is ICanHubV2 canHub && ((ICanHub)canHub).CanHub.SerialNumber.HasValue)
                {
                    if (module.VbbId == VbbFile.RecordId.Unknown || IsVCI2Group(module, ((ICanHub)canHub).CanHub.SerialNumber.Value))
                    {
                        returnString = GetCanHubDescription(module.VbbId);
                    }
                }

            }

            return returnString;

            bool IsVCI2Group(IVBoxApiModule m, int canHubSerialNumber)
            {
                // A module belongs to the VCI 2 group when the external-module check passes and
                // its serial equals the hub's serial.
                return m.VbbId.IsExternalModule(module.UnitType, (ushort)35) && m.SerialNumber == canHubSerialNumber;
            }

            string GetCanHubDescription(VbbFile.RecordId id)
            {
                // Both branches use the Unknown record's description. Only the suffix differs: " -
                // VCI 1" for an Unknown id and " - VCI 2" otherwise.
                return id == VbbFile.RecordId.Unknown ? $"{VbbFile.RecordId.Unknown.GetDescription(module.UnitType)} - VCI 1" : $"{VbbFile.RecordId.Unknown.GetDescription(module.UnitType)} - VCI 2";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
