namespace Melmevo.VBox.Setup
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// This is used to determine the Dac Module's settings, this mimics DAC_FRAME_CFG_STRUCT in the DAC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 7)]
    public struct DacFrameConfigurationDefinition
    {
        /// <summary>
        /// Gets or sets the mode to set the Dac Module to, parameter MODE_TIMED, MODE_POLLED_MELMEVO or MODE_POLLED_USER.
        /// </summary>
        public byte Mode;

        /// <summary>
        /// Gets or sets the baud rate for output on canbus, parameter CAN_BAUD_250KBITS, CAN_BAUD_500KBITS, CAN_BAUD_1MBIT.						
        /// </summary>
        public byte BaudRate;

        /// <summary>
        /// Gets or sets the number of output slots for the Dac module.
        /// </summary>
        public byte Slots;

        /// <summary>
        /// Gets or sets the the period of timed can send in milliseconds.
        /// </summary>
        public ushort Timer;

        /// <summary>
        /// Mode, baud rate and slots take three bytes and the timer two, so these two padding bytes
        /// bring the packed layout to its declared size of seven. Removing or reordering fields
        /// shifts every later byte sent to the module.
        /// </summary>
        public byte Spare1;

        /// <summary>
        /// Final byte of the seven-byte layout; keep it even when unused so the marshalled size
        /// still matches.
        /// </summary>
        public byte Spare2;
    }
}
