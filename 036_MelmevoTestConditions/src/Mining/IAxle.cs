namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// An interface for a specific axle of a vehicle.
    /// </summary>
    public interface IAxle
    {
        /// <summary>
        /// Gets the weight distribution percentage of an empty vehicle.
        /// </summary>
        double EmptyWeightDistributionPercentage { get; }

        /// <summary>
        /// Gets the weight distribution percentage of a loaded vehicle.
        /// </summary>
        double LoadedWeightDistributionPercentage { get; }

        /// <summary>
        /// Gets the number of wheels per axle
        /// </summary>
        int WheelsPerAxle { get; }
    }
}
