namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    /// <summary>
    /// Where a native dialog is in its showing.
    /// </summary>
    internal enum NativeDialogShowState
    {
        PreShow,
        Showing,
        Closing,
        Closed
    }
}
