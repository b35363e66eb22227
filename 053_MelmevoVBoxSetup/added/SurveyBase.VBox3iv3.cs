namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the VBOX 3i v3 and VBOX 4 modules' surveys (050, 091) take from their base: whether
    /// the unit's IMU Kalman filter is initialised, which a survey using the IMU's integration
    /// waits for before a point is set.
    /// </summary>
    public abstract partial class SurveyBase
    {
        /// <summary>True when the unit reports its IMU Kalman filter initialised.</summary>
        public bool IsImuKfStatusOk => Api?.IsImuKalmanFilterInitialised() ?? false;
    }
}
