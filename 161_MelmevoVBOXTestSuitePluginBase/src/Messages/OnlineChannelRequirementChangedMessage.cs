/*
 * Message stating whether a channel is required, along with the TryAgain and
 * RefreshAllChannelRequirements flags.
 */
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class OnlineChannelRequirementChangedMessage
    {
        public MelmevoChannel Channel { get; set; }

        public bool Required { get; set; }

        public bool TryAgain { get; set; }

        public bool RefreshAllChannelRequirements { get; set; }
    }
}
