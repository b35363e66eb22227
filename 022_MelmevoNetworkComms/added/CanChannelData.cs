using System.Collections.Generic;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.NetworkComms
{
    /// <summary>
    /// The CAN channel values decoded from a unit's message.
    /// </summary>
    public class CanChannelData : IChannelData
    {
        public List<CanChannel> CanChannels { get; set; }
    }
}
