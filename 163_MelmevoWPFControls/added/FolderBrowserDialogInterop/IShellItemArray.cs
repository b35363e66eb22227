using System;
using System.Runtime.InteropServices;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    /// <summary>
    /// The shell's IShellItemArray COM interface, methods in vtable order.
    /// </summary>
    [ComImport]
    [Guid("B63EA76D-1F85-456F-A19C-48159EFA858B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItemArray
    {
        void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppvOut);

        void GetPropertyStore(int flags, ref Guid riid, out IntPtr ppv);

        void GetPropertyDescriptionList(IntPtr keyType, ref Guid riid, out IntPtr ppv);

        void GetAttributes(int attribFlags, uint sfgaoMask, out uint psfgaoAttribs);

        void GetCount(out uint pdwNumItems);

        void GetItemAt(uint dwIndex, out IShellItem ppsi);

        void EnumItems(out IntPtr ppenumShellItems);
    }
}
