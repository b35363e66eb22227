namespace Melmevo.Compression
{
    /// <summary>
    /// What happens when an operation finishes: a message box or not, and whether the input is deleted.
    /// </summary>
    public enum OnZipComplete
    {
        ShowMessage,
        HideMessage,
        ShowMessageAndDeleteInput,
        HideMessageAndDeleteInput
    }
}
