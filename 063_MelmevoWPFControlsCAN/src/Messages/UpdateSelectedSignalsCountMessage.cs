/*
 * Carries a selected-signal count; Token holds a boxed bool that is true only when the sender
 * passes isFromPopulateMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class UpdateSelectedSignalsCountMessage : ValueChangedMessage<int>
    {
        private UpdateSelectedSignalsCountMessage(int value, bool token) : base(value)
        {
            Token = token;
        }

        public object Token { get; }

        public static UpdateSelectedSignalsCountMessage Create(int value, bool isFromPopulateMessage = false) => new(value, isFromPopulateMessage);
    }
}
