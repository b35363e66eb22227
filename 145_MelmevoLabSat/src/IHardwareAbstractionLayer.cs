/*
 * Declares the low-level device operations the library relies on: enumerating devices and finding
 * them by serial number, reading and writing custom EEPROM, configuring and accessing digital I/O
 * bits and bytes, and streaming sample frames. Every per-device call takes a device index, and
 * streaming is set up with clocks and block size, opened for reading or writing, moved frame by
 * frame, then closed.
 */
namespace Melmevo.LabSat
{
    internal interface IHardwareAbstractionLayer
    {
        uint NoDeviceId { get; }

        // Device Interface
        void ClearDevices();

        uint GetDevices();

        uint GetDeviceBySerialNumber(ulong serialNumber);

        DeviceInfo QueryDeviceInfo(uint deviceIndex);

        byte[] CustomEepromRead(uint deviceIndex, uint startAddress, uint dataSize);

        void CustomEepromWrite(uint deviceIndex, uint startAddress, uint dataSize, byte[] pData);

        void ClearFifo(uint deviceIndex);

        void ClearFifo(uint deviceIndex, uint mode);

        void DioConfigureEx(uint deviceIndex, byte[] pOutMask, byte[] pData, byte[] pTristateMask);

        DioConfiguration DioConfigurationQuery(uint deviceIndex);

        ulong GetDeviceSerialNumber(uint deviceIndex);

        uint ResolveDeviceIndex(uint deviceIndex);

        // Digital I/O Interface
        bool DioRead1(uint deviceIndex, uint bitIndex);

        byte DioRead8(uint deviceIndex, uint byteIndex);

        byte[] DioReadAll(uint deviceIndex);

        void DioWrite1(uint deviceIndex, uint bitIndex, bool value);

        void DioWrite8(uint deviceIndex, uint byteIndex, byte data);

        // Streaming Interface
        void DioStreamSetClocks(uint deviceIndex, double readClockHz, double writeClockHz);

        /// <summary>
        /// The block size is given in 16-bit words, not bytes.
        /// </summary>
        void DioSetStreamingBlockSize(uint deviceIndex, int blockSizeIn16BitWords);

        void DioStreamOpen(uint deviceIndex, bool bIsRead);

        void DioStreamClose(uint deviceIndex);

        /// <summary>
        /// One overload moves frames through a native pointer and the other through a managed short
        /// array; both report the amount moved in bytesTransferred.
        /// </summary>
        void DioStreamFrame(uint deviceIndex, int framePoints, nint pFrameData, ref int bytesTransferred);

        void DioStreamFrame(uint deviceIndex, int framePoints, ref short[] pFrameData, ref int bytesTransferred);
    }
}
