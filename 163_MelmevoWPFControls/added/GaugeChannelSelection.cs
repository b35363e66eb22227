using System.Runtime.Serialization;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// One of the channels a multi-channel gauge (such as a line graph) shows, with its colour.
    /// </summary>
    [DataContract]
    public class GaugeChannelSelection
    {
        public GaugeChannelSelection(string channelKey, int groupId, string channelCaption, string color)
        {
            ChannelKey = channelKey;
            GroupId = groupId;
            ChannelCaption = channelCaption;
            Color = color;
        }

        [DataMember]
        public string ChannelKey { get; set; }

        [DataMember]
        public int GroupId { get; set; }

        [DataMember]
        public string ChannelCaption { get; set; }

        /// <summary>The colour as text ("#FF0000FF" or a colour name).</summary>
        [DataMember]
        public string Color { get; set; }

        /// <summary>
        /// The key its data arrives under: groups 0 and 1 share the bare key, later groups append
        /// their number ("Speed" in group 3 is "Speed3").
        /// </summary>
        public string UniqueKey => GroupId <= 1 ? ChannelKey : ChannelKey + GroupId;
    }
}
