/*
 * Lets a component report which channels it needs online, each paired with the reason it is
 * required.
 */
namespace VBOXTestSuite.Online
{
    using System.Collections.Generic;
    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.PluginBase;

    public interface IRequiredOnlineChannelsProvider
    {
        List<(MelmevoChannel Channel, eChannelRequiredReason Reason)> GetRequiredOnlineChannels();
    }
}
