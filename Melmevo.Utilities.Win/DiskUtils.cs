using System;
using System.Windows;
using System.Windows.Interop;

namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// Tells when removable media (a USB mass storage drive) is attached to or removed from the
    /// computer, from the device change messages that Windows sends to a window.
    /// </summary>
    public static class DiskUtils
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        private static HwndSource source;
        private static Action mediaArrived;
        private static Action mediaRemoved;

        /// <summary>
        /// Starts listening on the window's messages: <paramref name="arrived"/> runs when a drive
        /// is attached and <paramref name="removed"/> when one is removed (either may be null).
        /// </summary>
        public static void RemovableMediaRegisterForChangeNotificationsAndStartMonitoring(Window window, Action arrived, Action removed)
        {
            RemovableMediaStopMonitoring();
            mediaArrived = arrived;
            mediaRemoved = removed;
            source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            source?.AddHook(WndProc);
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public static void RemovableMediaStopMonitoring()
        {
            source?.RemoveHook(WndProc);
            source = null;
            mediaArrived = null;
            mediaRemoved = null;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                switch (wParam.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:
                        mediaArrived?.Invoke();
                        break;
                    case DBT_DEVICEREMOVECOMPLETE:
                        mediaRemoved?.Invoke();
                        break;
                }
            }
            return IntPtr.Zero;
        }
    }
}
