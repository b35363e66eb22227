namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// An inteface that represents a timer.
    /// </summary>
    public interface ITimer
    {
        /// <summary>
        /// Start the timer.
        /// </summary>
        /// <param name="startTimeMs">The current timer in ms.</param>
        /// <param name="intervalMs">The timer interval in ms.</param>
        void Start(uint startTimeMs, uint intervalMs);

        /// <summary>
        /// Stops the timer so IsRunning reports false until Start is called again.
        /// </summary>
        void Stop();

        /// <summary>
        /// Determines if the timer has expired.
        /// </summary>
        /// <param name="timeNowMs">The current time in ms.</param>
        /// <returns>True if timer has expired or false otherwise.</returns>
        bool HasExpired(uint timeNowMs);

        /// <summary>
        /// True between Start and Stop.
        /// </summary>
        bool IsRunning { get; }

    }
}
