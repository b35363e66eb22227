// The ADAS mode word of the EEPROM layouts, used by ADAS_EEprom_t (053): the unit's role (subject
// with one, several or three targets or with lines, or target n of m). It is a C enum of the
// firmware, 4 bytes: the layout's ADAS block runs from 4280 to the CAN identifiers at 7616. The
// unit's own numbers are not in the tree: the modes are numbered here in this order, and None (-1,
// the value the ADAS settings use for "no valid mode") marks a unit without ADAS.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AdasMode_t
    {
        public Modes Value;

        public enum Modes : int
        {
            Off = 0,
            Subject = 1,
            Subject_MultiTarget = 2,
            Subject_TripleTarget = 3,
            Subject_Line = 4,
            Target_1of1 = 5,
            Target_1of2 = 6,
            Target_2of2 = 7,
            Target_1of3 = 8,
            Target_2of3 = 9,
            Target_3of3 = 10,
            None = -1,

            // the VBOX 4 module's (091) name for "no valid mode"
            Invalid = None,

            // the VBOX 3i v3 module's (050) name: the number of 053's AdasMode of the same name
            GradeTracking = 21,
        }

        public override string ToString() => Value.ToString();
    }
}

// the set-up program's resources namespace, which ADAS_EEprom_t imports; nothing of it is used
namespace Melmevo.VBox.Setup.Properties
{
}
