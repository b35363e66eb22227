extern alias fx;

using System;

namespace System.Timers
{
    /// <summary>
    /// Build compatibility for net48, whose timer has no TimeSpan constructor: the framework timer,
    /// plus that constructor. Shadows the framework type in this assembly only (CS0436).
    /// </summary>
    internal sealed class Timer : fx::System.Timers.Timer
    {
        public Timer(TimeSpan interval)
            : base(interval.TotalMilliseconds)
        {
        }
    }
}
