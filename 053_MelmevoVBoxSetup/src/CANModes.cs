namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the CAN Mode.
    /// </summary>
    public enum CANModes
    {
        /// <summary>
        /// Polled where the unit will request data from the module.
        /// </summary>
        [LocalizableDescription("CANModes_PolledMelmevo", typeof(Properties.BaseModulesResources))]
        PolledMelmevo = 0,

        /// <summary>
        /// Polled where the unit will request data from the module.
        /// </summary>
        [LocalizableDescription("CANModes_PolledUser", typeof(Properties.BaseModulesResources))]
        PolledUser = 1,

        /// <summary>
        /// Timed where the module transmits a block of data every block period.
        /// </summary>
        [LocalizableDescription("CANModes_Timed", typeof(Properties.BaseModulesResources))]
        Timed = 2,

        /// <summary>
        /// The module sends nothing (the ADC03 module's fallback for a mode it does not know).
        /// </summary>
        OutputDisabled = 3,

        // The ADC02 TC8 module's name for it.
        Off = OutputDisabled,

        // the FIM module's name for the timed output
        Broadcast = Timed,

        // the MIM01 module's name for the unit's own polled output (its default, which its operation modes need)
        Data3 = PolledMelmevo,

        // the CAN02 module's names
        Polled = PolledMelmevo,
        User_Polled = PolledUser,

        // the IMU04 module's names: the unit's own polled output (raw values, no scale or offset)
        // and the timed output of several messages
        Standard = PolledMelmevo,
        MultiMessage = Timed
    }
}
