using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Marshalled inline as exactly two bytes, so the array must hold two channel numbers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 2)]
    public struct CanPassThroughChannelsDefinition
    {
        /// <summary>
        /// The two Can Passthrough Channels that are output into the log.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal byte[] Channel;        
    }
}
