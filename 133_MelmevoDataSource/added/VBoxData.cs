namespace Melmevo.DataSource
{
    /// <summary>
    /// One sample of the standard channels a VBOX sends over serial.
    /// </summary>
    public class VBoxData
    {
        public VBoxType VBoxType { get; set; }

        public byte Satellites { get; set; }

        public bool Dgps { get; set; }

        public bool BrakeTrigger { get; set; }

        public bool DualAntenna { get; set; }

        public double SampleRateHz { get; set; }

        /// <summary>Samples whose rate differed from the expected one.</summary>
        public int SampleError { get; set; }

        public double UtcTime { get; set; }

        public double LatitudeYMinutes { get; set; }

        public double LongitudeXMinutes { get; set; }

        public double SpeedKilometresPerHour { get; set; }

        public double Heading { get; set; }

        public double HeightMetres { get; set; }

        public double VerticalVelocityKilometresPerHour { get; set; }

        public double LongitudinalAccelerationG { get; set; }

        public double LateralAccelerationG { get; set; }

        public byte GlonassSatellites { get; set; }

        public byte GpsSatellites { get; set; }

        public double Drift { get; set; }

        public int SerialNumber { get; set; }

        /// <summary>-1 until a Kalman filter code has been received.</summary>
        public short KalmanFilterCode { get; set; }

        public string KalmanFilterStatus { get; set; }

        public string KalmanFilterStatusExtraInformation { get; set; }

        public SolutionType SolutionType { get; set; }

        public double SpeedQualityKilometersPerHour { get; set; }

        /// <summary>Percentage of the unit's memory in use.</summary>
        public double MemoryUsed { get; set; }

        public double TriggerEventTimeSeconds { get; set; }

        /// <summary>The unit's four analogue inputs.</summary>
        public CanChannel[] InternalA2D { get; set; } = { new CanChannel(), new CanChannel(), new CanChannel(), new CanChannel() };

        /// <summary>
        /// Texts for a Kalman filter code: -1 (or any negative code) means no code was received.
        /// </summary>
        public static void GetKalmanFilterStatusAsString(short code, out string status, out string information)
        {
            status = code < 0 ? Resources.KalmanFilterStatus_NoData : "0x" + code.ToString("X3");
            information = string.Empty;
        }

        /// <summary>
        /// A copy that later changes to this sample don't reach.
        /// </summary>
        public VBoxData Clone() => (VBoxData)MemberwiseClone();
    }
}
