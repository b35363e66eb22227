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
}
