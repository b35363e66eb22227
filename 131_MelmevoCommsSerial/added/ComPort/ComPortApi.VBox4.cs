using System;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The module and channel reads in the forms the VBOX 4 module (091) asks them, on the
    /// requests the port has (<see cref="GetModuleInformation(RecordId, ModuleRequests)"/>,
    /// <see cref="GetChannelInformation"/>): a module's answer, type, serial number, version and
    /// channel count; a channel's name, type (the units text it shows) and status, its scaling and
    /// offset, its extra configuration.
    /// </summary>
    public partial class ApiPort
    {
        public (bool ok, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType) information) GetModuleInformation(RecordId moduleId) =>
            GetModuleInformation(moduleId, ModuleRequests.AllExceptEepromSize);

        public bool TryGetChannelInformation(RecordId moduleId, byte channelIndex, ChannelRequests requests, out (string ChannelName, string ChannelType, ChannelStatusBits ChannelFlags) description)
        {
            // The channel's type is the units text the unit keeps for it.
            var asked = (requests & ~ChannelRequests.ChannelType) | (requests.HasFlag(ChannelRequests.ChannelType) ? ChannelRequests.Units : ChannelRequests.None);
            var (ok, information) = GetChannelInformation(moduleId, channelIndex, asked);
            description = ok ? (information.name, information.units, information.channelStatus) : default;
            return ok;
        }

        public bool TryGetChannelScalingAndOffset(RecordId moduleId, byte channelIndex, out (float Scaling, float Offset) scalingAndOffset)
        {
            var (ok, information) = GetChannelInformation(moduleId, channelIndex, ChannelRequests.Scale | ChannelRequests.Offset);
            scalingAndOffset = ok ? (information.scale, information.offset) : (1f, 0f);
            return ok;
        }

        public bool TryGetConfig(RecordId moduleId, byte channelIndex, out byte[] config)
        {
            var (ok, information) = GetChannelInformation(moduleId, channelIndex, ChannelRequests.ExtraConfigInfo);
            config = ok ? information.extraConfigData ?? new byte[0] : null;
            return ok && config != null;
        }
    }
}
