using System;
using Melmevo.Gnss.Receiver.Common.Data;

namespace Melmevo.Gnss.Receiver.Common.Messages
{
    /// <summary>
    /// GPS to UTC conversion parameters.
    /// </summary>
    public class GpsUtcDataMessage : MessageBase
    {
        public GpsUtcData GpsUtcData { get; set; }
        public DateTime TimeStamp { get; set; }

        public static GpsUtcDataMessage Deserialize(byte[] bytes) => Deserialize<GpsUtcDataMessage>(bytes);
    }
}
