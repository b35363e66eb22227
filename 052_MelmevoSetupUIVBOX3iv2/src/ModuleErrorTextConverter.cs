/*
 * Builds the error message shown for one module from three bound values: the module, its channel
 * collection and, for CAN hubs, the module setup. The checks run in priority order. A module that
 * was not found gets a not-found message, and a VCI2 record whose API code is not RT_GPS_REC gets
 * the VCI1-output message. Otherwise the ModuleHelper checks for logged channels and then for
 * unique names decide the text. A null result means no message applies.
 */
using MelmevoDataFile = Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;
using Melmevo.SetupUI.VBOX3iv2.Properties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ModuleErrorTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays null unless a check below fails, so a healthy module produces no text.
            string result = null;
            // If the first two values do not have these types, the null result is returned
            // unchanged.
            if (values[0] is IVBoxApiModule module &&
                values[1] is System.Collections.ObjectModel.Collection<VBoxApiChannelBase> channels)
            {
                if (module.NotFound)
                {
                    if (module is VBoxApiCanHubModule)
                    {
                        // The setup value is optional. When it is missing, or its Module is not an
                        // ICanHub, the null-conditionals fall through to CanHubNotFound.
                        ModuleSetup moduleSettings = values[2] as ModuleSetup;
                        var result2 = moduleSettings?.Module as ICanHub;
                        // A hub that has a serial number set gets the VCI2-output explanation
                        // instead of the plain not-found text.
                        result = result2?.CanHub.SerialNumber != null ? Resources.ChannelsUnavailableVci2SetToOutput : Resources.CanHubNotFound;
                    }
                    else
                    {
                        result = Resources.NotFound;
                    }
                }
                else if (module.VbbId == MelmevoDataFile.VbbFile.RecordId.VCI2 && module.ApiCode != Comms.Serial.ComPort.ApiProtocol.ResponseCode.RT_GPS_REC)
                {
                    // Only reached for a found module, so not-found messages take precedence over
                    // this one.
                    result = Resources.ChannelsUnavailableVci1SetToOutput;
                }
                else
                {
                    // The name-uniqueness check below runs only when at least one channel is
                    // logged, so a module reports at most one of these two warnings.
                    if (!ModuleHelper.ChannelsAreBeingLogged(channels))
                    {
                        result = result != null
                            ? result.Replace('.', ',') + " " + Resources.NoChannelsEnabledWarning
                            : Resources.NoChannelsEnabledWarning;
                    }
                    else if (!ModuleHelper.ChannelNamesAreUnique(channels))
                    {
                        result = result == null
                            ? GetUniqueChannelNamesErrorText(module.VbbId.IsExternalModule())
                            : result.Replace('.', ',') + ", " + GetUniqueChannelNamesErrorText(module.VbbId.IsExternalModule());
                    }
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

        /// <summary>
        /// External modules use "enabled" wording and all other modules use "selected" wording.
        /// </summary>
        internal static string GetUniqueChannelNamesErrorText(bool isExternalModule) =>
            isExternalModule ? Resources.EnabledChannelsMustHaveUniqueNames : Resources.SelectedChannelsMustHaveUniqueNames;
    }
}
