using System;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Asks a view (through the messenger) to let the user pick a folder; Callback receives the
    /// folder, or an empty string when the dialog is cancelled.
    /// </summary>
    public class FolderBrowserDialogMessage
    {
        public FolderBrowserDialogMessage(Action<string> callback)
        {
            Callback = callback;
        }

        public Action<string> Callback { get; }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }
    }
}
