using System.Linq;

namespace Melmevo.SessionManager
{
    public abstract partial class SessionBase
    {
        /// <summary>
        /// The heading channel the tests read: of the heading channels in order of preference
        /// (GetAllHeadingChannels), the first that has given a non-zero value, else the first.
        /// </summary>
        public SessionChannelInfo GetBestHeadingChannel()
        {
            var channels = this.GetAllHeadingChannels().ToList();
            return channels.FirstOrDefault(c => c.ChannelHasNonZerovalue) ?? channels.FirstOrDefault();
        }
    }
}
