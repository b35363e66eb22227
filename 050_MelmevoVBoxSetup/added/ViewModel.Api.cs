using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The view model's methods that its files call and none holds, written after the VBOX 4
    /// module's copy of the class (091) where it holds them, else from their callers.
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>
        /// The stored robot modes of the v3 unit (RobotConfig.Mode, as a float). The module reads 4
        /// (vehicle with pedestrian), 5 (ABD) and 6 (pedestrian target) back; the numbers of the
        /// modes it only writes are not in the sources and are chosen (README).
        /// </summary>
        private enum EepromRobots
        {
            SimpleServerMode = 1,
            ComplexServerMode = 2,
            HardwireMode = 3,
            ElririxIsWaypoint = 7,
        }

        /// <summary>As the VBOX 4 module's: nothing is shown.</summary>
        private void ShowCalibrationLossWarning([CallerMemberName] string propertyName = null)
        {
        }

        /// <summary>
        /// The module's channels read through the API, one request per channel (numbered from 1):
        /// name, units, scale, offset, status and extra bytes; a channel the unit does not answer
        /// for is left out (as the VBOX 4 module reads them).
        /// </summary>
        private IEnumerable<(string EmbeddedName, string DisplayedName, float MaxValue, float MinValue, ChannelStatusBits visibleChannelStatus, byte[] Data)> GetApiModuleChannels(RecordId moduleId, byte channelCount)
        {
            for (var index = 1; index <= channelCount; index++)
            {
                var (ok, information) = Port.Api.GetChannelInformation(moduleId, (byte)index, ChannelRequests.All);
                if (ok)
                {
                    yield return (information.name, information.units, information.scale, information.offset, information.channelStatus, information.extraConfigData);
                }
            }
        }
    }
}
