/*
 * Static checks on a module and its channels, shared by ModuleErrorTextConverter and the overall
 * error test in ModuleHasError.
 */
using MelmevoDataFile = Melmevo.FileRoutines.MelmevoDataFile;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.VBox.Setup;
using Melmevo.FileRoutines;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ModuleHelper
    {
        internal static bool ModuleHasError(IVBoxApiModule module, Collection<VBoxApiChannelBase> channels, bool isImu = false)
        {
            // Returns the negation of the healthy condition. A module is healthy when it is either
            // internal and not a LIN or video module, or found with logged channels. It must also
            // have unique names, need no IMU calibration and not be a VCI2 with a non-GPS API
            // code.
            return !(((!module.VbbId.IsExternalModule() && module.VbbId != MelmevoDataFile.VbbFile.RecordId.LIN_MODULE && module.VbbId != MelmevoDataFile.VbbFile.RecordId.VIDEO_MODULE) ||
                    (!module.NotFound && ChannelsAreBeingLogged(channels))) &&
                    ChannelNamesAreUnique(channels) &&
                    (!isImu || !ModuleRequiresCalibration(module)) &&
                    !(module.VbbId == MelmevoDataFile.VbbFile.RecordId.VCI2 && module.ApiCode != Comms.Serial.ComPort.ApiProtocol.ResponseCode.RT_GPS_REC));
        }

        /// <summary>
        /// An empty collection counts as not logging.
        /// </summary>
        internal static bool ChannelsAreBeingLogged(Collection<VBoxApiChannelBase> channels) => channels.Count > 0 &&
            channels.Any(c => c.IsBeingLogged);

        /// <summary>
        /// Only usable, correctly configured, logged channels are compared, using default
        /// case-sensitive string equality. With names A, A, B there are two distinct names against
        /// three channels, so the result is false.
        /// </summary>
        internal static bool ChannelNamesAreUnique(Collection<VBoxApiChannelBase> channels) =>
           channels
                .Where(c => c.IsUsable && c.IsConfiguredOk && c.IsBeingLogged)
                .Select(c => c.Name)
                .Distinct().Count() == 
            channels.Where(c => c.IsUsable && c.IsConfiguredOk && c.IsBeingLogged)
                .Count();
        
        /// <summary>
        /// Modules that do not implement IGyroCalibration never require calibration. A status of
        /// Pass or NoCalibration also counts as not required.
        /// </summary>
        internal static bool ModuleRequiresCalibration(IVBoxApiModule module) => module is IGyroCalibration imu && imu.CalibrationStatus != CalibrationStatusType.Pass && imu.CalibrationStatus != CalibrationStatusType.NoCalibration;
    }
}
