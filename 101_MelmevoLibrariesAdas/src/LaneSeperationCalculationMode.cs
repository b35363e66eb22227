using Melmevo.Core;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Determines how lane separation will be calculated.
    /// </summary>
    public enum LaneSeperationCalculationMode
    {
        /// <summary>
        /// The shortest distance between the lane and the fixed point or polygon.
        /// </summary>
        [LocalizableDescription("ShortestDistancePerpendicularToLane", typeof(Properties.Resources))]
        ShortestDistancePerpendicularToLane,

        /// <summary>
        /// The shortest distance between lane and the direction along perpendicular to the target vehicle's heading.
        /// </summary>
        [LocalizableDescription("ShortestDistancePerpendicularToVehicle", typeof(Properties.Resources))]
        ShortestDistancePerpendicularToVehicle,

        /// <summary>
        /// The shortest distance between the lane and the direction along the target vehicle's heading.
        /// </summary>
        [LocalizableDescription("ShortestDistanceAlongHeadingOfVehicle", typeof(Properties.Resources))]
        ShortestDistanceAlongTheVehicle,

        /// <summary>
        /// The shortest distance between the lane and the fixed point or polygon, in no particular
        /// direction, unlike the other modes which each fix a direction. Its description key is
        /// shared with the stop line mode of the same name.
        /// </summary>
        [LocalizableDescription("ShortestDistance", typeof(Properties.Resources))]
        ShortestDistance,

        // The File Processor plug-ins' choice of the vehicle point measured to the lane, each
        // measured perpendicular to the lane (LaneDeparture.GetLaneDistance): the centre of the
        // vehicle's front (094; 018's first point), the nearest point of its outline (094's
        // silhouette; 018's point near the subject vehicle), its centre (094; 018's point of the
        // subject vehicle), and both sides at once (058's bay lines).
        FrontCentre,
        Silhouette,
        Centre,
        Both,
        FirstPoint = FrontCentre,
        PointNearSubjectVehicleAndShortestDistanceToTheLane = Silhouette,
        PointOfSubjectVehicleAndShortestDistanceToTheLane = Centre,
    }
}
