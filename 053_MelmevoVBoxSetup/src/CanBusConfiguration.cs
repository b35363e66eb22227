namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Determines the CAN bus Configuration.
    /// </summary>
    public enum CanBusConfiguration : byte
    {
        // the VBOX 4 module's (091) names: the same values as below where they mean the same, new values otherwise (README)
        WithAntenna2Forwards = 4,

        /// <summary>
        /// CAN only.
        /// </summary>
        Can = 0,

        /// <summary>
        /// RS232 only.
        /// </summary>
        Rs232 = 0xFF,

        // The CAN port on the unit's own module bus or as the vehicle CAN interface; numbers chosen.
        MelmevoBus = 1,

        VCI = 2,

        // The VBOX III's CAN port when its settings byte names no configuration; number chosen.
        Off = 3,

        // the VBOX 3i robot module's name for the unit's own bus format
        MelmevoFormat = MelmevoBus,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Normal = Can,
        // the VBOX 4 setup UI's (098) names: the same values
        CAN = Can,
        RS232 = Rs232,

    }
}
