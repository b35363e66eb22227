namespace Melmevo.Libraries.Adas
{
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.FileRoutines;

    /// <summary>
    /// Contacts the Time Aligned Data functionalities.
    /// </summary>
    public class TimeAlignedData
    {
        /// <summary>
        /// Every constructor adds at least one target to this list.
        /// </summary>
        private List<Sample> targets = new List<Sample>();

        /// <summary>
        /// Initializes a new instance of the TimeAlignedData class based on a subject sample data and target sample data.
        /// </summary>
        /// <param name="subject">Subject sample data object.</param>
        /// <param name="target">Target sample data object.</param>
        public TimeAlignedData(Sample subject, Sample target)
        {
            this.Subject = subject;
            this.targets.Add(target);
        }

        /// <summary>
        /// Initializes a new instance of the TimeAlignedData class based on a time aligned data and sample data.
        /// </summary>
        /// <param name="data">The time aligned data to take the subject and initial targets from.</param>
        /// <param name="target">The new target to append to the list of targets.</param>
        public TimeAlignedData(TimeAlignedData data, Sample target)
        {
            this.Subject = data.Subject;
            // The source's targets are copied into a new list, so adding one here does not change
            // the source.
            this.targets.AddRange(data.Targets);
            this.Targets.Add(target);
        }

        /// <summary>
        /// Gets the time aligned Subject sample object. This is used as the base object to compare against.
        /// </summary>
        /// <value>
        /// The time aligned subject sample object.
        /// </value>
        public Sample Subject { get; private set; }

        /// <summary>
        /// Gets the time aligned Target sample object. This is the sample used to compare against. Only available if there is one Target.
        /// </summary>
        /// <value>
        /// The time aligned target sample object.
        /// </value>
        public Sample Target
        {
            get
            {
                // With more than one target this returns null, and callers then need to use
                // Targets.
                if (this.targets.Count == 1)
                {
                    return this.targets[0];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the time aligned Target sample objects. This is the samples used to compare against.
        /// </summary>
        /// <value>
        /// The time aligned target sample object.
        /// </value>
        public List<Sample> Targets
        {
            get
            {
                // The internal list itself is returned, so callers can change it.
                return this.targets;
            }
        }
    }
}
