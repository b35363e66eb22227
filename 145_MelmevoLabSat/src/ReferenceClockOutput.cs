/*
 * Chooses whether the unit outputs its 16.368 MHz reference; Enabled16 is 32.
 */
using System.ComponentModel;

namespace Melmevo.LabSat
{
    public enum ReferenceClockOutput
    {
        [Description("Disabled")]
        Disabled = 0,

        [Description("Enabled (16.368Mhz)")]
        Enabled16 = 32,

        [Description("Not set")]
        Unset = 255
    }
}
