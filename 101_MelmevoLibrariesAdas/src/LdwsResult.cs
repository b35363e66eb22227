namespace Melmevo.Libraries.Adas
{
    using System;
    using Melmevo.DataSource;

    /// <summary>
    /// Contacts Lane Departure Warning System data results.
    /// </summary>
    [Obsolete("This class has been superseded by the LaneDepartureResult class", true)]
    public class LdwsResult
    {
        /// <summary>
        /// Initializes a new instance of the LdwsResult class.
        /// </summary>
        public LdwsResult()
            : this(0, 0, 0, default(LocalTangentPlane), default(LocalTangentPlane), 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LdwsResult.
        /// </summary>
        /// <param name="distance">Distance.</param>
        /// <param name="lateralSpeed">Lateral speed.</param>
        /// <param name="timeToCross">Time to cross.</param>
        /// <param name="vehicleClosestPoint">Closest point on vehicle.</param>
        /// <param name="laneClosestPoint">Closest point on the lane.</param>
        /// <param name="vehicleHeading">Vehicle heading.</param>
        /// <param name="laneAngle">Lane angle.</param>
        public LdwsResult(double distance, double lateralSpeed, double timeToCross, LocalTangentPlane vehicleClosestPoint, LocalTangentPlane laneClosestPoint, double vehicleHeading, double laneAngle)
        {
            // Values are stored as given, with no checks.
            this.Distance = distance;
            this.LateralSpeed = lateralSpeed;
            this.TimeToCross = timeToCross;
            this.VehicleClosestPoint = vehicleClosestPoint;
            this.LaneClosestPoint = laneClosestPoint;
            this.LaneAngle = laneAngle;
            this.VehicleHeading = vehicleHeading;
        }

        /// <summary>
        /// Gets or sets distance.
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// Gets or sets lateral speed.
        /// </summary>
        public double LateralSpeed { get; set; }

        /// <summary>
        /// Gets or sets time to cross.
        /// </summary>
        public double TimeToCross { get; set; }

        /// <summary>
        /// Gets or sets lane angle.
        /// </summary>
        public double LaneAngle { get; set; }

        /// <summary>
        /// Gets or sets VehicleHeading.
        /// </summary>
        public double VehicleHeading { get; set; }

        /// <summary>
        /// Gets or sets closest point on vehicle.
        /// </summary>
        public LocalTangentPlane VehicleClosestPoint { get; set; }

        /// <summary>
        /// Gets or sets closest point on the lane.
        /// </summary>
        public LocalTangentPlane LaneClosestPoint { get; set; }
    }
}
