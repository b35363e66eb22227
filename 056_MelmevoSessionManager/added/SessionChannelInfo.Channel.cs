using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
    public partial class SessionChannelInfo
    {
        /// <summary>
        /// The channel's caption.
        /// </summary>
        public string Name => this.ChannelName;

        /// <summary>
        /// The channel as the records carry it.
        /// </summary>
        public VbbMelmevoChannel MelmevoChannel => (VbbMelmevoChannel)this.ToMelmevoChannel();

        /// <summary>
        /// The channel, with its group, as the records carry it. A channel of a VBB file is made from
        /// its definition (with removeContextSuffix, a context or replaced channel becomes the
        /// channel it stands for); a standard channel is known by the standard channel alone, any
        /// other channel by its key.
        /// </summary>
        public MelmevoChannel ToMelmevoChannel(bool removeContextSuffix = false)
        {
            if (this.VbbChannelDefinition != null)
            {
                return this.VbbChannelDefinition.ToMelmevoChannel(removeContextSuffix);
            }

            return new VbbMelmevoChannel(this.StandardChannel, this.StandardChannel == VBoxChannel.None ? this.ChannelKey : string.Empty, this.Units, this.GroupId, this.GroupName);
        }

        /// <summary>
        /// Whether this is the given channel (same key and, for a grouped channel, same group).
        /// </summary>
        public bool SameAs(MelmevoChannel channel)
        {
            var mine = this.ToMelmevoChannel();
            return mine.GetKey() == channel.GetKey() && (!(channel is VbbMelmevoChannel grouped) || grouped.GroupId == this.GroupId);
        }
    }
}
