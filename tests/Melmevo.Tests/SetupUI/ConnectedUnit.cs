using Melmevo.Comms.Serial.ComPort;
using Melmevo.VBox.Setup;

namespace Melmevo.Tests.SetupUI
{
    /// <summary>
    /// ModuleSetup as it stands once it has read a unit: the unit's identity and its settings
    /// memory. Mono's SerialPort cannot open the unit stand-in's pseudo-terminal, so the port stays
    /// closed and the settings image is handed to ModuleSetup where its download puts it.
    /// </summary>
    internal static class ConnectedUnit
    {
        internal static ModuleSetup Read(byte unitType, char subType, byte[] settings)
        {
            var moduleSetup = new ModuleSetup(new ComPort(string.Empty));
            moduleSetup.UnitInfo.UnitType = unitType;
            moduleSetup.UnitInfo.SubType = subType;
            moduleSetup.UnitInfo.SerialNumber = 123456;
            typeof(ModuleSetup).GetProperty(nameof(ModuleSetup.Data)).SetValue(moduleSetup, settings);
            return moduleSetup;
        }
    }
}
