using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginLevelSessionInfo
    {
        /// <summary>The session's channel of a standard channel (null without a session).</summary>
        public SessionChannelInfo GetSessionChannelInfo(VBoxChannel stdChannel) => Session?.GetSessionChannelInfo(stdChannel);

        /// <summary>The session's channel of a channel, as the plug-in names it (null without a session).</summary>
        public SessionChannelInfo GetSessionChannelInfo(MelmevoChannel channel, PluginViewModelBase plugin) => Session?.GetSessionChannelInfo(channel, plugin);
    }
}
