// Stand-in for the ADAS mode word of the set-up program's EEPROM layout (Melmevo.VBox.Setup), used by
// its ADAS_EEprom_t (053): the mode names and numbers are not in the tree, so the mode holds the raw
// value and shows it as its number.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AdasMode_t
    {
        public Modes Value;

        public enum Modes : ushort
        {
        }

        public override string ToString() => Value.ToString();
    }
}

// the set-up program's resources namespace, which ADAS_EEprom_t imports; nothing of it is used
namespace Melmevo.VBox.Setup.Properties
{
}
