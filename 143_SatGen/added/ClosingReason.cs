namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Why a simulation (or its output file) was closed, as reported by SimulationCompletedEventArgs.
    /// </summary>
    public enum ClosingReason
    {
        None,
        Success,
        UserStopped,
        Cancelled,
        FileClosed,
        Error,
    }
}
