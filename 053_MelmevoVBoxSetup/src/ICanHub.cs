namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is the interface for the generic parts of CanHub Inaccessible in the ICanHubV2.
    /// </summary>
    public interface ICanHub
    {
        /// <summary>
        /// Gets the CanHub view model stored within the ProVbox class.
        /// </summary>
        CanHub CanHub { get; }
    }
}
