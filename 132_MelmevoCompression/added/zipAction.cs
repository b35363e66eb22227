namespace Melmevo.Compression
{
    /// <summary>
    /// Zip or UnZip action.
    /// </summary>
    public enum zipAction
    {
        CompressAll,
        CompressFilesAndSubDirectories,
        Decopmress
    }
}
