/*
 * Reference clock sources: internal OCXO or TCXO, external 10 or 16.368 MHz input, or GPS lock.
 */
using System.ComponentModel;

namespace Melmevo.LabSat
{
    public enum ReferenceClock
    {
        [Description("OCXO")]
        OCXO,

        [Description("TCXO")]
        TCXO,

        [Description("External 10MHz")]
        External10,

        [Description("External 16.368MHz")]
        External16,

        [Description("GPS locked")]
        GpsLocked,

        [Description("Not set")]
        Unset = 255
    }
}
