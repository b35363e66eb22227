using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Melmevo.DataSource;

namespace Melmevo.NetworkComms
{
    /// <summary>
    /// Reads the CAN channels a unit sends, in message order, from a channel definitions file: one
    /// Channel element per channel, with Name and Units attributes.
    /// </summary>
    public class ChannelDefinitionsHelper
    {
        private ChannelDefinitionsHelper()
        {
        }

        public static ChannelDefinitionsHelper Instance { get; } = new ChannelDefinitionsHelper();

        /// <summary>The channels of the file; none when the file does not exist.</summary>
        public List<CanChannel> ReadChannelsForConfigurationFile(string fileName)
        {
            var channels = new List<CanChannel>();
            if (!File.Exists(fileName))
            {
                return channels;
            }
            foreach (XElement channel in XDocument.Load(fileName).Descendants("Channel"))
            {
                channels.Add(new CanChannel((string)channel.Attribute("Name"), (string)channel.Attribute("Units")));
            }
            return channels;
        }
    }
}
