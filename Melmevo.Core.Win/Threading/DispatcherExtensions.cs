using System;

namespace System.Windows.Threading
{
    /// <summary>
    /// Lets a lambda be queued on a dispatcher without casting it to a delegate type.
    /// </summary>
    public static class DispatcherExtensions
    {
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return dispatcher.BeginInvoke(action, priority);
        }
    }
}
