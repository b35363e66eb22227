using Melmevo.Core;
using System;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Provides friendly access to the data of a <see cref="VehicleSeparationResult"/> .
    /// </summary>
    public interface IVehicleSeparationResult
    {
        /// <summary>
        /// Gets the speed based world data.
        /// </summary>
        VehicleSeparationSpeedData Speed { get; }

        /// <summary>
        /// Gets the range based world data.
        /// </summary>
        VehicleSeparationRangeData Range { get; }

        /// <summary>
        /// Gets the target range based world data.
        /// </summary>
        VehicleSeparationRangeData TargetRange { get; }

        /// <summary>
        /// Gets the target time to cross based world data.
        /// </summary>
        VehicleSeparationTimeToCrossData TimeToCross { get; }
    }
}
