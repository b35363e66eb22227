namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// An interface for the weight distribution of a vehicle when empty and loaded.
    /// </summary>
    public interface IWeightDistribution
    {
        /// <summary>
        /// Gets the empty weight in tonnes.
        /// </summary>
        double EmptyWeightTonne { get; }

        /// <summary>
        /// Gets the loaded weight in tonnes.
        /// </summary>
        double LoadedWeightTonne { get; }

        /// <summary>
        /// Gets the front axle.
        /// </summary>
        IAxle FrontAxle { get; }

        /// <summary>
        /// Gets the rear axle.
        /// </summary>
        IAxle RearAxle { get; }

        /// <summary>
        /// Gets the extra axles.
        /// </summary>
        IAxle[] ExtraAxles { get; }
    }
}
