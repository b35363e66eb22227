namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Raised once when a simulation ends, with the reason.
    /// </summary>
    public class SimulationCompletedEventArgs : EventArgs
    {
        public SimulationCompletedEventArgs(ClosingReason reason)
        {
            Reason = reason;
        }

        public ClosingReason Reason { get; }
    }
}
