using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Buffer definition for the generic CAN Frequency output.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
    public struct OutputConfigureFrequencyDefinition
    {
        /// <summary>
        /// Byte 0 - 3 The upper constant to calculate the new frequency. (4 bytes)
        /// </summary>
        public uint NewFrequencyConstant1;

        /// <summary>
        /// Byte 4 - 7 The lower constant to calculate the new frequency. (4 bytes)
        /// </summary>
        public uint NewFrequencyConstant2;

        /// <summary>
        /// Output Frequency Minimum Speed (KPH)
        /// 2 Bytes
        /// </summary>
        public ushort NewFrequencyMinSpeed;

        /// <summary>
        /// Output Frequency Maximum Speed (KPH)
        /// 2 Bytes
        /// </summary>
        public ushort NewFrequencyMaxSpeed;
    }
}
