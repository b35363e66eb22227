// The ADAS mode word of the EEPROM layouts, used by ADAS_EEprom_t (053): the mode names and numbers
// are not in this part, so the mode holds the raw value and shows it as its number. It is a C enum of
// the firmware, 4 bytes: the layout's ADAS block runs from 4280 to the CAN identifiers at 7616.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AdasMode_t
    {
        public Modes Value;

        public enum Modes : int
        {
        }

        public override string ToString() => Value.ToString();
    }
}

// the set-up program's resources namespace, which ADAS_EEprom_t imports; nothing of it is used
namespace Melmevo.VBox.Setup.Properties
{
}
