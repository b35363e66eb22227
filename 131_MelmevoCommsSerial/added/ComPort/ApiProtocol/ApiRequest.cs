using System;
using System.Collections.Generic;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// A request of the unit's API made ready to send later (<see cref="ComPort.SendRequest"/>, the
    /// VBOX 4 module's form, 091): its type, module and arguments (<see cref="ApiFrames"/>), and
    /// the response code its reply gives.
    /// </summary>
    public sealed class ApiRequest
    {
        internal ApiRequest(byte requestType, RecordId moduleId, IEnumerable<byte> arguments, Func<(bool ok, List<byte> data), ResponseCode> responseCode)
        {
            RequestType = requestType;
            ModuleId = moduleId;
            Arguments = new List<byte>(arguments);
            ResponseCodeOf = responseCode;
        }

        public byte RequestType { get; }

        public RecordId ModuleId { get; }

        public IReadOnlyList<byte> Arguments { get; }

        internal Func<(bool ok, List<byte> data), ResponseCode> ResponseCodeOf { get; }
    }

    /// <summary>The unit's reply to an <see cref="ApiRequest"/>: its response code.</summary>
    public sealed class ApiResponse
    {
        internal ApiResponse(ResponseCode responseCode)
        {
            ResponseCode = responseCode;
        }

        public ResponseCode ResponseCode { get; }
    }
}
