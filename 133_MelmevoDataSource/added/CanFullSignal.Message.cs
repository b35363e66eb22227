namespace Melmevo.DataSource
{
    public partial class CanFullSignal
    {
        /// <summary>Gets or sets the message the signal is read from, with the bus it was logged on.</summary>
        public CanSignalMessage Message { get; set; }
    }

    /// <summary>
    /// The message a signal is sent in, as far as a reader needs it: the bus it was logged on.
    /// </summary>
    public class CanSignalMessage
    {
        public CanSignalMessage(string busId)
        {
            this.MessageSource = new CanMessageSource(busId);
        }

        public CanMessageSource MessageSource { get; }
    }

    /// <summary>
    /// The bus a message was logged on ("1" or "2", as the log files and their databases name them).
    /// </summary>
    public class CanMessageSource
    {
        private readonly string busId;

        public CanMessageSource(string busId)
        {
            this.busId = busId;
        }

        /// <summary>The bus id as the log files name it; the readers group the signals by it.</summary>
        public string GetHumanReadableDescription() => this.busId;
    }
}
