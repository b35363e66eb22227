using System;
using Melmevo.Comms.Serial.ComPort;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    public partial class MultiFunctionDisplay
    {
        /// <summary>
        /// A display set up through the unit's API (<see cref="VBoxApiDsp03"/>): its settings are
        /// the API module's memory, so no channel logging is followed.
        /// </summary>
        /// <param name="id">The display module's record id in the unit's data.</param>
        public MultiFunctionDisplay(EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData, MelmevoModule VBox, CanModulesDefinition canModuleDefinition, ComPort port, bool isSendOverCanSupported = false, RecordId id = default)
            : this(readWriteChannelData, VBox, canModuleDefinition, port, null, null, isSendOverCanSupported, id)
        {
        }
    }
}
