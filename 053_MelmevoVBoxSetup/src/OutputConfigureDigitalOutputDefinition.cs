using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The informnation relative to the Digital output
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 24)]
    public struct OutputConfigureDigitalOutputDefinition
    {
        /// <summary>
        /// The Constant1 This is relatif to the Patent reference : RLBXPATENT-35.  Component - input1
        /// </summary>
        public uint Constant1;

        /// <summary>
        /// The Constant2 This is relatif to the Patent reference : RLBXPATENT-35.  Component - input 5
        /// </summary>
        public uint Constant2;

        /// <summary>
        /// The Minimum Speed at which the PWM will work. Theorical information for the setup user.
        /// </summary>
        public float MinimumSpeed;

        /// <summary>
        /// The Maximum Speed at which the PWM will work. Theorical information for the setup user.
        /// </summary>
        public float MaximumSpeed;

        /// <summary>
        /// The value of the Live Data test. Relative to Live data.
        /// </summary>
        public float TestValue;

        /// <summary>
        /// The Channel Sample.
        /// </summary>
        public ExternalOutputChannel ChannelNumber;
    }
}
