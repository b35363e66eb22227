// Stand-in for the VBOX 3i EEPROM layout (the set-up program's VBox3iv3 EEPROM definition). The
// device's own layout needs about 25 firmware structures that are not in the tree, so only the
// fields that the data file routines and the session manager read are here, in order; it does not
// place them at the device's addresses. Settings blocks whose fields the stand-in does not know
// describe nothing (their text is empty).
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom.VBox3iv3
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class EepromDefinition
    {
        public int Adc500Hz;
        public LoggerSettings_t LoggerSettings;
        public uint SerialNumber;
        public DantConfig_t DantConfig;
        public ImuIntegrationSettings_t ImuIntegrationSettings;
        public GnssSettings_t GnssSettings;
        public ADAS_EEprom_t AdasSettings;
        public ushort EepromLayout;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LoggerSettings_t
    {
        public int Rate;

        public override string ToString() => "Rate: " + Rate;
    }
}
