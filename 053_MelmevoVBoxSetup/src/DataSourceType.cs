namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is an overarching enum determining what data is coming from which slot.
    /// Note that not all slots can be used by certain modules.
    /// </summary>
    public enum DataSourceType
    {
        /// <summary>
        /// Unassigned slot, slot cannot be used to read data from a module.
        /// </summary>
        Unassigned = 0,

        /// <summary>
        /// If a analogue module has been added, this is used to read data from that.
        /// </summary>
        Analogue = 1,

        /// <summary>
        /// If a digital IO module was connected we refer to this for the second digital input.
        /// </summary>
        DigitalInput3 = 2,

        /// <summary>
        /// If a digital IO module was connected we refer to this for the first digital input.
        /// </summary>
        DigitalInput2 = 3,

        /// <summary>
        /// If a digital IO module was connected we refer to this for the zero digital input.
        /// </summary>
        DigitalInput1 = 4,

        /// <summary>
        /// If a thermocouple module is connected we use this slot.
        /// </summary>
        Thermocouple = 5,

        /// <summary>
        /// If a VCI module is connected we identify the slot with this data source.
        /// </summary>
        Vci = 6,

        /// <summary>
        /// If the VCI module is using the ObdIIChannel we're already using the VCI slot so need another lookup to load this.
        /// </summary>
        ObdII = 7,
    }
}
