namespace Melmevo.Gnss
{
    /// <summary>
    /// State of the connection to an output device.
    /// </summary>
    public enum ConnectionStatus
    {
        Unknown,
        Disconnected,
        Connecting,
        Connected,
        Reconnecting,
    }
}
