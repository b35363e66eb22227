namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// A channel of a module as the API protocol sees it: its name, units, scaling and extra bytes,
    /// and where its value goes (logged, sent over CAN or serial).
    /// </summary>
    public interface IApiChannel
    {
        /// <summary>The channel's number in its module.</summary>
        byte Index { get; set; }

        string Name { get; set; }

        string Units { get; set; }

        double Scale { get; set; }

        double Offset { get; set; }

        byte[] ExtraInformation { get; set; }

        bool IsBeingLogged { get; set; }

        bool IsBeingSentOverCan { get; set; }

        bool IsBeingSentOverSerial { get; set; }

        bool IsExternalCan { get; }

        bool IsUsable { get; }
    }
}
