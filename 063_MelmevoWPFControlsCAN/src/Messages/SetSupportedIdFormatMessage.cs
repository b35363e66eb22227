/*
 * Tells receivers which ID formats a given CAN bus setup record supports.
 */
using System.Collections.Generic;
using Melmevo.DataSource.CanFd;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class SetSupportedIdFormatMessage
    {
        public VbbFile.RecordId VBoxSetupCanBus { get; }

        public List<IdFormatType> SupportedIdFormats { get; }

        private SetSupportedIdFormatMessage(VbbFile.RecordId id, List<IdFormatType> supportedIdFormats)
        {
            VBoxSetupCanBus = id;
            // The caller's list object is kept as is, so later changes to it show through this
            // property.
            SupportedIdFormats = supportedIdFormats;
        }

        public static SetSupportedIdFormatMessage
            Create(VbbFile.RecordId id, List<IdFormatType> supportedIdFormats)
            => new(id, supportedIdFormats);
    }
}
