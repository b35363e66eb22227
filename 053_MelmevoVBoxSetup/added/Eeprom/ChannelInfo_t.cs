using System.Runtime.InteropServices;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A channel as the unit's settings name it: the record (module) it belongs to and its index
    /// there.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChannelInfo_t
    {
        public RecordId ModuleId;
        public byte Index;
    }
}
