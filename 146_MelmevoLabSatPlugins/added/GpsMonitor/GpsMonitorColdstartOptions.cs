namespace Melmevo.LabSat.Plugins.GpsMonitor
{
    /// <summary>The format of a custom cold start command.</summary>
    public enum GpsMonitorColdstartOptions
    {
        None
    }
}
