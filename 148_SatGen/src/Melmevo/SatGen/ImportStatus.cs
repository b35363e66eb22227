namespace Melmevo.SatGen;

/// <summary>
/// For the model to know what type of import it's doing when the underlying files are changed.
/// </summary>
public enum ImportStatus
{
    /// <summary>
    /// None is zero, so a default-initialized field reads as no import in progress.
    /// </summary>
    None,
    Importing,
    ReImporting,
    Completed
}
