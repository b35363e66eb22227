namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Encapsulates a data structure representing the weight distribution from empty and loaded conditions.
    /// </summary>
    public class WeightDistribution : IWeightDistribution
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WeightDistribution"/> class.
        /// </summary>
        /// <param name="emptyWeightTonnage">The empty weight tonnage.</param>
        /// <param name="loadedWeightTonnage">The loaded weight tonnage.</param>
        /// <param name="frontAxle">The front axle.</param>
        /// <param name="rearAxle">The rear axle.</param>
        /// <param name="extraAxles">The extra axles</param>
        public WeightDistribution(double emptyWeightTonnage, double loadedWeightTonnage, IAxle frontAxle, IAxle rearAxle, params IAxle[] extraAxles)
        {
            // Axle data is kept as given with no checking. extraAxles is an empty array, not null,
            // when no extra axles are passed.
            this.EmptyWeightTonne = emptyWeightTonnage;
            this.LoadedWeightTonne = loadedWeightTonnage;
            this.FrontAxle = frontAxle;
            this.RearAxle = rearAxle;
            this.ExtraAxles = extraAxles;
        }

        /// <summary>
        /// Gets the empty weight tonnage.
        /// </summary>
        public double EmptyWeightTonne { get; private set; }

        /// <summary>
        /// Gets the loaded weight tonnage.
        /// </summary>
        public double LoadedWeightTonne { get; private set; }

        /// <summary>
        /// Gets the front axle.
        /// </summary>
        public IAxle FrontAxle { get; private set; }

        /// <summary>
        /// Gets the rear axle.
        /// </summary>
        public IAxle RearAxle { get; private set; }

        /// <summary>
        /// Gets the extra axles
        /// </summary>
        public IAxle[] ExtraAxles { get; private set; }
    }
}
