namespace Melmevo.FileRoutines
{
    /// <summary>
    /// A collection of channel names used to bind with already created channels with specified names.
    /// </summary>
    [System.Obsolete("Use Melmevo.Datasource.PredefinedChannelNames")]
    public static partial class ChannelNames
    {
        /// <summary>
        /// Gets name used for distance.
        /// </summary>
        /// <value>String containing distance channel name.</value>
        public static string Distance => "Distance";

        /// <summary>
        /// Gets name used for Robot Head Angle.
        /// </summary>
        /// <value>String containing robot head channel name.</value>
        public static string RobotHead => "RobotHead";

        /// <summary>
        /// Gets name used for the second true heading.
        /// </summary>
        /// <value>String containing the channel name of the second true heading.</value>
        public static string TrueHeading2 => "True_Head2";

        /// <summary>
        /// Gets name used for true heading.
        /// </summary>
        /// <value>String containing the channel name of the true heading.</value>
        public static string TrueHeading => "True_Head";

        /// <summary>
        /// Gets name used for filtered true heading.
        /// </summary>
        /// <value>String containing the channel name of the filtered true heading.</value>
        public static string TrueHeadFil => "TrueHeadFil";

        /// <summary>
        /// Gets name used for the second IMU heading.
        /// </summary>
        /// <value>String containing the channel name of the second IMU heading.</value>
        public static string HeadingImu2 => "Head_imu2";

        /// <summary>
        /// Gets name used for IMU heading.
        /// </summary>
        /// <value>String containing the channel name of the IMU heading.</value>
        public static string HeadingImu => "Head_imu";

        /// <summary>
        /// Gets name used for longitudinal acceleration.
        /// </summary>
        /// <value>String Containing the channel name if the longitudinal acceleration.</value>
        public static string LongitudinalAcceleration => "Longitudinal acceleration";

        /// <summary>
        /// Gets name used for lateral acceleration.
        /// </summary>
        /// <value>String Containing the channel name if the lateral acceleration.</value>
        public static string LateralAcceleration => "Lateral acceleration";

        /// <summary>
        /// Gets name used for elapsed time.
        /// </summary>
        /// <value>String Containing the channel name if the data file elapsed time.</value>
        public static string ElapsedTime => "Elapsed time";

        /// <summary>
        /// Gets name used for yaw rate.
        /// </summary>
        /// <value>String Containing the channel name if the yaw rate.</value>
        public static string TwinAntennaYawRate => "yaw_rate";

        /// <summary>
        /// Gets name used for the IMU Yaw Rate
        /// </summary>
        public static string IMUYawRate => "YawRate";

        /// <summary>
        /// Gets name used for the IMU X Acceleration
        /// </summary>
        public static string IMUXAccel => "X_Accel";

        /// <summary>
        /// Gets name used for the IMU Y Acceleration
        /// </summary>
        public static string IMUYAccel => "Y_Accel";

        /// <summary>
        /// Gets the name used if a calculated Kalman Filter Status signal is created
        /// </summary>
        public static string KalmanFilterStatusChannelName => "IMU Kalman Filter Status";

        /// <summary>
        /// Gets name used for the day of the data file.
        /// </summary>
        /// <value>The default string containing the day channel name.</value>
        public static string DayChannelName => "Day";

        /// <summary>
        /// Gets the name used if a calculated ROT signal is created
        /// </summary>
        public static string ROTCalculatedChannelName
        {
            // These names must match channel names exactly, because existing channels are bound to
            // them by name.
            get { return "Radius of turn"; }
        }

        /// <summary>
        /// Gets the name used if a datum pro scaled relative height signal is created
        /// </summary>
        public static string RelativeHeightChannelName
        {
            // This has to match the name given to the created relative height channel.
            get { return "Relative height"; }
        }
    }
}
