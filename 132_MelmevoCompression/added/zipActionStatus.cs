namespace Melmevo.Compression
{
    /// <summary>
    /// Outcome of a zip or unzip action.
    /// </summary>
    public enum zipActionStatus
    {
        Ok,
        Error,
        Aborted
    }
}
