using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// VBox 3i analogue output definition.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 13)]
    public struct VBox3AnalogueOutputDefinition
    {
        /// <summary>
        /// Byte 0 - 3     Scale applied, output = (input x scale) + offset.
        /// </summary>
        public float Scale;

        /// <summary>
        /// Byte 4 - 7     Offset applied, output = (input x scale) + offset.
        /// </summary>
        public float Offset;

        /// <summary>
        /// Byte 8 - 11    Test value of channel (if test running), else 0.0f.
        /// </summary>
        public float TestValue;

        /// <summary>
        /// Byte 12        Channel number.
        /// </summary>
        public byte ChannelNumber;
    }
}
