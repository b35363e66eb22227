/*
 * Plain result holders filled in by a file dialog service: whether the user confirmed, and which
 * path or paths were chosen.
 */
namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>Result of ShowOpenFileDialog.</summary>
public class OpenFileResult
{
    public bool Confirmed { get; set; }
    public string[] FileNames { get; set; }
    /// <summary>
    /// Gives the first chosen path, or null when FileNames is null or empty.
    /// </summary>
    public string FileName => FileNames?.Length > 0 ? FileNames[0] : null;
}

/// <summary>Result of ShowSaveFileDialog.</summary>
public class SaveFileResult
{
    public bool Confirmed { get; set; }
    public string FileName { get; set; }
}
