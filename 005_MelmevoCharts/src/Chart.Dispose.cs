/*
 * Stops the scroll timer, detaches its Tick and Loaded handlers and clears the active series, but
 * only when disposing is true.
 */
using Melmevo.Core;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.Charts
{
    public partial class Chart : Control
    {
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                scrollTimer.Stop();
                scrollTimer.Tick -= OnScrollTimerTick;
                Loaded -= OnLoaded;
                ActiveDataSeriesInfo = null;
            }
            // Set on every call, even when disposing is false.
            isDisposed = true;
        }
    }
}
