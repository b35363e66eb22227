using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The informnation relative to the Analogue output
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct OutputConfigureAnalogueOutputDefinition
    {
        /// <summary>
        /// The theorical scale of the output.
        /// </summary>
        public float Scale;

        /// <summary>
        /// The theorical offset of the analogue output.
        /// </summary>
        public float Offset;

        /// <summary>
        /// The test value associate for the live data.
        /// </summary>
        public float TestValue;

        /// <summary>
        /// The Channel number for the analogue output.
        /// </summary>
        public ExternalOutputChannel ChannelNumber;
    }
}
