using System;

namespace Melmevo.Gnss.Receiver.Common.Messages
{
    /// <summary>
    /// One raw GPS navigation subframe (zero-based satellite, subframe and page indexes).
    /// </summary>
    public class SubFrameMessage : MessageBase
    {
        public int SatIndex { get; set; }
        public int SubframeIndex { get; set; }
        public int PageIndex { get; set; }
        public byte[] SubframeData { get; set; }
        public DateTime TimeStamp { get; set; }

        public static SubFrameMessage Deserialize(byte[] bytes) => Deserialize<SubFrameMessage>(bytes);
    }
}
