/*
 * Requests an integer count from whichever recipient replies; the sender reads the answer from
 * Response.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class QueryFileModelCountMessage : RequestMessage<int>
    {
        private QueryFileModelCountMessage()
        {

        }

        public static QueryFileModelCountMessage Create() => new();
    }
}
