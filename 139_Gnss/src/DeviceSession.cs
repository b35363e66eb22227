/*
 * Wraps one opened AIOUSB digital I/O device handle and drives a small parallel bus over it. Three
 * single lines carry a bus address, the eight-line port 0 carries a data byte, and single strobe
 * lines are pulsed. Static helpers scan the present-device bit mask, keep at most one session and
 * close every other present handle. The public operations (Configure, ResetState, Start, Recover,
 * ReadSequence, WriteSequence) are built from the private bus primitives, and bus commands are
 * repeated through SendWithRetries until CheckSend sees an acknowledge. Stream frames go into a
 * single pinned static buffer that every session shares.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Melmevo.DataTypes;

/// <summary>
/// Owns one device handle, and Dispose closes it at most once. Almost every member first sets the
/// port direction through Tristate, so a call never depends on the direction a previous call left
/// behind.
/// </summary>
internal sealed class DeviceSession : IDisposable
{
    private readonly uint _handle;
    private static readonly string[] _devicesWithRadioIp;
    /// <summary>
    /// Holds the length of the longest accepted name, so one EEPROM read covers a prefix compare
    /// against every name. The two names have 8 and 10 characters, which gives 10.
    /// </summary>
    private static readonly uint _deviceWithRadioIpNameMaxLength;
    private readonly double _currentLatency;
    /// <summary>
    /// Sets how long CheckSend polls for an acknowledge. WriteSequence changes it for some
    /// addresses and then resets it to this value.
    /// </summary>
    private int _captureTimeOut_ms = ResourceArrays.GetIntElement(74);

    /// <summary>
    /// The array is allocated pinned, and its MemoryHandle is kept in a static field, so the raw
    /// address in _infoBufferAddress stays fixed for native stream calls.
    /// </summary>
    private static readonly Memory<byte> _infoBuffer;
    private static readonly MemoryHandle _infoBufferHandle;
    private static readonly IntPtr _infoBufferAddress;

    internal const int BufferSize = 65536;
    internal static readonly TimeSpan LatencyOffset;
    private readonly SingleCallGuard _disposeHasBeenCalled;

    static unsafe DeviceSession()
    {
        _devicesWithRadioIp = ["LabSat 4", "LabSat 200"];
        _deviceWithRadioIpNameMaxLength = _devicesWithRadioIp.Select(name => (uint)name.Length).Max();
        _infoBuffer = GC.AllocateUninitializedArray<byte>(ResourceArrays.GetIntElement(82), pinned: true);
        _infoBufferHandle = _infoBuffer.Pin();
        _infoBufferAddress = (IntPtr)_infoBufferHandle.Pointer;
        LatencyOffset = TimeSpan.FromMilliseconds(ResourceArrays.GetDoubleElement(9));
    }

    private DeviceSession(in uint deviceHandle)
    {
        _disposeHasBeenCalled = new SingleCallGuard();
        _handle = deviceHandle;
        AiousbInterop.DIO_StreamSetClocks(deviceHandle, ref _currentLatency, ref _currentLatency);
        Tristate = false;
        // When the first byte of the shared buffer is zero, the whole buffer is set to 0xFF bytes,
        // filled 8 bytes at a time as longs.
        if (_infoBuffer.Span[0] == 0)
        {
            MemoryMarshal.Cast<byte, long>(_infoBuffer.Span).Fill(-1);
        }
    }

    internal static IntPtr BufferAddress => _infoBufferAddress;

    private bool Tristate
    {
        // The property is write-only. Each assignment reconfigures the port through
        // ConfigureTristate, so setting it is a device call and not a cached flag.
        set => ConfigureTristate((byte)(value ? ResourceArrays.GetIntElement(27) : ResourceArrays.GetIntElement(28)));
    }

    /// <summary>
    /// The first present device that passes DeviceWorks becomes the session. Every other present
    /// device is closed. For a mask of 0b0110, device 1 is checked first and, if it works, device 2
    /// is closed without a check because session is no longer null.
    /// </summary>
    private static DeviceSession? SelectIpDeviceThatWorks()
    {
        DeviceSession? session = null;
        var devicesBitFlags = AiousbInterop.GetDevices();

        for (uint device = 0; device < (uint)ResourceArrays.GetIntElement(26); device++)
        {
            if ((devicesBitFlags & (1 << (int)device)) != 0)
            {
                if (session is null && DeviceWorks(in device))
                {
                    session = new DeviceSession(in device);
                }
                else
                {
                    AiousbInterop.AIOUSB_CloseDevice(device);
                }
            }
        }

        return session;
    }

    /// <summary>
    /// A serial number of 0 means the first working device is chosen automatically. Otherwise every
    /// present device except the one matching the serial is closed. When the returned index is not
    /// below the device count, no session is built and null is returned.
    /// </summary>
    public static DeviceSession? Open(in ulong serialDeviceNumber)
    {
        if (serialDeviceNumber == 0)
        {
            return SelectIpDeviceThatWorks();
        }

        var deviceFlags = AiousbInterop.GetDevices();
        var selected = AiousbInterop.GetDeviceBySerialNumber(serialDeviceNumber);

        for (uint device = 0; device < (uint)ResourceArrays.GetIntElement(26); device++)
        {
            if (((deviceFlags & (1 << (int)device)) != 0) && device != selected)
            {
                AiousbInterop.AIOUSB_CloseDevice(device);
            }
        }

        return selected < (uint)ResourceArrays.GetIntElement(26) ? new DeviceSession(in selected) : null;
    }

    /// <summary>
    /// Each present device is checked and then closed whether or not it qualified. A serial number
    /// is listed only when DeviceWorks passes and the serial read returns status 0.
    /// </summary>
    public static ulong[] ListDevices()
    {
        var outputList = new List<ulong>();

        var deviceIdentifiers = AiousbInterop.GetDevices();
        for (uint device = 0; device < (uint)ResourceArrays.GetIntElement(26); device++)
        {
            if ((deviceIdentifiers & (1 << (int)device)) == 0)
            {
                continue; //not in list
            }

            if (DeviceWorks(in device) && AiousbInterop.GetDeviceSerialNumber(device, out var serialNumber) == 0)
            {
                outputList.Add(serialNumber);
            }

            AiousbInterop.AIOUSB_CloseDevice(device);
        }

        return [.. outputList];
    }

    /// <summary>
    /// Reads the current control byte and changes only the band, shared-clear and output-level
    /// bits. The result goes back through the mask from resource element 80, so bits outside that
    /// mask are written as zero.
    /// </summary>
    internal void Configure(in bool band1Enabled, in bool band2Enabled, OutputLevel outputLevel)
    {
        byte control = ReadControlRegister();

        if (band1Enabled)
        {
            control = (byte)(control & ResourceArrays.GetIntElement(75));
        }
        else
        {
            control = (byte)(control | ResourceArrays.GetIntElement(10));
        }
        if (band2Enabled)
        {
            control = (byte)(control & ResourceArrays.GetIntElement(76));
        }
        else
        {
            control = (byte)(control | 2);
        }

        control = (byte)(control & ResourceArrays.GetIntElement(77));
        control = (byte)(control & ResourceArrays.GetIntElement(78));

        if (outputLevel == OutputLevel.Normal)
        {
            control = (byte)(control & ResourceArrays.GetIntElement(79));
        }
        else
        {
            control = (byte)(control | ResourceArrays.GetIntElement(26));
        }

        WriteControlRegister(control, (byte)ResourceArrays.GetIntElement(80));
    }

    /// <summary>
    /// Pulses the control register: first with extra bits set, then with bits cleared, then the
    /// original value is restored. All three writes use the same mask.
    /// </summary>
    internal void ResetState()
    {
        byte current = ReadControlRegister();

        WriteControlRegister((byte)(current | ResourceArrays.GetIntElement(30)), (byte)ResourceArrays.GetIntElement(80));
        WriteControlRegister((byte)(current & ResourceArrays.GetIntElement(81)), (byte)ResourceArrays.GetIntElement(80));
        WriteControlRegister(current, (byte)ResourceArrays.GetIntElement(80));
    }

    /// <summary>
    /// A stream that may already be open is closed first. Any exception from that close is ignored,
    /// so Start also works when no stream is open.
    /// </summary>
    internal void Start()
    {
        try
        {
            AiousbInterop.DIO_StreamClose(_handle);
        }
        catch (Exception)
        {
        }

        byte ready = 0;
        AiousbInterop.DIO_Read1(_handle, (uint)ResourceArrays.GetIntElement(12), ref ready);
        // A non-zero ready line means pending data. The code writes 1 to the control address,
        // drains one stream frame and writes 0, and only then reopens the stream.
        if (ready != 0)
        {
            SetAddress((uint)ResourceArrays.GetIntElement(22));
            WriteBus(1);
            ResetBusLines();
            FlushStream(1);
            SetAddress((uint)ResourceArrays.GetIntElement(22));
            WriteBus(0);
        }

        ResetBusLines();
        AiousbInterop.AIOUSB_SetStreamingBlockSize(_handle, (uint)ResourceArrays.GetIntElement(17));
        AiousbInterop.DIO_StreamOpen(_handle, 0);
    }

    /// <summary>
    /// Returns true only when the native call returns 0 and a full frame was transferred. The frame
    /// size comes from the same resource element that sizes the shared buffer, so that buffer fits
    /// one frame.
    /// </summary>
    internal bool Probe(in IntPtr buffer)
    {
        uint bufferContentLength = 0;
        var result = AiousbInterop.DIO_StreamFrame(_handle, 2, buffer, (uint)ResourceArrays.GetIntElement(82), ref bufferContentLength);
        return result == 0 && (int)bufferContentLength == ResourceArrays.GetIntElement(82);
    }

    /// <summary>
    /// If the ready line reads 0, frames are only drained. Otherwise the control byte is saved, 1
    /// is written, frames are drained, and the saved byte is restored under the mask from element
    /// 83.
    /// </summary>
    internal void Recover()
    {
        AiousbInterop.DIO_StreamClose(_handle);

        byte ready = 0;
        AiousbInterop.DIO_Read1(_handle, (uint)ResourceArrays.GetIntElement(12), ref ready);
        if (ready == 0)
        {
            FlushStream(ResourceArrays.GetIntElement(10));
            return;
        }

        byte current = ReadControlRegister();
        Tristate = false;
        SetAddress((uint)ResourceArrays.GetIntElement(22));
        WriteBus(1);
        FlushStream(ResourceArrays.GetIntElement(10));
        WriteControlRegister(current, (byte)ResourceArrays.GetIntElement(83));
    }

    /// <summary>
    /// Reads the name bytes from EEPROM address 0 and accepts the device when their prefix matches
    /// any listed name, either as written or upper-cased. A failed read gives null, which matches
    /// nothing.
    /// </summary>
    private static bool DeviceWorks(in uint device)
    {
        var deviceName = ReadEeprom(device, 0, _deviceWithRadioIpNameMaxLength);

        return _devicesWithRadioIp.Any(name => DeviceNameMatches(deviceName, name) || DeviceNameMatches(deviceName, name.ToUpperInvariant()));
    }

    /// <summary>
    /// Length is passed by reference, so the native call may change it, but the returned array
    /// keeps its allocated size. Any non-zero status gives null.
    /// </summary>
    private static byte[]? ReadEeprom(in uint device, in uint address, uint length)
    {
        byte[] data = new byte[(int)length];
        if (AiousbInterop.AIOUSB_CustomEEPROMRead(device, address, ref length, ref data[0]) != 0)
        {
            return null;
        }
        return data;
    }

    /// <summary>
    /// Compares only the first name.Length bytes. For example, 10 bytes read against an 8-character
    /// name copies 8 bytes and compares them with the name's ASCII bytes. A shorter or null buffer
    /// never matches.
    /// </summary>
    private static bool DeviceNameMatches(byte[]? deviceName, string name)
    {
        int nameLength = name.Length;
        if (deviceName is null || deviceName.Length < nameLength)
        {
            return false;
        }
        byte[] namePart;
        if (deviceName.Length == nameLength)
        {
            namePart = deviceName;
        }
        else
        {
            namePart = new byte[nameLength];
            Array.Copy(deviceName, namePart, nameLength);
        }

        return Encoding.ASCII.GetBytes(name).SequenceEqual(namePart);
    }

    /// <summary>
    /// The current port state read by DIO_ReadAll is passed as the second configuration buffer, and
    /// a zero-filled buffer as the third.
    /// </summary>
    private void ConfigureTristate(byte tristate)
    {
        byte[] outMask = new byte[ResourceArrays.GetIntElement(10)];
        AiousbInterop.DIO_ReadAll(_handle, ref outMask[0]);
        byte[] data = new byte[ResourceArrays.GetIntElement(10)];
        AiousbInterop.DIO_Configure(_handle, ref tristate, ref outMask[0], ref data[0]);
    }

    private byte ReadControlRegister()
    {
        Tristate = true;
        SetAddress((uint)ResourceArrays.GetIntElement(22));
        return ReadBus();
    }

    /// <summary>
    /// The default mask 191 is 0b1011_1111, which clears bit 6 of every written value.
    /// </summary>
    private void WriteControlRegister(in byte value, in byte mask = 191)
    {
        Tristate = false;
        SetAddress((uint)ResourceArrays.GetIntElement(22));
        WriteBus((byte)(value & mask));
    }

    private void ResetBusLines()
    {
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(16), 1);
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(27), 1);
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(12), 0);
    }

    /// <summary>
    /// Spreads the low three address bits over three lines, lowest bit first. For example, address
    /// 5 (binary 101) writes 1, 0, 1.
    /// </summary>
    private void SetAddress(in uint address)
    {
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(73), (byte)(address & 1));
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(84), (byte)((address >> 1) & 1));
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(9), (byte)((address >> 2) & 1));
    }

    /// <summary>
    /// The read happens between driving the strobe line low and returning it high.
    /// </summary>
    private byte ReadBus()
    {
        Tristate = true;
        byte value = 0;
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(27), 0);
        AiousbInterop.DIO_Read8(_handle, 0, ref value);
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(27), 1);
        return value;
    }

    /// <summary>
    /// The byte is placed on port 0 before the strobe is pulsed low and then high, so the device
    /// latches a settled value.
    /// </summary>
    private void WriteBus(in byte value)
    {
        Tristate = false;
        AiousbInterop.DIO_Write8(_handle, 0, value);
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(16), 0);
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(16), 1);
    }

    /// <summary>
    /// The read status is not checked, so the returned array always has the requested length.
    /// </summary>
    internal byte[] ReadBlock(in int address, in int length)
    {
        uint dataSize = (uint)length;
        byte[] data = new byte[length];
        AiousbInterop.AIOUSB_CustomEEPROMRead(_handle, (uint)address, ref dataSize, ref data[0]);
        return data;
    }

    internal void WriteBlock(in int address, byte[] data)
    {
        AiousbInterop.AIOUSB_CustomEEPROMWrite(_handle, (uint)address, (uint)data.Length, ref data[0]);
    }

    /// <summary>
    /// Length must be at least 1, because data[0] is always filled. The first byte comes back with
    /// the addressed read command, and each later byte needs an acknowledged next-byte request
    /// before the data address is read.
    /// </summary>
    internal byte[] ReadSequence(in int address, in int length)
    {
        byte[] data = new byte[length];
        data[0] = SendReadLegacyCommand(in address);
        for (int byteNo = 1; byteNo < length; byteNo += 1)
        {
            SendWithRetries(RequestNextByte);
            SetAddress((uint)ResourceArrays.GetIntElement(29));
            data[byteNo] = ReadBus();
        }
        return data;
    }

    /// <summary>
    /// For addresses in the inclusive range given by elements 69 and 85, CheckSend uses the timeout
    /// from element 86 while this write runs. An empty array sends nothing.
    /// </summary>
    internal void WriteSequence(in int address, byte[] data)
    {
        if (address >= ResourceArrays.GetIntElement(69) && address <= ResourceArrays.GetIntElement(85))
        {
            _captureTimeOut_ms = ResourceArrays.GetIntElement(86);
        }

        if (data.Length != 0)
        {
            SendLegacyFileChunk(in address, data[0]);

            for (int i = 1; i < data.Length; i++)
            {
                // The lambda captures i but runs synchronously inside SendWithRetries before i
                // advances, so every retry resends the same byte.
                SendWithRetries(() =>
                {
                    SetAddress((uint)ResourceArrays.GetIntElement(29));
                    WriteBus(data[i]);
                    SetAddress((uint)ResourceArrays.GetIntElement(21));
                    WriteBus((byte)ResourceArrays.GetIntElement(12));
                });
            }
        }

        _captureTimeOut_ms = ResourceArrays.GetIntElement(74);
    }

    private byte SendReadLegacyCommand(in int address)
    {
        // The shift selects the high part, and the byte cast keeps only the low 8 bits of the
        // address.
        byte high = (byte)(address >> ResourceArrays.GetIntElement(12));
        byte low = (byte)address;
        SendWithRetries(() =>
        {
            SetAddress((uint)ResourceArrays.GetIntElement(8));
            WriteBus(high);
            SetAddress((uint)ResourceArrays.GetIntElement(10));
            WriteBus(low);
            SetAddress((uint)ResourceArrays.GetIntElement(21));
            WriteBus((byte)ResourceArrays.GetIntElement(69));
        });
        SetAddress((uint)ResourceArrays.GetIntElement(29));
        return ReadBus();
    }

    private void SendLegacyFileChunk(in int address, byte data)
    {
        byte high = (byte)(address >> ResourceArrays.GetIntElement(12));
        byte low = (byte)address;
        SendWithRetries(() =>
        {
            SetAddress((uint)ResourceArrays.GetIntElement(8));
            WriteBus(high);
            SetAddress((uint)ResourceArrays.GetIntElement(10));
            WriteBus(low);
            SetAddress((uint)ResourceArrays.GetIntElement(29));
            WriteBus(data);
            SetAddress((uint)ResourceArrays.GetIntElement(21));
            WriteBus((byte)ResourceArrays.GetIntElement(26));
        });
    }

    /// <summary>
    /// Runs the action and checks for an acknowledge up to the count from element 8, returning on
    /// the first success. When every attempt fails, a TimeoutException is thrown.
    /// </summary>
    private void SendWithRetries(Action action)
    {
        int i = 0;
        while (i < ResourceArrays.GetIntElement(8))
        {
            action();
            if (CheckSend())
            {
                return;
            }

            i += 1;
        }

        throw new TimeoutException("The device did not acknowledge the bus command.");
    }

    private bool CheckSend()
    {
        Tristate = true;
        SetAddress((uint)ResourceArrays.GetIntElement(21));
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(27), 0);
        int loops = 0;
        while (true)
        {
            byte receiveData = 0;
            AiousbInterop.DIO_Read1(_handle, (uint)ResourceArrays.GetIntElement(22), ref receiveData);
            if (receiveData != 0)
            {
                break;
            }

            Thread.Sleep(2);
            // Each pass adds 2 to loops, through the post-increment and then the += 1, and sleeps
            // 2 ms. A timeout of T therefore allows about T/2 passes, roughly T ms in total.
            if (loops++ > _captureTimeOut_ms)
            {
                return false;
            }
            loops += 1;
        }
        AiousbInterop.DIO_Write1(_handle, (uint)ResourceArrays.GetIntElement(27), 1);
        return true;
    }

    /// <summary>
    /// Reads and discards frameCount frames into the shared buffer, and every native status is
    /// ignored. The stream is closed again before returning.
    /// </summary>
    private void FlushStream(in int frameCount)
    {
        AiousbInterop.AIOUSB_SetStreamingBlockSize(_handle, (uint)ResourceArrays.GetIntElement(17));
        AiousbInterop.DIO_StreamOpen(_handle, 0);
        uint bytesTransferred = 0;
        for (int frame = 0; frame < frameCount; frame += 1)
        {
            AiousbInterop.DIO_StreamFrame(_handle, 2, _infoBufferAddress, (uint)ResourceArrays.GetIntElement(82), ref bytesTransferred);
        }
        AiousbInterop.DIO_StreamClose(_handle);
    }

    private void RequestNextByte()
    {
        SetAddress((uint)ResourceArrays.GetIntElement(21));
        WriteBus((byte)ResourceArrays.GetIntElement(25));
    }

    public bool IsAlreadyCalled => _disposeHasBeenCalled.AlreadyCalled;

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The guard makes a second Dispose call return at once, so the handle is closed only once.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_disposeHasBeenCalled.CheckAlreadyCalled())
        {
            return;
        }
        if (disposing)
        {
            AiousbInterop.AIOUSB_CloseDevice(_handle);
        }
    }
}
