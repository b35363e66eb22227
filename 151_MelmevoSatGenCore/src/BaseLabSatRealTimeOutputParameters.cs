namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Represents the base parameters for configuring real-time output operations with LabSat.
    /// </summary>
    /// <remarks>This abstract class extends <see cref="LabSatOutputParameters"/> to include additional
    /// settings specific to scenarios involving the use of timeline events in output streams. It is designed to be
    /// inherited by more specific parameter classes that handle real-time LabSat outputs.</remarks>
    public abstract class BaseLabSatRealTimeOutputParameters : LabSatOutputParameters
    {
        /// <summary>
        /// Fixed placeholder used by derived classes for a serial number that is not known.
        /// </summary>
        protected const string UnknownSerialNumber = "????????";

        /// <summary>
        /// Initialises a new instance of the <see cref="BaseLabSatRealTimeOutputParameters"/> for the specified
        /// <paramref name="scenario"/>.
        /// </summary>
        /// <param name="scenario">The <see cref="Scenario"/> instance with which this instance will be associated.</param>
        protected BaseLabSatRealTimeOutputParameters(Scenario scenario)
            : base(scenario)
        { }

        /// <summary>
        /// Gets or sets whether the Output Stream should contain the outputs regarding the timeline events.
        /// </summary>
        public bool UseTimelineEventsInOutput
        {
            // Stored in the shared application settings rather than in this instance, so every
            // real-time LabSat output sees the same value.
            get => ViewModelLocator.Settings.UseTimelineEventsInOutput;
            set
            {
                ViewModelLocator.Settings.UseTimelineEventsInOutput = value;
                // Saved on every set, so the choice persists across sessions as soon as it
                // changes.
                ViewModelLocator.Settings.Save();
                this.OnPropertyChanged(nameof(this.UseTimelineEventsInOutput), recordChangedOnly: false);
            }
        }
    }
}
