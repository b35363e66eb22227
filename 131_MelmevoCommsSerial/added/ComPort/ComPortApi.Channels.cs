using System.Collections.Generic;
using System.Linq;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The API requests of the VBOX 3i v3 and VBOX 4 modules (050, 091) about the modules the unit
    /// reaches and their channels (<see cref="ApiFrames.GetAvailableModules"/>,
    /// <see cref="ApiFrames.GetLiveChannelData"/>, <see cref="ApiFrames.SetChannelInformation"/>).
    /// </summary>
    public partial class ApiPort
    {
        /// <summary>The modules the unit reaches and its answer for each; empty when it did not answer.</summary>
        public IEnumerable<(RecordId ModuleId, ResponseCode Code)> GetAvailableModules() =>
            Send(ApiFrames.GetAvailableModules, RecordId.None, new byte[0], DefaultTimeout).AvailableModules().ToList();

        /// <summary>
        /// The live value of each channel of the modules; successful when the unit answered for
        /// every module asked.
        /// </summary>
        public (bool success, List<(RecordId module, List<float> liveData)> data) GetLiveChannelData(List<RecordId> modules)
        {
            var data = Send(ApiFrames.GetLiveChannelData, RecordId.None, modules.Select(m => (byte)m), DefaultTimeout)
                .GetLiveChannelData()
                .Select(d => (d.moduleId, d.values))
                .ToList();
            return (data.Count == modules.Count && data.Count > 0, data);
        }

        /// <summary>
        /// Sets the requested fields of one channel of the module to the values, given in the
        /// fields' order; with no field requested, the value is the status every channel of the
        /// module takes. True when the unit took them all.
        /// </summary>
        public bool SetChannelInformation(RecordId moduleId, byte channelIndex, ChannelRequests requests, params object[] values) =>
            ChannelInformationTaken(Send(ApiFrames.SetChannelInformation, moduleId, ApiFrames.ChannelInformationArguments(channelIndex, requests, values), DefaultTimeout), requests).success;

        /// <summary>
        /// Sets the requested fields of the module's channels from them: successful when the unit
        /// took every field of every channel, with the unit's answer for each.
        /// </summary>
        public (bool success, (ChannelRequests status, bool value)[] results) SetChannelInformation(RecordId moduleId, IEnumerable<IApiChannel> channels, ChannelRequests requests = ChannelRequests.All) =>
            ChannelInformationTaken(Send(ApiFrames.SetChannelInformation, moduleId, ApiFrames.ChannelInformationArguments(channels, requests), DefaultTimeout), requests);

        private static (bool success, (ChannelRequests status, bool value)[] results) ChannelInformationTaken((bool ok, List<byte> data) reply, ChannelRequests requests)
        {
            if (requests == ChannelRequests.None)
            {
                return (ApiExtensions.ResponseIsOk(reply), new (ChannelRequests status, bool value)[0]);
            }

            var results = reply.IsSetChannelInformationOk(requests).Reduce((false, new (ChannelRequests status, bool value)[0]));
            return (results.Item1 && results.Item2.Length > 0 && results.Item2.AllRequestsSuccessful(), results.Item2);
        }
    }
}
