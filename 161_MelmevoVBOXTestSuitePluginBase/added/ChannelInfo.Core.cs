using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class ChannelInfo
    {
        /// <summary>The channel's secondary standard channel (none when it has none).</summary>
        public VBoxChannel2 StandardChannel2 => Channel?.StandardChannel2 ?? VBoxChannel2.None;
    }
}
