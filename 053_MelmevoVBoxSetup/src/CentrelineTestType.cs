namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the centreline test type.
    /// </summary>
    public enum CentrelineTestType : byte
    {
        /// <summary>
        /// Drift distance test type.
        /// </summary>
        [LocalizableDescription("CentrelineTestType_DriftDistance", typeof(Properties.BaseModulesResources))]
        DriftDistance = 1,

        /// <summary>
        /// Lateral speed test type.
        /// </summary>
        [LocalizableDescription("CentrelineTestType_LateralSpeed", typeof(Properties.BaseModulesResources))]
        LateralSpeed = 2,

        /// <summary>
        /// Lateral speed and drift distance test type.
        /// </summary>
        [LocalizableDescription("CentrelineTestType_DriftDistanceAndLateralSpeed", typeof(Properties.BaseModulesResources))]
        DriftDistanceAndLateralSpeed = 3,

        /// <summary>
        /// Test if either the lateral speed or drift distance has been breached.
        /// </summary>
        [LocalizableDescription("CentrelineTestType_DriftDistanceOrLateralSpeed", typeof(Properties.BaseModulesResources))]
        DriftDistanceOrLateralSpeed = 4,

        // The GalviVan module's names (117): no centreline test, and a test type of its own that
        // keeps the drift flags as they are; the others name the flags' pairs (drift passes with
        // lateral speed failing, drift fails with lateral speed passing), which give the same
        // four tests as above.
        Off = 0,
        GPS = 5,
        DrifttestPass = DriftDistance,
        DrifttestPassLateralSpeedFail = LateralSpeed,
        DrifttestFail = DriftDistanceAndLateralSpeed,
        DrifttestFailLateralSpeedPass = DriftDistanceOrLateralSpeed
    }
}
