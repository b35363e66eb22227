namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    internal static class ErrorHelper
    {
        /// <summary>
        /// True when the HRESULT is the given Win32 error wrapped as HRESULT_FROM_WIN32 does.
        /// </summary>
        internal static bool Matches(int hresult, Win32ErrorCode win32ErrorCode)
        {
            int code = (int)win32ErrorCode;
            int wrapped = code <= 0 ? code : unchecked((int)(((uint)code & 0xFFFF) | (7u << 16) | 0x80000000));
            return hresult == wrapped;
        }
    }
}
