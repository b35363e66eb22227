using Melmevo.DataSource;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interface representing a value with a time
    /// </summary>
    public interface IInterpolatableTime
    {
        /// <summary>
        /// Gets or sets the event time.
        /// </summary>
        double Time { get; set; }

        /// <summary>
        /// Gets or sets optional, exact lower end time to use (i.e. if we are a section end, make sure we use the exact start time)
        /// </summary>
        TimeSeconds? ExactLowerEndTime { get; set; }

        /// <summary>
        /// Gets or sets optional, exact upper end time to use (i.e. if we are a section end, make sure we use the exact end time)
        /// </summary>
        TimeSeconds? ExactHigherEndTime { get; set; }
        /// <summary>
        /// Clone this instance
        /// </summary>
        /// <returns>A clone of this instance</returns>
        IInterpolatableTime Clone();
    }
}
