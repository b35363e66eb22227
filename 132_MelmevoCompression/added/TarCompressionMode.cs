namespace Melmevo.Compression
{
    /// <summary>
    /// Compression wrapped round a tar archive; None gives a plain tar.
    /// </summary>
    public enum TarCompressionMode
    {
        None,
        Compress,
        Gzip,
        Bzip2
    }
}
