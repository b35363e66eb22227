/*
 * Asks for CAN FD to be turned on for the port named by a record id, optionally without showing a
 * message. Unlike most messages here, it is a plain class with readonly fields.
 */
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    /// <summary>
    /// Enables the CAN FD functionality for a specific CAN port
    /// </summary>
    public sealed class EnableCanFdRequestMessage
    {
        public readonly VbbFile.RecordId Id;
        /// <summary>
        /// The constructor always overwrites this false initializer, so only the Create argument
        /// decides the value.
        /// </summary>
        public readonly bool EnableWithoutShowingMessage = false;

        private EnableCanFdRequestMessage(VbbFile.RecordId id, bool enableWithoutShowingMessage = false)
        {
            Id = id;
            EnableWithoutShowingMessage = enableWithoutShowingMessage;
        }

        public static EnableCanFdRequestMessage
            Create(VbbFile.RecordId id, bool enableWithoutShowingMessage = false)
            => new(id, enableWithoutShowingMessage);
    }
}
