// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A channel of a module: the module's record id and the channel's index in it (2 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChannelInfo_t
    {
        public RecordId ModuleId;
        public byte Index;

        public override string ToString() => ModuleId + " " + Index;
    }
}
