namespace Melmevo.VBox.Setup
{
    using System.Linq;

    /// <summary>
    /// A module a settings file names (its module id, unit type and serial number), and whether it
    /// is connected: what the file's external module settings are matched against
    /// (CheckFileSettingsForMatchingExternalModule).
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>True when a connected module has the device's unit type and serial number.</summary>
        private bool IsDevice(Device device) =>
            Modules.Any(m => m.UnitType == device.UnitType && m.SerialNumber == device.SerialNumber);

        private struct Device
        {
            public Device(byte moduleId, ushort unitType, int serialNumber)
            {
                ModuleId = moduleId;
                UnitType = unitType;
                SerialNumber = serialNumber;
            }

            public byte ModuleId { get; }

            public ushort UnitType { get; }

            public int SerialNumber { get; }
        }
    }
}
