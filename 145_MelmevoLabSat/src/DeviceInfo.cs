using System.Security.Permissions;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Represents a structure used when reading the feature set, transfer rates, and physical 
    /// characteristics of a device.
    /// </summary>
    internal struct DeviceInfo
    {
        /// <summary>
        /// Features supported by the device.  This value can be one or more
        /// feature flags combined by a Boolean OR operation.
        /// </summary>
        public int Counters;

        /// <summary>
        /// Maximum number of DIO device bytes in this instance. If no digital
        /// I/O is available with this device, then this value will be zero.
        /// </summary>
        public int DioBytes;

        /// <summary>
        /// String representing the device name.
        /// </summary>
        public string Name;

        /// <summary>
        /// Device product identifier.
        /// </summary>
        public int Pid;
    }
}
