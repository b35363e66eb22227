namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Mining based axle.
    /// </summary>
    public class Axle : IAxle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Axle"/> class.
        /// </summary>
        /// <param name="emptyWeightDistributionPercentage">Weight distribution when the truck is empty.</param>
        /// <param name="loadedWeightDistributionPercentage">Weight distribution when the truck is fully loaded.</param>
        /// <param name="wheelsPerAxle">The number of wheels per axle.</param>
        public Axle(double emptyWeightDistributionPercentage, double loadedWeightDistributionPercentage, int wheelsPerAxle)
        {
            // The two percentages are stored unchecked, so nothing here makes the axles of a truck
            // add up to 100.
            EmptyWeightDistributionPercentage = emptyWeightDistributionPercentage;
            LoadedWeightDistributionPercentage = loadedWeightDistributionPercentage;
            // The wheel count is not checked, so zero or a negative count is kept as given.
            WheelsPerAxle = wheelsPerAxle;
        }

        /// <summary>
        /// Gets the weight distribution when the truck is empty.
        /// </summary>
        /// <value>
        /// The weight distribution when the truck is empty.
        /// </value>
        public double EmptyWeightDistributionPercentage { get; private set; }

        /// <summary>
        /// Gets the weight distribution when the truck is fully loaded.
        /// </summary>
        /// <value>
        /// The weight distribution when the truck is fully loaded.
        /// </value>
        public double LoadedWeightDistributionPercentage { get; private set; }

        /// <summary>
        /// Gets the number of wheels per axle.
        /// </summary>
        /// <value>
        /// The number of wheels per axle.
        /// </value>
        public int WheelsPerAxle { get; private set; }
    }
}
