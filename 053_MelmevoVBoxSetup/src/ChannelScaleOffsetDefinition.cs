using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Structure of Scale and Offset for Can 
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
    public struct ChannelScaleOffsetDefinition
    {
        /// <summary>
        /// Scale for Can Analouge Calibration
        /// </summary>
        public float Scale;

        /// <summary>
        /// Offset for Can Analouge Calibration
        /// </summary>
        public float Offset;
    }    
}
