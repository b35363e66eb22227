// Stand-in for LabSat_Library, the wrapper of the USB digital I/O board driver inside a LabSat.
// No board is ever attached: the device list is empty and every device call returns DeviceNotConnected.
using System;
using System.Text;

namespace LabSat_Library
{
    public class AIOUSB
    {
        /// <summary>Byte index of DIO port A (the FPGA data bus).</summary>
        public const uint PORTA = 0;

        /// <summary>Bit index of line 7 of port A (the FPGA ready flag).</summary>
        public const uint PORTA_7 = 7;

        /// <summary>Return code of every call made to a board that is not there.</summary>
        public const uint DeviceNotConnected = 1167;

        /// <summary>Device index returned when no board matches.</summary>
        public const uint NoDevice = uint.MaxValue;

        protected AIOUSB()
        {
        }

        public static uint ClearDevices() { return 0; }

        /// <summary>Bit mask of attached boards: none.</summary>
        public static uint GetDevices() { return 0; }

        public static uint GetDeviceBySerialNumber(ulong serialNumber) { return NoDevice; }

        public static uint ResolveDeviceIndex(uint deviceIndex) { return NoDevice; }

        public static uint CloseDevice(uint deviceIndex) { return DeviceNotConnected; }

        public static uint QueryDeviceInfo(uint deviceIndex, ref uint pid, ref uint vid, StringBuilder name, ref uint dioBytes, ref uint counters) { return DeviceNotConnected; }

        public static uint GetDeviceSerialNumber(uint deviceIndex, ref ulong serialNumber) { return DeviceNotConnected; }

        public static uint CustomEEPROMRead(uint deviceIndex, uint startAddress, ref uint dataSize, ref byte data) { return DeviceNotConnected; }

        public static uint CustomEEPROMWrite(uint deviceIndex, uint startAddress, uint dataSize, ref byte data) { return DeviceNotConnected; }

        public static uint AIOUSB_ClearFIFO(uint deviceIndex, uint mode) { return DeviceNotConnected; }

        public static uint DIO_ConfigureEx(uint deviceIndex, ref byte outMask, ref byte data, ref byte tristateMask) { return DeviceNotConnected; }

        public static uint DIO_ConfigurationQuery(uint deviceIndex, ref byte outMask, ref byte tristateMask) { return DeviceNotConnected; }

        public static uint DIO_Read1(uint deviceIndex, uint bitIndex, ref byte value) { return DeviceNotConnected; }

        public static uint DIO_Read8(uint deviceIndex, uint byteIndex, ref byte value) { return DeviceNotConnected; }

        public static uint DIO_ReadAll(uint deviceIndex, ref byte data) { return DeviceNotConnected; }

        public static uint DIO_Write1(uint deviceIndex, uint bitIndex, byte value) { return DeviceNotConnected; }

        public static uint DIO_Write8(uint deviceIndex, uint byteIndex, byte value) { return DeviceNotConnected; }

        public static uint DIO_SetStreamingBlockSize(uint deviceIndex, uint blockSize) { return DeviceNotConnected; }

        public static uint DIO_StreamSetClocks(uint deviceIndex, ref double readClockHz, ref double writeClockHz) { return DeviceNotConnected; }

        public static uint DIO_StreamOpen(uint deviceIndex, uint isRead) { return DeviceNotConnected; }

        public static uint DIO_StreamClose(uint deviceIndex) { return DeviceNotConnected; }

        public static uint DIO_StreamFrame(uint deviceIndex, uint framePoints, IntPtr frameData, ref uint bytesTransferred) { return DeviceNotConnected; }

        public static uint DIO_StreamFrame(uint deviceIndex, uint framePoints, ref short frameData, ref uint bytesTransferred) { return DeviceNotConnected; }
    }
}
