namespace Melmevo.VBox.Setup
{
    using System;

    /// <summary>
    /// Determines the CAN Chip Type.
    /// </summary>
    public enum CanChipType
    {
        /// <summary>
        /// The Can chip is an Intel Chip.
        /// </summary>
        Intel = 0,

        /// <summary>
        /// The Can chip is an STR73 Chip.
        /// </summary>
        Str73 = 1,

        /// <summary>
        /// The Can chip is an MPC5200 Ms-Can.
        /// </summary>
        Mpc5200MsCan = 2,

        /// <summary>
        /// Unknown chip type. This is used as a base for the Calibration class.
        /// </summary>
        Unknown = 3,

        // The DAC module's controller: its bit timing registers count time quanta of two clock
        // periods, as the Intel controller's do.
        Mcp2515 = Intel,
        MCP2515 = Mcp2515,
        CAN_MCP2515 = Mcp2515,

        // The VBOX Micro's controller (its VCI bus, 48 MHz clock); the standard rates' register
        // values for it are not in the tree, so its timing is worked out from the registers only.
        RCLX33160 = 4,

        // The VBOX II's controller, whose bus timing registers are the Intel controller's.
        SJA1000 = Intel,

        // The VBOX III's controller (16 MHz clock), whose bus timing registers are the Intel controller's.
        CAN = Intel,

        // the VBOX 3i robot module's controller, whose registers are the Intel controller's
        DeviceNET = Intel,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Internal = Intel,

    }
}
