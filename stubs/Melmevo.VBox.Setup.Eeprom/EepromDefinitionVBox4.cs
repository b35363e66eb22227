// Stand-in for the VBOX 4 EEPROM layout (the set-up program's VBox4 EEPROM definition), which is
// not in the tree: only the fields that the session manager reads are here, in order; it does not
// place them at the device's addresses.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom.VBox4
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class EepromDefinition
    {
        public uint SerialNumber;
        public VBox3iv3.LoggerSettings_t LoggerSettings;
        public DantConfig_t DantConfig;
        public ImuIntegrationSettings_t ImuIntegrationSettings;
        public GnssSettings_t GnssSettings;
        public ADAS_EEprom_t AdasSettings;
        public ushort EepromLayout;
        public CanFdSettings_t CanFdSettings;
    }

    /// <summary>
    /// CAN FD settings. Where the unit keeps its bus names is not known to the stand-in, so they
    /// are empty.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanFdSettings_t
    {
        public string CanFd1BusName => string.Empty;

        public string CanFd2BusName => string.Empty;
    }
}
