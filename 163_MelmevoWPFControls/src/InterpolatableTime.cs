namespace Melmevo.WPF.Controls
{
    using Melmevo.DataSource;

    /// <summary>
    /// A struct required for regular and animated maps to find interpolated and exact latlong and xy points
    /// </summary>
    public partial struct InterpolatableTime
    {
        /// <summary>
        /// Gets or sets the time in seconds
        /// </summary>
        public double Time { get; set; }

        /// <summary>
        /// Gets or sets the lower time if its the exact time
        /// </summary>
        /// <value>
        /// The exact lower end time.
        /// </value>
        public TimeSeconds? ExactLowerEndTime { get; set; }

        /// <summary>
        /// Gets or sets the higher time if its the exact time
        /// </summary>
        /// <value>
        /// The exact higher end time.
        /// </value>
        public TimeSeconds? ExactHigherEndTime { get; set; }
    }
}
