/*
 * Carries a flag, as its boolean value, saying whether a signal has been modified.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class SignalHasBeenModifiedMessage : ValueChangedMessage<bool>
    {
        private SignalHasBeenModifiedMessage(bool hasBeenModified) : base(hasBeenModified) { }

        public static SignalHasBeenModifiedMessage
            Create(bool hasBeenModified)
            => new(hasBeenModified);
    }
}
