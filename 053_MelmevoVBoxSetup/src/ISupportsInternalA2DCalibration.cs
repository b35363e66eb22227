namespace Melmevo.VBox.Setup
{
    public interface ISupportsInternalA2DCalibration
    {
        /// <summary>
        /// Return an internal A2D calibration object to enable a calibration tool to be bult in base code and not specific modules.
        /// </summary>
        InternalAnalogueToDigitalCalibrationBase InternalAnalogueToDigitalCalibration { get; }
    }
}
