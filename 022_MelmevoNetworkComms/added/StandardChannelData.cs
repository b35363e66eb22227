using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.NetworkComms
{
    /// <summary>
    /// A sample of the standard channels decoded from a unit's message.
    /// </summary>
    public class StandardChannelData : IChannelData
    {
        public VBoxData Data { get; set; }

        /// <summary>The channels the message held.</summary>
        public VBoxChannel AvailableChannels { get; set; }
    }
}
