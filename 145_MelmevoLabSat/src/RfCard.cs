using System.ComponentModel;

namespace Melmevo.LabSat
{
    public enum RfCard
    {
        /// <summary>
        /// The device supports scenario replays on the L1 band.
        /// </summary>
        L1 = 0,

        /// <summary>
        /// Unset is 255, while L1 is 0.
        /// </summary>
        [Description("Not set")]
        Unset = 255
    }
}
