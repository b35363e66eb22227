using System;
using System.Windows.Threading;

namespace Melmevo.Comms.Serial
{
    internal static class Helper
    {
        /// <summary>
        /// Lets the dispatcher of this thread run the work queued at a higher priority than
        /// background (serial events, bindings) before the caller polls again.
        /// </summary>
        internal static void WaitForPriority()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
