namespace Melmevo.LabSat.Plugins.CanOutput.Model
{
    /// <summary>CAN bus bit rates; the value is the rate in kbit/s that the adapter is opened with.</summary>
    public enum CanBaudRates
    {
        Baud500 = 500
    }
}
