/*
 * Lists the reference clocks a LabSat 2 RT output can use.
 */
using System;
using System.Runtime.CompilerServices;

namespace Melmevo.SatGen.Core
{
    [Serializable()]
    public enum LabSat2RTOutputReferenceClock
    {
        OCXO = 0,

        TCXO = 1,

        External10 = 2,

        External16 = 3
    }
}
