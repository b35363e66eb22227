using Melmevo.Core;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Determines how separation between the vehicle and a stop line will be calculated.
    /// </summary>
    public enum StopLineSeparationCalculationMode
    {
        /// <summary>
        /// The shortest distance along the vehicle's heading direction.
        /// </summary>
        [LocalizableDescription("ShortestDistanceAlongHeadingOfVehicle", typeof(Properties.Resources))]
        ShortestDistanceAlongHeadingOfVehicle,

        /// <summary>
        /// The shortest distance, in no particular direction.
        /// </summary>
        [LocalizableDescription("ShortestDistance", typeof(Properties.Resources))]
        ShortestDistance,

        // The lane departure plug-in's (094) choice of the vehicle point measured to the stop
        // line: the centre of its front, or the corner that protrudes furthest.
        Centre,
        MaxProtrusion,
    }
}
