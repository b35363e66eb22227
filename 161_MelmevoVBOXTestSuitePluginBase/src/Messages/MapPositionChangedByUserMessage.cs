/*
 * Message pairing the map area view model whose position the user changed with the event arguments
 * describing the change. Both are given to the constructor and have private setters.
 */
using Melmevo.VBOXTestSuite.PluginBase.Map;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public partial class MapPositionChangedByUserMessage
    {
        public MapPositionChangedByUserMessage(MapAreaViewModel sender, PositionChangedEventArgs eventArgs)
        {
            Sender = sender;
            EventArgs = eventArgs;
        }

        public MapAreaViewModel Sender { get; private set; }

        public PositionChangedEventArgs EventArgs { get; private set; }
    }
}
