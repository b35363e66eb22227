/*
 * Asks for the file at the given path to be unloaded, carrying the path as its string value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    internal sealed class UnloadFileMessage : ValueChangedMessage<string>
    {
        private UnloadFileMessage(string filepath) : base(filepath) { }

        public static UnloadFileMessage Create(string filepath) => new(filepath);
    }
}
