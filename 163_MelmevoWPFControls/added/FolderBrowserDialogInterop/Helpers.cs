using System.Linq;
using System.Windows;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    internal static class Helpers
    {
        /// <summary>
        /// The application's active window, else its main window; null outside a WPF application.
        /// </summary>
        internal static Window GetDefaultOwnerWindow()
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }

            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }
    }
}
