using Melmevo.Core;
using System;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// This ENUM define the steps taken while updating VBox Settings on to the device.
    /// </summary>
    enum UpdateVBoxSetting : byte
    {
        /// <summary>
        /// Step 0: Pre GNSS settings update.
        /// </summary>
        PreGnssUpdate,

        /// <summary>
        /// Step 1: Dual Antenna to be updated
        /// </summary>
        DualAntenna,

        /// <summary>
        /// Step 2: Dynamic Mode to be updated
        /// </summary>
        DynamicMode,

        /// <summary>
        /// Step 3: Elevation Mask to be updated
        /// </summary>
        ElevationMask,

        /// <summary>
        /// Step 4: DGNSS settings to be updated.
        /// </summary>
        Dgnss,

        /// <summary>
        /// Step 5: Read GNSS for changes done.
        /// </summary>
        ReadGnss,

        /// <summary>
        /// Step 6: Wait for GNSS to settle down while updating the settings.
        /// </summary>
        WaitForGnssSave,

        /// <summary>
        /// Step 7: Check the GNSS save settings script for errors.
        /// </summary>
        CheckSaveSettingsScriptForErrors,

        /// <summary>
        /// Step 8: Check the GNSS configurations is correct
        /// </summary>
        CheckGnssSettings,

        /// <summary>
        /// Step 9: Update VBox setting with the new settings
        /// </summary>
        UpdateSettings,

        /// <summary>
        /// Step 10: Program the VBox EEPROM to save the new settings
        /// </summary>
        ProgramEeprom,

        /// <summary>
        /// Step 11: Update CAN if required and update VBox Setting, Firmware, Script version, Model etc.
        /// </summary>      
        Can,
    }

    /// <summary>
    /// This enum defines which VBox settings need to be updated.
    /// </summary>
    [Flags]
    public enum VBoxSettingsToUpdate : int
    {
        /// <summary>
        /// Single bits, so any set of settings can be combined into one update request.
        /// </summary>
        DualAntenna = 0x00000001,
        DynamicMode = 0x00000002,
        ElevationMask = 0x00000004,
        Dgnss = 0x00000008,
        Can = 0x00000010,
        Other = 0x00000020,
        // The settings memory is loaded again (the second reload mechanism); value chosen.
        ReloadEeprom = 0x00000040,
        /// <summary>
        /// The top bit: unchecked is needed because 0x80000000 does not fit a positive int. It
        /// marks the changes to be kept rather than applied only temporarily.
        /// </summary>
        MakeChangesRetentive = unchecked((int)0x80000000),

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        All = DualAntenna | DynamicMode | ElevationMask | Dgnss | Can | Other,
        AllSettings = All,
    }
}
