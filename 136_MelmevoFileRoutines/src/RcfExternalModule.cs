/*
 * Describes an external module and its data block, where each constructor copies the arrays it
 * receives so that a newly built value owns its buffers. RcfExternalModule wraps an
 * RcfInternalVci, which copies two byte arrays and rebuilds every channel; each channel keeps one
 * of two extra-info arrays. Copying a built struct by value still shares those arrays.
 */
namespace Melmevo.FileRoutines;
public struct RcfExternalModule
{
    public readonly short UnitType;
    public readonly byte Subtye;
    public readonly int SerialNumber;
    public readonly RcfInternalVci Data;

    public RcfExternalModule(short unitType, byte subType, int serialNumber, RcfInternalVci data)
    {
        UnitType = unitType;
        Subtye = subType;
        SerialNumber = serialNumber;
        // The data is rebuilt from its parts rather than assigned. A default data argument has
        // null arrays and throws NullReferenceException in the copy loops.
        Data = new RcfInternalVci(data.ExtraData, data.ModuleData, data.Channels);
    }

    public RcfExternalModule(RcfExternalModule module)
    {
        UnitType = module.UnitType;
        Subtye = module.Subtye;
        SerialNumber = module.SerialNumber;
        Data = new RcfInternalVci(module.Data);
    }
}

public struct RcfInternalVci
{
    public readonly byte[] ExtraData;
    public readonly byte[] ModuleData;
    public readonly RcfInternalVciChannel[] Channels;

    /// <summary>
    /// Name and Units are passed on as the same string references; only the arrays are copied.
    /// </summary>
    internal RcfInternalVci(byte[] extraData, byte[] moduleData, RcfInternalVciChannel[] channels)
    {
        ExtraData = new byte[extraData.Length];
        for (int i = 0; i < extraData.Length; i++)
        {
            ExtraData[i] = extraData[i];
        }
        ModuleData = new byte[moduleData.Length];
        for (int i = 0; i < moduleData.Length; i++)
        {
            ModuleData[i] = moduleData[i];
        }
        Channels = new RcfInternalVciChannel[channels.Length];
        for (int i = 0; i < channels.Length; i++)
        {
            // Only one extra-info array carries over: ExtraInfo if it has entries, otherwise
            // ApiExtraInfo. For example, a channel with 2 ExtraInfo values and 4 ApiExtraInfo
            // bytes comes out with ApiExtraInfo empty.
            Channels[i] = channels[i].ExtraInfo.Length != 0
                ? new RcfInternalVciChannel(channels[i].Name, channels[i].Units, channels[i].Scale, channels[i].Offset, channels[i].DataType, channels[i].ExtraInfo, channels[i].Status, channels[i].IsSendOverSerial, channels[i].IsSendOverCan)
                : new RcfInternalVciChannel(channels[i].Name, channels[i].Units, channels[i].Scale, channels[i].Offset, channels[i].DataType, channels[i].ApiExtraInfo, channels[i].Status, channels[i].IsSendOverSerial, channels[i].IsSendOverCan);
        }
    }

    internal RcfInternalVci(RcfInternalVci data)
    : this(data.ExtraData, data.ModuleData, data.Channels)
    { }
}

public struct RcfInternalVciChannel
{
    public readonly string Name;
    public readonly string Units;
    public readonly float Scale;
    public readonly float Offset;
    public readonly byte DataType;
    public readonly ushort[] ExtraInfo;
    public readonly byte[] ApiExtraInfo;
    /// <summary>
    /// No constructor takes this as a parameter; the private constructor sets it to 1024 on every
    /// path.
    /// </summary>
    public readonly uint GroupPollId;
    public readonly ushort Status;
    public readonly bool IsSendOverSerial;
    public readonly bool IsSendOverCan;

    /// <summary>
    /// The chained private constructor first sets both extra arrays empty, then this body replaces
    /// ExtraInfo with a copy. The argument array's element type chooses between this overload and
    /// the byte one.
    /// </summary>
    internal RcfInternalVciChannel(string name, string units, float scale, float offset, byte dataType, ushort[] extraInfo, ushort status, bool isSendOverSerial, bool isSendOverCan)
        : this(name, units, scale, offset, dataType, status, isSendOverSerial, isSendOverCan)
    {
        ExtraInfo = new ushort[extraInfo.Length];
        for (int i = 0; i < extraInfo.Length; i++)
        {
            ExtraInfo[i] = extraInfo[i];
        }
    }

    internal RcfInternalVciChannel(string name, string units, float scale, float offset, byte dataType, byte[] extraInfo, ushort status, bool isSendOverSerial, bool isSendOverCan)
        : this(name, units, scale, offset, dataType, status, isSendOverSerial, isSendOverCan)
    {
        ApiExtraInfo = new byte[extraInfo.Length];
        for (int i = 0; i < extraInfo.Length; i++)
        {
            ApiExtraInfo[i] = extraInfo[i];
        }
    }

    private RcfInternalVciChannel(string name, string units, float scale, float offset, byte dataType, ushort status, bool isSendOverSerial, bool isSendOverCan)
    {
        GroupPollId = 1024;
        Name = name;
        Units = units;
        Scale = scale;
        Offset = offset;
        DataType = dataType;
        Status = status;
        IsSendOverSerial = isSendOverSerial;
        IsSendOverCan = isSendOverCan;
        // These start empty rather than null, so the Length test in RcfInternalVci holds for any
        // constructed channel.
        ExtraInfo = new ushort[0];
        ApiExtraInfo = new byte[0];
    }
}
