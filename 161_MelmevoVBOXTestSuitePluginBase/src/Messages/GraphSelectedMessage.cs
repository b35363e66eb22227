/*
 * Message naming the selected graph area view model, set through the constructor and held with a
 * private setter.
 */
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class GraphSelectedMessage
    {
        public GraphSelectedMessage(GraphAreaViewModel sender)
        {
            Sender = sender;
        }

        public GraphAreaViewModel Sender { get; private set; }
    }
}
