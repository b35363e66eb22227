using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Represents the parameters used for configuring a LabSat output session.
    /// </summary>
    /// <remarks>This class aggregates the various settings required to configure the outputs for a LabSat device,
    /// including device type, position and velocity data, and various GNSS signal frequencies. It inherits from <see
    /// cref="OutputParameters"/> to provide additional functionality or settings specific to a LabSat session.</remarks>
    public class LabSatOutputParameters : OutputParameters
    {
        private readonly ChannelPlan channelPlan;

        public LabSatOutputParameters(Scenario scenario)
            : base(scenario)
        {
            // Only one output-rate slot is provided for this output type.
            this.AvailableOutputRates = new OutputSampleRates[1];
            this.channelPlan = scenario.ChannelPlan;
        }

        /// <inheritdoc/>
        public string BaudRate => (this.channelPlan.DataRate).ToString();

        /// <inheritdoc/>
        public string DataRate => (this.channelPlan.DataRate).ToString();

        /// <inheritdoc/>
        public string DataRateMB => (this.channelPlan.DataRate * 1e-6).ToString("0.#0");

        /// <inheritdoc/>
        public string SampleRate => ((double)this.channelPlan.MaxSampleRate * 1e-6).ToString("0.#");

        /// <inheritdoc/>
        public bool IsChannelAInUse => this.ChannelA == null ? false : true;

        /// <inheritdoc/>
        public bool IsChannelBInUse => this.ChannelB == null ? false : true;

        /// <inheritdoc/>
        public bool IsChannelCInUse => this.ChannelC == null ? false : true;

        /// <inheritdoc/>
        public string FrequencyA => this.GetFrequencyString(this.ChannelA, true);

        /// <inheritdoc/>
        public string FrequencyB => this.GetFrequencyString(this.ChannelB);

        /// <inheritdoc/>
        public string FrequencyC => this.GetFrequencyString(this.ChannelC);

        /// <inheritdoc/>
        public string BandwidthA => this.GetBandwidthString(this.ChannelA, true);

        /// <inheritdoc/>
        public string BandwidthB => this.GetBandwidthString(this.ChannelB);

        /// <inheritdoc/>
        public string BandwidthC => this.GetBandwidthString(this.ChannelC);

        /// <summary>
        /// Channels are read by position; a plan with fewer channels gives null, which marks that
        /// channel as not in use.
        /// </summary>
        private Channel ChannelA => this.channelPlan.Channels.ElementAtOrDefault(0);

        private Channel ChannelB => this.channelPlan.Channels.ElementAtOrDefault(1);

        private Channel ChannelC => this.channelPlan.Channels.ElementAtOrDefault(2);

        /// <inheritdoc/>
        public bool HasSplitBandwidth
        {
            get => this.OutputDevice switch
            {
                OutputDevice.LabSatCmpact or
                OutputDevice.LabSatLegacyMicroAndSimpleBox or
                OutputDevice.LabSatLegacyStandard or
                OutputDevice.LabSatHighPower or
                OutputDevice.LabSatSatGenSimpleBox or
                OutputDevice.LabSat3Compact or
                OutputDevice.LabSat3Standard or
                OutputDevice.LabSatStandardSimpleBox or
                OutputDevice.LabSatHighPowerSimpleBox or
                OutputDevice.LabSatStandard12Channel or
                OutputDevice.LabSatHighPowerGNSSOnly => true,
                _ => false
            };
        }

        /// <summary>
        /// Get a frequency override strings to be output by the GUI.
        /// </summary>
        /// <param name="channel">The <see cref="Gnss.SatGen.Channel"/> object that is to provide the frequency.</param>
        /// <param name="anyChannel">True causes the first channel not null to be chosen.</param>
        /// <returns>A string containing the <paramref name="channel"/>.Frequency to be output by the GUI.</returns>
        private string GetFrequencyString(Channel? channel, bool anyChannel = false)
        {
            if (anyChannel)
            {
                // With anyChannel, the given channel is ignored and the first non-null channel in
                // the plan is used.
                channel = this.channelPlan.Channels.FirstOrDefault(ch => ch != null);
            }

            // Frequency in MHz with up to four decimal places, e.g. 1575420000 Hz gives "1575.42".
            return channel == null ? string.Empty : ConvertToMHz(channel.Frequency).ToString("0.####");
        }

        /// <summary>
        /// Get a bandwidth override strings to be output by the GUI.
        /// </summary>
        /// <param name="channel">The <see cref="Gnss.SatGen.Channel"/> object that is to provide the bandwidth.</param>
        /// <param name="anyChannel">True causes the bandwidth of the first channel not null to be used.</param>
        /// <returns>A string containing the <paramref name="channel"/>.BandWidth to be output by the GUI.</returns>
        private string GetBandwidthString(Channel? channel, bool anyChannel = false)
        {
            double bandwidth = 1;
            if (anyChannel)
            {
                bandwidth = ConvertToMHz(this.channelPlan.Channels.FirstOrDefault(ch => ch != null)?.Bandwidth ?? 0);
            }
            else
            {
                bandwidth = channel != null ? ConvertToMHz(channel.Bandwidth) : 1;
            }

            // Bandwidths below 2 MHz, and a missing channel, show an empty string; e.g. 2.5e6 Hz
            // gives "2.5" and 1e6 Hz gives "".
            return bandwidth < 2.0 ? string.Empty : bandwidth.ToString("0.#");
        }

        /// <summary>
        /// Convert a value in Hz to a value in MHz
        /// </summary>
        /// <param name="valueHz">The <see cref="double"/> value in Hz to be changed to MHz.</param>
        /// <returns>A <see cref="double"/> number being the <paramref name="valueHz"/> converted to MHz.</returns>
        private static double ConvertToMHz(double valueHz)
        {
            return valueHz / 1e6;
        }
    }
}
