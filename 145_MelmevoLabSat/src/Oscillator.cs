/*
 * Oscillator kinds a unit can report, with Unset meaning none.
 */
using System.ComponentModel;

namespace Melmevo.LabSat
{
    public enum Oscillator
    {
        TCXO,
        OCXO,

        [Description("Not set")]
        Unset = 255
    }
}
