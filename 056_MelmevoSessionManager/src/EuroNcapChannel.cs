/*
 * Describes one exported channel by its name, units and code.
 */
namespace Melmevo.SessionManager
{
    public class EuroNcapChannel
    {
        public string Name { get; set; }
        public string Units { get; set; }
        public string ChannelCode { get; set; }
    }
}
