using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    // The Windows shell's common item dialog interfaces (shobjidl.h), in vtable order.

    [ComImport, Guid("42F85136-DB7E-439C-85F1-E4075D135FC8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFileDialog
    {
        [PreserveSig]
        int Show(IntPtr parent);

        void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);

        void SetFileTypeIndex(uint iFileType);

        void GetFileTypeIndex(out uint piFileType);

        void Advise(IntPtr pfde, out uint pdwCookie);

        void Unadvise(uint dwCookie);

        void SetOptions(NativeMethods.FOS fos);

        void GetOptions(out NativeMethods.FOS pfos);

        void SetDefaultFolder(IShellItem psi);

        void SetFolder(IShellItem psi);

        void GetFolder(out IShellItem ppsi);

        void GetCurrentSelection(out IShellItem ppsi);

        void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);

        void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);

        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

        void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);

        void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

        void GetResult(out IShellItem ppsi);

        void AddPlace(IShellItem psi, int fdap);

        void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

        void Close([MarshalAs(UnmanagedType.Error)] int hr);

        void SetClientGuid([In] ref Guid guid);

        void ClearClientData();

        void SetFilter(IntPtr pFilter);
    }

    [ComImport, Guid("D57C7288-D4AD-4768-BE02-9D969532D960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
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

        new void Close([MarshalAs(UnmanagedType.Error)] int hr);

        new void SetClientGuid([In] ref Guid guid);

        new void ClearClientData();

        new void SetFilter(IntPtr pFilter);

        void GetResults(out IShellItemArray ppenum);

        void GetSelectedItems(out IShellItemArray ppsai);
    }

    [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem
    {
        void BindToHandler(IntPtr pbc, [In] ref Guid bhid, [In] ref Guid riid, out IntPtr ppv);

        void GetParent(out IShellItem ppsi);

        void GetDisplayName(NativeMethods.SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

        void Compare(IShellItem psi, uint hint, out int piOrder);
    }

    [ComImport, Guid("B63EA76D-1F85-456F-A19C-48159EFA858B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItemArray
    {
        void BindToHandler(IntPtr pbc, [In] ref Guid rbhid, [In] ref Guid riid, out IntPtr ppvOut);

        void GetPropertyStore(int flags, [In] ref Guid riid, out IntPtr ppv);

        void GetPropertyDescriptionList(IntPtr keyType, [In] ref Guid riid, out IntPtr ppv);

        void GetAttributes(int dwAttribFlags, uint sfgaoMask, out uint psfgaoAttribs);

        void GetCount(out uint pdwNumItems);

        void GetItemAt(uint dwIndex, out IShellItem ppsi);

        void EnumItems(out IntPtr ppenumShellItems);
    }

    /// <summary>The file open dialog object, used through its IFileOpenDialog interface.</summary>
    [ComImport, Guid("D57C7288-D4AD-4768-BE02-9D969532D960"), CoClass(typeof(FileOpenDialogRCW))]
    internal interface NativeFileOpenDialog : IFileOpenDialog
    {
    }

    [ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
    internal class FileOpenDialogRCW
    {
    }
}
