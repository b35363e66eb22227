using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// The CAN part of a VBOX message: the named channels received with one sample.
    /// </summary>
    public class CanData
    {
        public List<CanChannel> Channels { get; } = new List<CanChannel>();

        /// <summary>A copy whose channel list and channels are independent of this one.</summary>
        public CanData Clone()
        {
            var copy = new CanData();
            copy.Channels.AddRange(Channels.Select(c => new CanChannel(c.Name, c.Units)
            {
                Value = c.Value,
                IsBeingSentOverSerial = c.IsBeingSentOverSerial,
                UnitType = c.UnitType,
                ChannelNumber = c.ChannelNumber
            }));
            return copy;
        }
    }
}
