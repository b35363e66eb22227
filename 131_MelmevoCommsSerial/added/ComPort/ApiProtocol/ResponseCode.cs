namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// The result byte that opens an API reply (1 is success).
    /// </summary>
    public enum ResponseCode : byte
    {
        Fail = 0,
        RspOK = 1,
    }
}
