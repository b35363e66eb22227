using System.Linq;
using System.Windows;

namespace Melmevo.WPF.Controls.FolderBrowserDialogInterop
{
    internal static class Helpers
    {
        /// <summary>
        /// The application's active window, else its main window; null without an application.
        /// </summary>
        internal static Window GetDefaultOwnerWindow()
        {
            Application application = Application.Current;
            if (application == null)
            {
                return null;
            }
            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }
    }
}
