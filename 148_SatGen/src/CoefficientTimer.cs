/*
 * Runs a chain of up to four steps from a one-shot timer. A request starts the timer. When it
 * elapses, prepare, main and complete run in turn for as long as each succeeds, and the failure
 * step runs if one does not. Requests that arrive during a run are counted and become one
 * follow-up request once the run ends. Each step gets its own cancellation source, kept in a
 * shared field so StopAsync can cancel the step in progress and then await the stored run task. An
 * optional delay in Schedule debounces requests through a second one-shot timer before they reach
 * the main one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Melmevo.Utilities;
using Timer = System.Timers.Timer;

/// <summary>
/// Runs a sequence of actions, each with an optional timeout, whenever its timer elapses.
/// <remarks>Flow is prepare > main > complete, with the failure action run when a step fails</remarks>
/// </summary>
internal class CoefficientTimer : IDisposable
{
    private readonly string _name;
    /// <summary>
    /// AutoReset is off, so each start gives a single elapse after the interval, and runs never
    /// repeat without a new request.
    /// </summary>
    private readonly Timer _timer;
    private readonly TimedAction _mainAction;
    private readonly TimedAction _prepareAction;
    private readonly TimedAction _completeAction;
    private readonly TimedAction _failureAction;
    private Task _runTask;
    /// <summary>
    /// Created lazily by Schedule and disposed when it elapses, so the next burst of delayed calls
    /// gets a fresh timer with its own interval.
    /// </summary>
    private Timer _delayIntervalTimer;
    private CancellationTokenSource _cancellationTokenSource;
    private bool _isRunning;
    /// <summary>
    /// Counts requests made since the current run began; RunAsync zeroes it on entry and checks it
    /// in its finally block.
    /// </summary>
    private int _requestCount;

    public CoefficientTimer(string name, double interval, TimedAction mainAction, TimedAction prepareAction = null, TimedAction completeAction = null, TimedAction failureAction = null)
    {
        _name = name;
        _mainAction = mainAction;
        _prepareAction = prepareAction;
        _completeAction = completeAction;
        _failureAction = failureAction;
        _timer = new Timer(interval) { AutoReset = false };
        _timer.Elapsed += TimerOnElapsed;
    }

    /// <summary>
    /// Requests a run. With a delay, consecutive calls reset the countdown in the background.
    /// </summary>
    /// <param name="delayInterval">An optional delay before the run is requested</param>
    public void Schedule(TimeSpan? delayInterval = null)
    {
        if (delayInterval.HasValue)
        {
            if (_delayIntervalTimer == null)
            {
                _delayIntervalTimer = new Timer(delayInterval.Value.TotalMilliseconds) { AutoReset = false };
                _delayIntervalTimer.Elapsed += DelayIntervalTimerOnElapsed;
            }

            // Restarting resets the countdown, so each call within the delay pushes the request
            // back. The whole burst uses the delay given by the call that created the timer,
            // because later calls do not change its interval.
            _delayIntervalTimer?.Stop();
            _delayIntervalTimer?.Start();
            return;
        }

        RequestRun();
    }

    /// <summary>
    /// Cancels the running action and waits for the run to finish.
    /// </summary>
    public async Task StopAsync()
    {
        // The source exists only while a step executes, so there is nothing to cancel when idle or
        // between steps.
        if (!_isRunning || _cancellationTokenSource == null)
        {
            return;
        }

        // Exceptions from cancelling or from the awaited run are swallowed here.
        try
        {
            await _cancellationTokenSource.CancelAsync();
            if (_runTask != null)
            {
                await _runTask;
                _runTask = null;
            }
        }
        catch
        {
            // ignore
        }
    }

    private void RequestRun()
    {
        _requestCount++;

        // A request made while running is picked up once the run has finished
        if (_isRunning)
        {
            return;
        }

        if (_cancellationTokenSource == null)
        {
            _timer.Start();
        }
    }

    private async Task RunAsync()
    {
        // Zeroing first means any request counted after this point triggers exactly one follow-up.
        // For example, three Schedule calls during a run leave the count at 3 and lead to one
        // follow-up request, not three.
        _requestCount = 0;
        _isRunning = true;
        bool succeeded = true;
        bool failureActionRun = false;
        try
        {
            try
            {
                if (_prepareAction != null)
                {
                    succeeded = await ExecuteAsync(_prepareAction);
                }

                if (succeeded)
                {
                    succeeded = await ExecuteAsync(_mainAction);
                }

                if (_completeAction != null && succeeded)
                {
                    succeeded = await ExecuteAsync(_completeAction);
                }

                // Reached when a step returned false because it was cancelled or timed out; a
                // thrown exception goes to the catch below instead.
                if (_failureAction != null && !succeeded)
                {
                    failureActionRun = true;
                    await ExecuteAsync(_failureAction);
                }
            }
            catch (Exception exception)
            {
                // The flag stops the failure step from running a second time when it is the step
                // that threw.
                if (_failureAction != null && !failureActionRun)
                {
                    await ExecuteAsync(_failureAction);
                }

                RLLogger.GetLogger().LogException(exception, true);
            }
        }
        finally
        {
            _isRunning = false;
            // A nonzero count means requests arrived during the run. One RequestRun restarts the
            // timer, so a single follow-up run starts after the interval.
            if (_requestCount > 0)
            {
                RequestRun();
            }
        }
    }

    private async void TimerOnElapsed(object sender, ElapsedEventArgs e)
    {
        // Stored so that StopAsync can await the run that is in progress.
        _runTask = RunAsync();
        await _runTask;
    }

    private async Task<bool> ExecuteAsync(TimedAction action)
    {
        // With a timeout, the source cancels itself after that span. The same source is passed to
        // the action, which can also cancel it to make the step count as failed.
        _cancellationTokenSource = action.Timeout.HasValue
            ? new CancellationTokenSource(action.Timeout.Value)
            : new CancellationTokenSource();

        // The action is synchronous and the awaited task is already complete, so the step runs to
        // its end on this thread. A timeout only matters if the action watches the token, or if it
        // has expired by the time of the check below.
        Func<Task> invoke = async () =>
        {
            action.Action(_cancellationTokenSource);
            await Task.FromResult(0);
        };
        try
        {
            await invoke();
        }
        catch
        {
            // Cleared before rethrowing so that RunAsync's catch block and StopAsync do not see a
            // stale source.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            throw;
        }

        CancellationTokenSource cancellationTokenSource = _cancellationTokenSource;
        // Success means no cancellation was requested during the step. For example, with a 5 s
        // timeout, an action that takes 6 s without checking the token still completes, but the
        // step returns false.
        bool succeeded = cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested;
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
        return succeeded;
    }

    public async void Dispose()
    {
        // Dispose is async void, so the caller regains control at the first pending await, and the
        // timers may be disposed after Dispose has returned.
        await StopAsync();
        if (_delayIntervalTimer != null)
        {
            _delayIntervalTimer.Dispose();
        }

        _timer.Elapsed -= TimerOnElapsed;
        _timer.Dispose();
    }

    private void DelayIntervalTimerOnElapsed(object sender, ElapsedEventArgs e)
    {
        // Disposed and cleared so that the next delayed Schedule builds a new timer with its own
        // interval.
        _delayIntervalTimer.Stop();
        _delayIntervalTimer.Dispose();
        _delayIntervalTimer = null;
        RequestRun();
    }

    internal class TimedAction
    {
        /// <summary>
        /// Receives the step's cancellation source rather than only its token, so the action can
        /// cancel its own step.
        /// </summary>
        public readonly Action<CancellationTokenSource> Action;
        public readonly TimeSpan? Timeout;

        public TimedAction(Action<CancellationTokenSource> action, TimeSpan? timeout = null)
        {
            Action = action;
            Timeout = timeout;
        }
    }
}
