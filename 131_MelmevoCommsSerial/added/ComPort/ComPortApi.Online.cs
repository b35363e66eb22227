using System.Collections.Generic;
using System.Linq;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort
{
    public partial class ApiPort
    {
        /// <summary>
        /// The index and status of each channel of the module that is in use; empty when the unit
        /// did not answer.
        /// </summary>
        public List<(byte index, ChannelStatusBits status)> GetActiveChannels(RecordId moduleId) =>
            Send(ApiFrames.GetActiveChannels, moduleId, new byte[0], DefaultTimeout)
                .ActiveChannels(moduleId)
                .Where(m => m.moduleId == moduleId)
                .SelectMany(m => m.result)
                .ToList();

        /// <summary>The fields requested of the module's channel; not ok when the unit did not answer.</summary>
        public (bool ok, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData) information)
            GetChannelInformation(RecordId moduleId, byte channelIndex, ChannelRequests requests) =>
            Send(ApiFrames.GetChannelInformation, moduleId, new[] { channelIndex, (byte)requests }, DefaultTimeout).ChannelInformation(requests);

        /// <summary>
        /// The fields requested of each of the module's channels, in the order asked, in one
        /// request (the indices, then the requests); a single entry not successful when the unit
        /// did not answer for them all.
        /// </summary>
        public List<(bool Success, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData) information)>
            GetChannelInformation(RecordId moduleId, List<byte> channelIndices, ChannelRequests requests) =>
            Send(ApiFrames.GetChannelInformation, moduleId, channelIndices.Concat(new[] { (byte)requests }), DefaultTimeout).ChannelInformation(requests, channelIndices.Count);

        /// <summary>Sets where the module's channel goes (logged, CAN, serial); true when the unit took it.</summary>
        public bool SetChannelStatus(RecordId moduleId, byte channelIndex, ChannelStatusBits status)
        {
            var reply = Send(ApiFrames.SetChannelStatus, moduleId, new[] { channelIndex, (byte)ChannelRequests.Status, (byte)status }, DefaultTimeout)
                .IsSetChannelInformationOk(ChannelRequests.Status)
                .Reduce((false, new (ChannelRequests status, bool value)[0]));
            return reply.Item1 && reply.Item2.Length > 0 && reply.Item2.AllRequestsSuccessful();
        }
    }
}
