using System.Windows;
using System.Windows.Media;

namespace Melmevo.WPF.Utilities
{
    public static class DpiHelper
    {
        /// <summary>
        /// Device pixels per device-independent pixel of the main window (1 at 96 DPI, 1.5 at
        /// 144 DPI), for FormattedText; 1 when there is no main window yet.
        /// </summary>
        public static double PixelsPerDip
        {
            get
            {
                Window window = Application.Current?.MainWindow;
                return window != null ? VisualTreeHelper.GetDpi(window).PixelsPerDip : 1.0;
            }
        }
    }
}
