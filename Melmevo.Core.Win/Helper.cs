using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Melmevo.Core.Win
{
    public static class Helper
    {
        /// <summary>
        /// The application's UI dispatcher, or the current thread's one outside an application.
        /// </summary>
        public static Dispatcher ApplicationCurrentDispatcher
        {
            get { return Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher; }
        }

        /// <summary>Whether the code runs outside a WPF application (no Application object).</summary>
        public static bool IsNotWpfApplication
        {
            get { return Application.Current == null; }
        }

        /// <summary>Whether a touch screen is attached.</summary>
        public static bool IsTouchDevice
        {
            get { return Tablet.TabletDevices.Cast<TabletDevice>().Any(device => device.Type == TabletDeviceType.Touch); }
        }

        /// <summary>
        /// Runs <paramref name="action"/> on the thread that owns <paramref name="owner"/>, waiting
        /// for it; directly when already on that thread. Nothing runs once that dispatcher is
        /// shutting down; false then, true when the action ran.
        /// </summary>
        public static bool TryInvokeOnOwningDispatcher(this DispatcherObject owner, Action action)
        {
            Dispatcher dispatcher = owner?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return false;
            }
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
            return true;
        }

        /// <summary>
        /// Lets the dispatcher of this thread run the work queued at a higher priority than
        /// background (bindings, progress shown) before a long loop goes on.
        /// </summary>
        public static void WaitForPriority()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Finds the install folder of a program from its uninstall entry, whose display name
        /// starts with <paramref name="displayName"/>. The registry view of the process's own
        /// bitness is searched first; an install found only in the other view can't be loaded
        /// by this process, so its folder is returned with <paramref name="versionIssue"/> set.
        /// Returns an empty string when no install with an existing folder is found.
        /// </summary>
        public static string GetInstallLocation(string displayName, out bool versionIssue)
        {
            versionIssue = false;
            RegistryView own = Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32;
            RegistryView other = Environment.Is64BitProcess ? RegistryView.Registry32 : RegistryView.Registry64;

            string path = FindInstallLocation(displayName, own);
            if (string.IsNullOrEmpty(path) && Environment.Is64BitOperatingSystem)
            {
                path = FindInstallLocation(displayName, other);
                versionIssue = !string.IsNullOrEmpty(path);
            }
            return path ?? string.Empty;
        }

        private static string FindInstallLocation(string displayName, RegistryView view)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey uninstall = baseKey.OpenSubKey(UninstallKey))
                {
                    if (uninstall == null)
                    {
                        return null;
                    }
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey entry = uninstall.OpenSubKey(name))
                        {
                            string entryName = entry?.GetValue("DisplayName") as string;
                            string location = entry?.GetValue("InstallLocation") as string;
                            if (entryName != null && entryName.StartsWith(displayName, StringComparison.OrdinalIgnoreCase)
                                && !string.IsNullOrEmpty(location) && Directory.Exists(location))
                            {
                                return location;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException || ex is PlatformNotSupportedException)
            {
            }
            return null;
        }
    }
}
