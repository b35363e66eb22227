using Melmevo.Gnss;
using Melmevo.Gnss.LabSat2RT;

/// <summary>
/// Addresses of the LabSat 2 RT registers that the controller reads and writes through the device's
/// addressed byte sequences (DeviceSession.ReadSequence/WriteSequence). The device's register map is not in
/// the tree: these values are chosen here, once, and the README lists them.
/// </summary>
internal static class DeviceRegisters
{
    /// <summary>Two bytes, high byte first: the firmware version.</summary>
    internal const int FirmwareVersion = 0x00;

    /// <summary>One byte of status bits; bit 0 is set when an external reference clock is present.</summary>
    internal const int Status = 0x02;

    /// <summary>Five bytes: data format, band of channel 1, band of channel 2, play flags, reference clock.</summary>
    internal const int ChannelDetails = 0x04;
}

/// <summary>
/// Reads the LabSat 2 RT's identity registers.
/// </summary>
internal sealed class DeviceReader
{
    private readonly DeviceSession device;

    internal DeviceReader(DeviceSession device)
    {
        this.device = device;
    }

    internal int FirmwareVersion
    {
        get
        {
            byte[] data = device.ReadSequence(DeviceRegisters.FirmwareVersion, 2);
            return (data[0] << 8) | data[1];
        }
    }
}

/// <summary>
/// Reads the LabSat 2 RT's status register.
/// </summary>
internal sealed class DeviceStatus
{
    private readonly DeviceSession device;

    internal DeviceStatus(DeviceSession device)
    {
        this.device = device;
    }

    /// <summary>1 when an external reference clock is present, else 0.</summary>
    internal byte ReferenceClockAvailable => (byte)(device.ReadSequence(DeviceRegisters.Status, 1)[0] & 1);
}

/// <summary>
/// Writes how the LabSat 2 RT plays: the data format, the band of each channel, the play flags and the
/// reference clock, in one write (UpdateChannelDetails).
/// </summary>
internal sealed class ConfigWriter
{
    private const byte AlwaysPlayingFlag = 1;
    private const byte OneShotModeFlag = 2;

    private readonly DeviceSession device;

    internal ConfigWriter(DeviceSession device)
    {
        this.device = device;
    }

    internal SampleRate DataFormat { get; set; }

    internal ChannelBand Band1 { get; set; }

    internal ChannelBand Band2 { get; set; }

    internal bool AlwaysPlaying { get; set; }

    internal bool OneShotMode { get; set; }

    internal ReferenceClock ReferenceClock { get; set; }

    internal void UpdateChannelDetails()
    {
        byte flags = (byte)((AlwaysPlaying ? AlwaysPlayingFlag : 0) | (OneShotMode ? OneShotModeFlag : 0));
        device.WriteSequence(DeviceRegisters.ChannelDetails, new[] { (byte)DataFormat, (byte)Band1, (byte)Band2, flags, (byte)ReferenceClock });
    }
}
