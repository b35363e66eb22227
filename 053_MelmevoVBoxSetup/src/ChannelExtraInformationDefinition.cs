namespace Melmevo.VBox.Setup
{
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This definition is added to the end of the struct for CAN Custom Mode and RS232 Custom Mode. It is used to determine if the channel is active, inactive, force value, multiplexed etc.
    /// This is exactly the same as the STR7 definition. The fifth value in the array isn't sent over RS232 Melmevo Custom Mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
    public struct ChannelExtraInformationDefinition
    {
        /// <summary>
        /// there are 5 bytes here the first 4 are for controlling how the channel is handled the fifth one is just currently an unused 8 bit field (set to zero) the status field field is for checking the data we got back from the module is still current the top byte is used for setting defines such a Per cent and extended text if required.
        /// Bit 7	=	EE means that this word is reserved for extended information 7F means that this channel is flagged for replacement by future force values 0x40 value is a follow on from the last channel
        /// Bit 6	=	1F if set this is the end of a packet of force values (EF) or the last portion of text
        /// Bit 5	=	8S	if set this mean that the symbols S = % means convert the value into a percentage using the channels max/min, S = extended ASCII string
        /// Bit 4	=   16 Bit value rather than 8 Bit value
        /// Bit 3	=	Empty
        /// Bit 2	=	Empty
        /// Bit 1	=	x	After you have collected the channel set this to 0
        /// Bit 0	=	R	after you have collected the channel set this to 0.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ushort[] ExtraInfo;

        /// <summary>
        /// field is for checking the data we got back from the module is still current.
        /// </summary>
        public ushort Status;
    }
}
