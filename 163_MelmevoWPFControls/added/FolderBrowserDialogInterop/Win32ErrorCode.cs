namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    /// <summary>
    /// Win32 error codes that the dialog checks for.
    /// </summary>
    internal enum Win32ErrorCode
    {
        ERROR_CANCELLED = 1223
    }
}
