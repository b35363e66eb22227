namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Defines the page ID for the pages that are available in the Setup Software
    /// </summary>
    public enum PageId
    {
        /// <summary>
        /// General tab which includes information about the unit's hardware
        /// </summary>
        General,

        /// <summary>
        /// Channel tab which handles the striping of NMEA messages
        /// </summary>
        Channels,

        /// <summary>
        /// Logging tab which handles file upload settings
        /// </summary>
        Logging,

        /// <summary>
        /// GPS tab which handles satellite selection and GPS settings
        /// </summary>
        Gps,

        /// <summary>
        /// Dual antenna tab which handles orientation settings
        /// </summary>
        DualAntenna,

        /// <summary>
        /// IMU tab which handles gyro bias status and IMU calibrations
        /// </summary>
        Imu,

        /// <summary>
        /// ADAS calculations tab which handles targets and ADAS mode
        /// </summary>
        Adas,

        /// <summary>
        /// CAN
        /// </summary>
        Can,

        /// <summary>
        /// Configuration of the CAN output for a DSP03 module
        /// </summary>
        Dsp03,

        /// <summary>
        /// The advanced wind-out settings window
        /// </summary>
        Advanced,

        /// <summary>
        /// The advanced settings window - output messages
        /// </summary>
        AdvancedOutput,

        /// <summary>
        /// The advanced settings window - robot mode configuration
        /// </summary>
        AdvancedRobotConfig,

        /// <summary>
        /// The advanced settings window - local coordinates
        /// </summary>
        AdvancedLocalCoordinates,

        /// <summary>
        /// The advanced settings window - wheel speeds configuration
        /// </summary>
        AdvancedWheelSpeeds,

        // the VBOX 3i v2 setup UI's (052) names: the same values as above where they mean the same, new ones
        // otherwise (README); all bits set for every page
        ADAS = Adas,
        CAN = Can,
        GPS = Gps,
        IMU = Imu,
        ChannelConfig = Channels,
        LoggingHome = Logging,
        Robot = AdvancedRobotConfig,
        AdvancedImu = 14,
        Gyro = 15,
        LogSummary = 16,
        ModuleChannels = 17,
        AllPages = -1,
    }
}
