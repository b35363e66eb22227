namespace Melmevo.Libraries.Adas
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The vehicle's own settings: its outline and measurement point, the calibration offsets of
    /// its IMU, the heading it is locked to, and how its heading and acceleration are smoothed.
    /// </summary>
    public partial class Vehicle
    {
        /// <summary>Distances from the antenna to the vehicle's edges in metres; as the plug-ins' own, they start at 0.01.</summary>
        [DataMember]
        public double DistanceToFront { get; set; }

        [DataMember]
        public double DistanceToBack { get; set; }

        [DataMember]
        public double DistanceToLeft { get; set; }

        [DataMember]
        public double DistanceToRight { get; set; }

        /// <summary>The measurement point, metres forward (X) and right (Y) of the antenna.</summary>
        [DataMember]
        public double XOffset { get; set; }

        [DataMember]
        public double YOffset { get; set; }

        /// <summary>Distance travelled (metres) before an older position is used to work out the heading.</summary>
        [DataMember]
        public double SmoothingDistance { get; set; }

        /// <summary>Window smoothing level of the true heading; 0 leaves it as logged.</summary>
        [DataMember]
        public int TrueHeadingSmoothingLevel { get; set; }

        /// <summary>Window smoothing level of the longitudinal acceleration worked out for the vehicle.</summary>
        [DataMember]
        public int LongAccSmoothingLevel { get; set; }

        /// <summary>
        /// Whether the time to collision (TTC2) takes the acceleration from the IMU's X_Accel,
        /// corrected by the pitch, rather than from the change of speed.
        /// </summary>
        [DataMember]
        public bool GenerateAdvancedTTC2 { get; set; }

        /// <summary>Offsets added to the IMU channels PitchRate (deg/s), X_Accel (g) and YawRate (deg/s).</summary>
        [DataMember]
        public double PitchRateOffset { get; set; }

        [DataMember]
        public double XAccelOffset { get; set; }

        [DataMember]
        public double YawRateOffset { get; set; }

        /// <summary>Whether the vehicle's heading along the carriageway is the fixed <see cref="HeadingLock"/>.</summary>
        [DataMember]
        public bool HasHeadingLock { get; set; }

        /// <summary>The locked heading in degrees; not a number until one is given.</summary>
        [DataMember]
        public double HeadingLock { get; set; }

        /// <summary>The values the settings start with (also before saved ones are read back).</summary>
        private void Dimensions()
        {
            this.DistanceToFront = 0.01;
            this.DistanceToBack = 0.01;
            this.DistanceToLeft = 0.01;
            this.DistanceToRight = 0.01;
            this.SmoothingDistance = 2.0;
            this.LongAccSmoothingLevel = 5;
            this.HeadingLock = double.NaN;
        }
    }
}
