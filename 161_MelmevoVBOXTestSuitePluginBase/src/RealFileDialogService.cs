/*
 * Shows the Microsoft.Win32 open and save dialogs and packs the outcome into result objects. Each
 * method builds a new dialog, sets the starting folder only when it exists, and blocks on
 * ShowDialog.
 */
using System;
using Microsoft.Win32;

namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>
/// Real implementation using WPF OpenFileDialog and SaveFileDialog.
/// </summary>
internal sealed class RealFileDialogService : IFileDialogService
{
    public OpenFileResult ShowOpenFileDialog(string filter, bool multiselect = false, string initialDirectory = null)
    {
        var dialog = new OpenFileDialog { Filter = filter, Multiselect = multiselect };
        // An empty or nonexistent folder is skipped, so the dialog keeps its own default starting
        // folder.
        if (!string.IsNullOrEmpty(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
        {
            dialog.InitialDirectory = initialDirectory;
        }
        var result = dialog.ShowDialog();
        // ShowDialog returns a nullable bool, so both false and null count as a cancel.
        bool confirmed = result == true;
        // On a cancel FileNames is an empty array rather than null, so FileName yields null.
        return new OpenFileResult
        {
            Confirmed = confirmed,
            FileNames = confirmed ? dialog.FileNames : Array.Empty<string>()
        };
    }

    public SaveFileResult ShowSaveFileDialog(string filter, string defaultFileName = null, string initialDirectory = null)
    {
        // A null default name becomes an empty string in the name field.
        var dialog = new SaveFileDialog { Filter = filter, FileName = defaultFileName ?? string.Empty };
        if (!string.IsNullOrEmpty(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
        {
            dialog.InitialDirectory = initialDirectory;
        }
        var result = dialog.ShowDialog();
        bool confirmed = result == true;
        // On a cancel FileName is null.
        return new SaveFileResult
        {
            Confirmed = confirmed,
            FileName = confirmed ? dialog.FileName : null
        };
    }
}
