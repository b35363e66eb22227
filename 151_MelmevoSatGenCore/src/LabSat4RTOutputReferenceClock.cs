/*
 * Lists LabSat 4 RT reference clocks, numbered differently from LabSat2RTOutputReferenceClock.
 */
using System;

namespace Melmevo.SatGen.Core
{
    [Serializable()]
    public enum LabSat4RTOutputReferenceClock
    {
        TCXO = 0,

        OCXO = 1,

        EXT = 2
    }
}
