using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    public abstract partial class VBoxApiModuleBase
    {
        /// <summary>
        /// True for a display module (DSP03 family) by its unit type, as the record id's
        /// extension tells it (the VBOX 3i v3 module's call).
        /// </summary>
        public static bool IsDsp03(RecordId id, ushort unitType) => id.IsDsp03(unitType);
    }
}
