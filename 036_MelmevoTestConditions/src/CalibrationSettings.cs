namespace Melmevo.TestConditions
{
    /// <summary>
    /// Abstract base class for test condition calibration settings.
    /// </summary>
    public abstract class CalibrationSettings
    {
    }
}
