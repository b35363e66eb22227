namespace Melmevo.Compression
{
    /// <summary>
    /// What to do when the output file already exists.
    /// </summary>
    public enum OnZipOutputExists
    {
        Overwrite,
        PromptToOverwrite,
        Exit
    }
}
