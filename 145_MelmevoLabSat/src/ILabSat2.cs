using System.Runtime.InteropServices;

namespace Melmevo.LabSat
{
    /// <summary>
    /// A LabSat 2 recorder or simulator.
    /// </summary>
    [ComVisible(true)]
    [Guid("2247677E-9B34-4D8F-B399-8F538DB41CD0")]
    public interface ILabSat2 : ILabSat
    {
        /// <summary>
        /// Gets a value indicating whether [hardware paused].
        /// </summary>
        /// <value><c>true</c> if [hardware paused]; otherwise, <c>false</c>.</value>
        bool HardwarePaused { get; }

        /// <summary>
        /// Gets the identification properties of the device.
        /// </summary>
        IUnitIdentification Identification { get; }

        /// <summary>
        /// Gets the current configuration of the device.
        /// </summary>
        IUnitConfiguration UnitConfiguration { get; }

        /// <summary>
        /// Gets the user-settable configuration options for the device.
        /// </summary>
        IUserConfiguration UserConfiguration { get; }

        /// <summary>
        /// Possible options for the unit as the configured reference clock.
        /// </summary>
        ReferenceClock[] ReferenceClockOptions { get; }

        /// <summary>
        /// Used to change the data mode of the scenario to track output.
        /// </summary>
        ChannelMode ChannelMode { get; set; }

        /// <summary>
        /// Which Channel Modes the device supports.
        /// </summary>
        ChannelMode[] ChannelModeOptions { get; }

        /// <summary>
        /// Which bands the device is able to output in Channel A, if any.
        /// </summary>
        ChannelBand[] ChannelABandOptions { get; }

        /// <summary>
        /// Which bands the device is able to output in Channel B, if any.
        /// </summary>
        ChannelBand[] ChannelBBandOptions { get; }

        /// <summary>
        /// Determines if Channel A is currently being used/replayed.
        /// </summary>
        /// <returns>If the channel is active.</returns>
        bool ChannelAEnabled { get; set; }

        /// <summary>
        /// Gets or sets the channel A attenuation.
        /// </summary>
        /// <value>The channel A attenuation.</value>
        decimal ChannelAAttenuation { get; set; }

        /// <summary>
        /// Determines if Channel B is currently being used/replayed.
        /// </summary>
        /// <returns>If the channel is active.</returns>
        bool ChannelBEnabled { get; set; }

        /// <summary>
        /// Gets or sets the channel B attenuation.
        /// </summary>
        /// <value>The channel B attenuation.</value>
        decimal ChannelBAttenuation { get; set; }

        /// <summary>
        /// Gets or sets the digital noise factor.
        /// </summary>
        /// <value>The digital noise.</value>
        decimal DigitalNoise { get; set; }

        /// <summary>
        /// Gets or sets the scenario quantization.
        /// </summary>
        /// <value>The scenario quantization.</value>
        byte ScenarioQuantization { get; set; }

        /// <summary>
        /// Configures the unit.
        /// </summary>
        void Configure(IScenario scenario);

        /// <summary>
        /// The replayer calls this with the write stream open, after setting the channel enables
        /// and before changing the channel mode.
        /// </summary>
        void ClearBuffer();
    }
}
