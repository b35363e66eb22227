using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The module id of the unit's GNSS engine's channels, as the VBOX 3i v3 module (050) names it
    /// when it routes them to the CAN output: the unit's GNSS record.
    /// </summary>
    public abstract partial class VBoxModule
    {
        public const RecordId GpsGp200 = RecordId.Gnss;
    }
}
