using System;

namespace Melmevo.Core
{
    /// <summary>
    /// What a kind of module does, as flags of its <see cref="ModuleDefinition.ModuleFunctions"/>.
    /// </summary>
    [Flags]
    public enum ModuleFunctions
    {
        None = 0,
        /// <summary>Has a GPS engine, which is stopped while its settings are read.</summary>
        Gps = 0x01,
        /// <summary>Has an IMU; its settings are readable only in stand-alone mode.</summary>
        IMU = 0x02,
        /// <summary>Its log file is closed at the start of each session.</summary>
        CloseFileEachSession = 0x04,
        /// <summary>Has no bootloader mode.</summary>
        NoBootloaderMode = 0x08,
        /// <summary>Its upgrade files are TDES encrypted.</summary>
        TdesEncryption = 0x10,
        /// <summary>Its GPS engine may not be stopped by the user (log options).</summary>
        LockoutGps = 0x20,
        /// <summary>Runs experimental firmware: the GPS page shows the extra engine details.</summary>
        IsExperimentalFirmware = 0x40,
    }
}
