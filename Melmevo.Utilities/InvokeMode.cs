namespace Melmevo.Utilities
{
    /// <summary>
    /// How a notification is passed to the UI thread: run there now (waiting for it), or queued
    /// to run there later. The other names are synonyms used by different callers.
    /// </summary>
    public enum InvokeMode
    {
        /// <summary>Runs on the UI thread and waits; directly when already on it.</summary>
        Invoke,

        /// <summary>Queued on the UI thread; the caller does not wait.</summary>
        BeginInvoke,

        /// <summary>Runs directly on the UI thread, otherwise through Invoke.</summary>
        IfRequired,

        SynchronousInvoke = Invoke,
        InvokeAsync = BeginInvoke,
        Async = BeginInvoke,
        ASync = BeginInvoke,
        EnqueueAsynchronous = BeginInvoke,
        InvokeLater = BeginInvoke,
        QueueOnUIThread = BeginInvoke,
    }
}
