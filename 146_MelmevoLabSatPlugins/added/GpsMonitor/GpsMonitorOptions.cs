namespace Melmevo.LabSat.Plugins.GpsMonitor
{
    /// <summary>The receiver that the GPS monitor reads.</summary>
    public enum GpsMonitorOptions
    {
        LabSat3
    }
}
