/*
 * Describes one result column as a channel paired with an aggregate mode, and can be serialized as
 * a data contract.
 */
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    [DataContract]
    public class ResultColumnInfo
    {
        /// <summary>
        /// DataMember sits on the private fields, so the serializer reads and writes them directly
        /// rather than the properties.
        /// </summary>
        [DataMember]
        private ChannelInfo channel;
        [DataMember]
        private eAggregateMode mode;

        /// <summary>
        /// Builds an empty column that the Channel and Mode setters can fill later.
        /// </summary>
        public ResultColumnInfo()
        {
        }

        public ResultColumnInfo(ChannelInfo channel, eAggregateMode mode)
        {
            this.channel = channel;
            this.mode = mode;
        }

        public ChannelInfo Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        public eAggregateMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }
    }
}
