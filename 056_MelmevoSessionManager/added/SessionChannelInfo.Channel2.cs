using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
    public partial class SessionChannelInfo
    {
        /// <summary>The channel's standard channel of the second set, as the records carry it (None when it has none).</summary>
        public VBoxChannel2 StandardChannel2 => this.ToMelmevoChannel().StandardChannel2;
    }
}
