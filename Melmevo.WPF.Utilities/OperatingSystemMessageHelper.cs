using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Watches the Windows messages of a window and tells when the user presses the left mouse
    /// button on its title bar (the start of a drag of the window): WindowsHeaderDragged. A handler
    /// that sets Handled stops the window from being dragged.
    /// </summary>
    public class OperatingSystemMessageHelper
    {
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int HTCAPTION = 2;
        private const int VK_LBUTTON = 0x01;

        public OperatingSystemMessageHelper(Window window)
        {
            var source = PresentationSource.FromVisual(window) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
            else
            {
                window.SourceInitialized += (s, e) => (PresentationSource.FromVisual(window) as HwndSource)?.AddHook(WndProc);
            }
        }

        public event EventHandler<HandledEventArgs> WindowsHeaderDragged;

        /// <summary>True while the left mouse button is held down.</summary>
        public static bool IsLeftMouseButtonPressed()
        {
            return (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDOWN && wParam.ToInt32() == HTCAPTION)
            {
                var args = new HandledEventArgs(false);
                WindowsHeaderDragged?.Invoke(this, args);
                handled = args.Handled;
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);
    }
}
