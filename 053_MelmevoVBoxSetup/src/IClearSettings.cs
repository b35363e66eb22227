namespace Melmevo.VBox.Setup
{
    using System.Windows.Input;

    /// <summary>
    /// Interface for the Clear Settings command
    /// </summary>
    public interface IClearSettings
    {
        /// <summary>
        /// Command a view binds to for resetting the module settings.
        /// </summary>
        ICommand ClearSettings { get; }
    }
}
