#region using System;
using Melmevo.DataSource;
#endregion

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Represents the result of a speed test or series of tests, this is a struct
    /// for performance reasons.
    /// </summary>
    public struct ValidationResult : ILineResult
    {
        /// <summary>
        /// A default-constructed struct bypasses the constructor, so description stays null and all
        /// numbers are zero.
        /// </summary>
        private string description;
        /// <summary>
        /// Test result may have detailed text, for example we say
        /// speed limit for exceeded or IMU for event triggered 
        /// by IMU
        /// </summary>
        public string Description => description;
        private TimeSeconds utcTimeIncludingDayCount;
        /// <summary>
        /// Returns the time of this line in the log, in seconds
        /// </summary>
        public TimeSeconds UtcTimeIncludingDayCount => utcTimeIncludingDayCount;
        /// <summary>
        /// Returns the time of this line in the log, in seconds
        /// </summary>
        public TimeSeconds UtcTime
        {
            get
            {
                // Counts full days off by repeated subtraction, so the loop runs once per elapsed
                // day. Example: 90000 s with an 86400 s day gives 3600 s. A value exactly equal to
                // SecondsInADay is kept as is, not reduced to zero, and negative values pass
                // through unchanged.
                double ret = UtcTimeIncludingDayCount;
                while (ret > TestSetup.SecondsInADay)
                    ret -= TestSetup.SecondsInADay;
                return ret;
            }
        }

        private SpeedKilometresPerHour speedKmh;
        /// <summary>
        /// Returns the speed of this line in the log, in Kmh
        /// </summary>
        public SpeedKilometresPerHour SpeedKmh => speedKmh;

        private DistanceMetres distanceTravelled;
        /// <summary>
        /// Returns the distance travelled of this line in the log, in metres
        /// </summary>
        public DistanceMetres DistanceTravelled => distanceTravelled;

        /// <summary>
        /// Builds the struct
        /// </summary>
        /// <param name="utcTime">The test passing time</param>
        /// <param name="distanceTravelled">The distance travelled</param>
        /// <param name="speedKmh">The test passing speed</param>
        public ValidationResult(double utcTime, double distanceTravelled, double speedKmh, string description)
        {
            // A null or empty description is replaced by the ValidationError resource text, so
            // Description is never empty for a constructed value.
            this.description = string.IsNullOrEmpty(description) ? Resources.ValidationError : description;
            // NaN inputs are stored as zero rather than rejected; infinities are not checked and
            // pass through.
            this.utcTimeIncludingDayCount = double.IsNaN(utcTime) ? 0d : utcTime;
            this.distanceTravelled = double.IsNaN(distanceTravelled) ? 0d : distanceTravelled;
            this.speedKmh = double.IsNaN(speedKmh) ? 0d : speedKmh;
        }
    }

}
