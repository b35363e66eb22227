using System;
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The Module Definition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 7)]
    public struct OldCanModuleDefinition
    {
        /// <summary>
        /// Number of Specific Module Connected
        /// </summary>
        public Byte ModuleCount;

        /// <summary>
        /// The Array of serial numbers.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] SerialNumber;
    }
}
