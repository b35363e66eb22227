namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// The user's port choices that a search for the unit falls back on.
    /// </summary>
    public class ComPortUserSettings
    {
        /// <summary>The baud rate last used with the unit (a <see cref="SerialBaudRate"/> value).</summary>
        public int BaudRate { get; set; } = (int)SerialBaudRate.br115200;
    }
}
