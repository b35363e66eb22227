namespace Melmevo.DataSource
{
    /// <summary>
    /// One sample of the standard channels a VBOX sends over serial.
    /// </summary>
    public class VBoxData
    {
        /// <summary>
        /// The delay of a unit's satellite data that the latency table of the units gives for its
        /// type, engine, firmware and predictive mode. That table is not in the tree: no delay is
        /// taken off (the same as a session whose latency is not known).
        /// </summary>
        public static double GetGpsLatency(VBoxType vboxType, Melmevo.Core.GpsEngineType engineType, byte firmwareVersion, bool usePredictiveGps)
        {
            return NoLatencyTableSeconds;
        }

        /// <summary>The delay taken for every unit while the latency table is missing.</summary>
        public const double NoLatencyTableSeconds = 0d;

        public VBoxType VBoxType { get; set; }

        public byte Satellites { get; set; }

        public bool Dgps { get; set; }

        public bool BrakeTrigger { get; set; }

        public bool DualAntenna { get; set; }

        /// <summary>The unit was recording a sound (wav) file with the sample (a flag of the satellites column).</summary>
        public bool WavFile { get; set; }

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
        public System.Collections.Generic.List<CanChannel> InternalA2D { get; set; } = new System.Collections.Generic.List<CanChannel> { new CanChannel(), new CanChannel(), new CanChannel(), new CanChannel() };

        public byte BeidouSatellites { get; set; }

        /// <summary>Position quality reported with the fix.</summary>
        public double PositionQuality { get; set; }

        /// <summary>IMU rates (deg/s), accelerations (g), temperature and second heading.</summary>
        public double YawRateImu { get; set; }
        public double PitchRateImu { get; set; }
        public double RollRateImu { get; set; }
        public double XAccelImu { get; set; }
        public double YAccelImu { get; set; }
        public double ZAccelImu { get; set; }
        public double T1 { get; set; }
        public double HeadingImu2 { get; set; }

        /// <summary>Kalman filter outputs (degrees).</summary>
        public double HeadingKf { get; set; }
        public double PitchAngleKf { get; set; }
        public double RollAngleKf { get; set; }
        public double SlipAngleKf { get; set; }

        /// <summary>Wheel speed sensor inputs (km/h).</summary>
        public double WheelSpeed1 { get; set; }
        public double WheelSpeed2 { get; set; }

        /// <summary>
        /// Texts for a Kalman filter code: -1 (or any negative code) means no code was received.
        /// </summary>
        public static void GetKalmanFilterStatusAsString(short code, out string status, out string information)
        {
            status = code < 0 ? Resources.KalmanFilterStatus_NoData : "0x" + code.ToString("X3");
            information = string.Empty;
        }

        /// <summary>
        /// Text of a dual antenna status code: -1 (or any negative code) means no code was received;
        /// the names of the codes are not known here, so a code shows as its number.
        /// </summary>
        public static string GetDualAntennaStatusAsString(short code)
        {
            return code < 0 ? Resources.KalmanFilterStatus_NoData : code.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A copy that later changes to this sample don't reach.
        /// </summary>
        public VBoxData Clone() => (VBoxData)MemberwiseClone();
    }
}
