namespace Melmevo.LabSat
{
    /// <summary>
    /// Represents a structure used when reading the feature set, transfer rates, and physical 
    /// characteristics of a device.
    /// </summary>
    internal struct DioConfiguration
    {
        /// <summary>
        /// A user-allocated byte array with one element for each byte of DIO on the device.
        /// </summary>
        public byte[] OutMask;

        /// <summary>
        /// A user-allocated byte array with one element for each byte of DIO on the device.
        /// </summary>
        public byte[] TristateMask;
    }
}
