// Stand-in for settings blocks of the VBOX EEPROM layouts (the set-up program's EEPROM definitions):
// their fields are not in the tree, so each block holds no field and describes nothing.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DantConfig_t
    {
        public override string ToString() => string.Empty;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GnssSettings_t
    {
        public override string ToString() => string.Empty;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImuIntegrationSettings_t
    {
        /// <summary>
        /// The settings as text for the given layout version.
        /// </summary>
        public string ToString(ushort eepromLayout) => string.Empty;
    }

    /// <summary>
    /// The ADAS mode the unit was set to; only "off" is known to the stand-in, other values show as
    /// their number.
    /// </summary>
    public enum AdasMode_t : uint
    {
        AdasMode_Off = 0
    }

    /// <summary>
    /// ADAS settings: mode and reference point. Where the unit keeps its sign posts and static
    /// targets is not known to the stand-in, so it has none.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ADAS_EEprom_t
    {
        public AdasMode_t Mode;
        public Melmevo.VBox.Setup.GEODETICpoint_t Reference;

        public Melmevo.VBox.Setup.ENUpoint_t[] Signposts => null;

        public Melmevo.VBox.Setup.ENUpoint_t[] StaticTarget => null;
    }
}
