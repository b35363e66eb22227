namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The state of a simulation or of an output that runs one. The order is relied on by the callers: every
    /// state from Initialising through PausedWithDelayPending counts as active (BaseOutput.IsActive), every
    /// state from Starting through Completing as busy (OutputService), and a queued item past Waiting as
    /// processing (QueueViewModel).
    /// </summary>
    public enum SimulationState
    {
        New,
        NotStarted,
        NothingToProcess,
        ReadyToStart,
        Ready,
        Waiting,
        Initialising,
        Starting,
        Processing,
        Generating,
        Transmitting,
        Running,
        Pausing,
        Paused,
        Resuming,
        Restarting,
        PausedWithDelayPending,
        Stopping,
        Cancelling,
        Completing,
        Completed,
        Stopped,
        Cancelled,
        Finished,
        Error,
        Failed,
    }
}
