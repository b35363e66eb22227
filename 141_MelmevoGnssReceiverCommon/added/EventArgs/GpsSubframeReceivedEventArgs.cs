using System;
using Melmevo.Gnss.Receiver.Common.Data;

namespace Melmevo.Gnss.Receiver.Common.EventArgs
{
    /// <summary>
    /// A GPS subframe was received (zero-based satellite, subframe and page indexes).
    /// </summary>
    public class GpsSubframeReceivedEventArgs : System.EventArgs
    {
        public GpsSubframeReceivedEventArgs(int satIndex, int subframeIndex, int pageIndex, byte[] subframeData, DateTime timeStamp)
        {
            SatIndex = satIndex;
            SubframeIndex = subframeIndex;
            PageIndex = pageIndex;
            SubframeData = subframeData;
            TimeStamp = timeStamp;
        }

        public GpsSubframeReceivedEventArgs(ref int satIndex, ref int subframeIndex, ref int pageIndex, TimeStamped<byte[]> subframe)
            : this(satIndex, subframeIndex, pageIndex, subframe.Data, subframe.TimeStamp)
        {
        }

        public int SatIndex { get; }
        public int SubframeIndex { get; }
        public int PageIndex { get; }
        public byte[] SubframeData { get; }
        public DateTime TimeStamp { get; }
    }
}
