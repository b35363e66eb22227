namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// The API's channel requests, which the VBOX Test Suite's online connection (015) uses to read
    /// the channels a unit logs and to choose those it sends over serial. Request types and argument
    /// layouts are chosen (README); the reply bodies are the ones the reply readers
    /// (<see cref="ApiExtensions"/>) take.
    /// </summary>
    public static partial class ApiFrames
    {
        /// <summary>[module]; answered with [RspOK, one section: module, then index and
        /// <see cref="ChannelStatusBits"/> of each channel in use].</summary>
        public const byte GetActiveChannels = 0x03;

        /// <summary>[module, channel index, <see cref="ChannelRequests"/>]; answered with [RspOK, one
        /// length-prefixed section a requested field, lowest bit first]. With several indices before
        /// the requests, the sections run channel by channel in the order asked.</summary>
        public const byte GetChannelInformation = 0x04;

        /// <summary>[module, channel index, <see cref="ChannelRequests.Status"/>, status]; answered
        /// with [RspOK, one section holding 1 when the status was taken].</summary>
        public const byte SetChannelStatus = 0x05;
    }
}
