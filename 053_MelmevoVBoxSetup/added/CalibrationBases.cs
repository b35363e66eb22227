using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base of the dual antenna calibrations (true heading alignment, pitch and roll level).
    /// </summary>
    public abstract class DualAntennaCalibrationBase : BasePropertyChanged
    {
    }

    /// <summary>
    /// The dual antenna settings of a unit.
    /// </summary>
    public abstract class DualAntennaSettingsBase : BasePropertyChanged
    {
    }

    /// <summary>
    /// The calibration of the unit's internal analogue inputs.
    /// </summary>
    public abstract class InternalAnalogueToDigitalCalibrationBase : BasePropertyChanged
    {
    }
}
