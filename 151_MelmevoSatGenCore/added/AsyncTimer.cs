namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Calls back on the thread pool at a fixed interval until stopped; a tick is skipped while the
    /// previous callback still runs.
    /// </summary>
    public sealed class AsyncTimer
    {
        private readonly Action callback;
        private readonly object sync = new object();
        private Timer timer;
        private int running;

        public AsyncTimer(Action callback)
        {
            this.callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        /// <summary>Starts (or restarts) the ticks, one every intervalMilliseconds.</summary>
        public void Start(double intervalMilliseconds)
        {
            var period = TimeSpan.FromMilliseconds(Math.Max(1, intervalMilliseconds));
            lock (sync)
            {
                timer?.Dispose();
                timer = new Timer(OnTick, null, period, period);
            }
        }

        /// <summary>Stops the ticks.</summary>
        public void Stop()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private void OnTick(object state)
        {
            if (Interlocked.Exchange(ref running, 1) == 1)
            {
                return;
            }

            try
            {
                callback();
            }
            finally
            {
                Interlocked.Exchange(ref running, 0);
            }
        }
    }
}
