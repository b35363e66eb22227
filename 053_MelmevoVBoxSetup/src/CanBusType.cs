namespace Melmevo.VBox.Setup
{
    using System;

    /// <summary>
    /// Determines the CAN Bus type.
    /// </summary>
    [Flags]
    public enum CanBusType
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Can1 = Melmevo,
        Vci1 = Vci,
        VCI_1 = Vci,
        /// <summary>
        /// The no module slotted.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// A Melmevo Pro Series module is slotted.
        /// </summary>
        Melmevo = 0x01,

        /// <summary>
        /// A VCI Module is slotted.
        /// </summary>
        Vci = 0x02,

        // the VBOX III's one CAN bus, on which its modules and its outputs are
        GeneralPurposeCanBus = Melmevo,

        // the 5-100 Hz speed sensor's CAN bus, on which its standard outputs are
        StandardCan = Melmevo,

        // the VBOX 3i robot module's names
        BothSystems = Melmevo | Vci,
        Vehicle = Vci,
        SL = Melmevo,

        // other modules' names (079, 105): the data (module) bus is the Melmevo bus; both buses are both flags
        DataBus = Melmevo,
        Primary = Melmevo,
        BothBuses = Melmevo | Vci,
        All = Melmevo | Vci,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        VBoxOutput = Melmevo,
        CAN1 = Melmevo,
    }
}
