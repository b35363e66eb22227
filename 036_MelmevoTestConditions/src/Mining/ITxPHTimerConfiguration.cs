namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// An inteface to configure timers and their intervals.
    /// </summary>
    public interface ITxPHTimerConfiguration
    {
        /// <summary>
        /// Gets the dump timer.
        /// </summary>
        ITimer DumpTimer { get; }

        /// <summary>
        /// Gets or sets the dump timer interval in ms.
        /// </summary>
        uint DumpTimerIntervalmS { get; set; }

        /// <summary>
        /// Gets the load timer.
        /// </summary>
        ITimer LoadTimer { get; }

        /// <summary>
        /// Gets or sets the load timer interval in ms.
        /// </summary>
        uint LoadTimerIntervalmS { get; set; }

        /// <summary>
        /// Gets the rest timer.
        /// </summary>
        ITimer RestTimer { get; }

        /// <summary>
        /// Gets or sets the rest timer interval in ms.
        /// </summary>
        uint RestTimerIntervalmS { get; set; }
    }
}
