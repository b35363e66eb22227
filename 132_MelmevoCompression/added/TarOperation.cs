namespace Melmevo.Compression
{
    /// <summary>
    /// Whether a tar archive is written or read.
    /// </summary>
    public enum TarOperation
    {
        Create,
        Extract
    }
}
