/*
 * List entry for refreshing channel names; it holds only a localized caption.
 */
using Melmevo.Core;

namespace VBOXTestSuite.Online
{
    public class ChannelNameRefreshOption
    {
        public string Caption => Properties.Resources.RefreshChannelNames;
    }
}
