using System;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// Fields asked of a channel; the reply holds one data section per field, lowest bit first.
    /// </summary>
    [Flags]
    public enum ChannelRequests : byte
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        ChannelName = Name,
        Label = Name,
        UnitsLabel = Units,
        // its channel read asks range, maximum range and value: all eight bits are taken, so they
        // are asked as the fields in their places of the reply (scale, offset, the extra bytes)
        Range = Scale,
        MaxRange = Offset,
        Value = ExtraConfigInfo,
        ChannelFlags = Status,
        IsBeingSentOverSerial = Status,
        ChannelType = ExtraConfigInfo,
        Reset = All,
        Reserved = None,
        LogBitsLength20 = 128,
        None = 0,
        Name = 1,
        Units = 2,
        Scale = 4,
        Offset = 8,
        Status = 16,
        ExtraConfigInfo = 32,
        All = Name | Units | Scale | Offset | Status | ExtraConfigInfo,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        ExtraConfig = ExtraConfigInfo,
        SetChannelStatus = Status,
        VisibleChannel = 64,
    }
}
