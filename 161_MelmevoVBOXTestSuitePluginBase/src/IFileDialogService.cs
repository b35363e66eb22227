/*
 * Declares the open and save dialog calls, which return plain result objects so callers do not
 * depend on a concrete dialog implementation.
 */
using Microsoft.Win32;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.PluginBase;

public interface IFileDialogService
{
    OpenFileResult ShowOpenFileDialog(string filter, bool multiselect = false, string initialDirectory = null);

    SaveFileResult ShowSaveFileDialog(string filter, string defaultFileName = null, string initialDirectory = null);
}
