using Melmevo.DataSource;
using System;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Mining based speed check.
    /// </summary>
    /// <seealso cref="Melmevo.TestConditions.Mining.IIsMoving" />
    public class CheckSpeedAgainstGpsMinium : IIsMoving
    {
        /// <summary>
        /// Gets the minimum speed before the truck is considered to be moving.
        /// </summary>
        /// <value>
        /// The minimum speed.
        /// </value>
        public double MinimumSpeedKmh { get => SpeedConstants.MinimumGpsSpeedKilometresPerHour; set => throw new NotSupportedException(); }

        /// <summary>
        /// Indicates whether the truck is moving.
        /// </summary>
        /// <param name="speedKmh">The speed in km/h.</param>
        /// <returns>
        /// True if the speed is greater than the minimum speed.
        /// </returns>
        public bool IsMoving(double speedKmh) => (speedKmh > MinimumSpeedKmh);
    }
}
