using System;
using System.ComponentModel;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Represents the type of hardware for a LabSat device.
    /// </summary>
    /// <remarks>Used when checking the modes it is able to emulate.</remarks>
    [Flags]
    public enum LabSatType
    {
        [Description("Record Only")]
        Record = 1,

        [Description("Replay Only")]
        Replay = 2,

        /// <summary>
        /// RecordReplay equals Record | Replay, so a flag test for either mode holds for it.
        /// </summary>
        [Description("Record and Replay")]
        RecordReplay = 3,

        /// <summary>
        /// Unset has all low bits set, so flag tests for Record or Replay are also true for Unset.
        /// </summary>
        [Description("Not set")]
        Unset = 255
    }
}
