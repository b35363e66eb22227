/*
 * Sends a CAN mode flag as the message value, with an optional token object; the one-argument
 * Create leaves the token null.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class CanModeChangedMessage : ValueChangedMessage<bool>
    {
        public object Token { get; }

        private CanModeChangedMessage(bool mode, object token = null) : base(mode)
        {
            Token = token;
        }

        public static CanModeChangedMessage Create(bool mode) => new(mode);
        public static CanModeChangedMessage Create(bool mode, object token) => new(mode, token);
    }
}
