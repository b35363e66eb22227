using System;
using System.Runtime.InteropServices;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    /// <summary>
    /// The shell's IFileOpenDialog COM interface: IFileDialog's methods again (COM interop needs the
    /// whole vtable), then its own.
    /// </summary>
    [ComImport]
    [Guid("D57C7288-D4AD-4768-BE02-9D969532D960")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFileOpenDialog : IFileDialog
    {
        [PreserveSig]
        new int Show(IntPtr parent);

        new void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);

        new void SetFileTypeIndex(uint iFileType);

        new void GetFileTypeIndex(out uint piFileType);

        new void Advise(IntPtr pfde, out uint pdwCookie);

        new void Unadvise(uint dwCookie);

        new void SetOptions(NativeMethods.FOS fos);

        new void GetOptions(out NativeMethods.FOS pfos);

        new void SetDefaultFolder(IShellItem psi);

        new void SetFolder(IShellItem psi);

        new void GetFolder(out IShellItem ppsi);

        new void GetCurrentSelection(out IShellItem ppsi);

        new void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);

        new void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);

        new void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

        new void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);

        new void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

        new void GetResult(out IShellItem ppsi);

        new void AddPlace(IShellItem psi, int fdap);

        new void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

        new void Close(int hr);

        new void SetClientGuid(ref Guid guid);

        new void ClearClientData();

        new void SetFilter(IntPtr pFilter);

        void GetResults(out IShellItemArray ppenum);

        void GetSelectedItems(out IShellItemArray ppsai);
    }
}
