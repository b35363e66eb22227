using System.ComponentModel;
using System.Threading;

namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>
        /// Raises PropertyChanged for <paramref name="propertyName"/>; with <paramref name="beginInvoke"/> it is
        /// queued instead, on the calling thread's synchronisation context (the UI thread's dispatcher) or the thread pool.
        /// </summary>
        public static void Raise(PropertyChangedEventHandler handler, object sender, string propertyName, bool beginInvoke)
        {
            if (handler == null)
            {
                return;
            }
            var args = new PropertyChangedEventArgs(propertyName);
            if (!beginInvoke)
            {
                handler(sender, args);
            }
            else if (SynchronizationContext.Current != null)
            {
                SynchronizationContext.Current.Post(_ => handler(sender, args), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => handler(sender, args));
            }
        }
    }
}
