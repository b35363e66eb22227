namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Message class to indicate that a time event within a session had it's name changed.
    /// </summary>
    /// <seealso cref="System.Object" />
    public partial class TimeEventRenamedMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeEventRenamedMessage"/> class.
        /// </summary>
        /// <param name="concernedTimeEvent">The concerned time event.</param>
        public TimeEventRenamedMessage(TimeEvent concernedTimeEvent)
        {
            // Stored without a null check; the get-only property keeps the same time event for the
            // life of the message.
            ConcernedTimeEvent = concernedTimeEvent;
        }

        /// <summary>
        /// Gets the time event that has been changed
        /// </summary>
        /// <value>
        /// The concerned time event.
        /// </value>
        public TimeEvent ConcernedTimeEvent { get; }
    }
}
