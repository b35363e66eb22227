namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is the interface which allows other modules to check the accelerationsmoothing to see if they require changing when updating the firmware.
    /// </summary>
    public interface IAccelerationSmoothing
    {
        /// <summary>
        /// Gets the Acceleration Smoothing disabled to prevent a firmwave version change fail situtation.
        /// </summary>
        AccelerationSmoothing AccelerationSmoothing { get; }
    }
}
