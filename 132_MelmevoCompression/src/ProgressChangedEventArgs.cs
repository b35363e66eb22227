using System;

namespace Melmevo.Compression
{
    /// <summary>
    /// Status values for each processing action.
    /// </summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Percentage completion of zip or unzip.
        /// </summary>
        public readonly double percentComplete;
        /// <summary>
        /// Message for Progress event
        /// </summary>
        public readonly string message;

        /// <summary>
        /// Event component status
        /// </summary>
        /// <param name="percentComplete">Percentage complete (0-100).</param>
        /// <param name="message">Message to write to the application</param>
        public ProgressChangedEventArgs(double percentComplete, string message)
        {
            // Values are stored as given; percentComplete is documented as 0-100, but no range is
            // enforced here, and message may be null.
            this.message = message;
            this.percentComplete = percentComplete;
        }
    }
}
