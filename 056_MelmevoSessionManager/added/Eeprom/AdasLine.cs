// Stand-in for the set-up program's ADAS line decoder (Melmevo.VBox.Setup), which is not in the
// tree: the layout of a lane in a unit's calibration block is unknown, so it decodes no line.
using Melmevo.FileRoutines;
using Melmevo.Geodetics;

namespace Melmevo.VBox.Setup.Eeprom
{
    internal static class AdasLine
    {
        /// <summary>
        /// The lane stored in a calibration block, placed around the reference point.
        /// </summary>
        internal static (bool isLineAdded, (int index, LaneDefinition lane) line) GetLine(Geodetic reference, byte[] data)
        {
            return (false, (0, null));
        }
    }
}
