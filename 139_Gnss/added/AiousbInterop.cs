using LabSat_Library;

/// <summary>
/// The calls into the LabSat's USB digital I/O board driver. They are handed to the driver wrapper
/// LabSat_Library.AIOUSB (stubs/LabSat_Library here), which has the same calls.
/// </summary>
internal static class AiousbInterop
{
    internal static uint GetDevices() => AIOUSB.GetDevices();

    internal static uint GetDeviceBySerialNumber(ulong serialNumber) => AIOUSB.GetDeviceBySerialNumber(serialNumber);

    internal static uint GetDeviceSerialNumber(uint deviceIndex, out ulong serialNumber)
    {
        serialNumber = 0;
        return AIOUSB.GetDeviceSerialNumber(deviceIndex, ref serialNumber);
    }

    internal static uint AIOUSB_CloseDevice(uint deviceIndex) => AIOUSB.CloseDevice(deviceIndex);

    internal static uint AIOUSB_CustomEEPROMRead(uint deviceIndex, uint startAddress, ref uint dataSize, ref byte data)
        => AIOUSB.CustomEEPROMRead(deviceIndex, startAddress, ref dataSize, ref data);

    internal static uint AIOUSB_CustomEEPROMWrite(uint deviceIndex, uint startAddress, uint dataSize, ref byte data)
        => AIOUSB.CustomEEPROMWrite(deviceIndex, startAddress, dataSize, ref data);

    internal static uint AIOUSB_SetStreamingBlockSize(uint deviceIndex, uint blockSize) => AIOUSB.DIO_SetStreamingBlockSize(deviceIndex, blockSize);

    internal static uint DIO_Configure(uint deviceIndex, ref byte tristate, ref byte outMask, ref byte data)
        => AIOUSB.DIO_ConfigureEx(deviceIndex, ref outMask, ref data, ref tristate);

    internal static uint DIO_Read1(uint deviceIndex, uint bitIndex, ref byte value) => AIOUSB.DIO_Read1(deviceIndex, bitIndex, ref value);

    internal static uint DIO_Read8(uint deviceIndex, uint byteIndex, ref byte value) => AIOUSB.DIO_Read8(deviceIndex, byteIndex, ref value);

    internal static uint DIO_ReadAll(uint deviceIndex, ref byte data) => AIOUSB.DIO_ReadAll(deviceIndex, ref data);

    internal static uint DIO_Write1(uint deviceIndex, uint bitIndex, byte value) => AIOUSB.DIO_Write1(deviceIndex, bitIndex, value);

    internal static uint DIO_Write8(uint deviceIndex, uint byteIndex, byte value) => AIOUSB.DIO_Write8(deviceIndex, byteIndex, value);

    internal static uint DIO_StreamSetClocks(uint deviceIndex, ref double readClockHz, ref double writeClockHz)
        => AIOUSB.DIO_StreamSetClocks(deviceIndex, ref readClockHz, ref writeClockHz);

    internal static uint DIO_StreamOpen(uint deviceIndex, uint isRead) => AIOUSB.DIO_StreamOpen(deviceIndex, isRead);

    internal static uint DIO_StreamClose(uint deviceIndex) => AIOUSB.DIO_StreamClose(deviceIndex);

    internal static uint DIO_StreamFrame(uint deviceIndex, uint framePoints, System.IntPtr frameData, uint frameSize, ref uint bytesTransferred)
        => AIOUSB.DIO_StreamFrame(deviceIndex, framePoints, frameData, ref bytesTransferred);
}
