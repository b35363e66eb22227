using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The serial number of the CAN hub the unit has, if any: the connected module sets it when its
    /// API starts (the VBOX 3i v3 module, 050), and the API modules read it to tell the hub's ports.
    /// </summary>
    public abstract partial class VBoxApiModuleBase
    {
        public static Func<int?> GetCanHubSerialNumber { get; set; }
    }
}
