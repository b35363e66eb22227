using System.Windows.Forms;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The folder picker of newer WPF (Microsoft.Win32.OpenFolderDialog), which .NET Framework 4.8
    /// lacks: the Windows Forms folder browser with the same members.
    /// </summary>
    internal sealed class OpenFolderDialog
    {
        public string Title { get; set; }

        /// <summary>The folder chosen (or to start in).</summary>
        public string FolderName { get; set; }

        /// <summary>True once a folder was chosen, false when the dialog was cancelled.</summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = FolderName ?? string.Empty, ShowNewFolderButton = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                FolderName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
