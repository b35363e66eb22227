using System.Runtime.InteropServices;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    /// <summary>
    /// The shell's file open dialog as created through <see cref="FileOpenDialogRCW"/>.
    /// </summary>
    [ComImport]
    [Guid("D57C7288-D4AD-4768-BE02-9D969532D960")]
    [CoClass(typeof(FileOpenDialogRCW))]
    internal interface NativeFileOpenDialog : IFileOpenDialog
    {
    }
}
