using System.Windows.Input;
using System.Windows.Threading;

namespace Melmevo.Core
{
    /// <summary>
    /// Command state refresh and dispatcher pumping for view models.
    /// </summary>
    public static class CommandHelper
    {
        private static int suspendCount;

        /// <summary>
        /// Asks WPF to query every command's CanExecute again; nothing while refresh is suspended.
        /// </summary>
        public static void RefreshCommands()
        {
            if (suspendCount == 0)
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>Holds off refreshes until the matching <see cref="ResumeCommandRefresh"/>.</summary>
        public static void SuspendCommandRefresh()
        {
            suspendCount++;
        }

        /// <summary>Ends one suspension; refreshes at once when asked and none is left.</summary>
        public static void ResumeCommandRefresh(bool refreshNow)
        {
            if (suspendCount > 0)
            {
                suspendCount--;
            }
            if (refreshNow)
            {
                RefreshCommands();
            }
        }

        /// <summary>
        /// Lets the current thread's dispatcher run the queued work down to the given priority before
        /// returning.
        /// </summary>
        public static void DoEvents(DispatcherPriority priority = DispatcherPriority.Background)
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(done =>
            {
                ((DispatcherFrame)done).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
