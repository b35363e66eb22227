/*
 * Shows an external module's serial number as "#" followed by the number. Any other value, and a
 * CAN hub module that IsDisconnectedVCI2 matches, gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class GetExternalModuleSerialNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The first condition must match before the module is used, so non-module values fall
            // through to the empty string.
            if (value is IVBoxApiModule module && module.VbbId.IsExternalModule() &&
                !IsDisconnectedVCI2(module))
            {
                return $"#{module.SerialNumber}";
            }

            return "";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// True only for a VBoxApiCanHubModule that is not found and whose serial number is 99991
        /// or 99992. It is internal static so other code in the assembly can call it without a
        /// converter instance.
        /// </summary>
        internal static bool IsDisconnectedVCI2(IVBoxApiModule module)
        {
            return module is VBoxApiCanHubModule && module.NotFound &&
                   (module.SerialNumber == 99991 ||
                    module.SerialNumber == 99992);
        }
    }
}
