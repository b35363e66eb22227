using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The Windows InfoTech storage system (itss.dll) that opens compiled help files as structured
    /// storage. Methods in vtable order, up to the one used.
    /// </summary>
    [ComImport]
    [Guid("88CC31DE-27AB-11D0-9DF9-00A0C922E6EC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITStorage
    {
        IStorage StgCreateDocfile([MarshalAs(UnmanagedType.LPWStr)] string name, int mode, int reserved);

        IStorage StgCreateDocfileOnILockBytes(IntPtr lockBytes, int mode, int reserved);

        [PreserveSig]
        int StgIsStorageFile([MarshalAs(UnmanagedType.LPWStr)] string name);

        [PreserveSig]
        int StgIsStorageILockBytes(IntPtr lockBytes);

        IStorage StgOpenStorage([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr priority, int mode, IntPtr exclude, int reserved);
    }

    /// <summary>The InfoTech storage COM class.</summary>
    [ComImport]
    [Guid("5D02926A-212E-11D0-9DF9-00A0C922E6EC")]
    internal class ITStorageCoClass
    {
    }
}
