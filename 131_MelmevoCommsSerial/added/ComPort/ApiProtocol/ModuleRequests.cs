using System;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// Fields asked of a module; the reply holds one data section per field, lowest bit first.
    /// </summary>
    [Flags]
    public enum ModuleRequests : byte
    {
        None = 0,
        Active = 1,
        ChannelCount = 2,
        SerialNumber = 4,
        UnitType = 8,
        Version = 16,
        EepromSize = 32,
        AllExceptEepromSize = Active | ChannelCount | SerialNumber | UnitType | Version,
        All = AllExceptEepromSize | EepromSize,
    }
}
