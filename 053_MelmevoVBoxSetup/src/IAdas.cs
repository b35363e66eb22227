namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Determines the behaviour of an ADAS module.
    /// </summary>
    public interface IAdas
    {
        /// <summary>
        /// Gets and sets the currently selected ADAS module.
        /// </summary>
        Adas Adas { get; set; }

        /// <summary>
        /// Creates a new instance of the Adas class.
        /// </summary>
        /// <returns>The settings for an ADAS module.</returns>
        Adas CreateAdas();
    }
}
