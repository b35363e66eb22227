using System;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    internal static class NativeMethods
    {
        /// <summary>File dialog options (FILEOPENDIALOGOPTIONS).</summary>
        [Flags]
        internal enum FOS : uint
        {
            FOS_OVERWRITEPROMPT = 0x00000002,
            FOS_STRICTFILETYPES = 0x00000004,
            FOS_NOCHANGEDIR = 0x00000008,
            FOS_PICKFOLDERS = 0x00000020,
            FOS_FORCEFILESYSTEM = 0x00000040,
            FOS_ALLNONSTORAGEITEMS = 0x00000080,
            FOS_NOVALIDATE = 0x00000100,
            FOS_ALLOWMULTISELECT = 0x00000200,
            FOS_PATHMUSTEXIST = 0x00000800,
            FOS_FILEMUSTEXIST = 0x00001000,
            FOS_CREATEPROMPT = 0x00002000,
            FOS_SHAREAWARE = 0x00004000,
            FOS_NOREADONLYRETURN = 0x00008000,
            FOS_NOTESTFILECREATE = 0x00010000,
            FOS_HIDEMRUPLACES = 0x00020000,
            FOS_HIDEPINNEDPLACES = 0x00040000,
            FOS_NODEREFERENCELINKS = 0x00100000,
            FOS_DONTADDTORECENT = 0x02000000,
            FOS_FORCESHOWHIDDEN = 0x10000000,
            FOS_DEFAULTNOMINIMODE = 0x20000000,
        }

        /// <summary>Forms of a shell item's name (SIGDN).</summary>
        internal enum SIGDN : uint
        {
            SIGDN_NORMALDISPLAY = 0x00000000,
            SIGDN_PARENTRELATIVEPARSING = 0x80018001,
            SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
            SIGDN_PARENTRELATIVEEDITING = 0x80031001,
            SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
            SIGDN_FILESYSPATH = 0x80058000,
            SIGDN_URL = 0x80068000,
        }
    }

    internal enum NativeDialogShowState
    {
        PreShow,
        Showing,
        Closing,
        Closed,
    }

    internal enum Win32ErrorCode
    {
        ERROR_CANCELLED = 1223,
    }

    internal static class ErrorHelper
    {
        /// <summary>
        /// Whether an HRESULT carries the given Win32 error (HRESULT_FROM_WIN32).
        /// </summary>
        internal static bool Matches(int hresult, Win32ErrorCode win32ErrorCode)
        {
            int code = (int)win32ErrorCode;
            int fromWin32 = code <= 0 ? code : unchecked((int)(((uint)code & 0x0000FFFF) | 0x80070000));
            return hresult == fromWin32;
        }
    }
}
