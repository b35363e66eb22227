namespace Melmevo.LabSat
{
    /// <summary>
    /// A LabSat scenario.
    /// </summary>
    public interface ILabSat2Scenario : IScenario
    {
        /// <summary>
        /// Gets the recorder identification.
        /// </summary>
        IUnitIdentification RecorderIdentification { get; }

        /// <summary>
        /// Gets the recorder configuration.
        /// </summary>
        IUnitConfiguration RecorderConfiguration { get; }

        /// <summary>
        /// Gets the recorder user configuration.
        /// </summary>
        IUserConfiguration RecorderUserConfiguration { get; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; set; }

        /// <summary>
        /// Gets the channel mode.
        /// </summary>
        ChannelMode ChannelMode { get; }

        /// <summary>
        /// Gets the channel mode options.
        /// </summary>
        ChannelMode[] ChannelModeOptions { get; }
    }
}
