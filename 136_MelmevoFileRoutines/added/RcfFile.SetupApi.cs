using System.Linq;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// The members by which the set-up API (123) reads a loaded settings file: the section names
    /// it tests, a load without a sub type, the single internal VCI module and the ADAS modules
    /// with a settings record per channel.
    /// </summary>
    public partial class RcfFile
    {
        /// <summary>
        /// The sections of <see cref="FileSection"/> under the set-up API's names.
        /// </summary>
        public static class RcfSections
        {
            public const FileSection Logging = FileSection.Logging;
            public const FileSection Can = FileSection.Can;
            public const FileSection Gps = FileSection.Gps;
            public const FileSection Adas = FileSection.Adas;
            public const FileSection Ad = FileSection.InternalAD;
            public const FileSection Vci = FileSection.InternalVci;
            public const FileSection OutputConfigurations = FileSection.OutputConfigure;
            public const FileSection SlipAngle = FileSection.InternalSlipAngle;
        }

        /// <summary>
        /// Loads the file for a unit whose sub type is not known (0: not an ADAS unit).
        /// </summary>
        public static RcfLoaded Load(short unitType, string fileName, FileSection requiredSettings) =>
            Load(unitType, 0, fileName, requiredSettings);

        public partial class RcfLoaded
        {
            /// <summary>
            /// The logger's own VCI module: the first internal VCI module of the file, or one
            /// without channels when the file has none.
            /// </summary>
            public RcfInternalVci InternalVci =>
                InternalVciSettings != null && InternalVciSettings.Count > 0
                    ? InternalVciSettings[0].Data
                    : new RcfInternalVci(new byte[0], new byte[0], new RcfInternalVciChannel[0]);

            /// <summary>
            /// The ADAS modules with one settings record per channel: bit n of a module's log,
            /// serial and CAN status is channel n's flag. The file keeps no channel names or
            /// scaling for them, so those are empty. Null when the file has no ADAS modules.
            /// </summary>
            public RcfInternalModuleSettings[] AdasModuleSettings =>
                AdasModules?.Select(m => new RcfInternalModuleSettings(
                    m.SerialNumber,
                    Enumerable.Range(0, m.ChannelCount).Select(i => new RcfChannelSettings(
                        string.Empty, string.Empty, 1, 0,
                        (m.LogStatus & (1 << i)) != 0,
                        (m.SerialStatus & (1 << i)) != 0,
                        (m.SendOverCanStatus & (1 << i)) != 0)).ToArray())).ToArray();
        }
    }

    public partial struct RcfGpsSettings
    {
        /// <summary>The lever arm of a roof-mounted IMU.</summary>
        public RcfImuLeverArmSettings RoofMountImu => RoofMount.LeverArmOffsets;
    }

    public partial struct CanTxIdentifier
    {
        /// <summary>
        /// The identifier as the file stores it: bit 31 extended, bit 30 in use, the identifier in
        /// the low 30 bits.
        /// </summary>
        public static implicit operator int(CanTxIdentifier id) =>
            (int)((id.IsExtended ? 0x80000000u : 0) | (id.IsInUse ? 0x40000000u : 0) | id.Identifier);
    }
}
