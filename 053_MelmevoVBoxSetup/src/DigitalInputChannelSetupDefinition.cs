namespace Melmevo.VBox.Setup
{
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This struct mimics DIGITAL_INPUT_STRUCT in DIGITAL_INPUT_UPDATER.
    /// elements to the DIGITAL_INPUT_STRUCT which were not being used to remove the warnings that these were not used.
    /// Changed the datatype from float to int, it is only used to store an int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 2)]
    public struct DigitalInputChannelSetupDefinition
    {
        /// <summary>
        /// this is used to set up the mode of the digital input 
        /// 0=none, 1=frequency, 2=speed mode 2, 3=ADC reference for sigma delta, 4 = disabled, 5= rpm.
        /// </summary>
        public byte Mode;

        /// <summary>
        /// Used only in frequency mode to specify the edge triggering, Falling = 1, Rising = 2.
        /// </summary>
        public byte Edge;
    }
}
