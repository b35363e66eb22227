/*
 * WPF value converter that shows a module's serial as "#<serial>" when the module is external, and
 * shows an empty string for anything else, including a CAN hub module that is not found and has
 * serial 99991 or 99992.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class GetExternalModuleSerialNumberConverter : IValueConverter
    {
        internal static bool IsDisconnectedVCI2(IVBoxApiModule module)
        {
            return module is VBoxApiCanHubModule && module.NotFound && (module.SerialNumber == 99991 || module.SerialNumber == 99992);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IVBoxApiModule module && module.VbbId.IsExternalModule() && !IsDisconnectedVCI2(module) ? $"#{module.SerialNumber}" : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion runs only one way, so a two-way binding on this converter would throw
            // here.
            throw new NotImplementedException();
        }
    }
}
