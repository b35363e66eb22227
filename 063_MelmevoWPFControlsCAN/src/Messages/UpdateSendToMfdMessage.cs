/*
 * Carries a uint value and a MessageType token telling receivers which of the two kinds of message
 * this is.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class UpdateSendToMfdMessage : ValueChangedMessage<uint>
    {
        public enum MessageType
        {
            SetMaximumAllowed, StatusChanged
        }

        public object Token { get; }

        private UpdateSendToMfdMessage(uint value, MessageType token) : base(value)
        {
            Token = token;
        }

        public static UpdateSendToMfdMessage Create(uint value, MessageType token) => new(value, token);

        /// <summary>
        /// Used when only the kind matters; the value is then 0.
        /// </summary>
        public static UpdateSendToMfdMessage Create(MessageType messageType) => new(0, messageType);
    }
}
