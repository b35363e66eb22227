namespace Melmevo.Libraries.Adas.Extensions
{
    /// <summary>
    /// Options for lane departure measurement. The channel name formats are string.Format patterns,
    /// and their placeholders must stay in step with the arguments callers pass in.
    /// </summary>
    public class LaneDepartureOptions
    {
        /// <summary>
        /// Determines the method used to measure the lane departures
        /// </summary>
        public LaneSeperationCalculationMode CalculationMode { get; set; } = LaneSeperationCalculationMode.ShortestDistance;

        /// <summary>
        /// Indicates lane departures should be measured to all sides of the lane
        /// </summary>
        public bool MeasureToAllSides { get; set; } = true;

        /// <summary>
        /// Indicates lane departures should be measured to the nearest side
        /// </summary>
        public bool MeasureToNearestSide { get; set; } = true;

        /// <summary>
        /// Indicates lane departures should be measured to the entrance (start and end) points of each lane.
        /// </summary>
        public bool MeasureToEntrancePoints { get; set; } = true;

        /// <summary>
        /// Defaults to true like the other measurement switches.
        /// </summary>
        public bool MeasureMinimumDistance { get; set; } = true;

        /// <summary>
        /// Set this to apply a general negative side (right hand) onto a lane.
        /// If set to null then nothing is applied
        /// </summary>
        public LaneSide? SetNegativeSide { get; set; } = null;

        /// <summary>
        /// Allows setting a custom maximum range for measuring. If a point is longer than this range then the points are measured with a step.
        /// Lower number increases the accuracy of the results. A larger number increases performance. Generally you shouldn't need to change this.
        /// </summary>
        public double MaximumRange { get; set; } = 1000;

        /// <summary>
        /// Format for the result channel to a specific side
        /// </summary>
        public string VehicleToAllSideChannelNameFormat { get; set; } = "p{0}_{1}_range";

        /// <summary>
        /// Format for the result channel to the nearest side 
        /// </summary>
        public string VehicleToNearestSideChannelNameFormat { get; set; } = "p{0}_s_range";

        /// <summary>
        /// Format for the angle from vehicle to lane
        /// </summary>
        public string AngleBetweenVehicleAndLaneChannelNameFormat { get; set; } = "Angle_{0}";

        /// <summary>
        /// Name for the selected closest channel
        /// </summary>
        public string ClosestChannelName { get; set; } = "Closest";

        /// <summary>
        /// Indicates the angle between the vehicle and all lanes should be recorded.
        /// </summary>
        public bool MeasureAngleWithAllLanes { get; set; }
    }
}
