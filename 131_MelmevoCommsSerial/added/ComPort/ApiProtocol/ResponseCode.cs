namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// The result byte that opens an API reply (1 is success).
    /// </summary>
    public enum ResponseCode : byte
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        OK = RspOK,
        Normal = RspOK,
        NotFound = NoUnitFound,
        DeviceNotPresent = NoUnitFound,
        BadUnitType = NotForThisHardware,
        ApiError = 6,
        Empty = 7,
        InUse = 8,
        ParameterOutOfRange = 9,
        UniversalLeapSeconds = 10,
        Fail = 0,
        RspOK = 1,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Ok = RspOK,
        NoUnitFound = 2,
        NotForThisHardware = 3,
        UnknownModule = 4,
        ExtensionModuleGoodCrc = 5,

        // the VBOX 3i v2 setup UI's (052) name: a new value (README)
        RT_GPS_REC = 11,
    }
}
