namespace Melmevo.VBox.Setup
{
    using System;

    /// <summary>
    /// The calibration types to allow, and align with, core.
    /// </summary>
    [Flags]
    public enum CalibrationType
    {
        /// <summary>
        /// No calibration type selected.
        /// </summary>
        None,

        /// <summary>
        /// Perform the pitch and roll levelling (RDS and Fault Analysis).
        /// </summary>
        PitchRollLevel = 1,

        /// <summary>
        /// TRUE heading offset alignment.
        /// </summary>
        TrueHeadingAlignment = 4,

        /// <summary>
        /// Dual antenna.
        /// </summary>
        DualAntenna = 2,

        /// <summary>
        /// IMU Gyro calibration.
        /// </summary>
        ImuGyro = 8,

        /// <summary>
        /// Imu Pitch and Roll calibration.
        /// </summary>
        ImuPitchRoll = 16,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Off = None,
        TrueHeading = TrueHeadingAlignment,
        Survey = 32,

        // the VBOX 3i v2 setup UI's (052) names: the same values as above where they mean the same, new ones otherwise (README)
        BiasCalibration = 64,
        PitchRollGyroCalibration = 128,
        SpinRateTest = 256,
        // the VBOX 4 setup UI's (098) names: the same values where they mean the same, new flags otherwise (README)
        NotCalibrating = None,
        AngularRateBias = BiasCalibration,
        LeverArm = 512,
        RoofMount = 1024,
    };
}
