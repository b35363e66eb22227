namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Mining based timer.
    /// </summary>
    /// <seealso cref="Melmevo.TestConditions.Mining.ITimer" />
    public class MiningTimer : ITimer
    {
        /// <summary>
        /// Start the timer.
        /// </summary>
        /// <param name="startTimeMs">The start time ms.</param>
        /// <param name="intervalMs">The interval ms.</param>
        public void Start(uint startTimeMs, uint intervalMs)
        {
            StartTime = startTimeMs;
            IntervalmS = intervalMs;
            // A new start replaces any earlier start time and interval.
            IsRunning = true;
        }

        /// <summary>
        /// Stops this instance of the timer.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets or sets the interval mS.
        /// </summary>
        /// <value>
        /// The interval mS.
        /// </value>
        private uint IntervalmS { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        private uint StartTime { get; set; }

        /// <summary>
        /// Returns a value indicating if the timer has expired.
        /// </summary>
        /// <param name="timeNowMilliSeconds">The UTC time now in milli seconds</param>
        /// <returns>
        /// True if the timer has expired.
        /// </returns>
        public bool HasExpired(uint timeNowMilliSeconds)
        {
            // A start time of uint.MaxValue never expires; the sum can overflow and wrap, which
            // makes late start times expire at once.
            return !((StartTime == uint.MaxValue)) && (timeNowMilliSeconds > (StartTime + IntervalmS));
        }
    }
}
