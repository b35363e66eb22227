using System;
using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class TC8Channel.
    /// </summary>
    public class TC8Channel : CanModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TC8Channel"/> class.
        /// </summary>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <param name="isLoggingEnabled">Returns whether channel logging should be enabled.</param>
        public TC8Channel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled, new List<string>
        {
            TemperatureUnit.Celsius.LocalisedString(),
            TemperatureUnit.Fahrenheit.LocalisedString(),
            TemperatureUnit.Kelvin.LocalisedString(),
        })
        {
            // Changing the unit re-derives the temperature-specific channel data, so the scale and
            // related values follow the chosen unit.
            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(this.Units))
                {
                    CanModuleChannel.SetTemperatureChannelData(this);
                }
            };
        }

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // data must fit within ExtraInformation, and any unset trailing slots keep their
            // previous values.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }
    }
}
