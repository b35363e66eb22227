using Melmevo.Gnss.Receiver.Common.Messages;

namespace Melmevo.Gnss.Receiver.Common.ServerMessages
{
    /// <summary>
    /// How much the server holds: ephemerides and subframe pages.
    /// </summary>
    public class ServerCacheInfoMessage : MessageBase
    {
        public int EphemerisCount { get; set; }
        public int CountOfSubFrames1to3Pages { get; set; }
        public int CountOfSubFrame4Pages { get; set; }
        public int CountOfSubFrame5Pages { get; set; }
    }
}
