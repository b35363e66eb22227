namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// A channel of a module as the API protocol sees it.
    /// </summary>
    public interface IApiChannel
    {
        bool IsBeingLogged { get; }

        bool IsBeingSentOverCan { get; }

        bool IsBeingSentOverSerial { get; }

        bool IsExternalCan { get; }

        bool IsUsable { get; }
    }
}
