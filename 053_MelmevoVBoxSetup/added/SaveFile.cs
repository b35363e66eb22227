using Microsoft.Win32;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Asks the user where to save a file.
    /// </summary>
    public static class SaveFile
    {
        /// <summary>
        /// The file name the user chose in the save dialog for the filter given, or null when the
        /// dialog was cancelled.
        /// </summary>
        public static string GetSaveFileName(string filter)
        {
            var dialog = new SaveFileDialog { Filter = filter, OverwritePrompt = true };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
