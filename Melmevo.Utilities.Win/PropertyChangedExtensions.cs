using System.Runtime.CompilerServices;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Raising PropertyChanged from any thread: directly, or through the application's UI
    /// dispatcher so that bound controls are updated on their own thread.
    /// </summary>
    public static class PropertyChangedExtensions
    {
        /// <summary>
        /// Raises the event for <paramref name="propertyName"/> (the calling member when left out); with <paramref name="beginInvoke"/>
        /// it is queued on the UI thread instead.
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler handler, object sender, [CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            if (handler == null)
            {
                return;
            }
            if (beginInvoke)
            {
                RaiseOnUI(handler, sender, propertyName, InvokeMode.BeginInvoke);
            }
            else
            {
                handler(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises the event on the UI thread as <paramref name="invokeMode"/> says. Without an
        /// application dispatcher it is raised directly.
        /// </summary>
        public static void RaiseOnUI(this PropertyChangedEventHandler handler, object sender, string propertyName, InvokeMode invokeMode = InvokeMode.IfRequired)
        {
            if (handler == null)
            {
                return;
            }
            var args = new PropertyChangedEventArgs(propertyName);
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                handler(sender, args);
            }
            else if (invokeMode == InvokeMode.BeginInvoke)
            {
                dispatcher.BeginInvoke(new Action(() => handler(sender, args)));
            }
            else if (dispatcher.CheckAccess())
            {
                handler(sender, args);
            }
            else
            {
                dispatcher.Invoke(() => handler(sender, args));
            }
        }
    }
}
