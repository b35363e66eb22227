using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class ChannelInfo
    {
        /// <summary>The channel's standard channel of the second set (None when it has none).</summary>
        public VBoxChannel2 StandardChannel2 => channel?.StandardChannel2 ?? VBoxChannel2.None;
    }
}
