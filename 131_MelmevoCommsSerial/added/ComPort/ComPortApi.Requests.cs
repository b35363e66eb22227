using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort
{
    public partial class ComPort
    {
        /// <summary>
        /// Sends the request on a worker and, when the unit answers, gives its response to
        /// responseReceived; no reply (none in time, a NACK, a bad CRC) calls nothing.
        /// </summary>
        public Task SendRequest(ApiRequest request, Action<ApiResponse> responseReceived = null) => Task.Run(() =>
        {
            var response = Api.Send(request);
            if (response != null)
            {
                responseReceived?.Invoke(response);
            }
        });
    }

    public partial class ApiPort
    {
        /// <summary>
        /// The request that sets the fields of one channel of the module
        /// (<see cref="ApiFrames.SetChannelInformation"/>); its response code is Ok when the unit
        /// took every field, else Fail.
        /// </summary>
        public static ApiRequest SetChannelInformationRequest(RecordId moduleId, IApiChannel channel, ChannelRequests requests = ChannelRequests.All) =>
            new ApiRequest(ApiFrames.SetChannelInformation, moduleId, ApiFrames.ChannelInformationArguments(new[] { channel }, requests),
                reply => ChannelInformationTaken(reply, requests).success ? ResponseCode.Ok : ResponseCode.Fail);

        internal ApiResponse Send(ApiRequest request)
        {
            var reply = Send(request.RequestType, request.ModuleId, request.Arguments, DefaultTimeout);
            return reply.ok ? new ApiResponse(request.ResponseCodeOf(reply)) : null;
        }
    }
}
