// Stand-in for the VBOX 3i EEPROM layout (the set-up program's VBox3iv3 EEPROM definition). The
// device's own layout needs about 25 firmware structures that are not in the tree, so only the
// fields that the data file routines read are here, in order; it does not place them at the
// device's addresses.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom.VBox3iv3
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class EepromDefinition
    {
        public int Adc500Hz;
        public LoggerSettings_t LoggerSettings;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LoggerSettings_t
    {
        public int Rate;
    }
}
