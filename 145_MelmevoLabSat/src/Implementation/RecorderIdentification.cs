using System;
using System.Runtime.InteropServices;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Unit identification, as read within the LabSat firmware.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RecorderIdentification
    {
        /// <summary>
        /// The hardware major version.
        /// </summary>
        public Int16 MajorVersion;

        /// <summary>
        /// The hardware minor version.
        /// </summary>
        public Int16 MinorVersion;

        /// <summary>
        /// The device serial number, e.g. "SU00000123".
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] SerialNumber;
    }
}
