using System;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable CS0067
#pragma warning disable CS1591

/// <summary>
/// A high-resolution continual scheduler that repeatedly invokes an action at a fixed interval.
/// </summary>
internal class LoopRunner
{
    private readonly System.Diagnostics.Stopwatch _sw;
    private readonly Action _p;

    private bool _running;
    private double _interval = 0;
    private volatile object _owner;

    /// <summary>
    /// Initializes a new instance of the <see cref="LoopRunner"/> class.
    /// </summary>
    public LoopRunner(Action process)
    {
        this._p = process;
        IsRunning = false;

        this._sw = new System.Diagnostics.Stopwatch();
    }

    /// <summary>
    /// Gets whether the loop is running.
    /// </summary>
    public bool IsRunning
    {
        get
        {
            return _running;
        }
        private set
        {
            this._running = value;
        }
    }

    /// <summary>
    /// Interval to trigger the event
    /// </summary>
    public double IntervalMS
    {
        get
        {
            return _interval;
        }
        private set
        {
            this._interval = value;
        }
    }

    /// <summary>
    /// Starts the scheduler in an async thread
    /// </summary>
    /// <param name="intervalMs">The interval to fire the event in milliseconds</param>
    public void Start(double intervalMs)
    {
        if (!this.IsRunning)
        {
            // A Start while running is ignored and keeps the old interval.
            this.IsRunning = true;
            this.IntervalMS = intervalMs;
            var owner = new object();
            this._owner = owner;
            Task.Run(() => this.RunLoop(owner));
        }
    }

    /// <summary>
    /// Stops (not pauses) the scheduler. 
    /// </summary>
    public void Stop()
    {
        if (this.IsRunning)
        {
            // The loop notices this only after its current wait, up to one interval later.
            this.IsRunning = false;
        }
    }

    /// <summary>
    /// The internal logic loop. Do not call directly.
    /// </summary>
    protected void RunLoop(object owner)
    {
        // Raised on a pool thread, so it is put back to Normal before the thread returns to the
        // pool.
        Thread.CurrentThread.Priority = ThreadPriority.Highest;

        this._sw.Restart();
        var interval = TimeSpan.FromMilliseconds(IntervalMS);

        while (IsRunning && ReferenceEquals(this._owner, owner))
        {
            try
            {
                this._sw.Restart();
                _p?.Invoke();

                // Stopwatch runs from before the action, so its run time counts toward the
                // interval here. For a 10 ms interval it yields until 8 ms, then busy-waits to 10
                // ms. Under 2 ms it busy-waits throughout.
                if (IntervalMS < 1000)
                {
                    //spin until through the most volatile of the interval, yielding the process
                    //as we go so as not to clamp the processor at 100%
                    while (this._sw.Elapsed < interval.Subtract(TimeSpan.FromMilliseconds(2)))
                    { Thread.Yield(); }
                    //then spin and hog the processor at 100% for the final couple of milliseconds for accuracy
                    while (this._sw.Elapsed < interval)
                    { }
                }
                else
                {
                    // The action's run time is not subtracted on this path, so each cycle takes
                    // action time plus the interval.
                    System.Threading.Thread.Sleep(interval);
                }
            }
            catch (Exception ex)
            {
                // Errors never end the loop while it is still running.
                if (!IsRunning)
                {
                    break; //exit thread gracefully
                }
                System.Diagnostics.Trace.TraceError(ex.ToString());
                System.Threading.Thread.Sleep(interval);
            }

            this._sw.Restart();
        }

        Thread.CurrentThread.Priority = ThreadPriority.Normal;
    }
}
