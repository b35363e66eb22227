namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>
/// Static provider for current IFileDialogService. Default: RealFileDialogService.
/// </summary>
public static class FileDialogProvider
{
    /// <summary>
    /// Tests replace this to avoid real dialogs; every caller reads it at call time.
    /// </summary>
    public static IFileDialogService Current { get; set; } = new RealFileDialogService();
}
