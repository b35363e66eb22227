namespace Melmevo.SetupApi
{
    /// <summary>
    /// Data returned for each channel, some channels might be zero depending device configuration.
    /// </summary>
    public class ChannelData
    {
        /// <summary>
        /// Puts every field back to its default so that values from an earlier sample cannot leak
        /// into the next one. Any property added to this class must also be cleared here, or it
        /// will keep its last value.
        /// </summary>
        internal void Reset()
        {
            // Zero satellites and false flags are the same values the property initialisers set,
            // so a reset object cannot be told apart from a new one.
            this.Satellites = 0;
            this.Dgps = false;
            this.BrakeTrigger = false;
            this.DualAntenna = false;
            // Time and position fall back to 0.0. That is a valid coordinate and time, so zero
            // cannot serve as a "no fix" marker.
            this.UtcTime = 0;
            this.Latitude = 0;
            this.Longitude = 0;
            this.Speed = 0;
            this.Heading = 0;
            this.Height = 0;
            this.VerticalVelocity = 0;
            this.LongitudinalAcceleration = 0;
            this.LateralAcceleration = 0;
            this.GlonassSatellites = 0;
            this.GpsSatellites = 0;
            // A zero serial number marks data that no device has filled in yet.
            this.SerialNumber = 0;
            this.KalmanFilterCode = 0;
            this.SolutionType = 0;
            this.VelocityQuality = 0;
            this.TriggerEventTime = 0;
        }

        /// <summary>
        /// The number of GNSS lock satellites.
        /// </summary>
        public byte Satellites { get; internal set; } = 0;

        /// <summary>
        /// GNSS lock solution GPS(false) or DGPS(true).
        /// </summary>
        public bool Dgps { get; internal set; } = false;

        /// <summary>
        /// Tigger event occurred.
        /// </summary>
        public bool BrakeTrigger { get; internal set; } = false;

        /// <summary>
        /// Aerial inputs are good.
        /// </summary>
        public bool DualAntenna { get; internal set; } = false;

        /// <summary>
        /// UTC time in seconds.
        /// </summary>
        public double UtcTime { get; internal set; } = 0.0;

        /// <summary>
        /// Latitude in degrees.
        /// </summary>
        public double Latitude { get; internal set; } = 0.0;

        /// <summary>
        /// Longitude in degrees.
        /// </summary>
        public double Longitude { get; internal set; } = 0.0;

        /// <summary>
        /// Speed over the ground calculated by the GNSS system in km/h.
        /// </summary>
        public double Speed { get; internal set; } = 0.0;

        /// <summary>
        /// Heading in degrees.
        /// </summary>
        public double Heading { get; internal set; } = 0.0;

        /// <summary>
        /// Height in meters.
        /// </summary>
        public double Height { get; internal set; } = 0.0;

        /// <summary>
        /// Vertical velocity in meters per second.
        /// </summary>
        public double VerticalVelocity { get; internal set; } = 0.0;

        /// <summary>
        /// Calculated longitudinal vehicle acceleration in m/s/s.
        /// </summary>
        public double LongitudinalAcceleration { get; internal set; } = 0.0;

        /// <summary>
        /// Calculated lateral vehicle acceleration in m/s/s.
        /// </summary>
        public double LateralAcceleration { get; internal set; } = 0.0;

        /// <summary>
        /// The number of GLONASS lock satellites.
        /// </summary>
        public byte GlonassSatellites { get; internal set; } = 0;

        /// <summary>
        /// The number of GPS lock satellites.
        /// </summary>
        public byte GpsSatellites { get; internal set; } = 0;

        /// <summary>
        /// Serial number of the device returning the data.
        /// </summary>
        public short SerialNumber { get; internal set; } = 0;

        /// <summary>
        /// Kalman filter state.
        /// </summary>
        public int KalmanFilterCode { get; internal set; } = 0;

        /// <summary>
        /// Type of computation used to obtain the GNSS solution.
        /// </summary>
        public int SolutionType { get; internal set; } = 0;

        /// <summary>
        /// GNSS uncertainity for horizontal velocity in m/s.
        /// </summary>
        public double VelocityQuality { get; internal set; } = 0.0;

        /// <summary>
        /// Trigger event time in UTC seconds.
        /// </summary>
        public double TriggerEventTime { get; internal set; } = 0.0;
    }
}
