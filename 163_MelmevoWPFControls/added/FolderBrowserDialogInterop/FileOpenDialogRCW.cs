using System.Runtime.InteropServices;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    /// <summary>
    /// The shell's FileOpenDialog COM class.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
    internal class FileOpenDialogRCW
    {
    }
}
