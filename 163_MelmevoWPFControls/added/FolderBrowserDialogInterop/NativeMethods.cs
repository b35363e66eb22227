using System;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    /// <summary>
    /// Values of the Windows shell's common item dialog (shobjidl.h).
    /// </summary>
    internal static class NativeMethods
    {
        internal static readonly IntPtr NO_PARENT = IntPtr.Zero;

        /// <summary>
        /// FILEOPENDIALOGOPTIONS.
        /// </summary>
        [Flags]
        internal enum FOS : uint
        {
            FOS_NOCHANGEDIR = 0x00000008,
            FOS_PICKFOLDERS = 0x00000020,
            FOS_FORCEFILESYSTEM = 0x00000040,
            FOS_NOVALIDATE = 0x00000100,
            FOS_PATHMUSTEXIST = 0x00000800,
            FOS_FILEMUSTEXIST = 0x00001000,
            FOS_NOREADONLYRETURN = 0x00008000,
            FOS_NOTESTFILECREATE = 0x00010000,
            FOS_HIDEPINNEDPLACES = 0x00040000,
            FOS_NODEREFERENCELINKS = 0x00100000,
            FOS_DONTADDTORECENT = 0x02000000,
            FOS_FORCESHOWHIDDEN = 0x10000000
        }

        /// <summary>
        /// SIGDN: the form of an item's display name.
        /// </summary>
        internal enum SIGDN : uint
        {
            SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000
        }
    }
}
