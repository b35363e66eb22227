/*
 * Picks a module's display description. It takes the module and a ModuleSetup. CAN hub modules, a
 * DVD record, and an external module whose serial matches the view model's CAN hub serial all get
 * a description built from the DVD record's text with a VCI 1 or VCI 2 suffix. Other modules use
 * the description of their own record id. Inputs of the wrong types give an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class GetModuleDescriptionWithCanHubCheckConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = "";
            if (values[0] is IVBoxApiModule module && values[1] is ModuleSetup vbox)
            {
                // This is the default choice, which the CAN hub check below may overwrite.
                retVal = module is VBoxApiCanHubModule ? GetCanHubDescription(module.VbbId) : module.VbbId.GetDescription(module.UnitType);
                // The override runs only when the setup's module is the ViewModel and that view
                // model's CAN hub has a serial number.
                if (vbox.Module is ViewModel viewModel && viewModel.CanHub.SerialNumber.HasValue)
                {
                    // Check for DVD, or isExternalModule && serialnumber matches canhub
                    if (module.VbbId == RecordId.DVD || IsCanHubModule(module, viewModel.CanHub.SerialNumber.Value))
                    {
                        retVal = GetCanHubDescription(module.VbbId);
                    }
                }
            }

            return retVal;

            // The local function reads UnitType from the captured outer module, not from m. The
            // two are the same object here, since it is only called with module.
            bool IsCanHubModule(IVBoxApiModule m, int canHubSerialNumber)
            {
                return m.VbbId.IsExternalModule(module.UnitType, (ushort) RecordId.CanHub) &&
                       m.SerialNumber == canHubSerialNumber;
            }

            string GetCanHubDescription(RecordId id)
            {
                // Every CAN hub text starts from the DVD record's description, and the suffix
                // depends only on the id: DVD gives "VCI 1" and any other id gives "VCI 2".
                return id == RecordId.DVD ? $"{RecordId.DVD.GetDescription(module.UnitType)} - VCI 1" : $"{RecordId.DVD.GetDescription(module.UnitType)} - VCI 2";
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
