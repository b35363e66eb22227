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
    }
}
