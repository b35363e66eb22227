namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is the interface which allows the CanBusUsage to be report to the user.
    /// </summary>
    public interface ICanBusUsage
    {
        /// <summary>
        /// Gets the Can bus use percentage.
        /// </summary>
        double CanBusUsage { get; }

        /// <summary>
        /// Gets the Can bus maximum usage percentage.
        /// </summary>
        double CanBusUsageMaximumPercentage { get; }
    }
}
