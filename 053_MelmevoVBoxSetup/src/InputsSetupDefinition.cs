/*
 * Defines a packed, fixed-size input setup record for marshalling, and a Yes/No configurability
 * enum that has alternate names.
 */
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Pack = 1 with Size = 12 lays the fields out with no padding and gives a marshalled size of
    /// 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
    public struct InputsSetupDefinition
    {
        /// <summary>
        /// SizeConst fixes the marshalled element count at three.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public DigitalInputChannelSetupDefinition[] DigitalInputChannelSetup; // DIG1, 2 and DIR

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] TemperatureUnits; // External 2 and External 3

        public uint PulsesPerRevolution;
    }

    public enum IsConfigurable
    {
        Yes = 0,
        No = 1,

        // the VBOX 3i robot module's names
        Enabled = Yes,
        NotApplicable = No

    }
}
