namespace Melmevo.FileRoutines
{
    using Melmevo.DataSource;

    /// <summary>
    /// Temporary storage for the information needed while parsing the procesed GPX data.
    /// </summary>
    internal class TemporaryStorage
    {
        internal byte Satellites;
        internal bool statusFlags;
        internal TimeSeconds UTC;
        internal LatitudeMinutes Latitude;
        internal LongitudeMinutes Longitude;
        internal SpeedKilometresPerHour Speed;
        internal double Heading;
        internal DistanceMetres Height;
        internal SpeedKilometresPerHour VerticalVelocity;
        internal AccelerationG GPSAcceleration;
        internal TimeSeconds TriggerEventTime;
        internal SolutionType SolutionType;
        internal int aviFileIndex;
        internal int aviSyncTime;
        internal CanData[] CAN;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryStorage"/> class.
        /// </summary>
        /// <param name="canChannelCount">Channel count.</param>
        internal TemporaryStorage(int canChannelCount)
        {
            // One slot per CAN channel; a negative count throws.
            this.CAN = new CanData[canChannelCount];
        }
    }
}
