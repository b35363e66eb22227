using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// VBox 3i Advanced Data Logging Filter Definition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 6)]
    public struct AdvancedLoggingFilterDefinition
    {
        /// <summary>
        /// Which output channel number
        /// </summary>
        public byte Channel;

        /// <summary>
        /// The value we are filtering by
        /// </summary>
        public float Value;

        /// <summary>
        /// Greater than, Greater or Equal, Less Than Or Equal or Lower than.
        /// </summary>
        public byte Condition;
    }
}
