namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// The requests of the unit's media (the VBOX 4 module's file view, 091), sent to module
    /// <c>None</c> (the unit itself). Request types chosen, as the others (README); the replies are
    /// the ones <see cref="ApiMediaExtensions"/> reads.
    /// </summary>
    public static partial class ApiFrames
    {
        /// <summary>[unit]; answered with [RspOK, '\', path, '\'] (code page 1252).</summary>
        public const byte GetWorkingDirectory = 0x0B;

        /// <summary>[unit, path (code page 1252)]; answered with [response code].</summary>
        public const byte ChangeDirectory = 0x0C;

        /// <summary>[unit, file name filter (code page 1252)]; answered with [RspOK, entries: name length, name, five record bytes].</summary>
        public const byte ListDirectory = 0x0D;

        /// <summary>[unit, directory name (code page 1252)]; answered with [response code].</summary>
        public const byte CreateDirectory = 0x0E;
    }
}
