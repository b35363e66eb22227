/*
 * Message pairing the graph area view model whose positions the user changed with the event
 * arguments describing the change. Both are given to the constructor and have private setters.
 */
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public partial class GraphPositionChangedByUserMessage
    {
        public GraphPositionChangedByUserMessage(GraphAreaViewModel sender, PositionsChangedEventArgs eventargs)
        {
            Sender = sender;
            EventArgs = eventargs;
        }

        public GraphAreaViewModel Sender { get; private set; }

        public PositionsChangedEventArgs EventArgs { get; private set; }
    }
}
