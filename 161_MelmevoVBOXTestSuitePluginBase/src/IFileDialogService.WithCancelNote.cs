namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>
/// Abstracts file dialog operations from ViewModel for testability.
/// </summary>
public interface IFileDialogService
{
    /// <summary>
    /// Implementations return Confirmed false on cancel; callers check it before reading names.
    /// </summary>
    OpenFileResult ShowOpenFileDialog(string filter, bool multiselect = false, string initialDirectory = null);
    SaveFileResult ShowSaveFileDialog(string filter, string defaultFileName = null, string initialDirectory = null);
}
