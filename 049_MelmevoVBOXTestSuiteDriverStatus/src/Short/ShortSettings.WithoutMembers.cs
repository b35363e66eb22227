namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    /// <summary>
    /// Access to the settings
    /// </summary>
    public class ShortSettings : Base.BaseSettings
    {

    }
}
