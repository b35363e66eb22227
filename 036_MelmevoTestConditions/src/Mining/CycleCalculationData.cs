namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Data used in a cycle calculation.
    /// </summary>
    internal struct CycleCalculationData
    {
        /// <summary>
        /// The fields are set only by the constructor, so a value never changes once built.
        /// </summary>
        private double averageSpeedKmh;
        private double distanceTravelledMetres;
        private double timeSeconds;

        /// <summary>
        /// Initializes a new instance of the <see cref="CycleCalculationData"/> struct.
        /// </summary>
        /// <param name="averageSpeedKmh">The average speed in km/h.</param>
        /// <param name="distanceTravelledMetres">The distance travelled in metres.</param>
        /// <param name="timeSeconds">The time in seconds.</param>
        internal CycleCalculationData(double averageSpeedKmh, double distanceTravelledMetres, double timeSeconds)
        {
            // Speed, distance and time are stored separately, so the speed is not checked against
            // distance over time.
            this.averageSpeedKmh = averageSpeedKmh;
            this.distanceTravelledMetres = distanceTravelledMetres;
            this.timeSeconds = timeSeconds;
        }

        /// <summary>
        /// Gets the average speed in km/h.
        /// </summary>
        /// <value>
        /// The average speed km/h.
        /// </value>
        internal double AverageSpeedKmh => averageSpeedKmh;

        /// <summary>
        /// Gets the distance travelled in metres.
        /// </summary>
        /// <value>
        /// The distance travelled metres.
        /// </value>
        internal double DistanceTravelledMetres => distanceTravelledMetres;

        /// <summary>
        /// Gets the time in seconds.
        /// </summary>
        /// <value>
        /// The time seconds.
        /// </value>
        internal double TimeSeconds => timeSeconds;
    }
}
