/*
 * The numbers 1 to 10 each select one test-mode sub command, so changing a value changes which
 * command that number selects.
 */
namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// Sub commands available in test mode.
    /// </summary>
    public enum TestSubCommand : int
    {
        SetanalogueOutput = 1,
        SetDigitalOutput = 2,
        GetTestCanStatus = 3,
        GetInputs = 4,
        SetRequestInputs = 5,
        GetEepromStatus = 6,
        EnterTestMode = 7,
        SetGatePosition = 8,
        LocalGyroCalibration = 9,
        LocalGyroCalibrationStatus = 10,
    }
}
