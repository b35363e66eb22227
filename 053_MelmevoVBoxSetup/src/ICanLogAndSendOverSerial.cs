namespace Melmevo.VBox.Setup
{
    using System.Windows.Input;

    /// <summary>
    /// Determines the behaviours for a ViewModel to interact with when using the channel settings.
    /// </summary>
    public interface ICanLogAndSendOverSerial
    {
        /// <summary>
        /// Gets the command that is executed when the Select/Deselect All button for the Can Log is clicked.
        /// </summary>
        ICommand SelectDeSelectLog { get; }

        /// <summary>
        /// Gets the command that is executed when the LogSend/NotLogSend All for the Can SendOverSerial is clicked.
        /// </summary>
        ICommand SelectDeSelectSendOverSerial { get; }
    }
}
